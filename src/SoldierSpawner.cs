using UnityEngine;
using System.Collections.Generic;

public class SoldierSpawner : MonoBehaviour
{
    [Header("Soldier Prefabs")]
    public List<GameObject> soldierPrefabs;
    
    private Dictionary<int, GameObject> soldierPrefabByValue = new Dictionary<int, GameObject>();

    [Header("Spawn Settings")]
    public Transform spawnPoint;
    public float spawnRadius = 2f;
    public float unitSpacing = 1f;
    
    [Header("Spawn Queue")]
    public float spawnDelayBetweenUnits = 0.1f;
    
    [Header("Obstacle Avoidance")]
    public PerimeterAvoider perimeterAvoider;
    
    // Track spawned positions to avoid overlaps
    private List<Vector3> activeSpawnPositions = new List<Vector3>();
    private List<GameObject> currentSpawnGroup = new List<GameObject>();
    private bool isProcessingMultiSpawn = false;

    public void Start()
    {
        // Build dictionary from prefabs using their SacrificeTarget values
        foreach (GameObject prefab in soldierPrefabs)
        {
            SacrificeTarget sacrificeTarget = prefab.GetComponent<SacrificeTarget>();
            if (sacrificeTarget != null)
            {
                int value = sacrificeTarget.sacrificeValue;
                // The first prefab with a given sacrificeValue wins; prefabs without a
                // SacrificeTarget are left out and can never be spawned.
                if (!soldierPrefabByValue.ContainsKey(value))
                {
                    soldierPrefabByValue[value] = prefab;
                }
                else
                {
                    Debug.LogWarning($"Duplicate soldier value {value} found! Using first prefab.");
                }
            }
        }
        
        Debug.Log($"Initialized SoldierSpawner with {soldierPrefabByValue.Count} soldier types");
        
        if (perimeterAvoider == null)
        {
            Debug.LogWarning("No PerimeterAvoider assigned to SoldierSpawner! Units will not have obstacle avoidance.");
        }
    }

    void Update()
    {
        // Periodically clean up old positions
        if (Time.frameCount % 180 == 0)
        {
            CleanupSpawnPositions();
        }
    }

    // Spawn a single unit (immediate)
    public void SpawnByValue(int value)
    {
        SpawnSingleUnitImmediate(value);
    }

    // Spawn multiple units in a queue (immediate for small numbers, delayed for large)
    public void SpawnMultipleByValue(int value, int count)
    {
        if (count <= 0)
        {
            Debug.LogWarning($"Invalid spawn count: {count}");
            return;
        }
        
        if (count == 1)
        {
            // For single unit, spawn immediately
            SpawnSingleUnitImmediate(value);
        }
        else
        {
            // For multiple units, start coroutine
            StartCoroutine(SpawnMultipleUnits(value, count));
        }
    }

    // Spawn a single unit immediately (original functionality)
    private void SpawnSingleUnitImmediate(int value)
    {
        if (soldierPrefabByValue.TryGetValue(value, out GameObject prefab))
        {
            if (prefab != null)
            {
                Vector3 spawnPos = FindValidSpawnPosition();
                GameObject spawnedUnit = Instantiate(prefab, spawnPos, Quaternion.identity);
                
                // Assign perimeter avoider to spawned unit's UnitController
                AssignPerimeterAvoiderToUnit(spawnedUnit);
                
                RegisterSpawnPosition(spawnPos);
                
                Debug.Log($"Successfully spawned {prefab.name} at {spawnPos}");
            }
            else
            {
                Debug.LogError($"Prefab for value {value} is null!");
            }
        }
        else
        {
            Debug.LogWarning($"No soldier prefab found for value {value}");
            // Fall back to cheapest
            SpawnCheapestSoldier();
        }
    }

    // Coroutine to spawn multiple units with delay
    private System.Collections.IEnumerator SpawnMultipleUnits(int value, int count)
    {
        // Waits in half-second steps until the group before it has finished.
        while (isProcessingMultiSpawn)
        {
            Debug.Log("Already processing a multi-spawn. Queuing...");
            // Wait for current spawn to finish, then start this one
            yield return new WaitForSeconds(0.5f);
        }
        
        isProcessingMultiSpawn = true;
        // Clearing here drops units of an earlier group from tracking, so CleanupSpawnPositions
        // will then free their reserved positions.
        currentSpawnGroup.Clear();
        
        Debug.Log($"Starting multi-spawn of {count} units with value {value}");
        
        // Get the prefab once
        if (!soldierPrefabByValue.TryGetValue(value, out GameObject prefab) || prefab == null)
        {
            Debug.LogError($"Cannot spawn units: No prefab found for value {value}");
            // The flag must be reset before leaving, or later groups would always wait first.
            isProcessingMultiSpawn = false;
            yield break;
        }
        
        // Pre-calculate spawn positions
        List<Vector3> spawnPositions = CalculateGroupSpawnPositions(count);
        
        // Spawn each unit with delay
        for (int i = 0; i < Mathf.Min(count, spawnPositions.Count); i++)
        {
            Vector3 spawnPos = spawnPositions[i];
            
            // Spawn unit
            GameObject spawnedUnit = Instantiate(prefab, spawnPos, Quaternion.identity);
            
            // Assign perimeter avoider to spawned unit
            AssignPerimeterAvoiderToUnit(spawnedUnit);
            
            RegisterSpawnPosition(spawnPos);
            currentSpawnGroup.Add(spawnedUnit);
            
            Debug.Log($"Spawned unit {i+1}/{count} at {spawnPos}");
            
            // Wait before spawning next unit (except after last unit)
            if (i < count - 1)
            {
                yield return new WaitForSeconds(spawnDelayBetweenUnits);
            }
        }
        
        Debug.Log($"Completed multi-spawn of {currentSpawnGroup.Count} units");
        isProcessingMultiSpawn = false;
    }

    // Calculate all spawn positions for a group (more efficient)
    private List<Vector3> CalculateGroupSpawnPositions(int count)
    {
        List<Vector3> positions = new List<Vector3>();
        Vector3 center = (spawnPoint != null) ? spawnPoint.position : transform.position;
        
        if (count <= 1)
        {
            positions.Add(FindValidSpawnPosition());
            return positions;
        }
        
        // Use a circular formation for small groups, grid for large groups
        if (count <= 8)
        {
            // Circular formation around spawn point
            for (int i = 0; i < count; i++)
            {
                float angle = i * (360f / count) * Mathf.Deg2Rad;
                // Even-indexed units sit at half the spawn radius and odd ones at 0.8 of it, e.g.
                // radius 2 gives 1.0 and 1.6, staggering neighbours in the ring.
                float radius = spawnRadius * (0.5f + (i % 2) * 0.3f); // Alternate radii slightly
                Vector3 offset = new Vector3(Mathf.Cos(angle), Mathf.Sin(angle), 0f) * radius;
                Vector3 candidatePos = center + offset;
                
                // Check if position is valid, if not, find nearby valid position
                Vector3 validPos = FindValidPositionNear(candidatePos);
                positions.Add(validPos);
            }
        }
        else
        {
            // Grid formation for larger groups
            int gridSize = Mathf.CeilToInt(Mathf.Sqrt(count) * 0.5f); // Half of square root
            // Spreads count / gridSize angle steps over a full turn, e.g. count 16 with gridSize 2
            // gives 8 steps of 45 degrees, so every second unit repeats a direction at a different
            // distance.
            float angleStep = 360f / ((float)count / gridSize);
            float distanceStep = spawnRadius / gridSize;
            
            for (int i = 0; i < count; i++)
            {
                // With gridSize = ceil(sqrt(count) * 0.5), count 16 gives gridSize 2, so units
                // alternate between the center and distanceStep out; posInRing 0 always lands on
                // the center, and those spots get pushed apart by FindValidPositionNear.
                int posInRing = i % gridSize;
                
                float angle = i * angleStep * Mathf.Deg2Rad;
                float distance = posInRing * distanceStep;
                Vector3 offset = new Vector3(Mathf.Cos(angle), Mathf.Sin(angle), 0f) * distance;
                Vector3 candidatePos = center + offset;
                
                Vector3 validPos = FindValidPositionNear(candidatePos);
                positions.Add(validPos);
                // Reserved at once, so the next unit aimed at the same spot is moved off it.
                RegisterSpawnPosition(validPos);
            }
        }
        
        return positions;
    }

    // Original single spawn position finder
    private Vector3 FindValidSpawnPosition()
    {
        Vector3 spawnCenter = (spawnPoint != null) ? spawnPoint.position : transform.position;
        
        // Check if spawnCenter itself is valid
        if (IsPositionValid(spawnCenter))
        {
            return spawnCenter;
        }
        
        // Try random positions around spawn point
        for (int i = 0; i < 20; i++)
        {
            Vector2 randomOffset = Random.insideUnitCircle * spawnRadius;
            Vector3 candidatePos = spawnCenter + new Vector3(randomOffset.x, randomOffset.y, 0f);
            
            if (IsPositionValid(candidatePos))
            {
                return candidatePos;
            }
        }
        
        // If no position is found, try a grid pattern
        int gridSteps = 5;
        // Steps of 2 * spawnRadius / 5 across -5..5 cover a square twice the spawn radius on each
        // side, e.g. radius 2 gives 0.8 steps out to 4.
        float stepSize = spawnRadius * 2f / gridSteps;
        
        for (int x = -gridSteps; x <= gridSteps; x++)
        {
            for (int y = -gridSteps; y <= gridSteps; y++)
            {
                Vector3 candidatePos = spawnCenter + new Vector3(x * stepSize, y * stepSize, 0f);
                if (IsPositionValid(candidatePos))
                {
                    return candidatePos;
                }
            }
        }
        
        // Absolute fallback - use the original position
        Debug.LogWarning("Could not find valid spawn position, using center");
        // Returning the center here may place a unit closer than unitSpacing to an existing one.
        return spawnCenter;
    }
    
    // Find a valid position near a preferred position
    private Vector3 FindValidPositionNear(Vector3 preferredPosition)
    {
        if (IsPositionValid(preferredPosition))
        {
            return preferredPosition;
        }
        
        // Try positions around the preferred position
        int[] searchRadii = { 1, 2, 3 }; // How many unit-spacing steps to search
        
        foreach (int radius in searchRadii)
        {
            // Ring k checks 6k points at k * unitSpacing / 2, e.g. spacing 1 gives 6 points at
            // 0.5, 12 at 1.0 and 18 at 1.5.
            int positionsToCheck = radius * 6; // 6 positions per ring
            
            for (int i = 0; i < positionsToCheck; i++)
            {
                float angle = i * (360f / positionsToCheck) * Mathf.Deg2Rad;
                Vector3 offset = new Vector3(
                    Mathf.Cos(angle), 
                    Mathf.Sin(angle), 
                    0f
                ) * (radius * unitSpacing * 0.5f);
                
                Vector3 candidatePos = preferredPosition + offset;
                
                if (IsPositionValid(candidatePos))
                {
                    return candidatePos;
                }
            }
        }
        
        // Fallback to original method
        return FindValidSpawnPosition();
    }
    
    private bool IsPositionValid(Vector3 position)
    {
        foreach (Vector3 activePos in activeSpawnPositions)
        {
            // Strict less-than, so a point exactly unitSpacing away counts as free.
            if (Vector3.Distance(position, activePos) < unitSpacing)
            {
                return false;
            }
        }
        return true;
    }
    
    private void RegisterSpawnPosition(Vector3 position)
    {
        activeSpawnPositions.Add(position);
    }
    
    private void CleanupSpawnPositions()
    {
        List<Vector3> positionsToRemove = new List<Vector3>();
        
        foreach (Vector3 pos in activeSpawnPositions)
        {
            bool isStillActive = false;
            // A reserved position is kept only while a unit from the current group stands within
            // twice the spacing of it; positions from single spawns are never matched here, so
            // they are freed at the next cleanup.
            foreach (GameObject unit in currentSpawnGroup)
            {
                if (unit != null && Vector3.Distance(unit.transform.position, pos) < unitSpacing * 2f)
                {
                    isStillActive = true;
                    break;
                }
            }
            
            if (!isStillActive)
            {
                positionsToRemove.Add(pos);
            }
        }
        
        // Removal runs in a second pass because removing from activeSpawnPositions inside its own
        // foreach would throw.
        foreach (Vector3 pos in positionsToRemove)
        {
            activeSpawnPositions.Remove(pos);
        }
        
        // Remove null units from current group
        currentSpawnGroup.RemoveAll(unit => unit == null);
    }

    private void SpawnCheapestSoldier()
    {
        int cheapestValue = int.MaxValue;
        GameObject cheapestPrefab = null;
        
        // Find the prefab with the lowest value
        foreach (var pair in soldierPrefabByValue)
        {
            // Null prefabs are skipped so that a null entry at the lowest value does not hide a
            // valid, more costly one.
            if (pair.Key < cheapestValue && pair.Value != null)
            {
                cheapestValue = pair.Key;
                cheapestPrefab = pair.Value;
            }
        }
        
        if (cheapestPrefab != null)
        {
            Vector3 spawnPos = FindValidSpawnPosition();
            GameObject spawnedUnit = Instantiate(cheapestPrefab, spawnPos, Quaternion.identity);
            
            // Assign perimeter avoider to spawned unit
            AssignPerimeterAvoiderToUnit(spawnedUnit);
            
            RegisterSpawnPosition(spawnPos);
            Debug.Log($"Falling back to cheapest soldier: {cheapestPrefab.name} at {spawnPos}");
        }
        else
        {
            Debug.LogError("No soldier prefabs available at all!");
        }
    }
    
    // Helper method to assign perimeter avoider to spawned units
    private void AssignPerimeterAvoiderToUnit(GameObject unit)
    {
        if (perimeterAvoider == null)
        {
            Debug.LogWarning($"Cannot assign PerimeterAvoider to {unit.name} - no PerimeterAvoider assigned to spawner!");
            return;
        }
        
        UnitController unitController = unit.GetComponent<UnitController>();
        if (unitController != null)
        {
            // Units stay without obstacle avoidance when the spawner has no PerimeterAvoider;
            // spawning still goes ahead.
            unitController.specialObstacleToAvoid = perimeterAvoider;
        }
        else
        {
            Debug.LogWarning($"Spawned unit {unit.name} has no UnitController component!");
        }
    }

    // Optional: Visualize spawn radius in editor
    void OnDrawGizmosSelected()
    {
        if (spawnPoint != null)
        {
            Gizmos.color = new Color(0, 1, 0, 0.3f);
            Gizmos.DrawSphere(spawnPoint.position, spawnRadius);
            
            // Draw unit spacing circles
            Gizmos.color = new Color(0, 0, 1, 0.2f);
            Gizmos.DrawWireSphere(spawnPoint.position, unitSpacing * 0.5f);
            
            // Draw active spawn positions
            Gizmos.color = Color.red;
            foreach (Vector3 spawnPos in activeSpawnPositions)
            {
                Gizmos.DrawWireSphere(spawnPos, 0.2f);
            }
        }
        else if (Application.isPlaying)
        {
            // Fallback visualization
            Vector3 gizmoCenter = transform.position;
            Gizmos.color = new Color(0, 1, 0, 0.3f);
            Gizmos.DrawSphere(gizmoCenter, spawnRadius);
        }
    }
}

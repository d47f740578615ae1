/*
 * Builds the castle's health as a row of tile objects, each carrying a TileHealth, kept in a
 * static list shared by every instance. Start locates the HradBehaviors if unset, clears leftover
 * tiles, fills the row with randomly picked prefabs up to startingHealth and places a special
 * object just after the last tile. Damage is passed through the tiles from left to right; emptied
 * tiles are removed, the row is repacked from x = 0 and the special object follows. Tiles can be
 * added singly or in batches while limitTiles and maxTiles allow. OnTileDestroyed destroys the
 * hrad when called for a listed tile and no health remains.
 */
using System.Collections.Generic;
using UnityEngine;

public class HealthTileManager : MonoBehaviour
{
    /// <summary>
    /// Extra x distance between the slot after the last tile and the special object; also its x
    /// position when there are no tiles.
    /// </summary>
    public float specialObjectOffset = 0.5f;
    [Header("Hrad Reference")]
    public HradBehaviors hrad;

    [Header("Layout Settings")]
    public float tileSpacing = 0.5f;

    [Header("Health Tile Prefabs")]
    public List<GameObject> healthTilePrefabs;

    [Header("Starting Health")]
    public int startingHealth = 12;
    public int maxHealthPerTile = 2;

    [Header("Special Object")]
    public GameObject specialObject;

    [Header("Tile Limits")]
    public int maxTiles = 6;
    public bool limitTiles = true;

    [Header("Tile Container")]
    public Transform tileContainer;
    public Transform specialObjectContainer;

    /// <summary>
    /// Static, so every HealthTileManager shares this list and it outlives scene loads; order is
    /// left to right and damage hits index 0 first.
    /// </summary>
    public static List<GameObject> tiles = new List<GameObject>();
    /// <summary>
    /// Instance of specialObject currently placed after the row.
    /// </summary>
    private GameObject currentSpecialObject;
    
    private void Start()
    {
        // Sicherstellen, dass Hrad existiert
        if (hrad == null)
        {
            // Falls back to the first HradBehaviors found in the scene; if none exists, hrad stays
            // null.
            hrad = FindObjectOfType<HradBehaviors>();
            if (hrad == null)
            {
                Debug.LogWarning("HradBehaviors not found in scene.");
            }
        }
        
        // Und DANN die Health-Tiles initialisieren
        InitializeRandomHealthTilesFromPrefabs();
        PlaceSpecialObject();
    }

    /// <summary>
    /// Recomputed on each read by summing TileHealth.currentHealth over listed tiles, skipping
    /// destroyed ones; an empty row gives 0.
    /// </summary>
    public int CurrentHealth
    {
        get
        {
            int totalHealth = 0;
            foreach (GameObject tile in tiles)
            {
                if (tile != null)
                {
                    TileHealth tileHealth = tile.GetComponent<TileHealth>();
                    if (tileHealth != null)
                    {
                        totalHealth += tileHealth.currentHealth;
                    }
                }
            }
            return totalHealth;
        }
    }

    public int TileCount => tiles.Count;

    public bool IsAtMaxTiles => limitTiles && tiles.Count >= maxTiles;

    /// <summary>
    /// Example: maxTiles 6 with 4 tiles gives 2; more tiles than maxTiles gives 0, and with no
    /// limit the result is int.MaxValue.
    /// </summary>
    public int RemainingTileSlots => limitTiles ? Mathf.Max(0, maxTiles - tiles.Count) : int.MaxValue;

    private void InitializeRandomHealthTilesFromPrefabs()
    {
        foreach (GameObject tile in new List<GameObject>(tiles))
        {
            // Tiles left from an earlier level are only destroyed; OnTileDestroyed would find no
            // health left and destroy the new castle.
            if (tile != null)
                Destroy(tile);
        }
        tiles.Clear();

        // A leftover special object is removed here; Start places a fresh one right after.
        if (currentSpecialObject != null)
        {
            Destroy(currentSpecialObject);
            currentSpecialObject = null;
        }

        CreateRandomTilesFromPrefabs();
        RecalculatePositionsWithGapClosing();
    }

    private void CreateRandomTilesFromPrefabs()
    {
        if (healthTilePrefabs.Count == 0)
        {
            Debug.LogError("No health tile prefabs assigned!");
            return;
        }

        int remainingHealth = startingHealth;
        List<GameObject> createdTiles = new List<GameObject>();

        // Stops when the health target is reached, when the tile cap is reached, or when no prefab
        // fits the remaining health.
        while (remainingHealth > 0 && (!limitTiles || createdTiles.Count < maxTiles))
        {
            // Only prefabs whose health does not exceed what is still missing are eligible, so the
            // row does not overshoot startingHealth. Example: startingHealth 12 with prefabs of 2
            // and 3 health; if 1 is left, neither fits and the row ends at 11 with a warning.
            List<GameObject> affordablePrefabs = GetAffordablePrefabs(remainingHealth);
            
            if (affordablePrefabs.Count == 0)
            {
                Debug.LogWarning($"Cannot create exact {startingHealth} health with available prefabs.");
                Debug.LogWarning($"Created {startingHealth - remainingHealth} health out of {startingHealth} requested.");
                break;
            }
            
            // Uniform random pick among the eligible prefabs.
            GameObject selectedPrefab = affordablePrefabs[Random.Range(0, affordablePrefabs.Count)];
            
            GameObject newTile = Instantiate(selectedPrefab, tileContainer);
            TileHealth tileHealth = newTile.GetComponent<TileHealth>();
            
            if (tileHealth != null)
            {
                // The health is read from the new instance and subtracted from what is still
                // missing.
                int prefabHealth = tileHealth.currentHealth;
                createdTiles.Add(newTile);
                remainingHealth -= prefabHealth;
            }
            else
            {
                Debug.LogWarning($"Prefab {selectedPrefab.name} has no TileHealth component!");
                Destroy(newTile);
            }
        }

        // Tiles join the shared list only after the loop finishes.
        tiles.AddRange(createdTiles);
    }

    private List<GameObject> GetAffordablePrefabs(int remainingHealth)
    {
        List<GameObject> affordable = new List<GameObject>();
        
        foreach (GameObject prefab in healthTilePrefabs)
        {
            TileHealth tileHealth = prefab.GetComponent<TileHealth>();
            if (tileHealth != null && tileHealth.currentHealth <= remainingHealth)
            {
                affordable.Add(prefab);
            }
        }
        
        return affordable;
    }

    private void PlaceSpecialObject()
    {
        if (specialObject == null)
        {
            Debug.LogWarning("No special object assigned!");
            return;
        }

        if (currentSpecialObject != null)
        {
            Destroy(currentSpecialObject);
        }

        // Falls back to tileContainer when no separate container is set.
        Transform parent = specialObjectContainer != null ?
            specialObjectContainer : tileContainer;

        currentSpecialObject = Instantiate(specialObject, parent);
        UpdateSpecialObjectPosition();
    }

    private void UpdateSpecialObjectPosition()
    {
        if (currentSpecialObject == null) return;

        float xPosition = 0f;

        if (tiles.Count > 0)
        {
            // The special object sits one tileSpacing plus specialObjectOffset right of the last
            // tile. Example: spacing 0.5, offset 0.5 and tiles at 0, 0.5 and 1.0 place it at 2.0;
            // with no tiles it sits at 0.5.
            GameObject lastTile = tiles[tiles.Count - 1];
            // If the last entry is a destroyed object, x stays 0.
            if (lastTile != null)
            {
                xPosition = lastTile.transform.localPosition.x + tileSpacing + specialObjectOffset;
            }
        }
        else
        {
            xPosition = specialObjectOffset;
        }

        Vector3 newPosition = new Vector3(xPosition, 0, 0);
        currentSpecialObject.transform.localPosition = newPosition;

        // Button nachziehen:
        RewardObject reward = currentSpecialObject.GetComponent<RewardObject>();
        if (reward != null)
        {
            reward.UpdateButtonPosition(newPosition);
        }
    }

    public int ApplyDamageToTiles(int dmg)
    {
        int remainingDamage = dmg;
        // Iterates a copy because emptied tiles are removed from tiles during the loop.
        List<GameObject> tilesCopy = new List<GameObject>(tiles);

        // Damage goes to tiles from left to right and stops once none is left.
        for (int i = 0; i < tilesCopy.Count && remainingDamage > 0; i++)
        {
            GameObject tile = tilesCopy[i];
            if (tile == null) continue;

            TileHealth tileHealth = tile.GetComponent<TileHealth>();
            if (tileHealth == null) continue;

            // Whatever TileHealth.ApplyDamage returns becomes the damage carried to the next tile,
            // and after the loop it is returned to the caller.
            remainingDamage = tileHealth.ApplyDamage(remainingDamage);

            // A tile at zero or below is removed from the list, handed to OnTileDestroyed and its
            // object destroyed at the end of the frame.
            if (tileHealth.currentHealth <= 0)
            {
                tiles.Remove(tile);
                OnTileDestroyed(tile);
                Destroy(tile);
            }
        }

        // The row is then packed again and the special object moved behind the new last tile.
        CleanupDestroyedTiles();
        RecalculatePositionsWithGapClosing();
        UpdateSpecialObjectPosition();

        Debug.Log($"Damage {dmg}: {CurrentHealth} HP remaining, {TileCount} tiles");
        return remainingDamage;
    }

    public bool AddHealthTileFromPrefab(GameObject healthPrefab)
    {
        if (healthPrefab == null) return false;

        // Refused with false when the cap is reached.
        if (limitTiles && tiles.Count >= maxTiles)
        {
            Debug.LogWarning($"Cannot add health tile: Maximum tiles ({maxTiles}) reached!");
            return false;
        }

        CleanupDestroyedTiles();

        // The instance is kept only if it has a TileHealth, otherwise it is destroyed and false
        // returned; a kept tile is appended, so it becomes the rightmost tile.
        GameObject newTileObj = Instantiate(healthPrefab, tileContainer);
        TileHealth tileHealth = newTileObj.GetComponent<TileHealth>();

        if (tileHealth != null)
        {
            tiles.Add(newTileObj);
            RecalculatePositionsWithGapClosing();
            UpdateSpecialObjectPosition();
            Debug.Log($"Added health tile with {tileHealth.currentHealth} HP. Tiles: {tiles.Count}/{maxTiles}");
            return true;
        }
        else
        {
            Debug.LogWarning("Health prefab has no TileHealth component!");
            Destroy(newTileObj);
            return false;
        }
    }

    public bool AddRandomTile()
    {
        if (healthTilePrefabs.Count == 0) return false;

        if (limitTiles && tiles.Count >= maxTiles)
        {
            Debug.LogWarning($"Cannot add random tile: Maximum tiles ({maxTiles}) reached!");
            return false;
        }

        CleanupDestroyedTiles();

        // Any prefab may be picked, regardless of its health.
        GameObject randomPrefab = healthTilePrefabs[Random.Range(0, healthTilePrefabs.Count)];
        GameObject newTileObj = Instantiate(randomPrefab, tileContainer);
        TileHealth tileHealth = newTileObj.GetComponent<TileHealth>();

        if (tileHealth != null)
        {
            tiles.Add(newTileObj);
            RecalculatePositionsWithGapClosing();
            UpdateSpecialObjectPosition();
            Debug.Log($"Added random tile with {tileHealth.currentHealth} HP. Tiles: {tiles.Count}/{maxTiles}");
            return true;
        }
        else
        {
            Debug.LogWarning("Random prefab has no TileHealth component!");
            Destroy(newTileObj);
            return false;
        }
    }

    /// <summary>
    /// Returns how many tiles were actually added. Example: with 4 of 6 tiles and count 3, two
    /// tiles are added before the cap stops the loop, so 2 is returned.
    /// </summary>
    public int AddTiles(int count)
    {
        CleanupDestroyedTiles();
        
        int tilesAdded = 0;
        for (int i = 0; i < count; i++)
        {
            if (limitTiles && tiles.Count >= maxTiles)
            {
                Debug.LogWarning($"Stopped adding tiles: Maximum ({maxTiles}) reached!");
                break;
            }
            
            // A failed add, such as a prefab without TileHealth, still uses up one of the count
            // attempts.
            if (AddRandomTile())
                tilesAdded++;
        }
        return tilesAdded;
    }

    public void OnTileDestroyed(GameObject destroyedTile)
    {
        // Acts only on a tile still in the list; for a tile no longer listed the call does
        // nothing.
        if (tiles.Contains(destroyedTile))
        {
            tiles.Remove(destroyedTile);
            RecalculatePositionsWithGapClosing();
            UpdateSpecialObjectPosition();
            
            Debug.Log($"Tile destroyed. Remaining: {TileCount}/{maxTiles} tiles");
            
            // Once the summed health of the remaining tiles is zero or below, the hrad is
            // destroyed.
            if (CurrentHealth <= 0)
            {
                Debug.Log("All health destroyed! Destroying Hrad...");
                hrad.DestroyHrad();
            }
        }
    }

    public void RecalculatePositionsWithGapClosing()
    {
        CleanupDestroyedTiles();

        // Tiles are packed from x = 0 in list order, so gaps left by destroyed tiles close.
        // Example: spacing 0.5 and three tiles give 0, 0.5 and 1.0.
        float currentX = 0f;
        
        for (int i = 0; i < tiles.Count; i++)
        {
            if (tiles[i] != null)
            {
                tiles[i].transform.localPosition = new Vector3(currentX, 0, 0);
                currentX += tileSpacing;
            }
        }
    }

    public void ForceUpdateSpecialObject()
    {
        UpdateSpecialObjectPosition();
    }

    public void ReplaceSpecialObject(GameObject newSpecialObject)
    {
        // A null replacement is ignored and the current object kept.
        if (newSpecialObject == null) return;

        specialObject = newSpecialObject;
        PlaceSpecialObject();
    }

    public GameObject GetCurrentSpecialObject()
    {
        return currentSpecialObject;
    }

    public bool HasSpecialObject()
    {
        return currentSpecialObject != null;
    }

    private void CleanupDestroyedTiles()
    {
        // Walks backwards so RemoveAt does not skip the next entry; == null is also true for tiles
        // Unity has destroyed.
        for (int i = tiles.Count - 1; i >= 0; i--)
        {
            if (tiles[i] == null)
            {
                tiles.RemoveAt(i);
            }
        }
    }

    public bool CanAddMoreTiles(int amountToAdd = 1)
    {
        if (!limitTiles) return true;
        // Example: 5 tiles, maxTiles 6 and amountToAdd 2 give 7 > 6, so false.
        return (tiles.Count + amountToAdd) <= maxTiles;
    }

    public string GetTileCountInfo()
    {
        if (limitTiles)
        {
            return $"{tiles.Count}/{maxTiles} Tiles";
        }
        return $"{tiles.Count} Tiles (No Limit)";
    }
}

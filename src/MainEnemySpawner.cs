/*
 * Spawns enemy waves at a waypoint, picking random prefabs from the fast and slow pools and
 * pointing each enemy at the castle.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class MainEnemySpawner : MonoBehaviour
{
    /*Amount from the centre from where the enemies will be spawned*/
    public float spawnDistance = 2f;

    public PathFollower castle;

    public List<GameObject> fastEnemyPrefabs;
    public List<GameObject> slowEnemyPrefabs;

    /// <summary>
    /// Fast enemies are spawned before slow ones; the returned lists are not kept.
    /// </summary>
    public void Spawn(WayPoint wayPoint)
    {
        SpawnType(fastEnemyPrefabs, wayPoint.numFastEnemies, wayPoint.transform.position);
        SpawnType(slowEnemyPrefabs, wayPoint.numSlowEnemies, wayPoint.transform.position);
    }

    public List<GameObject> SpawnType(List<GameObject> prefabPool, int num, Vector3 pos)
    {
        List<GameObject> enemies = new List<GameObject>();
        for (int i = 0; i < num; i++)
        {
            // insideUnitCircle is 2D, so z is 0; scaled by spawnDistance, e.g. 2, enemies land
            // within 2 units of pos.
            Vector3 spawnOffset = UnityEngine.Random.insideUnitCircle;
            // The upper bound is exclusive, so any index is valid; the pool must be non-empty when
            // num is positive.
            int prefabIndex = UnityEngine.Random.Range(0, prefabPool.Count);
            GameObject enemy = Instantiate(prefabPool[prefabIndex], pos + spawnOffset * spawnDistance, Quaternion.identity);
            enemies.Add(enemy);
            EnemyBehavior enemyBehaviour = enemy.GetComponent<EnemyBehavior>();
            if (enemyBehaviour != null)
            {
                enemyBehaviour.target = castle.transform;
            }
            else
            {
                Debug.LogError("Spawned enemy doesn't have enemy behaviour!");
            }
        }
        return enemies;
    }
}

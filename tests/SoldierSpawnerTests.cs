/*
 * Checks SoldierSpawner placement right after the level starts, without dealing the hand. Units
 * are told apart by their clone names, and the Skip calls drop soldiers spawned by earlier steps
 * so each array holds only the latest batch.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class SoldierSpawnerTests
{
    [Fact]
    public void SoldiersOfTheAskedValueOrTheCheapestAppearSpacedNearTheSpawnPoint()
    {
        Play.Level();
        Play.Run(0.1f);
        SoldierSpawner spawner = Play.Find<SoldierSpawner>();

        spawner.SpawnByValue(3);
        spawner.SpawnByValue(7);
        UnitController knight = Play.Named("Knight(Clone)").GetComponent<UnitController>();
        UnitController cheapest = Play.Named("Soldier(Clone)").GetComponent<UnitController>();
        Assert.Same(PerimeterAvoider.script, knight.specialObstacleToAvoid);
        Assert.Same(PerimeterAvoider.script, cheapest.specialObstacleToAvoid);
        Assert.True(Vector3.Distance(knight.transform.position, spawner.spawnPoint.position) <= spawner.spawnRadius);
        // The test expects one Knight and one Soldier clone, both avoiding the same
        // PerimeterAvoider, with the knight inside spawnRadius and at least unitSpacing from the
        // soldier.
        Assert.True(Vector3.Distance(knight.transform.position, cheapest.transform.position) >= spawner.unitSpacing);

        spawner.SpawnMultipleByValue(2, 4);
        Play.Run(1f);
        Vector3[] ring = Object.FindObjectsOfType<UnitController>().Where(u => u.name == "Soldier(Clone)").Skip(1).Select(u => u.transform.position).ToArray();
        Assert.Equal(4, ring.Length);
        Assert.All(ring, p => Assert.InRange(Vector3.Distance(p, spawner.spawnPoint.position), 0.4f, spawner.spawnRadius * 2f));
        // Count includes each point against itself at distance 0, so a count of 1 means no other
        // unit of the batch is within unitSpacing.
        Assert.All(ring, p => Assert.Equal(1, ring.Count(q => Vector3.Distance(p, q) < spawner.unitSpacing)));

        spawner.SpawnMultipleByValue(2, 9);
        Play.Run(1.5f);
        Vector3[] grid = Object.FindObjectsOfType<UnitController>().Where(u => u.name == "Soldier(Clone)").Skip(5).Select(u => u.transform.position).ToArray();
        Assert.Equal(9, grid.Length);
        Assert.All(grid, p => Assert.Equal(1, grid.Count(q => Vector3.Distance(p, q) < spawner.unitSpacing)));
    }
}

/*
 * Covers the enemies: a wave spawns when the castle reaches a waypoint, enemies chase and hit the
 * castle, an enemy prefers a nearby soldier and waits out its attack cooldown, a dead enemy pays
 * its sacrifice value once, and enough enemies destroy the castle so the level reloads.
 * SpawnNextToCastle gives the later tests a fixed layout: the castle stopped and one fast enemy
 * spawned 0.7 to its right.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class EnemyTests
{
    [Fact]
    public void CastleEnteringAWaypointSpawnsItsWaveAroundItAimedAtTheCastle()
    {
        Play.Level();
        WayPoint first = Play.Find<PathFollower>().GetWayPoints()[0];
        // No enemy exists at 3 s and the wave exists by 4.5 s, so the castle reaches the first
        // waypoint between those times.
        Play.Run(3f);
        Assert.Empty(Object.FindObjectsOfType<EnemyBehavior>());

        Play.Run(1.5f);
        EnemyBehavior[] enemies = Object.FindObjectsOfType<EnemyBehavior>();
        Assert.Equal(first.numFastEnemies + first.numSlowEnemies, enemies.Length);
        Assert.All(enemies, e => Assert.Same(Play.Find<PathFollower>().transform, e.target));
        // 2.5 is how far from the waypoint a spawned enemy may stand.
        Assert.All(enemies, e => Assert.True(Vector3.Distance(e.transform.position, first.transform.position) < 2.5f));
    }

    [Fact]
    public void EnemiesChaseTheCastleAndHitItWhileTouching()
    {
        Play.Level();
        Play.Run(4.5f);
        EnemyBehavior enemy = Play.Find<EnemyBehavior>();
        Transform castle = Play.Find<PathFollower>().transform;
        Vector3 start = enemy.transform.position;

        Play.Run(4f);
        Assert.True(Vector3.Distance(enemy.transform.position, start) > 3f);
        Assert.True(Vector3.Distance(enemy.transform.position, castle.position) < 1f);
        // The castle starts at 12, so anything lower means at least one hit landed.
        Assert.True(Play.Find<HradBehaviors>().Health < 12);
        Assert.Contains("FastEnemy(Clone) attacked castle for 1 damage!", Play.Log.ToString());
    }

    private static EnemyBehavior SpawnNextToCastle()
    {
        Play.Level();
        Play.Run(0.1f);
        Play.Find<PathFollower>().SetMoving(false);
        MainEnemySpawner spawner = Play.Find<MainEnemySpawner>();
        // With spawnDistance at 0, the tests expect the enemy at exactly the point given.
        spawner.spawnDistance = 0f;
        Vector3 castle = Play.Find<PathFollower>().transform.position;
        return spawner.SpawnType(spawner.fastEnemyPrefabs, 1, castle + new Vector3(0.7f, 0f, 0f))[0].GetComponent<EnemyBehavior>();
    }

    [Fact]
    public void EnemyTakesASoldierInRangeOverTheCastleAndHitsItOncePerCooldown()
    {
        EnemyBehavior enemy = SpawnNextToCastle();
        HealthSystem soldier = Play.Named("Soldier1").GetComponent<HealthSystem>();
        // The soldier stands 0.8 past the enemy, on the side away from the castle.
        soldier.transform.position = enemy.transform.position + new Vector3(0.8f, 0f, 0f);

        Play.Run(0.2f);
        Assert.Equal(25f, soldier.currentHealth);
        Play.Run(2.5f);
        Assert.Equal(25f, soldier.currentHealth);
        Play.Run(0.5f);
        // No damage by 0.2 s or by 2.7 s, then 5 damage (25 to 20) by 3.2 s, while the castle
        // keeps its 12, so the enemy chose the soldier.
        Assert.Equal(20f, soldier.currentHealth);
        Assert.Equal(12, Play.Find<HradBehaviors>().Health);
    }

    [Fact]
    public void DeadEnemyGivesItsSacrificeValueOnce()
    {
        EnemyBehavior enemy = SpawnNextToCastle();
        Play.Run(0.1f);
        HealthSystem health = enemy.GetComponent<HealthSystem>();

        health.TakeDamage(100f);
        // The second hit on an already dead enemy must not pay out again.
        health.TakeDamage(100f);
        Play.Run(0.1f);
        Assert.True(enemy == null);
        // The value is read through the reference after the object has been destroyed.
        Assert.Equal(enemy.sacrificeValue, SacrificeManager.Instance.GetCurrentValue());
    }

    [Fact]
    public void EnemiesBringingTheCastleToZeroDestroyItAndWhatDiesWithItAndTheLevelReloads()
    {
        EnemyBehavior first = SpawnNextToCastle();
        MainEnemySpawner spawner = Play.Find<MainEnemySpawner>();
        HradBehaviors castle = Play.Find<HradBehaviors>();
        spawner.spawnDistance = 0.3f;
        List<GameObject> enemies = spawner.SpawnType(spawner.fastEnemyPrefabs, 5, castle.transform.position);

        // Runs at most 12 seconds of 60 Hz frames and stops early once the castle is destroyed.
        for (int i = 0; i < 60 * 12 && castle != null; i++)
        {
            Engine.Frame();
        }
        Assert.True(castle == null);
        Assert.True(first == null);
        Assert.All(enemies, e => Assert.True(e == null));
        Assert.Contains("Hrad destroyed! Health was: 0", Play.Log.ToString());
        Play.Run(0.1f);
        // After one more short run, the reloaded level's castle is back at 12.
        Assert.Equal(12, Play.Find<HradBehaviors>().Health);
    }
}

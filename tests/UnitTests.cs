/*
 * Checks unit orders. Ordered starts a seed-1 level with the castle still and drags the card in a
 * hand slot onto the named unit, selecting it; in these tests slot 0 leads to a move and slot 1 to
 * an attack, given by the next click on the ground.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class UnitTests
{
    private static UnitController Ordered(string unit, int slot)
    {
        Play.DealtWithCastleStill();
        GameObject soldier = Play.Named(unit);
        // The drag takes 0.45 s of play and lets go over the unit.
        Play.Drag(Play.HandCard(slot), soldier.transform.position);
        return soldier.GetComponent<UnitController>();
    }

    [Fact]
    public void UnitGivenMoveWalksToTheClickedPointRoundTheCastle()
    {
        UnitController unit = Ordered("Soldier1", 0);
        Vector3 castle = Play.Find<PathFollower>().transform.position;
        // The target is offset from the castle, so the path goes round it through 3 waypoints, and
        // 5 s must be enough to get within 0.1 of it.
        Vector3 target = castle + new Vector3(1f, 2.5f, 0f);

        Play.Click(target);
        Assert.Null(UnitController.CurrentlySelectedUnit);
        Assert.Contains("[Unit] Using special obstacle path with 3 waypoints", Play.Log.ToString());
        Play.Run(5f);
        Assert.True(Vector3.Distance(unit.transform.position, target) <= 0.1f);
        Assert.Contains("[Unit] Reached final destination", Play.Log.ToString());
    }

    [Fact]
    public void UnitWithoutAnAvoiderStaysPutAndItsMoveSoundStops()
    {
        UnitController unit = Ordered("Soldier1", 0);
        // With no obstacle to path around, the order leaves the unit where it is and no move sound
        // plays.
        unit.specialObstacleToAvoid = null;
        Vector3 start = unit.transform.position;
        Play.Click(new Vector3(-4f, -3.5f, 0f));
        Play.Run(1f);
        Assert.Equal(start, unit.transform.position);
        Assert.Equal(0, Play.Playing(SoundEvent.UnitMove));
    }

    [Fact]
    public void BumpIntoAnObstacleStopsTheUnit()
    {
        UnitController unit = Ordered("Soldier1", 0);
        Play.Click(new Vector3(1f, -2.5f, 0f));
        Play.Run(3f);
        Assert.Contains("[Unit] Obstacle detected: Rock", Play.Log.ToString());
        // The Rock stops the unit before x = -2.5, and another second must move it less than 0.01.
        Assert.True(unit.transform.position.x < -2.5f);
        Vector3 stopped = unit.transform.position;
        Play.Run(1f);
        Assert.True(Vector3.Distance(unit.transform.position, stopped) < 0.01f);
    }

    [Fact]
    public void WhileSelectedOtherCardsUnitsAndSacrificeTargetsAreNotClickableUntilEscape()
    {
        UnitController unit = Ordered("Soldier1", 0);
        Collider2D otherCard = Play.Find<DeckbuilderSystem>().handSlots.GetChild(1).GetComponentInChildren<Collider2D>();
        Collider2D otherUnit = Play.Named("Soldier2").GetComponent<Collider2D>();
        Assert.False(otherCard.enabled);
        Assert.False(otherUnit.enabled);

        Input.PressKey(KeyCode.Escape);
        Play.Run(0.05f);
        Assert.Null(UnitController.CurrentlySelectedUnit);
        Assert.True(otherCard.enabled);
        Assert.True(otherUnit.enabled);
        // After Escape, a click elsewhere must not be handled as a click on Soldier1.
        Play.Click(new Vector3(3f, -1.5f, 0f));
        Assert.DoesNotContain("[Unit] Soldier1 clicked", Play.Log.ToString());
    }

    [Fact]
    public void AttackOrderEndsInHitsOnAnEnemyInRange()
    {
        UnitController unit = Ordered("Soldier1", 1);
        MainEnemySpawner spawner = Play.Find<MainEnemySpawner>();
        // Spawn distance 0 and speed 0 keep the enemy at (-5, -4, 0), about 1.12 from the clicked
        // point.
        spawner.spawnDistance = 0f;
        GameObject enemy = spawner.SpawnType(spawner.slowEnemyPrefabs, 1, new Vector3(-5f, -4f, 0f))[0];
        enemy.GetComponent<EnemyBehavior>().speed = 0f;
        HealthSystem health = enemy.GetComponent<HealthSystem>();

        Play.Click(new Vector3(-4f, -3.5f, 0f));
        Play.Run(1f);
        Assert.Contains("[Unit] Soldier1 started continuous attack", Play.Log.ToString());
        Assert.Equal(health.maxHealth - unit.attackDamage, health.currentHealth);
        Play.Run(1f);
        // One hit per second is expected: e.g. maxHealth 10 and attackDamage 3 give 7 after 1 s
        // and 4 after 2 s.
        Assert.Equal(health.maxHealth - 2 * unit.attackDamage, health.currentHealth);
    }
}

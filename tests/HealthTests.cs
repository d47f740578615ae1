/*
 * Checks damage and its display: a unit flashes, plays a sound and dies, the health bar's width
 * follows health, and the castle's row of tiles (loaded here with Play.Level(3)) adds up to its
 * health, passes leftover damage on and closes up. A castle at zero takes what dies with it before
 * the level reloads. Row reads HealthTileManager.tiles in list order.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class HealthTests
{
    [Fact]
    public void DamageFlashesRedAndSoundsAndAtZeroTheOwnerDies()
    {
        Play.Level();
        Play.Run(0.5f);
        GameObject soldier = Play.Named("Soldier1");
        HealthSystem health = soldier.GetComponent<HealthSystem>();
        bool died = false;
        health.OnDeath += () => died = true;

        health.TakeDamage(10f);
        Assert.Equal(20f, health.currentHealth);
        // Right after the hit the sprite is pure red (green 0); half a second later green is back
        // to 1, so the flash ends within that time.
        Assert.Equal(1f, soldier.GetComponent<SpriteRenderer>().color.r);
        Assert.Equal(0f, soldier.GetComponent<SpriteRenderer>().color.g);
        Assert.Equal(1, Play.Playing(SoundEvent.TakeDamage));
        Play.Run(0.5f);
        Assert.Equal(1f, soldier.GetComponent<SpriteRenderer>().color.g);

        health.TakeDamage(25f);
        // OnDeath has already fired inside TakeDamage, while the object is gone only after the
        // next short run.
        Assert.True(died);
        Assert.Equal(1, Play.Playing(SoundEvent.UnitDie));
        Play.Run(0.05f);
        Assert.True(soldier == null);
    }

    [Fact]
    public void HealthBarWidthFollowsHealthOverMax()
    {
        Play.Level();
        HealthBarUI bar = Play.Find<HealthBarUI>();
        bar.SetMaxHealth(12f);
        bar.SetHealth(6f);
        // Half of the maximum gives a fill width of half of bar.Width, checked to 4 places.
        Assert.Equal(bar.Width / 2f, ((RectTransform)bar.transform.GetChild(0)).sizeDelta.x, 4);
    }

    private static List<TileHealth> Row()
    {
        return HealthTileManager.tiles.Select(t => t.GetComponent<TileHealth>()).ToList();
    }

    [Fact]
    public void RandomTilesAddUpToTheStartingHealthOrStopAtTheCap()
    {
        Play.Level(3);
        Play.Run(0.1f);
        HealthTileManager manager = Play.Find<HealthTileManager>();
        Assert.Equal(12, Row().Sum(t => t.currentHealth));
        Assert.InRange(manager.TileCount, 3, 6);
        // Tiles sit 0.5 apart from x = 0, and the special object one step past the last: with 4
        // tiles it is at 4 * 0.5 + 0.5 = 2.5.
        Assert.Equal(Enumerable.Range(0, manager.TileCount).Select(i => i * 0.5f), Row().Select(t => t.transform.localPosition.x));
        Assert.Equal(manager.TileCount * 0.5f + 0.5f, manager.GetCurrentSpecialObject().transform.localPosition.x, 4);

        Play.Level(3);
        manager = Play.Find<HealthTileManager>();
        // maxTiles is set before any frame runs so that the cap is in place when tiles are made;
        // with only 2 tiles the total falls short of 12.
        manager.maxTiles = 2;
        Play.Run(0.1f);
        Assert.Equal(2, manager.TileCount);
        Assert.True(manager.CurrentHealth < 12);
        Assert.Equal(Row().Sum(t => t.currentHealth), manager.CurrentHealth);
    }

    [Fact]
    public void DamageCarriesFromTileToTileAndTheRowClosesUp()
    {
        Play.Level(3);
        Play.Run(0.1f);
        HradBehaviors castle = Play.Find<HradBehaviors>();
        List<TileHealth> row = Row();
        int first = row[0].currentHealth;

        // Damage of first + 1 empties tile 0 and carries 1 into tile 1; if first is 3, tile 1 ends
        // one below its maximum and the castle at 12 - 4 = 8.
        castle.TakeDamage(first + 1);
        Play.Run(0.1f);
        Assert.True(row[0] == null);
        Assert.Equal(row[1].maxHealthPerTile - 1, row[1].currentHealth);
        Assert.Equal(11 - first, castle.Health);
        Assert.Equal(row.Count - 1, HealthTileManager.tiles.Count);
        // The surviving tiles shift left to fill the gap, starting again at x = 0.
        Assert.Equal(Enumerable.Range(0, row.Count - 1).Select(i => i * 0.5f), Row().Select(t => t.transform.localPosition.x));
    }

    [Fact]
    public void CastleAtZeroIsDestroyedWithTheObjectsThatDieWithItAndTheLevelReloads()
    {
        Play.Level();
        Play.Run(0.1f);
        HradBehaviors castle = Play.Find<HradBehaviors>();
        Play.Find<MainEnemySpawner>().Spawn(Play.Find<WayPoint>());
        Play.Run(0.1f);
        EnemyBehavior enemy = Play.Find<EnemyBehavior>();

        castle.TakeDamage(12);
        // The log line appears during TakeDamage itself, but the castle and the enemy are gone
        // only after one 60 Hz frame.
        Assert.Contains("Hrad destroyed!", Play.Log.ToString());
        Play.Run(1f / 60f);
        Assert.True(castle == null);
        Assert.True(enemy == null);
        HradBehaviors again = Play.Find<HradBehaviors>();
        Assert.NotNull(again);
        Play.Run(0.1f);
        // Find returns the reloaded castle at once, but its Health reads 12 only after another
        // run.
        Assert.Equal(12, again.Health);
    }
}

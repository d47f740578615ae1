/*
 * Checks how rewards react to points, hover and clicks. Each test starts a fresh seed-1 level with
 * the hand dealt and the castle still, adds points straight through SacrificeManager.Instance,
 * then clicks world points and reads back the points, the captured console log and scene objects.
 * Each Play.Click also advances the level 0.2 s.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class RewardTests
{
    [Fact]
    public void RewardsPulseOnPointsTurnOnHoverAndAClickBuysWithWhatThePointsAfford()
    {
        Play.DealtWithCastleStill();
        Transform reward = Play.Named("CardReward").transform;
        DeckbuilderSystem deck = Play.Find<DeckbuilderSystem>();
        SacrificeManager.Instance.AddSacrificeValue(3);
        // Only 0.1 s after the points arrive, the scale must already be past 1.01.
        Play.Run(0.1f);
        Assert.True(reward.localScale.x > 1.01f);

        Play.Run(0.5f);
        Play.Mouse(reward.position);
        // The hover pose is checked to three decimals after just 0.05 s, so it is expected at once
        // rather than eased in.
        Play.Run(0.05f);
        Assert.Equal(1.1f, reward.localScale.x, 3);
        Assert.Equal(5f, reward.localEulerAngles.z, 3);

        Play.Click(reward.position);
        Assert.Contains("Purchasing Card from CardReward", Play.Log.ToString());
        Assert.Equal(0, Play.Points());
        Play.Run(3f);
        Assert.InRange(deck.handSlots.childCount, 4, 6);
    }

    [Fact]
    public void UnaffordableRewardBuzzesAndSpendsNothing()
    {
        Play.DealtWithCastleStill();
        SacrificeManager.Instance.AddSacrificeValue(1);
        Transform castle = Play.Find<PathFollower>().transform;

        Play.Click(castle.position);
        // Clicking the castle hits the Hrad reward, which must refuse with 1 point, play one
        // denial sound and keep the point.
        Assert.Contains("Not enough points for Hrad, buzzing", Play.Log.ToString());
        Assert.Equal(1, Play.Playing(SoundEvent.ReawardDenied));
        Assert.Equal(1, Play.Points());
        Assert.DoesNotContain("Chose soldier", Play.Log.ToString());
    }

    [Fact]
    public void SoldierRewardSpendsOnlyWhatWholeSoldiersTake()
    {
        Play.DealtWithCastleStill();
        SacrificeManager.Instance.AddSacrificeValue(5);

        Play.Click(Play.Find<PathFollower>().transform.position);
        // Spent points are the summed sacrificeValue of the spawned clones; e.g. clones worth 4 in
        // total must leave 5 - 4 = 1.
        int spent = Object.FindObjectsOfType<UnitController>().Where(u => u.name.EndsWith("(Clone)")).Sum(u => u.GetComponent<SacrificeTarget>().sacrificeValue);
        Assert.True(spent > 0);
        Assert.Equal(5 - spent, Play.Points());
        Assert.True(Play.Points() < 2);
    }

    [Fact]
    public void HealthRewardStopsAtTheTileCapAndSpendsOnlyWhatItPlaced()
    {
        Play.DealtWithCastleStill();
        HealthTileManager manager = Play.Find<HealthTileManager>();
        int before = manager.CurrentHealth;
        Assert.True(manager.TileCount < manager.maxTiles);
        SacrificeManager.Instance.AddSacrificeValue(12);
        Play.Run(0.6f);

        Play.Click(manager.GetCurrentSpecialObject().transform.position);
        Assert.Equal(manager.maxTiles, manager.TileCount);
        // Points spent must equal health gained; e.g. health rising from 10 to 14 leaves 12 - 4 =
        // 8, and a nonzero remainder shows the tile cap, not the points, ended the buying.
        Assert.Equal(12 - (manager.CurrentHealth - before), Play.Points());
        Assert.True(Play.Points() > 0);
    }

    [Fact]
    public void PressingTheMouseOnAButtonRaisesItsOnClick()
    {
        Play.DealtWithCastleStill();
        Play.Click(Play.Named("DrawButton").transform.position);
        Play.Run(1f);
        Assert.Equal(4, Play.Find<DeckbuilderSystem>().handSlots.childCount);
    }
}

/*
 * Runs the level as a whole: after two seconds the singletons exist, the tiles hold 12 health, the
 * castle has moved right and nothing logged ERROR. A full march over the waypoints ends with the
 * level reloading and starting again.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class LevelTests
{
    [Fact]
    public void LevelWakesEveryBehaviourAndRunsFrameAfterFrame()
    {
        Play.Level();
        Vector3 start = Play.Find<PathFollower>().transform.position;
        Play.Run(2f);

        Assert.NotNull(PerimeterAvoider.script);
        Assert.NotNull(SacrificeManager.Instance);
        Assert.NotNull(SimpleSoundManager.Instance);
        Assert.Equal(12, Play.Find<HealthTileManager>().CurrentHealth);
        Assert.True(Play.Find<PathFollower>().transform.position.x > start.x + 1.5f);
        Assert.DoesNotContain("ERROR", Play.Log.ToString());
    }

    [Fact]
    public void CastleMarchesItsWaypointsThenTheLevelReloadsAndPlaysAgain()
    {
        Play.Level();
        PathFollower castle = Play.Find<PathFollower>();
        List<WayPoint> points = castle.GetWayPoints();
        Play.Run(5f);
        Assert.True(points[0].isReached);
        Assert.False(points[1].isReached);

        // Runs at most 30 s of 60 Hz frames and stops once the reload has destroyed the old
        // castle.
        for (int i = 0; i < 60 * 30 && castle != null; i++)
        {
            Engine.Frame();
        }
        Assert.True(castle == null);
        Assert.True(points.All(p => p == null));
        PathFollower again = Play.Find<PathFollower>();
        Assert.False(again.GetWayPoints()[0].isReached);
        Play.Run(1f);
        Assert.True(again.transform.position.x > -8f);
        // Exactly one such line means the reloaded level has not finished the path again, and the
        // castle was never destroyed along the way.
        Assert.Equal(1, Play.Log.ToString().Split('\n').Count(l => l.Contains("Path completed.")));
        Assert.DoesNotContain("Hrad destroyed", Play.Log.ToString());
    }
}

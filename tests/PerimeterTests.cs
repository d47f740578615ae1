/*
 * Tests PerimeterAvoider's paths around the perimeter polygon, with every point given and returned
 * relative to the castle. Stopped loads the level and halts the castle so the offsets stay fixed.
 * Point makes a new object at an offset, and Path asks for a route between two such points and
 * rounds each waypoint to 3 places so that exact Vector3 comparisons work.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class PerimeterTests
{
    /// <summary>
    /// Set by Stopped; Point and Path need it set first.
    /// </summary>
    private static Transform castle;

    private static Transform Point(float x, float y)
    {
        Transform point = new GameObject("Point").transform;
        point.position = castle.position + new Vector3(x, y, 0f);
        return point;
    }

    private static List<Vector3> Path(float fromX, float fromY, float toX, float toY)
    {
        return PerimeterAvoider.script.GetPathToTarget(Point(fromX, fromY), Point(toX, toY)).Select(p => Rounded(p.position - castle.position)).ToList();
    }

    private static Vector3 Rounded(Vector3 v)
    {
        return new Vector3((float)System.Math.Round(v.x, 3), (float)System.Math.Round(v.y, 3), 0f);
    }

    private static void Stopped()
    {
        Play.Level();
        Play.Run(0.1f);
        Play.Find<PathFollower>().SetMoving(false);
        castle = Play.Find<PathFollower>().transform;
    }

    [Fact]
    public void PathIsDirectWhenNothingBlocksAndGoesRoundAnExposedCornerWhenThePerimeterDoes()
    {
        Stopped();
        // Nothing blocks this route, so the path holds only the target.
        Assert.Equal(new[] { new Vector3(3f, 3f, 0f) }, Path(-3f, 3f, 3f, 3f));
        Assert.Equal(new[] { new Vector3(1.3f, -1.3f, 0f), new Vector3(3f, 1f, 0f) }, Path(-3f, -2f, 3f, 1f));
        Assert.Equal(new[] { new Vector3(-3f, 0f, 0f) }, Path(-5f, 0f, -3f, 0f));

        PerimeterAvoider first = PerimeterAvoider.script;
        new GameObject("Second").AddComponent<PerimeterAvoider>();
        Play.Run(0.05f);
        // A second PerimeterAvoider leaves script pointing at the first one.
        Assert.Same(first, PerimeterAvoider.script);
    }

    [Fact]
    public void PolygonBecomesCornersAndWithNoCornerInViewOfBothEndsThePathTakesTheClosestAndItsFarNeighbour()
    {
        Stopped();
        Transform perimeter = PerimeterAvoider.script.transform;
        Assert.Equal(4, perimeter.childCount);
        // One child per corner of the polygon, the first at (-1.5, -1.1) from the castle.
        Assert.Equal(new Vector3(-1.5f, -1.1f, 0f), Rounded(perimeter.GetChild(0).position - castle.position));

        Assert.Equal(new[] { new Vector3(-1.5f, -1.1f, 0f), new Vector3(1.3f, -1.3f, 0f), new Vector3(3f, 0f, 0f) }, Path(-3f, 0f, 3f, 0f));
        Assert.Equal(new[] { new Vector3(1.3f, -1.3f, 0f), new Vector3(1.6f, 1.2f, 0f), new Vector3(0f, 2f, 0f) }, Path(0f, -2f, 0f, 2f));
    }

    [Fact]
    public void ASquareOutlineAndATriangleWithNoNeighbourBehindTheHitStillGivePaths()
    {
        Stopped();
        castle.position = new Vector3(-8f, 1f, 0f);
        PerimeterAvoider avoider = PerimeterAvoider.script;
        PolygonCollider2D polygon = avoider.GetComponent<PolygonCollider2D>();
        polygon.points = new[] { new Vector2(-1f, -1f), new Vector2(1f, -1f), new Vector2(1f, 1f), new Vector2(-1f, 1f) };
        avoider.enabled = false;
        // Turning the avoider off and on is how this test makes it pick up the new points before
        // asking for a path.
        avoider.enabled = true;
        Assert.Equal(new[] { new Vector3(-1f, -1f, 0f), new Vector3(1f, -1f, 0f), new Vector3(3f, 0f, 0f) }, Path(-3f, 0f, 3f, 0f));

        polygon.points = new[] { new Vector2(-1f, -1f), new Vector2(-1f, 1f), new Vector2(2f, 0.2f) };
        avoider.enabled = false;
        avoider.enabled = true;
        // The triangle's path still reaches the target, going through corner (-1, -1) alone.
        Assert.Equal(new[] { new Vector3(-1f, -1f, 0f), new Vector3(0f, -0.5f, 0f) }, Path(-3f, -0.5f, 0f, -0.5f));
    }
}

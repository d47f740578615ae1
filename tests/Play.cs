using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Starts the level through the start's own class, with the log kept for the test to read.
/// </summary>
public static class Play
{
    public static StringWriter Log;

    public static void Level(int seed = 1)
    {
        Log = new StringWriter();
        Console.SetOut(Log);
        global::Level.Start(seed);
    }

    public static void Run(float seconds)
    {
        global::Level.Run(seconds);
    }

    public static T Find<T>() where T : Object
    {
        return Object.FindObjectOfType<T>();
    }

    public static GameObject Named(string name)
    {
        return Object.FindObjectsOfType<Transform>().First(t => t.name == name).gameObject;
    }

    public static void Mouse(Vector3 world)
    {
        Input.SetMouse(global::Level.ToScreen(world.x, world.y));
    }

    public static void Click(Vector3 world)
    {
        Hold(world, 0, 0.1f);
    }

    /// <summary>
    /// Holds a button over a point, then lets go.
    /// </summary>
    public static void Hold(Vector3 world, int button, float seconds)
    {
        Mouse(world);
        Run(0.05f);
        Input.SetButton(button, true);
        Run(seconds);
        Input.SetButton(button, false);
        Run(0.05f);
    }

    /// <summary>
    /// Drags with the left button from one point to another, and stops over it before letting go.
    /// </summary>
    public static void Drag(Vector3 from, Vector3 to)
    {
        Mouse(from);
        Run(0.1f);
        Input.SetButton(0, true);
        Run(0.1f);
        Mouse((from + to) / 2f);
        Run(0.1f);
        Mouse(to);
        Run(0.1f);
        Input.SetButton(0, false);
        Run(0.05f);
    }

    /// <summary>
    /// Starts the level with the castle held still, once the opening hand is dealt.
    /// </summary>
    public static void DealtWithCastleStill()
    {
        Level();
        Run(3f);
        Find<PathFollower>().SetMoving(false);
    }

    public static Vector3 HandCard(int slot)
    {
        return Find<DeckbuilderSystem>().handSlots.GetChild(slot).position;
    }

    public static int Points()
    {
        return SacrificeManager.Instance.GetCurrentValue();
    }

    public static int Playing(SoundEvent soundEvent)
    {
        return Object.FindObjectsOfType<AudioSource>().Count(s => s.isPlaying && s.clip.name == soundEvent.ToString());
    }
}

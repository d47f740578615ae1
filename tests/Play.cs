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

    public static int Playing(SoundEvent soundEvent)
    {
        return Object.FindObjectsOfType<AudioSource>().Count(s => s.isPlaying && s.clip.name == soundEvent.ToString());
    }
}

using System;
using System.Globalization;
using System.IO;
using TMPro;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>
/// The start: loads the level and runs it for a fixed span of game time, then exits. Given an
/// input file, it first plays that file's moves, one a line (see README.md).
/// </summary>
public static class Program
{
    public const float Seconds = 30f;

    public static int Main(string[] args)
    {
        Level.Start(1);
        if (args.Length > 0)
        {
            foreach (string line in File.ReadAllLines(args[0]))
            {
                Play(line);
            }
        }
        Level.Run(Seconds - Time.time);
        return 0;
    }

    /// <summary>
    /// Plays one move: "wait SECONDS", "mouse X Y" (screen pixels), "down left|right",
    /// "up left|right", "key NAME" or "print". Moves set the input; waits run the frames.
    /// </summary>
    public static void Play(string line)
    {
        string[] words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0 || words[0].StartsWith("#"))
        {
            return;
        }
        switch (words[0])
        {
            case "wait":
                Level.Run(Math.Max(Engine.FrameTime, Number(words[1])));
                break;
            case "mouse":
                Input.SetMouse(new Vector3(Number(words[1]), Number(words[2]), 0f));
                break;
            case "down":
            case "up":
                Input.SetButton(words[1] == "right" ? 1 : 0, words[0] == "down");
                break;
            case "key":
                Input.PressKey(Enum.Parse<KeyCode>(words[1]));
                break;
            case "print":
                Print();
                break;
            default:
                throw new FormatException("Unknown move: " + line);
        }
    }

    private static float Number(string word)
    {
        return float.Parse(word, CultureInfo.InvariantCulture);
    }

    // Every live object, inactive ones too, with its place in the hierarchy.
    private static void Print()
    {
        Console.WriteLine($"[Print] at {Time.time:F2} s");
        foreach (Transform transform in Object.FindObjectsOfType<Transform>(true))
        {
            string path = transform.name;
            for (Transform parent = transform.parent; parent != null; parent = parent.parent)
            {
                path = parent.name + "/" + path;
            }
            string state = transform.gameObject.activeInHierarchy ? "active" : "inactive";
            TextMeshPro text = transform.GetComponent<TextMeshPro>();
            Console.WriteLine($"[Print] {path} {transform.position} {state}{(text != null ? " text=" + text.text : "")}");
        }
    }
}

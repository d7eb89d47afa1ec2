using System;
using System.IO;
using Steamworks;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test runs on a fresh engine, in its own data and Steam folders, and plays through the host's commands.
static class Play
{
    public static string Dir;

    public static void Fresh(string user = "tester")
    {
        GameLoop.Reset();
        // the escape stacks are statics that outlive the engine, as a new process would not
        TouchManager.ClearEscapeStack();
        while (TouchManager.popUI != null) TouchManager.popUI = null;
        SteamAPI.Shutdown();
        Dir = Path.Combine(Path.GetTempPath(), "blockships-tests", Guid.NewGuid().ToString("N"));
        Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA", Path.Combine(Dir, "data"));
        Environment.SetEnvironmentVariable("STEAM_STANDIN_DIR", Path.Combine(Dir, "steam"));
        Environment.SetEnvironmentVariable("STEAM_STANDIN_USER", user);
        SteamAPI.Init();
    }

    // From the start, as the host starts it: the opening, then any key into the world map.
    public static void Start(string user = "tester")
    {
        Fresh(user);
        GameLoop.Start(typeof(OpenningUI).Assembly);
        GameLoop.Step();
        Do("key Space", "wait 1");
    }

    // Host commands (see the README), each followed by a frame; a command that can't be done fails the test.
    public static void Do(params string[] lines)
    {
        foreach (var line in lines)
        {
            Program.Run(line);
            GameLoop.Step();
        }
    }

    // what the game logs while the lines are played
    public static string Logged(params string[] lines)
    {
        var log = new StringWriter();
        var console = Console.Out;
        Console.SetOut(log);
        try { Do(lines); }
        finally { Console.SetOut(console); }
        return log.ToString();
    }

    // the host's mouse command for the screen point where the main camera sees a world point
    public static string At(Vector3 world)
    {
        var p = Camera.main.WorldToScreenPoint(world);
        return FormattableString.Invariant($"mouse {p.x} {p.y}");
    }

    public static dfControl Control(string path)
    {
        var go = GameObject.Find(path);
        return go ? go.GetComponent<dfControl>() : null;
    }

    public static bool Visible(string path)
    {
        var c = Control(path);
        return c && c.IsVisible;
    }
}

using System;
using System.IO;
using Steamworks;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test runs on a fresh engine, in its own data and Steam folders.
static class Play
{
    public static string Dir;

    public static void Fresh(string user = "tester")
    {
        GameLoop.Reset();
        SteamAPI.Shutdown();
        Dir = Path.Combine(Path.GetTempPath(), "blockships-tests", Guid.NewGuid().ToString("N"));
        Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA", Path.Combine(Dir, "data"));
        Environment.SetEnvironmentVariable("STEAM_STANDIN_DIR", Path.Combine(Dir, "steam"));
        Environment.SetEnvironmentVariable("STEAM_STANDIN_USER", user);
        SteamAPI.Init();
    }
}

using System;
using System.IO;
using System.Runtime.CompilerServices;
using UnityEngine;
using Xunit;

// The engine stand-in is static: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Shared fixture: a fresh world per test, built the way Unity's loader builds a scene (fields set
// before Awake), frames at 60 per second, and PlayerPrefs in a file of this run's own.
static class TestWorld
{
    [ModuleInitializer]
    internal static void IsolatePlayerPrefs()
    {
        var file = Path.Combine(Path.GetTempPath(), $"lighthouse-tests-{Environment.ProcessId}.json");
        File.Delete(file);
        Environment.SetEnvironmentVariable("UNITY_PLAYERPREFS", file);
    }

    // Starts from nothing and builds one scene; Awake and OnEnable run when build returns.
    public static void Build(Action build)
    {
        Engine.Reset();
        Engine.Start(typeof(Player).Assembly);
        Engine.RegisterScene("Test", build);
        Engine.LoadScene("Test");
    }

    public static void Frames(int count)
    {
        for (int i = 0; i < count; i++) Engine.Frame(1f / 60f);
    }

    public static void Seconds(float seconds) => Frames((int)Math.Ceiling(seconds * 60f - 1e-3f));
}

using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// One scene a test, torn down after it, with the console captured and its own data folder.
/// </summary>
public abstract class Scene : IDisposable
{
    protected readonly StringWriter console = new StringWriter();
    readonly TextWriter stdout = Console.Out, stderr = Console.Error;
    readonly CultureInfo culture = CultureInfo.CurrentUICulture;

    protected Scene()
    {
        Console.SetOut(console);
        Console.SetError(console);
        Application.persistentDataPath = Directory.CreateTempSubdirectory().FullName;
    }

    // Runs frames until the state holds, failing after ten seconds.
    protected static void RunUntil(Func<bool> state)
    {
        var clock = Stopwatch.StartNew();
        while (!state())
        {
            Assert.True(clock.Elapsed.TotalSeconds < 10, "the state was not reached");
            Engine.Frame();
        }
    }

    // Runs frames until the engine's clock has moved on by the seconds given.
    protected static void RunFor(float seconds)
    {
        var end = Time.time + seconds;
        RunUntil(() => Time.time > end);
    }

    public virtual void Dispose()
    {
        Engine.Clear();
        Console.SetOut(stdout);
        Console.SetError(stderr);
        CultureInfo.CurrentUICulture = culture;
        Application.isEditor = false;
        Microphone.devices = new[] { "Microphone" };
    }
}

// The tests' helper: a fresh engine stand-in over the game's Resources and an empty save folder,
// the game's log, and frames run as the host runs them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public abstract class GameTest : IDisposable
{
    protected readonly string SaveFolder = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
    protected readonly List<string> Log = new List<string>();

    protected GameTest()
    {
        Engine.EchoLog = false;
        // The services' side starts afresh too: a store with nothing listed or owned, no events logged.
        GoogleIAB.TestReset();
        Bedrock.LoggedEvents.Clear();
        // A test is a new run of the game, but its statics live on in this process: the HUD's last
        // hat press, timed by the clock that starts again at zero, would pass for a double press.
        typeof(MainHUD).GetField("s_lastHatTrigger", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, 0f);
        Restart();
    }

    /// Starts the engine again over the same save folder, as when the player restarts the game.
    protected void Restart()
    {
        Engine.Init(Path.Combine(AppContext.BaseDirectory, "Resources"), SaveFolder, typeof(SplashScreen).Assembly);
        Application.RegisterLogCallback((text, stack, type) => Log.Add(type == LogType.Log ? text : type + ": " + text));
    }

    protected static void Wait(float seconds)
    {
        Engine.Run(seconds);
    }

    protected static void Tap(float x, float y)
    {
        Input.QueueTap(x, y);
        Engine.RunFrames(2);
    }

    public void Dispose()
    {
        Engine.Init(Path.Combine(AppContext.BaseDirectory, "Resources"), SaveFolder);
        Directory.Delete(SaveFolder, true);
    }
}

using System;
using System.IO;
using UnityEngine;
using Xunit;

// Every test drives the engine stand-in's static state: they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Base of the tests: a clean engine (and the game's window stack) and a persistentDataPath of the test's own.
/// </summary>
public abstract class EngineTest : IDisposable
{
    protected readonly string DataPath;

    protected EngineTest()
    {
        DataPath = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(DataPath);
        Environment.SetEnvironmentVariable("PERSISTENT_DATA_PATH", DataPath);
        Engine.Reset();
        // The game's window stack is a static: each test starts with an empty one, as each run of the game does.
        CrossingSouls.GUI.GUIController.windows = new CrossingSouls.GUI.WindowsManager<CrossingSouls.GUI.IWindows>();
    }

    public void Dispose()
    {
        Engine.Reset();
        try { Directory.Delete(DataPath, true); } catch (IOException) { }
    }
}

using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// A fresh engine and save folder for each test (the engine's state is static, as Unity's is).
public abstract class EngineRun : IDisposable
{
    protected readonly string SaveDir = Path.Combine(Path.GetTempPath(), "bc-tests-" + Guid.NewGuid().ToString("N"));

    protected EngineRun()
    {
        Frames.Reset();
        Application.persistentDataPath = SaveDir;
        Application.logToConsole = false;
        // the game's session store (a static, kept for a run of the program) starts empty, as in a new process
        ((System.Collections.Generic.Dictionary<string, int>)typeof(HSDLocalScene).GetField("gameSessionData",
            System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).GetValue(null)).Clear();
    }

    protected static Camera MainCamera()
    {
        var go = new GameObject("Main Camera") { tag = "MainCamera" };
        go.transform.position = new Vector3(0, 0, -10);
        return go.AddComponent<Camera>();
    }

    public void Dispose()
    {
        Frames.Reset();
        try { Directory.Delete(SaveDir, true); } catch (IOException) { }
    }
}

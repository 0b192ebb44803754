using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

// The engine stand-in is one static world, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Starts each test on an empty engine with its own save folder.</summary>
public abstract class TestEngine : IDisposable
{
    protected TestEngine()
    {
        EngineHost.Reset();
        Debug.Quiet = true;
        Application.SetPersistentDataPath(Path.Combine(Path.GetTempPath(), "drift-tests-" + Guid.NewGuid().ToString("N")));
    }

    public void Dispose()
    {
        EngineHost.Reset();
    }

    /// <summary>What the scene file would hold: a serialized field set before Awake.</summary>
    protected static void SetField(object target, string name, object value)
    {
        target.GetType().GetField(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance).SetValue(target, value);
    }
}

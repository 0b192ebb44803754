using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

// The engine stand-in is one static world, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Starts each test as a fresh start of the program: the game's statics (and the SDK stand-ins'
/// and screen settings) as they were before any test ran, an empty engine, its own save folder.
/// </summary>
public abstract class TestEngine : IDisposable
{
    static readonly List<(FieldInfo field, object value)> freshStatics = new List<(FieldInfo, object)>();

    static TestEngine()
    {
        var stubs = typeof(GameObject).Assembly;
        var types = typeof(HtrGame).Assembly.GetTypes().Concat(stubs.GetTypes().Where(t => t.Namespace == null
            || t.Namespace == "Heyzap" || t.Namespace.StartsWith("UnityEngine.Purchasing") || t.Namespace.StartsWith("UnityEngine.Analytics")))
            .Concat(new[] { typeof(Social), typeof(RemoteSettings), typeof(Screen), typeof(QualitySettings), typeof(RenderSettings) });
        var seen = new HashSet<Type>();
        foreach (var type in types)
        {
            // Closed generic bases (MonoSingleton<T>, UiHookup<...>) hold statics of their own.
            for (var t = type; t != null && t.Assembly != typeof(object).Assembly && seen.Add(t); t = t.BaseType)
            {
                if (t.ContainsGenericParameters || (t.Assembly == stubs && t != type && !types.Contains(t)))
                    continue;
                foreach (var field in t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!field.IsLiteral && (!field.IsInitOnly || field.GetValue(null) is ICollection))
                        freshStatics.Add((field, Copy(field.GetValue(null))));
            }
        }
    }

    static object Copy(object value)
    {
        if (value is Array array)
            return array.Clone();
        if (value is ICollection || (value != null && value.GetType().IsGenericType && value is IEnumerable && !(value is string)))
            return Activator.CreateInstance(value.GetType(), value);
        return value;
    }

    protected TestEngine()
    {
        RestoreStatics();
        EngineHost.Reset();
        Debug.Quiet = true;
        Application.SetPersistentDataPath(Path.Combine(Path.GetTempPath(), "drift-tests-" + Guid.NewGuid().ToString("N")));
    }

    /// <summary>Sets the statics back to their values before any test, as a new process has them.</summary>
    protected static void RestoreStatics()
    {
        foreach (var (field, value) in freshStatics)
        {
            if (!field.IsInitOnly)
            {
                field.SetValue(null, Copy(value));
                continue;
            }
            // A readonly collection is emptied and refilled in place.
            var live = field.GetValue(null);
            live.GetType().GetMethod("Clear").Invoke(live, null);
            var add = live.GetType().GetMethod("Add");
            foreach (var item in (IEnumerable)value)
            {
                var pair = item.GetType().Name.StartsWith("KeyValuePair") ? item.GetType() : null;
                add.Invoke(live, pair == null ? new[] { item } : new[] { pair.GetProperty("Key").GetValue(item), pair.GetProperty("Value").GetValue(item) });
            }
        }
    }

    public void Dispose()
    {
        EngineHost.Reset();
    }
}

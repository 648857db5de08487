using System;
using System.Reflection;
using Facebook.Unity;
using UnityEngine;
using Xunit;

// The engine's state is static, as the scripts' instances are: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test starts from cleared prefs, an empty scene and a fresh Facebook graph, against one game
/// server stand-in that every URL of the scripts is pointed at. A test fails when a message or a
/// coroutine threw, as the engine would only have logged it.
/// </summary>
public abstract class SceneTest : IDisposable
{
    protected static readonly GameServer.Server Server = StartServer();

    static GameServer.Server StartServer()
    {
        var server = new GameServer.Server();
        server.Start();
        Environment.SetEnvironmentVariable("WWW_REDIRECT", server.BaseUrl.TrimEnd('/'));
        return server;
    }

    protected SceneTest()
    {
        EngineHost.Reset();
        FBHost.Reset();
    }

    /// <summary>A new inactive object whose components get their fields set before Awake runs.</summary>
    protected static GameObject Inactive(string name)
    {
        var go = new GameObject(name);
        go.SetActive(false);
        return go;
    }

    /// <summary>
    /// Gives each public field of a scene component an object of its kind, as the scene wires them:
    /// a hidden object for a GameObject, a sprite named after the field, a new component.
    /// </summary>
    protected static void FillFields(object target)
    {
        foreach (FieldInfo f in target.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
            if (f.FieldType == typeof(GameObject)) f.SetValue(target, Inactive(f.Name));
            else if (f.FieldType == typeof(Sprite)) f.SetValue(target, new Sprite { name = f.Name });
            else if (typeof(Component).IsAssignableFrom(f.FieldType)) f.SetValue(target, new GameObject(f.Name).AddComponent(f.FieldType));
    }

    protected static void Run(Func<bool> condition, float seconds = 15f)
    {
        Assert.True(EngineHost.RunUntil(condition, seconds), "the condition did not hold in time");
    }

    public virtual void Dispose()
    {
        Assert.Empty(EngineHost.Errors);
    }
}

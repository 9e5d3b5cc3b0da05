using System;
using System.IO;
using GamepadFixes;
using RoR2.UI;
using UnityEngine;
using Xunit;

namespace GamepadFixes.Tests;

/// <summary>
/// Loads the plug-in once, as the example does, with TextBoxDiagnostics switched on in its config
/// file, and keeps the game's event system and the plug-in's log for the tests. Harmony patches and
/// the plug-in's state are process-wide, so every test runs in this one collection, one at a time.
/// </summary>
public class Game
{
    public static readonly StringWriter Log = new StringWriter();
    public static Plugin Plugin;
    public static MPEventSystem EventSystem;

    public Game()
    {
        Console.SetOut(Log);
        var previous = Directory.GetCurrentDirectory();
        var root = Directory.CreateTempSubdirectory().FullName;
        Directory.CreateDirectory(Path.Combine(root, "BepInEx", "config"));
        File.WriteAllText(Path.Combine(root, "BepInEx", "config", Plugin.PluginGUID + ".cfg"),
            "[Diagnostics]\nTextBoxDiagnostics = true\n");
        Directory.SetCurrentDirectory(root);
        Plugin = new GameObject("BepInEx_Manager").AddComponent<Plugin>();
        Directory.SetCurrentDirectory(previous);

        EventSystem = new GameObject("MPEventSystem").AddComponent<MPEventSystem>();
        EventSystem.player = new Rewired.Player();
        EventSystem.currentInputSource = MPEventSystem.InputSource.Gamepad;
    }

    /// <summary>What the plug-in logs while the action runs.</summary>
    public static string Logged(Action action)
    {
        var start = Log.ToString().Length;
        action();
        return Log.ToString().Substring(start);
    }

    public static Transform Node(string name, Transform parent = null)
    {
        var node = new GameObject(name).transform;
        node.parent = parent;
        return node;
    }

    public static T Add<T>(string name, Transform parent = null) where T : Component, new() =>
        Node(name, parent).gameObject.AddComponent<T>();

    /// <summary>A root that the host fills before it opens it, as the game instantiates a prefab.</summary>
    public static Transform Closed(string name)
    {
        var root = Node(name);
        root.gameObject.SetActive(false);
        return root;
    }
}

[CollectionDefinition("Game", DisableParallelization = true)]
public class GameCollection : ICollectionFixture<Game>
{
}

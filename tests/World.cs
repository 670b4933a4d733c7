using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BepInEx.Bootstrap;
using UnityEngine;
using Object = UnityEngine.Object;
using Xunit;
using Zen.Lib;
using ZenConstruction;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests;

/// <summary>
/// Starts the plug-in once as the host does, with a mirrored door pair that exists before the start;
/// before each test, removes what the last one made, restores the settings and spawns a new player.
/// </summary>
public abstract class World
{
    protected static readonly Game Game;
    protected static readonly string StartLog;
    static readonly StringWriter Log = new();
    static readonly HashSet<GameObject> Kept;
    static readonly List<(object Entry, object Value)> Defaults;
    protected readonly Player Player;

    static World()
    {
        Console.SetOut(Log);
        Door("iron_door", new Vector3(100, 0, 0), 0);
        Door("iron_door", new Vector3(98.5f, 0, 0), 180);
        Chainloader.LoadPlugins(typeof(Plugin).Assembly);
        Game = new GameObject("Game").AddComponent<Game>();
        StartLog = TakeLog();
        Kept = Object.FindObjectsByType<Transform>(FindObjectsInactive.Include, FindObjectsSortMode.None)
            .Select(t => t.gameObject).ToHashSet();
        Defaults = typeof(Configs).GetFields().Select(f => f.GetValue(null))
            .Select(e => (e, e.GetType().GetProperty("Value").GetValue(e))).ToList();
    }

    protected World()
    {
        foreach (var (entry, value) in Defaults) { entry.GetType().GetProperty("Value").SetValue(entry, value); }
        foreach (var t in Object.FindObjectsByType<Transform>(FindObjectsInactive.Include, FindObjectsSortMode.None))
        {
            if (!Kept.Contains(t.gameObject) && !t.parent) { Object.Destroy(t.gameObject); }
        }
        InventoryGui.instance.m_currentContainer = null;
        InventoryGui.instance.m_selectedRecipe = default;
        Hud.instance.m_pieceSelectionVisible = false;
        ZInput.m_gamepadActive = false;
        ZInput.InputLayout = InputLayout.Default;
        Zen.Lib.Highlight.Selected.Clear();
        MessageHud.m_centerMessage = null;
        Player = Game.SpawnPlayer(Vector3.zero);
        TakeLog();
    }

    protected static string TakeLog()
    {
        var log = Log.ToString();
        Log.GetStringBuilder().Clear();
        return log;
    }

    protected static GameObject Door(string name, Vector3 at, float yaw)
    {
        var go = new GameObject(name);
        go.AddComponent<ZNetView>();
        go.AddComponent<Door>();
        go.transform.position = at;
        go.transform.rotation = Quaternion.Euler(0, yaw, 0);
        return go;
    }

    /// <summary>A live copy of a prefab of the game's registry.</summary>
    protected static GameObject Spawn(string prefab, Vector3 at, float yaw = 0)
    {
        var go = Object.Instantiate(GlobalStatic.GetPrefab(prefab), at, Quaternion.Euler(0, yaw, 0));
        go.SetActive(true);
        return go;
    }

    protected ItemDrop.ItemData Give(string prefab, int amount = 1) =>
        Player.GetInventory().AddItem(GlobalStatic.GetPrefab(prefab), amount);

    /// <summary>Presses the buttons, runs a frame, and releases them before the next.</summary>
    protected static void Frame(params string[] pressed)
    {
        foreach (var b in pressed) { ZInput.Press(b); }
        PlayerLoop.RunFrame();
        foreach (var b in pressed) { ZInput.Release(b); }
    }

    /// <summary>Presses Build for a frame, then runs four more, long enough for the equip to finish.</summary>
    protected static void Tap()
    {
        for (var i = 0; i < 5; i++) { Frame(i == 0 ? ["Build"] : []); }
    }
}

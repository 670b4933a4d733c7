// Helper-library replacement: the members of Zen and Zen.Lib that the plug-in calls, written from its
// calls; each does its work with the engine and game stand-ins.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using UnityEngine;

namespace Zen
{
    public static class Logging<T>
    {
        public static void Info(object msg) => Write("Info", msg);
        public static void Debug(object msg) => Write("Debug", msg);
        public static void Warning(object msg) => Write("Warning", msg);
        public static void Error(object msg) => Write("Error", msg);
        static void Write(string level, object msg) => Console.WriteLine($"[{level,-7}:{typeof(T).Namespace}] {msg}");
    }
}

namespace Zen.Lib
{
    public static class UI
    {
        /// <summary>The local player holds a building tool.</summary>
        public static bool IsBuildModeActive => Player.m_localPlayer && Player.m_localPlayer.RightItem?.m_shared.m_buildPieces;
    }

    public static class StringExt
    {
        public static string Localize(this string text, params string[] words) => Localization.Localize(text, words);
    }

    public static class GlobalStatic
    {
        public static GameObject GetPrefab(string name) =>
            ZNetScene.instance ? ZNetScene.instance.m_prefabs.Find(p => p.name == name) : null;

        public static T GetPrefab<T>(string name) where T : Component
        {
            var prefab = GetPrefab(name);
            return prefab ? prefab.GetComponent<T>() : null;
        }
    }

    public static class Timing
    {
        public static void EndOfFrame(MonoBehaviour owner, Action action) => owner.StartCoroutine(AtEndOfFrame(action));

        /// <summary>Runs the action once, in the first frame in which the condition holds.</summary>
        public static void When(MonoBehaviour owner, Func<bool> condition, Action action) =>
            owner.StartCoroutine(Once(condition, action));

        static IEnumerator AtEndOfFrame(Action action)
        {
            yield return new WaitForEndOfFrame();
            action();
        }

        static IEnumerator Once(Func<bool> condition, Action action)
        {
            while (!condition()) { yield return null; }
            action();
        }
    }

    public static class Highlight
    {
        public static readonly HashSet<Piece> Selected = new();

        public static void Select(Piece piece)
        {
            if (piece) { Selected.Add(piece); }
        }

        public static void Unselect(Piece piece) => Selected.Remove(piece);
    }

    public enum HintType { Generic }

    /// <summary>Adds hints to the game's key hints and runs callbacks after the game updates them each frame.</summary>
    public static class KeyHint
    {
        static readonly List<(string Name, int Order)> Created = new();
        static readonly Dictionary<HintType, Action> Events = new();
        static Harmony _harmony;

        public static void Create(HintType type, string name, int order)
        {
            Created.Add((name, order));
            Hook();
        }

        public static void SetEvent(HintType type, Action callback)
        {
            Events[type] = callback;
            Hook();
        }

        public static void SetVisible(string name, bool visible)
        {
            if (!KeyHints.instance) { return; }
            if (visible) { KeyHints.instance.m_hidden.Remove(name); }
            else { KeyHints.instance.m_hidden.Add(name); }
        }

        static void Hook()
        {
            if (_harmony != null) { return; }
            _harmony = new Harmony("Zen.Lib.KeyHint");
            _harmony.Patch(AccessTools.Method(typeof(KeyHints), nameof(KeyHints.UpdateHints)),
                postfix: new HarmonyMethod(typeof(KeyHint), nameof(UpdateHints)));
        }

        static void UpdateHints(KeyHints __instance)
        {
            foreach (var (name, order) in Created.Where(h => !__instance.m_hints.Contains(h.Name)))
            {
                __instance.m_hints.Insert(Math.Min(order, __instance.m_hints.Count), name);
            }
            foreach (var callback in Events.Values) { callback(); }
        }
    }

    public static class Extensions
    {
        public static string GetPrefabName(this ZNetView view) => Utils.GetPrefabName(view.gameObject);

        public static string GetPrefabName(this ItemDrop.ItemData item) =>
            item.m_dropPrefab ? Utils.GetPrefabName(item.m_dropPrefab) : null;

        public static bool IsUsing(this Player player, string prefabName) => player.RightItem?.GetPrefabName() == prefabName;

        /// <summary>Safe on null: a player is ready while it exists in the world.</summary>
        public static bool IsReady(this Player player) => player;

        public static void SelectRepairTool(this Player player)
        {
            var index = player.m_buildPieces ? player.m_buildPieces.m_pieces.FindIndex(p => p.name == "Repair") : -1;
            if (index >= 0) { player.SetSelectedPiece(new Vector2Int(index, 0)); }
        }

        public static float DistanceToXZ(this Component a, Component b) =>
            ((a.transform.position - b.transform.position) with { y = 0 }).magnitude;

        public static float DistanceTo(this Vector3 a, Vector3 b) => Vector3.Distance(a, b);
        public static Vector3 XZY(this Vector3 v) => new(v.x, v.z, v.y);

        /// <summary>The nearest active T within the radius that the filter accepts.</summary>
        public static T GetClosest<T>(this GameObject g, float radius, Func<T, bool> accept) where T : Component =>
            UnityEngine.Object.FindObjectsByType<T>(FindObjectsInactive.Exclude, FindObjectsSortMode.None)
                .Where(c => c.transform.position.DistanceTo(g.transform.position) <= radius && accept(c))
                .OrderBy(c => c.transform.position.DistanceTo(g.transform.position)).FirstOrDefault();

        public static bool CanAccessWard(this Container container, bool flash) =>
            PrivateArea.CheckAccess(container.transform.position, flash);

        public static bool ContainsString(this IEnumerable<string> list, string s, StringComparison comparison) =>
            list.Any(x => string.Equals(x, s, comparison));

        public static IEnumerable<(TKey, TValue)> AsTuple<TKey, TValue>(this Dictionary<TKey, TValue> d) =>
            d.Select(kv => (kv.Key, kv.Value));
    }
}

namespace Zen.Lib
{
    public static class Controls
    {
        /// <summary>An input action, usable wherever the game's input takes a button name.</summary>
        public sealed class ActionString(string name)
        {
            public string Name { get; } = name;
            public static implicit operator string(ActionString action) => action.Name;
        }

        public static class ControlInputs
        {
            public const string JoyAlt = "JoyAlt";
        }
    }
}

namespace Zen.Lib.Config
{
    /// <summary>A list setting of strings.</summary>
    public sealed class StringList(params string[] items) : IEnumerable<string>
    {
        public bool Contains(string s) => items.Contains(s);

        public bool Contains(string s, bool ignoreCase) =>
            items.Contains(s, ignoreCase ? StringComparer.OrdinalIgnoreCase : StringComparer.Ordinal);

        public IEnumerator<string> GetEnumerator() => ((IEnumerable<string>)items).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        public override string ToString() => string.Join(", ", items);
    }
}

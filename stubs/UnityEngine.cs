// Engine stand-in: a plain replacement for the parts of UnityEngine that the plug-in and the game
// stand-in use. Not the engine: one scene, world positions only, rotations about the vertical axis only.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine;

public enum FindObjectsInactive { Exclude, Include }
public enum FindObjectsSortMode { None }
public enum KeyCode { None, LeftShift, LeftAlt, LeftArrow, RightArrow }

public class Object
{
    internal bool _destroyed;
    public virtual string name { get; set; }

    public static implicit operator bool(Object o) => o is not null && !o._destroyed;

    /// <summary>Runs OnDestroy of each component, children first.</summary>
    public static void Destroy(Object o)
    {
        // Destruction happens at once here. Unity delays destruction until after the current
        // frame's updates, so an object stays non-null until then.
        if (!o) { return; }
        var go = o as GameObject;
        if (go == null)
        {
            var c = (Component)o;
            c.gameObject._components.Remove(c);
            Send(c, "OnDestroy");
            c._destroyed = true;
            return;
        }
        foreach (var child in go.transform._children.ToArray()) { Destroy(child.gameObject); }
        foreach (var c in go._components.ToArray()) { Destroy(c); }
        go.transform.parent = null;
        go._destroyed = true;
        GameObject.All.Remove(go);
    }

    public static T[] FindObjectsByType<T>(FindObjectsInactive inactive, FindObjectsSortMode sort) where T : Object =>
        GameObject.All.Where(g => inactive == FindObjectsInactive.Include || g.activeInHierarchy)
            .SelectMany(g => g._components.OfType<T>()).ToArray();

    /// <summary>Copies the object, its components and its children; the copy keeps the original's active state.</summary>
    public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation)
    {
        var copy = Copy(original, null);
        copy.name = original.name + "(Clone)";
        copy.transform.position = position;
        copy.transform.rotation = rotation;
        copy.Wake();
        return copy;
    }

    static GameObject Copy(GameObject original, Transform parent)
    {
        var copy = new GameObject(original.name) { _active = original._active };
        copy.transform.parent = parent;
        copy.transform.position = original.transform.position;
        copy.transform.rotation = original.transform.rotation;
        foreach (var c in original._components.Where(c => c is not Transform))
        {
            // MemberwiseClone copies every field, private ones included, and leaves references
            // pointing at the original's objects. Unity copies serialized fields and redirects
            // references that point within the copied hierarchy.
            var clone = (Component)c.MemberwiseClone();
            clone.gameObject = copy;
            clone._awake = false;
            copy._components.Add(clone);
        }
        foreach (var child in original.transform._children) { Copy(child.gameObject, copy.transform); }
        return copy;
    }

    internal static void Send(Component c, string message) =>
        c.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes)
            ?.Invoke(c, null);
}

public class GameObject : Object
{
    internal static readonly List<GameObject> All = new();
    internal readonly List<Component> _components = new();
    internal bool _active = true;
    public readonly Transform transform;

    public GameObject(string name = "GameObject")
    {
        this.name = name;
        transform = new Transform { gameObject = this };
        _components.Add(transform);
        All.Add(this);
    }

    public bool activeSelf => _active;
    public bool activeInHierarchy => _active && (!transform.parent || transform.parent.gameObject.activeInHierarchy);

    public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

    /// <summary>Awake runs at once on an active object, else when it becomes active.</summary>
    public Component AddComponent(Type type)
    {
        var c = (Component)Activator.CreateInstance(type)!;
        c.gameObject = this;
        _components.Add(c);
        if (activeInHierarchy) { Wake(); }
        return c;
    }

    public T GetComponent<T>() => _components.OfType<T>().FirstOrDefault();
    public bool TryGetComponent<T>(out T component) => (component = GetComponent<T>()) != null;

    public void SetActive(bool value)
    {
        _active = value;
        if (activeInHierarchy) { Wake(); }
    }

    internal void Wake()
    {
        if (!activeInHierarchy) { return; }
        foreach (var c in _components.Where(c => !c._awake).ToArray())
        {
            c._awake = true;
            Send(c, "Awake");
        }
        foreach (var child in transform._children.ToArray()) { child.gameObject.Wake(); }
    }
}

public class Component : Object
{
    internal bool _awake;
    public GameObject gameObject;
    public Transform transform => gameObject.transform;
    public override string name { get => gameObject.name; set => gameObject.name = value; }
    public T GetComponent<T>() => gameObject.GetComponent<T>();

    public T GetComponentInParent<T>()
    {
        for (var t = transform; t; t = t.parent)
        {
            if (t.gameObject.TryGetComponent<T>(out var c)) { return c; }
        }
        return default;
    }

    public T GetComponentInChildren<T>()
    {
        // Inactive children are searched too, unlike Unity, which by default returns only
        // components on active objects.
        if (gameObject.TryGetComponent<T>(out var c)) { return c; }
        return transform._children.Select(t => t.GetComponentInChildren<T>()).FirstOrDefault(x => x != null);
    }
}

public class Transform : Component
{
    internal readonly List<Transform> _children = new();
    Transform _parent;
    public Vector3 position;
    public Quaternion rotation;

    public Transform parent
    {
        get => _parent;
        set
        {
            _parent?._children.Remove(this);
            _parent = value;
            value?._children.Add(this);
        }
    }

    public Vector3 forward => rotation * new Vector3(0, 0, 1);
    public Vector3 right => rotation * new Vector3(1, 0, 0);
    /// <summary>
    /// Matches a direct child by name only, while Unity's Find also follows slash-separated paths.
    /// </summary>
    public Transform Find(string n) => _children.FirstOrDefault(t => t.name == n);
    public Transform GetChild(int index) => _children[index];
}

public class MonoBehaviour : Component
{
    public void StartCoroutine(IEnumerator routine) => PlayerLoop.Step(this, routine);
}

public class WaitForEndOfFrame;

/// <summary>The host's frame: Update of every live MonoBehaviour, coroutines, then end-of-frame work.</summary>
public static class PlayerLoop
{
    static List<(MonoBehaviour, IEnumerator)> _nextFrame = new(), _endOfFrame = new();

    internal static void Step(MonoBehaviour owner, IEnumerator routine)
    {
        if (!owner || !routine.MoveNext()) { return; }
        (routine.Current is WaitForEndOfFrame ? _endOfFrame : _nextFrame).Add((owner, routine));
    }

    public static void RunFrame()
    {
        foreach (var b in Object.FindObjectsByType<MonoBehaviour>(FindObjectsInactive.Exclude, FindObjectsSortMode.None))
        {
            if (b) { Object.Send(b, "Update"); }
        }
        foreach (var list in new[] { _nextFrame, _endOfFrame })
        {
            var due = list.ToArray();
            list.Clear();
            foreach (var (owner, routine) in due) { Step(owner, routine); }
        }
        Time.time += Time.deltaTime;
        Time.frameCount++;
    }
}

public static class Time
{
    public static float time;
    public static float deltaTime = 0.1f;
    public static int frameCount;
}

public struct Vector3(float x, float y, float z)
{
    public float x = x, y = y, z = z;
    public static readonly Vector3 zero = default;
    public static Vector3 operator +(Vector3 a, Vector3 b) => new(a.x + b.x, a.y + b.y, a.z + b.z);
    public static Vector3 operator -(Vector3 a, Vector3 b) => new(a.x - b.x, a.y - b.y, a.z - b.z);
    public static Vector3 operator -(Vector3 a) => new(-a.x, -a.y, -a.z);
    public static Vector3 operator *(Vector3 a, float f) => new(a.x * f, a.y * f, a.z * f);
    public float sqrMagnitude => x * x + y * y + z * z;
    public float magnitude => MathF.Sqrt(sqrMagnitude);
    public Vector3 normalized => magnitude > 1e-5f ? this * (1 / magnitude) : zero;
    public static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
    public static float Distance(Vector3 a, Vector3 b) => (a - b).magnitude;

    public static float Angle(Vector3 from, Vector3 to) =>
        MathF.Acos(Math.Clamp(Dot(from.normalized, to.normalized), -1f, 1f)) * 180f / MathF.PI;

    public override string ToString() => $"({x:0.##}, {y:0.##}, {z:0.##})";
}

public record struct Vector2Int(int x, int y);

/// <summary>Holds a turn about the vertical axis only.</summary>
public struct Quaternion
{
    public Vector3 eulerAngles;
    public static Quaternion identity => default;
    public static Quaternion Euler(float x, float y, float z) => new() { eulerAngles = new Vector3(0, (y % 360 + 360) % 360, 0) };

    public static Vector3 operator *(Quaternion q, Vector3 v)
    {
        var a = q.eulerAngles.y * MathF.PI / 180f;
        return new Vector3(v.x * MathF.Cos(a) + v.z * MathF.Sin(a), v.y, v.z * MathF.Cos(a) - v.x * MathF.Sin(a));
    }
}

public static class Mathf
{
    /// <summary>Halves round to even.</summary>
    public static int RoundToInt(float f) => (int)Math.Round(f);
    public static float Abs(float f) => Math.Abs(f);
}

public static class Random
{
    static readonly System.Random Source = new();

    /// <summary>The maximum is exclusive; min comes back when max is not above it.</summary>
    public static int Range(int min, int max) => max > min ? Source.Next(min, max) : min;
}

public class Collider : Component
{
    public bool enabled = true;
    public bool isTrigger;
    public Vector3 size = new(1, 1, 1);
}

public static class Physics
{
    /// <summary>Finds the enabled colliders of active objects whose boxes overlap the given box; the box is not turned.</summary>
    public static int OverlapBoxNonAlloc(Vector3 center, Vector3 halfExtents, Collider[] results, Quaternion orientation, int mask)
    {
        // The orientation and mask are ignored here. Unity turns the box by the orientation, and a
        // mask of 0 matches no layer.
        var count = 0;
        foreach (var c in Object.FindObjectsByType<Collider>(FindObjectsInactive.Exclude, FindObjectsSortMode.None))
        {
            var d = c.transform.position - center;
            if (!c.enabled || count == results.Length ||
                Math.Abs(d.x) > halfExtents.x + c.size.x / 2 || Math.Abs(d.y) > halfExtents.y + c.size.y / 2 ||
                Math.Abs(d.z) > halfExtents.z + c.size.z / 2) { continue; }
            results[count++] = c;
        }
        return count;
    }
}

public class Sprite : Object;

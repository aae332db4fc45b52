// Stand-in for the Unity engine: the objects, maths and time that src/ uses, and the frame loop
// that Unity runs. Nothing is drawn and there is no world space: a position stays local to its
// parent, whatever SetParent's worldPositionStays says.
using System.Reflection;

namespace UnityEngine;

#pragma warning disable CS0660, CS0661
public class Object
{
    internal bool destroyed;
    public virtual string name { get; set; } = "";

    static bool Alive(Object? o) => o is not null && !o.destroyed;
    public static implicit operator bool(Object? o) => Alive(o);
    // Unity's rule: a destroyed object compares equal to null.
    public static bool operator ==(Object? a, Object? b) => ReferenceEquals(a, b) || !Alive(a) && !Alive(b);
    public static bool operator !=(Object? a, Object? b) => !(a == b);

    /// <summary>Destroys a GameObject with its children, calling OnDestroy on their behaviours.</summary>
    public static void Destroy(Object obj)
    {
        if (!obj) return;
        obj.destroyed = true;
        if (obj is not GameObject go) return;
        go.transform.SetParent(null, false);
        foreach (var child in go.transform.children.ToArray()) Destroy(child.gameObject);
        foreach (var c in go.components)
        {
            c.destroyed = true;
            if (c is MonoBehaviour b) b.Call("OnDestroy");
        }
    }

    /// <summary>Clones the component's GameObject and returns the clone's component.</summary>
    public static T Instantiate<T>(T original) where T : Component
    {
        var go = original.gameObject;
        return (T)Clone(go).components[go.components.IndexOf(original)];
    }

    static GameObject Clone(GameObject source)
    {
        var go = new GameObject(source.name + "(Clone)");
        go.components.Clear();
        foreach (var c in source.components)
        {
            var copy = (Component)c.MemberwiseClone();
            copy.gameObject = go;
            go.components.Add(copy);
        }
        go.transform.parent = null;
        go.transform.children = new();
        return go;
    }
}

public sealed class GameObject : Object
{
    internal readonly List<Component> components = new();
    public GameObject(string name)
    {
        this.name = name;
        AddComponent<RectTransform>();
    }
    public Transform transform => (Transform)components[0];

    /// <summary>A MonoBehaviour is made through its IntPtr constructor, as the IL2CPP host does.</summary>
    public T AddComponent<T>() where T : Component
    {
        var args = typeof(T).IsSubclassOf(typeof(MonoBehaviour)) ? new object[] { IntPtr.Zero } : null;
        var c = (T)Activator.CreateInstance(typeof(T), args)!;
        c.gameObject = this;
        components.Add(c);
        return c;
    }
}

public class Component : Object
{
    public GameObject gameObject { get; internal set; } = null!;
    public Transform transform => gameObject.transform;
    public override string name { get => gameObject.name; set => gameObject.name = value; }
    public T? GetComponent<T>() where T : Component => gameObject.components.OfType<T>().FirstOrDefault();
}

public class Transform : Component
{
    internal Transform? parent;
    internal List<Transform> children = new();
    public Vector3 localPosition { get; set; }
    public Vector3 localScale { get; set; } = new(1, 1, 1);
    public int childCount => children.Count;
    public Transform GetChild(int index) => children[index];
    public void SetParent(Transform? p, bool worldPositionStays)
    {
        parent?.children.Remove(this);
        parent = p;
        p?.children.Add(this);
    }
}

public class RectTransform : Transform
{
    public Vector2 sizeDelta { get; set; }
}

public class MonoBehaviour : Component
{
    internal static readonly List<MonoBehaviour> all = new();
    internal bool started;
    public MonoBehaviour(IntPtr ptr) => all.Add(this);

    /// <summary>Calls a message method found by name, private or public; an exception is logged, as Unity does.</summary>
    internal void Call(string method)
    {
        try { GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(this, null); }
        catch (TargetInvocationException e) { Console.WriteLine(e.InnerException); }
    }
}

/// <summary>The frame loop: 30 frames a second of unscaled time.</summary>
public static class Frames
{
    public const float Rate = 30;
    static int count;

    public static void Run(float seconds)
    {
        for (var n = (int)Math.Round(seconds * Rate); n > 0; n--) Step();
    }

    static void Step()
    {
        Time.unscaledTime = ++count / Rate;
        MonoBehaviour.all.RemoveAll(b => !b);
        var live = MonoBehaviour.all.ToArray();
        foreach (var b in live)
            if (b && !b.started)
            {
                b.started = true;
                b.Call("Start");
            }
        foreach (var b in live)
            if (b) b.Call("Update");
    }
}

public static class Time
{
    public static float unscaledTime { get; internal set; }
}

public static class Mathf
{
    public static float Clamp(float value, float min, float max) => Math.Clamp(value, min, max);
    public static float Clamp01(float value) => Math.Clamp(value, 0f, 1f);
}

public record struct Vector2(float x, float y);

public record struct Vector3(float x, float y, float z)
{
    public override string ToString() => $"({x}, {y}, {z})";
}

public record struct Color(float r, float g, float b, float a = 1)
{
    public static Color white => new(1, 1, 1);
    public static Color red => new(1, 0, 0);
    public override string ToString() => $"RGBA({r}, {g}, {b}, {a})";
}

// Stand-in for the Unity engine: objects, GameObject hierarchy, components, cloning and small static services.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine;

/// <summary>
/// Each Object joins Engine.objs when built and equals null once destroyed; a GameObject keeps its
/// Transform as first component, and Transforms link parents and children into a tree. Parenting,
/// activation, enabling and Instantiate call Engine.Sync or SyncTree for lifecycle callbacks, and
/// Instantiate keeps Engine.hold raised while it copies.
/// </summary>
public class SerializeField : Attribute { }
public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
public class CreateAssetMenuAttribute : Attribute { public string fileName, menuName; }
public enum CursorLockMode { None, Locked, Confined }
public static class Cursor { public static CursorLockMode lockState; }

public readonly record struct EntityId(int Value);

public class Object
{
    static int ids;
    internal int id = ++ids;
    internal bool destroyed;
    public Object() => Engine.objs.Add(this);
    public virtual string name { get; set; } = "";
    public EntityId GetEntityId() => new(id);
    public override bool Equals(object o) => o is Object x ? this == x : o is null && destroyed;
    public override int GetHashCode() => id;
    public static implicit operator bool(Object o) => o is not null && !o.destroyed;
    public static bool operator ==(Object a, Object b) => a is null ? b is null || b.destroyed : b is null ? a.destroyed : ReferenceEquals(a, b);
    public static bool operator !=(Object a, Object b) => !(a == b);

    /// <summary>
    /// Destruction is immediate here, calling OnDisable and OnDestroy and removing children first,
    /// whereas Unity delays it until after the current frame's update.
    /// </summary>
    public static void Destroy(Object o)
    {
        if (!o) return;
        if (o is GameObject g) Kill(g);
        else if (o is Component c and not Transform) { KillC(c); c.gameObject.comps.Remove(c); }
        else if (o is not Component) o.destroyed = true;
    }
    static void Kill(GameObject g)
    {
        foreach (var k in g.transform.kids.ToArray()) Kill(k.gameObject);
        foreach (var c in g.comps.ToArray()) KillC(c);
        g.transform.p?.kids.Remove(g.transform);
        g.destroyed = true;
    }
    static void KillC(Component c)
    {
        if (c is Behaviour b)
        {
            if (b.on) { b.on = false; Engine.Call(b, "OnDisable"); }
            if (b.awoken) Engine.Call(b, "OnDestroy");
        }
        c.destroyed = true;
    }

    public static void DontDestroyOnLoad(Object o)
    {
        var g = (o as GameObject ?? (o as Component)?.gameObject)?.transform.root.gameObject;
        if (!g) return;
        g.sc = SceneManager.Ddol;
        Engine.SyncTree(g);
    }

    public static T FindAnyObjectByType<T>() where T : Object => FindObjectsByType<T>().FirstOrDefault();
    public static T[] FindObjectsByType<T>() where T : Object =>
        Engine.objs.OfType<T>().Where(o => !o.destroyed && (o as GameObject ?? (o as Component)?.gameObject)?.Live == true).ToArray();

    // Copies serialized fields (engine components: all), lists and structs; inner references point at the copies.
    public static T Instantiate<T>(T original, Transform parent = null) where T : Object
    {
        var src = original as GameObject ?? (original as Component).gameObject;
        var map = new Dictionary<object, object>();
        Engine.hold++;
        GameObject root;
        try
        {
            root = Clone(src, map);
            root.name = src.name + "(Clone)";
            root.sc = SceneManager.Target;
            if (parent) root.transform.SetParent(parent, false);
            else root.transform.SetPositionAndRotation(src.transform.position, src.transform.rotation);
            foreach (var (o, c) in map)
                if (o is Component oc and not Transform)
                {
                    Copy(o, c, map, oc is not MonoBehaviour, 0);
                    if (o is Behaviour ob) ((Behaviour)c).en = ob.en;
                }
        }
        finally { Engine.hold--; }
        Engine.SyncTree(root);
        return (T)map[original];
    }
    static GameObject Clone(GameObject g, Dictionary<object, object> map)
    {
        var c = new GameObject(g.name) { active = g.active, layer = g.layer };
        map[g] = c;
        map[g.transform] = c.transform;
        (c.transform.lp, c.transform.lr) = (g.transform.lp, g.transform.lr);
        foreach (var o in g.comps.Skip(1)) map[o] = c.Add(o.GetType());
        foreach (var k in g.transform.kids) Clone(k.gameObject, map).transform.SetParent(c.transform, false);
        return c;
    }
    static void Copy(object o, object c, Dictionary<object, object> map, bool all, int d)
    {
        for (var t = o.GetType(); t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != null; t = t.BaseType)
            foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                if (all || (f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute)))
                    f.SetValue(c, Map(f.GetValue(o), map, d));
    }
    static object Map(object v, Dictionary<object, object> map, int d)
    {
        if (v is Object u) return map.TryGetValue(u, out var m) ? m : u;
        var t = v?.GetType();
        if (v is IList l && (t.IsArray || t.IsGenericType))
        {
            var n = t.IsArray ? Array.CreateInstance(t.GetElementType(), l.Count) : (IList)Activator.CreateInstance(t);
            for (int i = 0; i < l.Count; i++)
                if (t.IsArray) n[i] = Map(l[i], map, d); else n.Add(Map(l[i], map, d));
            return n;
        }
        // A copied field holding a non-list System type such as a Dictionary ends up shared with
        // the clone, whereas Unity does not serialize it and the clone keeps its own initial
        // value.
        if (v == null || d > 8 || t.IsPrimitive || t.IsEnum || t.Namespace?.StartsWith("System") == true || !(t.IsValueType || t.IsDefined(typeof(SerializableAttribute)))) return v;
        var c = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(v, null);
        Copy(v, c, map, false, d + 1);
        return c;
    }
}

public class GameObject : Object
{
    internal readonly List<Component> comps = new();
    internal bool active = true;
    internal Scene sc;
    public int layer;
    public Transform transform { get; }
    public GameObject(string name = "New Game Object")
    {
        this.name = name;
        sc = SceneManager.Target;
        transform = new Transform { gameObject = this };
        comps.Add(transform);
    }
    public Scene scene => transform.root.gameObject.sc;
    public bool activeInHierarchy => active && (transform.p is null || transform.p.gameObject.activeInHierarchy);
    internal bool Live => !destroyed && activeInHierarchy && scene.isLoaded;
    public void SetActive(bool v) { active = v; Engine.SyncTree(this); }
    internal Component Add(Type t)
    {
        var c = (Component)Activator.CreateInstance(t);
        c.gameObject = this;
        comps.Add(c);
        return c;
    }
    public T AddComponent<T>() where T : Component
    {
        var c = (T)Add(typeof(T));
        if (c is Behaviour b) Engine.Sync(b);
        return c;
    }
    public T GetComponent<T>() => comps.OfType<T>().FirstOrDefault();
    public T[] GetComponents<T>() => comps.OfType<T>().ToArray();
    public bool TryGetComponent<T>(out T c) => (c = GetComponent<T>()) != null;
    public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
    public T[] GetComponentsInChildren<T>(bool includeInactive = false)
    {
        var r = new List<T>();
        void Walk(GameObject g)
        {
            if (!includeInactive && !g.activeInHierarchy) return;
            r.AddRange(g.comps.OfType<T>());
            foreach (var k in g.transform.kids) Walk(k.gameObject);
        }
        Walk(this);
        return r.ToArray();
    }
}

public class Component : Object
{
    public GameObject gameObject { get; internal set; }
    public Transform transform => gameObject.transform;
    public override string name { get => gameObject.name; set => gameObject.name = value; }
    public T GetComponent<T>() => gameObject.GetComponent<T>();
    public T[] GetComponents<T>() => gameObject.GetComponents<T>();
    public bool TryGetComponent<T>(out T c) => gameObject.TryGetComponent(out c);
}

public class Behaviour : Component
{
    internal bool en = true, awoken, on, started;
    public bool enabled { get => en; set { en = value; Engine.Sync(this); } }
}

public class MonoBehaviour : Behaviour { }

public class ScriptableObject : Object
{
    /// <summary>
    /// Unlike Unity's, this CreateInstance calls neither Awake nor OnEnable.
    /// </summary>
    public static T CreateInstance<T>() where T : ScriptableObject => Activator.CreateInstance<T>();
}

public class Transform : Component
{
    internal Vector3 lp;
    internal Quaternion lr = Quaternion.identity;
    internal Transform p;
    internal readonly List<Transform> kids = new();
    public Transform parent { get => p; set => SetParent(value); }
    public Transform root => p is null ? this : p.root;
    public Vector3 localPosition { get => lp; set => lp = value; }
    public Quaternion localRotation { get => lr; set => lr = value; }
    /// <summary>
    /// Transforms here have no scale, so world positions ignore the parent scale Unity would apply.
    /// </summary>
    public Vector3 position { get => p is null ? lp : p.position + p.rotation * lp; set => lp = p is null ? value : Quaternion.Inverse(p.rotation) * (value - p.position); }
    public Quaternion rotation { get => p is null ? lr : p.rotation * lr; set => lr = p is null ? value : Quaternion.Inverse(p.rotation) * value; }
    public Vector3 forward => rotation * Vector3.forward;
    public Vector3 right => rotation * Vector3.right;
    public void SetPositionAndRotation(Vector3 pos, Quaternion rot) { position = pos; rotation = rot; }
    public void SetParent(Transform np, bool worldPositionStays = true)
    {
        if (ReferenceEquals(np, p)) return;
        Vector3 wp = position; Quaternion wr = rotation; var s = gameObject.scene;
        p?.kids.Remove(this);
        p = np;
        np?.kids.Add(this);
        if (np is null) gameObject.sc = s;
        if (worldPositionStays) SetPositionAndRotation(wp, wr);
        Engine.SyncTree(gameObject);
    }
}

public static class Time
{
    /// <summary>
    /// Every frame lasts a fixed 0.02 seconds here, while Unity measures each frame.
    /// </summary>
    public static float deltaTime => 0.02f;
    public static float unscaledDeltaTime => 0.02f;
    public static float fixedDeltaTime => 0.02f;
    public static int frameCount { get; internal set; }
}

public static class Debug
{
    public static void Log(object m) => Console.WriteLine(m);
    public static void LogError(object m) => Console.Error.WriteLine("Error: " + m);
    public static void LogException(Exception e) => Console.Error.WriteLine("Exception: " + e);
}

public record struct LayerMask(int value)
{
    public static implicit operator int(LayerMask l) => l.value;
    public static implicit operator LayerMask(int i) => new(i);
    public static int NameToLayer(string name) => name == null ? -1 : Array.IndexOf(Engine.Layers, name);
}

public class AsyncOperation
{
    Action<AsyncOperation> done;
    public bool isDone { get; private set; }
    public event Action<AsyncOperation> completed
    {
        add { if (isDone) value(this); else done += value; }
        remove => done -= value;
    }
    internal void Finish() { isDone = true; done?.Invoke(this); done = null; }
}

// Stand-in for the Unity engine: the host's frame loop, main-thread queue and reflective lifecycle calls.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine.AddressableAssets;
using UnityEngine.SceneManagement;

namespace UnityEngine;

public static class Engine
{
    public static string[] Layers = new string[32];
    public static Dictionary<string, Action> Scenes = new();
    internal static List<Object> objs = new();
    internal static int hold;
    static List<Action> next = new();
    static ConcurrentQueue<Action> queue = new();
    static List<Behaviour> starts = new();
    static Dictionary<(Type, string), MethodInfo> methods = new();

    sealed class MainContext : SynchronizationContext
    {
        public override void Post(SendOrPostCallback d, object s) => queue.Enqueue(() => d(s));
    }

    public static void NextFrame(Action a) { lock (next) next.Add(a); }

    public static void Reset()
    {
        foreach (var o in objs) o.destroyed = true;
        objs.Clear();
        lock (next) next.Clear();
        queue.Clear();
        starts.Clear();
        Layers = new string[32];
        Scenes.Clear();
        SceneManager.Reset();
        Addressables.Reset();
        Physics.Reset();
        Time.frameCount = 0;
        SynchronizationContext.SetSynchronizationContext(new MainContext());
    }

    public static void RunFrame()
    {
        List<Action> now;
        lock (next) { now = next; next = new(); }
        foreach (var a in now) queue.Enqueue(a);
        while (queue.TryDequeue(out var a))
            try { a(); } catch (Exception e) { Debug.LogException(e); }
        var s = starts.ToArray();
        starts.Clear();
        foreach (var b in s)
            if (b.on && !b.started) { b.started = true; Call(b, "Start"); }
        // FixedUpdate and a physics step run exactly once per frame here, unlike Unity, which runs
        // them zero or more times per frame to follow a fixed timestep.
        Each("FixedUpdate");
        if (Physics.simulationMode == SimulationMode.FixedUpdate) Physics.Step();
        Each("Update");
        if (Physics.simulationMode == SimulationMode.Update) Physics.Step();
        Each("LateUpdate");
        objs.RemoveAll(o => o.destroyed);
        Time.frameCount++;
    }

    static void Each(string m)
    {
        foreach (var b in objs.OfType<MonoBehaviour>().ToArray())
            if (b.on && b.started) Call(b, m);
    }

    internal static void Call(Object o, string m, object arg = null)
    {
        var t = o.GetType();
        if (!methods.TryGetValue((t, m), out var mi))
        {
            var ps = arg == null ? Type.EmptyTypes : new[] { typeof(Collider) };
            for (var b = t; mi == null && b != null && b != typeof(Behaviour); b = b.BaseType)
                mi = b.GetMethod(m, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, ps, null);
            methods[(t, m)] = mi;
        }
        if (mi == null || o.destroyed) return;
        try { mi.Invoke(o, BindingFlags.DoNotWrapExceptions, null, arg == null ? null : new[] { arg }, null); }
        catch (Exception e) { Debug.LogException(e); }
    }

    internal static void Sync(Behaviour b)
    {
        if (hold > 0 || b.destroyed) return;
        if (!b.awoken && b.gameObject.Live) { b.awoken = true; Call(b, "Awake"); }
        var want = b.awoken && b.en && !b.destroyed && b.gameObject.Live;
        if (want == b.on) return;
        b.on = want;
        if (want && !b.started) starts.Add(b);
        Call(b, want ? "OnEnable" : "OnDisable");
    }

    internal static void SyncTree(GameObject g)
    {
        if (hold > 0 || g.destroyed) return;
        foreach (var c in g.comps.ToArray())
            if (c is Behaviour b) Sync(b);
        foreach (var k in g.transform.kids.ToArray()) SyncTree(k.gameObject);
    }
}

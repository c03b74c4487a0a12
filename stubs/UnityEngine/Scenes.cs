// Stand-in for the Unity engine: scenes, built by host-registered builders (Engine.Scenes).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement;

public enum LoadSceneMode { Single, Additive }

public readonly record struct Scene(int handle)
{
    SceneManager.Data D => SceneManager.data.TryGetValue(handle, out var d) ? d : null;
    public string name => D?.name;
    public bool isLoaded => D?.loaded == true;
    public bool IsValid() => D != null;
    public GameObject[] GetRootGameObjects()
    {
        var s = this;
        return Engine.objs.OfType<GameObject>().Where(g => !g.destroyed && g.transform.p is null && g.sc == s).ToArray();
    }
}

public static class SceneManager
{
    internal sealed class Data { public string name; public bool loaded; }
    internal static readonly Dictionary<int, Data> data = new();
    static int ids;
    static Scene active, building, ddol;
    public static event Action<Scene, LoadSceneMode> sceneLoaded;

    internal static Scene Target => building.handle != 0 ? building : active;
    internal static Scene Ddol => ddol.IsValid() ? ddol : ddol = Create("DontDestroyOnLoad", true);

    internal static void Reset() { data.Clear(); active = building = ddol = default; }

    internal static Scene Create(string name, bool loaded = false)
    {
        data[++ids] = new Data { name = name, loaded = loaded };
        return new Scene(ids);
    }

    public static bool SetActiveScene(Scene s)
    {
        if (!s.isLoaded) return false;
        active = s;
        return true;
    }

    /// <summary>
    /// The load finishes within this call, unlike Unity, which completes LoadScene in the next
    /// frame.
    /// </summary>
    public static void LoadScene(string name, LoadSceneMode mode = LoadSceneMode.Single) => Activate(Create(name), mode);

    internal static void Activate(Scene s, LoadSceneMode mode)
    {
        if (mode == LoadSceneMode.Single)
        {
            foreach (var h in data.Where(d => d.Value.loaded && d.Key != ddol.handle).Select(d => d.Key).ToList())
                Unload(new Scene(h));
            active = s;
        }
        building = s;
        // A name with no registered builder is only logged, and the scene still counts as loaded;
        // Unity refuses to load a scene that is missing from the build.
        try { Engine.Scenes[s.name](); }
        catch (Exception e) { Debug.LogException(e); }
        finally { building = default; }
        data[s.handle].loaded = true;
        if (!active.isLoaded) active = s;
        foreach (var g in s.GetRootGameObjects()) Engine.SyncTree(g);
        try { sceneLoaded?.Invoke(s, mode); }
        catch (Exception e) { Debug.LogException(e); }
    }

    internal static void Unload(Scene s)
    {
        foreach (var g in s.GetRootGameObjects()) Object.Destroy(g);
        data.Remove(s.handle);
        if (active == s) active = new Scene(data.FirstOrDefault(d => d.Value.loaded && d.Key != ddol.handle).Key);
    }
}

// Stand-in for Addressables: a host-filled catalog; every operation completes on the next frame.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.ResourceManagement.ResourceLocations;
using UnityEngine.ResourceManagement.ResourceProviders;
using UnityEngine.SceneManagement;

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    /// <summary>
    /// Loads resolve a key, an AssetReference's RuntimeKey or a location's PrimaryKey against the
    /// catalog by entry name or label. Later runs the work on the next frame and records any
    /// exception on the Op instead of throwing. Scene loads queue a Load record. Pump activates
    /// queued scenes from the front once each is loaded and allowed to activate, then completes its
    /// handle.
    /// </summary>
    public enum AsyncOperationStatus { None, Succeeded, Failed }

    internal sealed class Op<T> : TaskCompletionSource<T>
    {
        public Exception error;
        public bool released;
        public Op() : base(TaskCreationOptions.RunContinuationsAsynchronously) { }
        public void Done(T r, Exception e = null)
        {
            error = e;
            if (e != null) Debug.LogError(e.Message);
            SetResult(r);
        }
    }

    public struct AsyncOperationHandle<TObject>
    {
        internal Op<TObject> op;
        // As in Unity, a handle that is not valid reports done; reading the Result of one that never loaded throws.
        public bool IsDone => !IsValid() || op.Task.IsCompleted;
        public TObject Result => op == null ? throw new InvalidOperationException("Attempting to use an invalid operation handle")
            : op.Task.IsCompleted ? op.Task.Result : default;
        public AsyncOperationStatus Status => op?.Task.IsCompleted != true ? default : op.error == null ? AsyncOperationStatus.Succeeded : AsyncOperationStatus.Failed;
        public Exception OperationException => op?.error;
        public Task<TObject> Task => op.Task;
        public bool IsValid() => op is { released: false };
        /// <summary>
        /// Release only flags the shared operation, so every copy of the handle turns invalid yet
        /// the asset is kept, whereas Addressables counts references and unloads an asset once none
        /// remain.
        /// </summary>
        public void Release()
        {
            if (op != null) op.released = true;
        }
    }
}

namespace UnityEngine.ResourceManagement.ResourceLocations
{
    public interface IResourceLocation { string PrimaryKey { get; } }
}

namespace UnityEngine.ResourceManagement.ResourceProviders
{
    public struct SceneInstance
    {
        internal AddressableAssets.Addressables.Load load;
        public Scene Scene => load?.scene ?? default;
        public AsyncOperation ActivateAsync()
        {
            load.activate = true;
            Engine.NextFrame(AddressableAssets.Addressables.Pump);
            return load.aop;
        }
    }
}

namespace UnityEngine.AddressableAssets
{
    public class AssetReference
    {
        [SerializeField] string m_AssetGUID;
        public AssetReference(string guid) => m_AssetGUID = guid;
        public virtual object RuntimeKey => m_AssetGUID;
    }

    public static class Addressables
    {
        internal sealed class Load
        {
            public Scene scene;
            public LoadSceneMode mode;
            public bool loaded, activate;
            public Op<SceneInstance> op = new();
            public AsyncOperation aop = new();
        }
        sealed record Location(string PrimaryKey) : IResourceLocation;

        static readonly Dictionary<string, (object asset, string[] labels)> catalog = new();
        static readonly List<Load> loads = new();
        static readonly HashSet<GameObject> instances = new();

        public static void AddToCatalog(string key, object asset, params string[] labels) => catalog[key] = (asset, labels);

        internal static void Reset() { catalog.Clear(); loads.Clear(); instances.Clear(); }

        static string Key(object k) => k is AssetReference r ? r.RuntimeKey?.ToString() : k is IResourceLocation l ? l.PrimaryKey : k?.ToString();
        static IEnumerable<KeyValuePair<string, (object asset, string[] labels)>> Match(object key) =>
            catalog.Where(e => e.Key == Key(key) || e.Value.labels.Contains(Key(key)));
        static T Get<T>(object key)
        {
            var a = catalog.TryGetValue(Key(key) ?? "", out var e) ? e.asset : null;
            return a is T t ? t : a is GameObject g && g.GetComponent<T>() is T c ? c : throw new KeyNotFoundException($"No {typeof(T).Name} for key {Key(key)}");
        }

        static AsyncOperationHandle<T> Later<T>(Func<T> f)
        {
            var op = new Op<T>();
            Engine.NextFrame(() =>
            {
                try { op.Done(f()); }
                catch (Exception e) { op.Done(default, e); }
            });
            return new AsyncOperationHandle<T> { op = op };
        }

        public static AsyncOperationHandle<T> LoadAssetAsync<T>(object key) => Later(() => Get<T>(key));

        public static AsyncOperationHandle<IList<T>> LoadAssetsAsync<T>(object key, Action<T> callback = null) => Later<IList<T>>(() =>
        {
            var list = Match(key).Select(e => e.Value.asset).OfType<T>().ToList();
            if (list.Count == 0) throw new KeyNotFoundException($"No asset for key {Key(key)}");
            if (callback != null) list.ForEach(callback);
            return list;
        });

        public static AsyncOperationHandle<IList<IResourceLocation>> LoadResourceLocationsAsync(object key) =>
            Later<IList<IResourceLocation>>(() => Match(key).Select(e => (IResourceLocation)new Location(e.Key)).ToList());

        public static AsyncOperationHandle<GameObject> InstantiateAsync(object key, Transform parent = null) => Later(() =>
        {
            var g = Object.Instantiate(Get<GameObject>(key), parent);
            instances.Add(g);
            return g;
        });

        public static bool ReleaseInstance(GameObject instance)
        {
            if (instance is null || !instances.Remove(instance)) return false;
            Object.Destroy(instance);
            return true;
        }

        public static void Release<T>(AsyncOperationHandle<T> handle) => handle.Release();

        // The scene builder's name is the key, or the key's catalog entry when that is a string.
        public static AsyncOperationHandle<SceneInstance> LoadSceneAsync(object key, LoadSceneMode loadMode = LoadSceneMode.Single, bool activateOnLoad = true)
        {
            var k = Key(key) ?? "";
            var name = catalog.TryGetValue(k, out var e) && e.asset is string s ? s : k;
            if (!Engine.Scenes.ContainsKey(name)) return Later<SceneInstance>(() => throw new KeyNotFoundException($"No scene for key {k}"));
            var l = new Load { scene = SceneManager.Create(name), mode = loadMode, activate = activateOnLoad };
            loads.Add(l);
            Engine.NextFrame(() =>
            {
                l.loaded = true;
                if (!activateOnLoad) l.op.Done(new SceneInstance { load = l });
                Pump();
            });
            return new AsyncOperationHandle<SceneInstance> { op = l.op };
        }

        // Activates in the order asked for; a scene waiting for ActivateAsync holds back later ones.
        internal static void Pump()
        {
            while (loads.Count > 0 && loads[0].loaded && loads[0].activate)
            {
                var l = loads[0];
                loads.RemoveAt(0);
                SceneManager.Activate(l.scene, l.mode);
                l.aop.Finish();
                if (!l.op.Task.IsCompleted) l.op.Done(new SceneInstance { load = l });
            }
        }

        public static AsyncOperationHandle<SceneInstance> UnloadSceneAsync(AsyncOperationHandle<SceneInstance> handle) => Later(() =>
        {
            var scene = handle.Result;
            loads.Remove(scene.load);
            if (!scene.Scene.IsValid()) throw new ArgumentException("Scene to unload is not valid");
            SceneManager.Unload(scene.Scene);
            scene.load.op.released = true;
            return scene;
        });
    }
}

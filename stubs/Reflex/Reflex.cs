// Stand-in for Reflex: containers with parent chains, type/value bindings, [Inject] and per-scene containers.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Reflex.Attributes;
using Reflex.Enums;
using Reflex.Injectors;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Reflex.Enums
{
    public enum Lifetime { Singleton, Transient }

    public enum Resolution { Lazy, Eager }
}

namespace Reflex.Attributes
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Method)]
    public sealed class InjectAttribute : Attribute { }
}

namespace Reflex.Core
{
    public interface IInstaller
    {
        void InstallBindings(ContainerBuilder containerBuilder);
    }

    public class SceneScope : MonoBehaviour { }

    internal sealed class Binding
    {
        public Type Type;
        public object Value;
        public bool HasValue;
        public Lifetime Lifetime;
        public Resolution Resolution;
        public Container Owner;
    }

    /// <summary>
    /// This stub container has no Dispose. Reflex's Container is IDisposable and disposes the
    /// disposable instances it created.
    /// </summary>
    public sealed class Container
    {
        private static readonly HashSet<Binding> Making = new();
        internal readonly Dictionary<Type, Binding> Bindings = new();

        internal Container(Container parent) { Parent = parent; }

        public static Container RootContainer { get; internal set; }

        public Container Parent { get; }

        public T Resolve<T>() => (T)Resolve(typeof(T));

        public object Resolve(Type contract)
        {
            for (var c = this; c != null; c = c.Parent)
                if (c.Bindings.TryGetValue(contract, out var b))
                    return Get(b);
            // This stub throws InvalidOperationException for an unbound contract, where Reflex
            // throws its own UnknownContractException.
            throw new InvalidOperationException($"Reflex: no binding for {contract.FullName}");
        }

        private object Get(Binding b)
        {
            if (b.HasValue)
                return b.Value;
            if (!Making.Add(b))
                throw new InvalidOperationException($"Reflex: circular dependency of {b.Type.FullName}");
            try
            {
                var maker = b.Lifetime == Lifetime.Singleton ? b.Owner : this;
                var made = maker.Construct(b.Type);
                if (b.Lifetime == Lifetime.Singleton)
                    (b.Value, b.HasValue) = (made, true);
                return made;
            }
            finally
            {
                Making.Remove(b);
            }
        }

        private object Construct(Type type)
        {
            var ctor = type.GetConstructors().OrderByDescending(c => c.GetParameters().Length).FirstOrDefault();
            var made = ctor == null
                ? Activator.CreateInstance(type)
                : ctor.Invoke(BindingFlags.DoNotWrapExceptions, null, ResolveAll(ctor.GetParameters()), null);
            Inject(made);
            return made;
        }

        internal object[] ResolveAll(ParameterInfo[] parameters) => parameters.Select(p => Resolve(p.ParameterType)).ToArray();

        internal void Inject(object target)
        {
            var members = new List<MemberInfo>();
            const BindingFlags flags = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            for (var t = target.GetType(); t != null && t != typeof(object); t = t.BaseType)
                members.InsertRange(0, t.GetMembers(flags).Where(m => m.IsDefined(typeof(InjectAttribute), false)));
            foreach (var m in members.OrderBy(m => m is MethodInfo ? 1 : 0))
            {
                if (m is FieldInfo f)
                    f.SetValue(target, Resolve(f.FieldType));
                else if (m is PropertyInfo p)
                    p.SetValue(target, Resolve(p.PropertyType));
                else if (m is MethodInfo method)
                    method.Invoke(target, BindingFlags.DoNotWrapExceptions, null, ResolveAll(method.GetParameters()), null);
            }
        }
    }

    public sealed class ContainerBuilder
    {
        private readonly List<(Type[] Contracts, Binding Binding)> _registrations = new();
        internal bool IsRoot;

        public Container Parent { get; private set; }

        public event Action<Container> OnContainerBuilt;

        public ContainerBuilder SetParent(Container parent)
        {
            Parent = parent;
            return this;
        }

        public ContainerBuilder RegisterType(Type type, Type[] contracts, Lifetime lifetime, Resolution resolution) =>
            Add(type, contracts, new Binding { Type = type, Lifetime = lifetime, Resolution = resolution });

        public ContainerBuilder RegisterType(Type type, Lifetime lifetime, Resolution resolution) =>
            RegisterType(type, new[] { type }, lifetime, resolution);

        public ContainerBuilder RegisterValue<T>(T value, Type[] contracts = null)
        {
            var type = value?.GetType() ?? typeof(T);
            return Add(type, contracts ?? new[] { type }, new Binding { Type = type, Value = value, HasValue = true });
        }

        private ContainerBuilder Add(Type type, Type[] contracts, Binding binding)
        {
            foreach (var contract in contracts)
                if (!contract.IsAssignableFrom(type))
                    throw new ArgumentException($"Reflex: {type.FullName} is not a {contract.FullName}");
            _registrations.Add((contracts, binding));
            return this;
        }

        public Container Build()
        {
            var container = new Container(Parent);
            foreach (var (contracts, binding) in _registrations)
            {
                binding.Owner = container;
                foreach (var contract in contracts)
                    container.Bindings[contract] = binding;
            }
            if (IsRoot)
                Container.RootContainer = container;
            foreach (var (contracts, binding) in _registrations)
                if (binding.Resolution == Resolution.Eager && !binding.HasValue && binding.Lifetime != Lifetime.Transient)
                    container.Resolve(contracts[0]);
            OnContainerBuilt?.Invoke(container);
            return container;
        }
    }

    public static class ReflexSceneManager
    {
        private static readonly Dictionary<int, List<Action<ContainerBuilder>>> PreInstalls = new();

        static ReflexSceneManager() => SceneManager.sceneLoaded += OnSceneLoaded;

        public static void PreInstallScene(Scene scene, Action<ContainerBuilder> install)
        {
            if (!PreInstalls.TryGetValue(scene.handle, out var list))
                PreInstalls[scene.handle] = list = new List<Action<ContainerBuilder>>();
            list.Add(install);
        }

        public static Container BuildProjectContainer(GameObject project)
        {
            var builder = new ContainerBuilder { IsRoot = true };
            foreach (var installer in project.GetComponents<Component>().OfType<IInstaller>())
                installer.InstallBindings(builder);
            return builder.Build();
        }

        private static void OnSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            var builder = new ContainerBuilder().SetParent(Container.RootContainer);
            if (PreInstalls.Remove(scene.handle, out var list))
                foreach (var install in list)
                    install(builder);
            var roots = scene.GetRootGameObjects();
            var scope = roots.SelectMany(r => r.GetComponentsInChildren<SceneScope>(true)).FirstOrDefault();
            if (scope != null)
                foreach (var installer in scope.GetComponents<Component>().OfType<IInstaller>())
                    installer.InstallBindings(builder);
            var container = builder.Build();
            foreach (var root in roots)
                GameObjectInjector.InjectRecursive(root, container);
        }
    }
}

namespace Reflex.Injectors
{
    public static class GameObjectInjector
    {
        public static void InjectRecursive(GameObject gameObject, Core.Container container)
        {
            foreach (var behaviour in gameObject.GetComponentsInChildren<MonoBehaviour>(true))
                container.Inject(behaviour);
        }

        public static void InjectRecursiveMany(List<GameObject> gameObjects, Core.Container container)
        {
            foreach (var gameObject in gameObjects)
                InjectRecursive(gameObject, container);
        }
    }
}

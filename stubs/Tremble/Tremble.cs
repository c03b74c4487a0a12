// Stand-in for Tremble map import: entity attributes, map processors and BSP entities with their key-values.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace TinyGoose.Tremble
{
    /// <summary>
    /// Attributes keep none of their arguments, both processor hooks do nothing unless overridden,
    /// and GetClassname gives null without a classname key.
    /// </summary>
    public enum BrushType { Solid, Trigger }

    public sealed class PrefabEntityAttribute : Attribute { }

    public sealed class PointEntityAttribute : Attribute
    {
        public PointEntityAttribute(float capSize = 1f) { }
    }

    public sealed class BrushEntityAttribute : Attribute
    {
        public BrushEntityAttribute(string name = null, BrushType brushType = BrushType.Solid) { }
    }

    public class Worldspawn : MonoBehaviour { }

    public class MapBsp { }

    public class BspEntity
    {
        public Dictionary<string, string> KeyValues { get; } = new();
    }

    public static class MapBspGetters
    {
        public static string GetClassname(BspEntity entity) => entity.KeyValues.TryGetValue("classname", out var name) ? name : null;
    }

    public abstract class MapProcessorBase
    {
        public virtual void ProcessWorldSpawnProperties(MapBsp mapBsp, BspEntity entity, GameObject rootGameObject) { }

        public virtual void ProcessBrushEntity(MapBsp mapBsp, BspEntity entity, GameObject brush) { }
    }

    public interface IOnImportFromMapEntity
    {
        void OnImportFromMapEntity(MapBsp mapBsp, BspEntity entity);
    }
}

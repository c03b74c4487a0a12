// Stand-in for Visual Scripting: DoNotSerialize and AddComponent on a component.
using System;
using UnityEngine;

namespace Unity.VisualScripting
{
    public sealed class DoNotSerializeAttribute : Attribute { }

    public static class ComponentHolderProtocol
    {
        public static T AddComponent<T>(this Component component) where T : Component => component.gameObject.AddComponent<T>();
    }
}

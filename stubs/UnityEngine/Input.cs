// Stand-in for the Input System: action assets, maps and actions that the host drives with Perform/Cancel.
using System;
using System.Collections.Generic;

namespace UnityEngine.InputSystem;

public class InputActionAsset : ScriptableObject
{
    public List<InputActionMap> actionMaps { get; } = new();
    public InputActionMap AddActionMap(string name)
    {
        var m = new InputActionMap(name);
        actionMaps.Add(m);
        return m;
    }
    public InputActionMap FindActionMap(string name) => actionMaps.Find(m => m.name == name);
}

public sealed class InputActionMap
{
    public InputActionMap(string name) => this.name = name;
    public string name { get; }
    public List<InputAction> actions { get; } = new();
    public bool enabled { get; private set; }
    public InputAction AddAction(string name)
    {
        var a = new InputAction(name) { actionMap = this };
        actions.Add(a);
        return a;
    }
    public InputAction FindAction(string name) => actions.Find(a => a.name == name);
    public void Enable() => enabled = true;
    public void Disable()
    {
        foreach (var a in actions)
            if (a.held) a.Cancel();
        enabled = false;
    }
}

public sealed class InputAction
{
    public InputAction(string name) => this.name = name;
    public string name { get; }
    public InputActionMap actionMap { get; internal set; }
    public bool enabled => actionMap?.enabled == true;
    internal bool held;
    public event Action<CallbackContext> performed, canceled;

    public void Perform(object value)
    {
        if (!enabled) return;
        held = true;
        Raise(performed, value);
    }
    public void Cancel()
    {
        if (!enabled) return;
        held = false;
        Raise(canceled, null);
    }
    void Raise(Action<CallbackContext> e, object v)
    {
        if (e == null) return;
        foreach (Action<CallbackContext> h in e.GetInvocationList())
            try { h(new CallbackContext { value = v }); }
            catch (Exception x) { Debug.LogException(x); }
    }

    public struct CallbackContext
    {
        internal object value;
        /// <summary>
        /// A value of another type reads as default here, unlike the Input System, which throws.
        /// </summary>
        public TValue ReadValue<TValue>() where TValue : struct => value is TValue t ? t : default;
    }
}

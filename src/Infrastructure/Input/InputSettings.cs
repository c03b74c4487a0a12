/*
 * A ScriptableObject asset, made from the Assets Create menu, whose only data is one
 * InputActionAsset reference.
 */
using Code.Infrastructure.Generators;
using UnityEngine;
using UnityEngine.InputSystem;

namespace Code.Infrastructure.Input
{
    [Config("Configs/Input/InputSettings")]
    [CreateAssetMenu(fileName = "InputSettings", menuName = "Configs/Input/InputSettings")]
    public class InputSettings : ScriptableObject
    {
        public InputActionAsset InputActions;
    }
}

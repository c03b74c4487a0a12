/*
 * Asset holding the values UIFactory copies onto the gameplay canvas: render mode, sorting order,
 * scaler mode, reference resolution and plane distance.
 */
using Code.Infrastructure.Generators;
using UnityEngine;
using UnityEngine.UI;

namespace Code.Infrastructure.UI
{
    [CreateAssetMenu(fileName = "CanvasSettings", menuName = "Configs/UI/CanvasSettings")]
    [Config("Configs/UI/CanvasSettings", false)]
    public class CanvasSettings : ScriptableObject
    {
        public RenderMode RenderMode;
        public int OrderInLayer;
        public CanvasScaler.ScaleMode ScaleMode;
        /// <summary>
        /// X and Y are combined into one Vector2 reference resolution for the CanvasScaler.
        /// </summary>
        public int ReferenceResolutionX;
        public int ReferenceResolutionY;
        public float PlaneDistance;
    }
}

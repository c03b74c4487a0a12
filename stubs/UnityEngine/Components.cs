// Stand-in for the Unity engine: camera, UI, rendering, audio and particle components (state only, no output).
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Audio;

namespace UnityEngine
{
    /// <summary>
    /// These components only hold values; AudioSource and ParticleSystem instead derive isPlaying
    /// and particle counts from Time.frameCount, so they change only as frames advance.
    /// </summary>
    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }
    public class Camera : Behaviour { public float nearClipPlane = 0.3f; }
    public class AudioListener : Behaviour { }
    public class Animator : Behaviour { }

    public class Canvas : Behaviour
    {
        public RenderMode renderMode;
        public int sortingOrder;
        public float planeDistance = 100f;
        public Camera worldCamera;
    }

    public class AudioClip : Object
    {
        public float length { get; private set; }
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new() { name = name, length = (float)lengthSamples / frequency };
    }

    // Plays for the clip's length in frames (looping: until stopped).
    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool loop;
        public float spatialBlend;
        public AudioMixerGroup outputAudioMixerGroup;
        bool playing;
        int end;
        public bool isPlaying => playing && (loop || Time.frameCount < end);
        public void Play() { if (clip) (playing, end) = (true, Time.frameCount + Mathf.CeilToInt(clip.length / Time.deltaTime)); }
        public void Stop() => playing = false;
    }

    // Particles live lifetimeFrames frames; while playing, one is emitted a frame.
    public class ParticleSystem : Component
    {
        public int lifetimeFrames = 60;
        bool playing;
        int last;
        List<int> births = new();
        void Sync()
        {
            int f = Time.frameCount;
            while (playing && last < f) births.Add(++last);
            births.RemoveAll(b => f - b >= lifetimeFrames);
        }
        public bool isPlaying => playing;
        public int particleCount { get { Sync(); return births.Count; } }
        public bool IsAlive() => playing || particleCount > 0;
        public void Emit(int count) { Sync(); births.AddRange(Enumerable.Repeat(Time.frameCount, count)); }
        public void Play()
        {
            Sync();
            if (!playing) (playing, last) = (true, Time.frameCount - 1);
        }
        public void Stop() { Sync(); playing = false; }
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixerGroup : Object
    {
        public AudioMixer audioMixer { get; internal set; }
    }

    public class AudioMixer : Object
    {
        readonly Dictionary<string, float> values = new();
        readonly List<AudioMixerGroup> groups = new();
        /// <summary>
        /// SetFloat accepts any name and returns true, and GetFloat fails for a name never set,
        /// whereas Unity's mixer returns false for parameters that are not exposed and reads
        /// exposed ones before any set.
        /// </summary>
        public bool SetFloat(string name, float value) { values[name] = value; return true; }
        public bool GetFloat(string name, out float value) => values.TryGetValue(name, out value);
        public AudioMixerGroup[] FindMatchingGroups(string subPath) => groups.Where(g => g.name.StartsWith(subPath.Split('/').Last())).ToArray();
        public AudioMixerGroup AddGroup(string name)
        {
            var g = new AudioMixerGroup { name = name, audioMixer = this };
            groups.Add(g);
            return g;
        }
    }
}

namespace UnityEngine.UI
{
    public class CanvasScaler : Behaviour
    {
        public enum ScaleMode { ConstantPixelSize, ScaleWithScreenSize, ConstantPhysicalSize }
        public ScaleMode uiScaleMode;
        public Vector2 referenceResolution;
    }
    public class GraphicRaycaster : Behaviour { }
}

namespace UnityEngine.Rendering
{
    public class Volume : Behaviour { }
}

namespace UnityEngine.Rendering.Universal
{
    public class UniversalAdditionalCameraData : Behaviour { public bool renderPostProcessing; }
    public static class CameraExtensions
    {
        public static UniversalAdditionalCameraData GetUniversalAdditionalCameraData(this Camera camera) =>
            camera.GetComponent<UniversalAdditionalCameraData>() ?? camera.gameObject.AddComponent<UniversalAdditionalCameraData>();
    }
}

// Stand-in for the engine's rendering side: camera, sprites, trails, particle systems, the immediate
// GUI and the post-processing volume. Nothing is drawn; each keeps the state a renderer would read.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public Color backgroundColor;
        public float orthographicSize = 5f;
        public float aspect = 16f / 9f;

        /// <summary>The enabled camera tagged MainCamera.</summary>
        public static Camera main => Object.FindObjectsOfType<Camera>().FirstOrDefault(c => c.enabled && c.gameObject.tag == "MainCamera");
    }

    /// <summary>A blank placeholder image, or one cut from a texture.</summary>
    public class Sprite : Object
    {
        internal Texture2D texture;

        /// <summary>
        /// Rect, pivot and pixels per unit are dropped, while Unity's sprite keeps them.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) => new Sprite { texture = texture };
    }

    /// <summary>Pixels kept in memory; Apply has no graphics card to upload them to.</summary>
    public class Texture2D : Object
    {
        private readonly int width;
        internal readonly Color[] pixels;

        public Texture2D(int width, int height)
        {
            this.width = width;
            pixels = new Color[width * height];
        }

        public void SetPixel(int x, int y, Color color) => pixels[y * width + x] = color;

        public void Apply() { }
    }

    public class Shader : Object
    {
        /// <summary>
        /// Any name gives a shader here, while Unity returns null for a shader it cannot find.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };
    }

    public class Material : Object
    {
        internal Shader shader;

        public Material(Shader shader) { this.shader = shader; }
    }

    public class SpriteRenderer : Behaviour
    {
        public Sprite sprite;
        public Color color = Color.white;
        public Material sharedMaterial;
        public int sortingOrder;
    }

    public struct GradientColorKey
    {
        public Color color;
        public float time;
        public GradientColorKey(Color color, float time) { this.color = color; this.time = time; }
    }

    public struct GradientAlphaKey
    {
        public float alpha, time;
        public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; }
    }

    public class Gradient
    {
        public GradientColorKey[] colorKeys = new GradientColorKey[0];

        /// <summary>
        /// Alpha keys are dropped, while Unity's Gradient stores them too.
        /// </summary>
        public void SetKeys(GradientColorKey[] colors, GradientAlphaKey[] alphas) => colorKeys = colors;
    }

    public class TrailRenderer : Behaviour
    {
        public bool emitting = true;
        public float time = 5f, widthMultiplier = 1f;
        public Gradient colorGradient = new Gradient();

        public void Clear() { }
    }

    public enum ParticleSystemStopBehavior { StopEmittingAndClear, StopEmitting }

    public class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; }
        private float rate = 10f;

        public EmissionModule emission => new EmissionModule { system = this };

        public void Play() => Play(true);

        public void Play(bool withChildren) => isPlaying = true;

        /// <summary>
        /// withChildren is ignored here and in Play, so child systems are never played or stopped,
        /// as Unity does when it is true. The stop behavior is ignored as well.
        /// </summary>
        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior) => isPlaying = false;

        public struct EmissionModule
        {
            internal ParticleSystem system;
            public float rateOverTime { get => system.rate; set => system.rate = value; }
        }
    }

    public class GUIContent
    {
        public static readonly GUIContent none = new GUIContent();
    }

    /// <summary>Draws into the host's list of what the GUI drew this frame.</summary>
    public static class GUI
    {
        public static Color color = Color.white;

        public static void Label(Rect position, string text) => Host.drawn.Add(text);

        public static void Box(Rect position, GUIContent content) =>
            Host.drawn.Add(string.Format(CultureInfo.InvariantCulture, "box {0:0} wide {1}", position.width, color));
    }
}

namespace UnityEngine.Rendering
{
    public class Volume : MonoBehaviour
    {
        public VolumeProfile profile { get; set; } = new VolumeProfile();
    }

    public class VolumeProfile
    {
        public List<VolumeComponent> components { get; } = new List<VolumeComponent>();
    }

    public class VolumeComponent { }

    public class FloatParameter
    {
        public bool overrideState;
        public float value { get; set; }
    }

    public class ChromaticAberration : VolumeComponent { public FloatParameter intensity = new FloatParameter(); }

    public class Bloom : VolumeComponent { public FloatParameter intensity = new FloatParameter(); }

    public class LensDistortion : VolumeComponent { public FloatParameter intensity = new FloatParameter(); }

    public class ColorAdjustments : VolumeComponent
    {
        public FloatParameter saturation = new FloatParameter(), contrast = new FloatParameter(), hueShift = new FloatParameter();
    }
}

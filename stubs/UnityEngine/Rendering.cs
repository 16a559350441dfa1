// Stand-in for the Unity engine (UnityEngine): renderers, materials, textures, particles,
// animations, sounds and cameras. Nothing is drawn or heard; each part records what it was asked
// (the clip playing, the sound played) so a run can be read. MeshRenderer.bounds is the unit cube
// through the object's transform, and cameras use one fixed simple projection.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum WrapMode { Default = 0, Once = 1, Loop = 2, PingPong = 4, ClampForever = 8 }
    public enum PlayMode { StopSameLayer = 0, StopAll = 4 }
    public enum TextureFormat { RGBA32 = 4, ARGB32 = 5, RGB24 = 3 }

    public class Material : Object
    {
        public Color color = Color.white;
        public Material() { }
        public Material(Material source) { color = source.color; name = source.name; }
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        [NonSerialized] Material[] mats;
        public Material material
        {
            // This getter returns the stored first material itself, so changing it affects every
            // renderer that shares it; Unity's renderer.material instead returns a copy made for
            // this renderer alone.
            get { return materials[0]; }
            set { materials = new[] { value }; }
        }
        public Material[] materials
        {
            get
            {
                if (mats == null || mats.Length == 0) mats = new[] { new Material { name = name } };
                return mats;
            }
            set { mats = value; }
        }
        public Bounds bounds
        {
            get
            {
                Matrix4x4 m = transform.localToWorldMatrix;
                Bounds b = new Bounds(m.MultiplyPoint3x4(Vector3.zero), Vector3.zero);
                for (int i = 0; i < 8; i++)
                    b.Encapsulate(m.MultiplyPoint3x4(new Vector3((i & 1) == 0 ? -0.5f : 0.5f, (i & 2) == 0 ? -0.5f : 0.5f, (i & 4) == 0 ? -0.5f : 0.5f)));
                return b;
            }
        }
    }

    public class MeshRenderer : Renderer { }

    public class Sprite : Object
    {
        public Texture2D texture;
        public Rect rect;
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) { return new Sprite { texture = texture, rect = rect, name = texture != null ? texture.name : "" }; }
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) { return Create(texture, rect, pivot); }
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
    }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }

    public class Texture2D : Texture
    {
        Color[] pixels;
        public Texture2D(int width, int height) { this.width = width; this.height = height; pixels = new Color[Math.Max(0, width * height)]; }
        public Texture2D(int width, int height, TextureFormat format, bool mipmap) : this(width, height) { }
        public void SetPixel(int x, int y, Color c) { if (x >= 0 && y >= 0 && x < width && y < height) pixels[y * width + x] = c; }
        public void Apply() { }

        /// <summary>Reads a PNG's size from its header; the picture itself is not decoded.</summary>
        public bool LoadImage(byte[] data)
        {
            // Only PNG data passes this check, so JPG bytes give false here, although Unity's
            // LoadImage also accepts JPG.
            if (data == null || data.Length < 24 || data[1] != 'P' || data[2] != 'N' || data[3] != 'G') return false;
            width = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
            height = (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23];
            pixels = new Color[Math.Max(0, width * height)];
            return true;
        }
    }

    public class Font : Object { }

    public class AudioClip : Object
    {
        public float length = 1f;
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool loop;
        public float volume = 1f;
        public float pitch = 1f;
        public bool isPlaying;

        /// <summary>Every sound asked for, newest last, so a run can be read.</summary>
        public static readonly List<string> played = new List<string>();

        public void Play() { isPlaying = true; Record(clip); }
        public void Stop() { isPlaying = false; }
        public void Pause() { isPlaying = false; }
        public void PlayOneShot(AudioClip c) { Record(c); }
        public void PlayOneShot(AudioClip c, float volumeScale) { Record(c); }
        static void Record(AudioClip c)
        {
            played.Add(c != null ? c.name : "(none)");
            if (played.Count > 200) played.RemoveAt(0);
        }
    }

    public class AnimationClip : Object
    {
        public WrapMode wrapMode;
        public float length = 1f;
    }

    public class AnimationState
    {
        public string name;
        public AnimationClip clip;
        public float speed = 1f;
        public float time;
        public bool enabled;
        public WrapMode wrapMode;
    }

    /// <summary>The legacy Animation component: it keeps its clips by name and records the one playing.</summary>
    public class Animation : Behaviour, System.Collections.IEnumerable
    {
        public AnimationClip clip;
        public WrapMode wrapMode;
        public List<AnimationClip> clips = new List<AnimationClip>();
        public string playing = "";

        public void AddClip(AnimationClip c, string newName)
        {
            if (c == null) c = new AnimationClip();
            c.name = newName;
            clips.RemoveAll(x => x.name == newName);
            clips.Add(c);
        }
        public AnimationClip GetClip(string n) { return clips.Find(x => x != null && x.name == n); }
        /// <summary>
        /// A new AnimationState is built on each lookup, so setting its speed, time or enabled has
        /// no lasting effect; in Unity the state a name returns is kept by the component.
        /// </summary>
        public AnimationState this[string n] { get { AnimationClip c = GetClip(n); return c == null ? null : new AnimationState { name = n, clip = c, wrapMode = c.wrapMode, enabled = playing == n }; } }

        public bool Play() { return Play(clip != null ? clip.name : (clips.Count > 0 ? clips[0].name : "")); }
        public bool Play(string n)
        {
            if (GetClip(n) == null) return false;
            playing = n;
            return true;
        }
        public bool Play(string n, PlayMode mode) { return Play(n); }
        /// <summary>
        /// The switch is immediate and any fade length is ignored, whereas Unity blends from the
        /// old clip to the new one over the fade time.
        /// </summary>
        public void CrossFade(string n) { Play(n); }
        public void CrossFade(string n, float fade) { Play(n); }
        public void Stop() { playing = ""; }
        public void Stop(string n) { if (playing == n) playing = ""; }
        public bool isPlaying { get { return playing != ""; } }
        public System.Collections.IEnumerator GetEnumerator()
        {
            foreach (AnimationClip c in clips) yield return this[c.name];
        }
    }

    public class ParticleSystem : Component
    {
        public bool isPlaying;
        public float startSize = 1f;
        public void Play() { isPlaying = true; }
        public void Play(bool withChildren) { isPlaying = true; }
        public void Stop() { isPlaying = false; }
        public void Stop(bool withChildren) { isPlaying = false; }
        public void Clear() { }
    }

    public class Light : Behaviour
    {
        public Color color = Color.white;
    }

    /// <summary>A camera with one fixed projection: 60 degrees of view over Screen.width x Screen.height.</summary>
    public class Camera : Behaviour
    {
        public float fieldOfView = 60f;
        public Color backgroundColor = Color.black;
        public float depth;

        public static Camera main
        {
            get
            {
                foreach (GameObject root in Engine.SceneRoots())
                    foreach (Camera c in root.GetComponentsInChildren<Camera>())
                        if (c.enabled && c.gameObject.tag == "MainCamera") return c;
                return null;
            }
        }

        float Focal() { return Screen.height * 0.5f / (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad); }

        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            Vector3 l = Quaternion.Inverse(transform.rotation) * (p - transform.position);
            float z = Math.Abs(l.z) < 1e-4f ? 1e-4f : l.z;
            float f = Focal();
            return new Vector3(Screen.width * 0.5f + l.x * f / z, Screen.height * 0.5f + l.y * f / z, l.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 s)
        {
            float f = Focal();
            Vector3 l = new Vector3((s.x - Screen.width * 0.5f) * s.z / f, (s.y - Screen.height * 0.5f) * s.z / f, s.z);
            return transform.position + transform.rotation * l;
        }

        public Ray ScreenPointToRay(Vector3 s)
        {
            Vector3 far = ScreenToWorldPoint(new Vector3(s.x, s.y, 1f));
            return new Ray(transform.position, far - transform.position);
        }
    }

    public static class RenderSettings
    {
        public static Material skybox;
    }

    public static class QualitySettings
    {
        static int level = 2;
        /// <summary>
        /// The level is stored but changes nothing else in this stub; in Unity it switches the
        /// active quality settings.
        /// </summary>
        public static void SetQualityLevel(int index) { level = index; }
        public static void SetQualityLevel(int index, bool applyExpensiveChanges) { level = index; }
    }

    /// <summary>Editor drawing aids: they only record what would be drawn.</summary>
    public static class Gizmos
    {
        public static Color color;
        public static readonly List<string> drawn = new List<string>();
        public static void DrawCube(Vector3 center, Vector3 size) { drawn.Add("Cube " + center); }
        public static void DrawWireCube(Vector3 center, Vector3 size) { drawn.Add("WireCube " + center); }
        public static void DrawSphere(Vector3 center, float radius) { drawn.Add("Sphere " + center); }
        public static void DrawWireSphere(Vector3 center, float radius) { drawn.Add("WireSphere " + center); }
    }
}

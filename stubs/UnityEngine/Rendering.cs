// Stand-in for Unity's rendering types (UnityEngine.Texture, Texture2D, Mesh, MeshFilter, Renderer, MeshRenderer,
// Material, Shader, Light, LineRenderer, TextMesh, Animation, ParticleSystem, GUI, Gizmos): they hold their values;
// nothing is drawn.
// Texture2D keeps real pixels (row 0 at the bottom) and reads/writes PNG and JPG through StbImageSharp/StbImageWriteSharp.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, DXT1 = 10, DXT5 = 12, BGRA32 = 14 }
    public enum FilterMode { Point = 0, Bilinear = 1, Trilinear = 2 }
    public enum TextureWrapMode { Repeat = 0, Clamp = 1 }
    public enum LightShadows { None = 0, Hard = 1, Soft = 2 }
    public enum WrapMode { Default = 0, Once = 1, Loop = 2, PingPong = 4, ClampForever = 8 }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
        public FilterMode filterMode = FilterMode.Bilinear;
        public TextureWrapMode wrapMode = TextureWrapMode.Repeat;
    }

    public class Texture2D : Texture
    {
        Color32[] pixels;
        public TextureFormat format { get; private set; }

        public Texture2D(int width, int height) : this(width, height, TextureFormat.ARGB32, true) { }
        public Texture2D(int width, int height, TextureFormat format, bool mipmap) : this(width, height, format, mipmap, false) { }

        public Texture2D(int width, int height, TextureFormat format, bool mipmap, bool linear)
        {
            this.format = format;
            Resize(width, height);
        }

        public bool Resize(int width, int height)
        {
            this.width = width;
            this.height = height;
            pixels = new Color32[width * height];
            return true;
        }

        int Index(int x, int y)
        {
            if (wrapMode == TextureWrapMode.Clamp)
            {
                x = Math.Clamp(x, 0, width - 1);
                y = Math.Clamp(y, 0, height - 1);
            }
            else
            {
                x = ((x % width) + width) % width;
                y = ((y % height) + height) % height;
            }
            return y * width + x;
        }

        Color32 Store(Color32 c)
        {
            if (format == TextureFormat.RGB24 || format == TextureFormat.RGB565) c.a = 255;
            return c;
        }

        public Color GetPixel(int x, int y) => pixels[Index(x, y)];
        public void SetPixel(int x, int y, Color color) => pixels[Index(x, y)] = Store(color);


        public void Apply() { }
        public void Apply(bool updateMipmaps) { }
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }

        // Copies from the active render texture, which holds only the colour it was cleared to.
        public void ReadPixels(Rect source, int destX, int destY)
        {
            Color c = RenderTexture.active != null ? RenderTexture.active.clearColor : Color.black;
            for (int y = 0; y < (int)source.height; y++)
                for (int x = 0; x < (int)source.width; x++)
                    if (destX + x < width && destY + y < height) pixels[(destY + y) * width + destX + x] = Store(c);
        }

        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps) => ReadPixels(source, destX, destY);

        // Image files store the top row first.
        byte[] TopDownRgba()
        {
            var data = new byte[width * height * 4];
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                {
                    Color32 p = pixels[(height - 1 - y) * width + x];
                    int o = (y * width + x) * 4;
                    data[o] = p.r; data[o + 1] = p.g; data[o + 2] = p.b; data[o + 3] = p.a;
                }
            return data;
        }

        public byte[] EncodeToPNG()
        {
            using var ms = new MemoryStream();
            new StbImageWriteSharp.ImageWriter().WritePng(TopDownRgba(), width, height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, ms);
            return ms.ToArray();
        }

        public byte[] EncodeToJPG() => EncodeToJPG(75);

        public byte[] EncodeToJPG(int quality)
        {
            using var ms = new MemoryStream();
            new StbImageWriteSharp.ImageWriter().WriteJpg(TopDownRgba(), width, height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, ms, quality);
            return ms.ToArray();
        }

        public bool LoadImage(byte[] data)
        {
            StbImageSharp.ImageResult img;
            try { img = StbImageSharp.ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha); }
            catch (Exception) { return false; }
            if (img == null) return false;
            Resize(img.Width, img.Height);
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                {
                    int o = (y * width + x) * 4;
                    pixels[(height - 1 - y) * width + x] = Store(new Color32(img.Data[o], img.Data[o + 1], img.Data[o + 2], img.Data[o + 3]));
                }
            return true;
        }
    }

    public class Shader : Object
    {
        static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();
        static readonly Dictionary<string, int> ids = new Dictionary<string, int>();

        public static Shader Find(string name)
        {
            if (!shaders.TryGetValue(name, out var s)) shaders[name] = s = new Shader { name = name };
            return s;
        }

        public static int PropertyToID(string name)
        {
            if (!ids.TryGetValue(name, out int id)) ids[name] = id = ids.Count + 1;
            return id;
        }
    }

    public class Material : Object
    {
        public Shader shader;
        Dictionary<int, Color> colors = new Dictionary<int, Color>();
        Dictionary<int, float> floats = new Dictionary<int, float>();
        Dictionary<int, Texture> textures = new Dictionary<int, Texture>();

        public Material(Shader shader)
        {
            this.shader = shader;
            name = shader != null ? shader.name : "";
            SetColor("_Color", Color.white);
        }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            colors = new Dictionary<int, Color>(source.colors);
            floats = new Dictionary<int, float>(source.floats);
            textures = new Dictionary<int, Texture>(source.textures);
        }

        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }

        public void SetColor(string name, Color c) => colors[Shader.PropertyToID(name)] = c;
        public void SetColor(int id, Color c) => colors[id] = c;
        public Color GetColor(string name) => GetColor(Shader.PropertyToID(name));
        public Color GetColor(int id) => colors.TryGetValue(id, out var c) ? c : Color.clear;
        public void SetFloat(string name, float v) => floats[Shader.PropertyToID(name)] = v;
        public void SetFloat(int id, float v) => floats[id] = v;
        public float GetFloat(string name) => GetFloat(Shader.PropertyToID(name));
        public float GetFloat(int id) => floats.TryGetValue(id, out var v) ? v : 0;
        public void SetTexture(string name, Texture t) => textures[Shader.PropertyToID(name)] = t;
        public void SetTexture(int id, Texture t) => textures[id] = t;
        public Texture GetTexture(string name) => GetTexture(Shader.PropertyToID(name));
        public Texture GetTexture(int id) => textures.TryGetValue(id, out var t) ? t : null;
    }

    public class Mesh : Object
    {
        Vector3[] verts = new Vector3[0], norms = new Vector3[0];
        Vector2[] uvs = new Vector2[0];
        int[] tris = new int[0];
        Bounds box;

        public Vector3[] vertices { get => (Vector3[])verts.Clone(); set { verts = (Vector3[])value.Clone(); RecalculateBounds(); } }
        public Vector3[] normals { get => (Vector3[])norms.Clone(); set => norms = (Vector3[])value.Clone(); }
        public Vector2[] uv { get => (Vector2[])uvs.Clone(); set => uvs = (Vector2[])value.Clone(); }
        public int[] triangles { get => (int[])tris.Clone(); set { tris = (int[])value.Clone(); RecalculateBounds(); } }
        public Bounds bounds { get => box; set => box = value; }

        public void RecalculateBounds()
        {
            box = default;
            for (int i = 0; i < verts.Length; i++)
                if (i == 0) box = new Bounds(verts[0], Vector3.zero); else box.Encapsulate(verts[i]);
        }

        internal Mesh Copy() => new Mesh { name = name, verts = verts, norms = norms, uvs = uvs, tris = tris, box = box };
    }

    public class MeshFilter : Component
    {
        Mesh meshField;
        int meshOwner;

        public Mesh sharedMesh { get => meshField; set { meshField = value; meshOwner = 0; } }

        // As in Unity: the first read makes this filter's own copy (or a new empty mesh).
        public Mesh mesh
        {
            get
            {
                if (meshField == null) { meshField = new Mesh(); meshOwner = GetInstanceID(); }
                else if (meshOwner != GetInstanceID()) { meshField = meshField.Copy(); meshOwner = GetInstanceID(); }
                return meshField;
            }
            set { meshField = value; meshOwner = GetInstanceID(); }
        }
    }

    public class Renderer : Component
    {
        public bool enabled = true, castShadows = true, receiveShadows = true;
        Material[] shared = new Material[0];
        int materialOwner;

        public Material sharedMaterial
        {
            get => shared.Length > 0 ? shared[0] : null;
            set { shared = new[] { value }; materialOwner = 0; }
        }

        public Material[] sharedMaterials { get => (Material[])shared.Clone(); set { shared = (Material[])value.Clone(); materialOwner = 0; } }

        // As in Unity: the first read gives this renderer its own copies of its materials.
        public Material[] materials
        {
            get
            {
                if (materialOwner != GetInstanceID())
                {
                    shared = Array.ConvertAll(shared, m => m != null ? new Material(m) { name = m.name + " (Instance)" } : null);
                    materialOwner = GetInstanceID();
                }
                return (Material[])shared.Clone();
            }
            set { shared = (Material[])value.Clone(); materialOwner = GetInstanceID(); }
        }

        public Material material
        {
            get
            {
                if (shared.Length == 0) return null;
                return materials[0];
            }
            set { sharedMaterial = value; materialOwner = GetInstanceID(); }
        }

        public bool isVisible => enabled && gameObject.activeInHierarchy;
    }

    public class MeshRenderer : Renderer { }

    public class LineRenderer : Renderer
    {
        public bool useWorldSpace = true;
        internal Vector3[] positions = new Vector3[2];
        internal float startWidth = 1, endWidth = 1;
        internal Color startColor = Color.white, endColor = Color.white;

        public void SetVertexCount(int count) => Array.Resize(ref positions, count);
        public void SetPosition(int index, Vector3 position) => positions[index] = position;
        public void SetWidth(float start, float end) { startWidth = start; endWidth = end; }
        public void SetColors(Color start, Color end) { startColor = start; endColor = end; }
    }

    public class TextMesh : Component
    {
        public string text = "";
        public Color color = Color.white;
    }

    public class Light : Behaviour
    {
        public LightShadows shadows;
        public float intensity = 1;
        public Color color = Color.white;
    }

    public class AnimationClip : Object
    {
        public float length { get; set; }
        public WrapMode wrapMode;
    }

    // One clip's playing state; its time runs with game time while it plays.
    [Serializable]
    public class AnimationState
    {
        public string name { get; internal set; }
        public AnimationClip clip { get; internal set; }
        public WrapMode wrapMode;
        float baseTime, rate = 1;
        double stamp;
        bool playing;

        static double Now => Time.timeDouble;

        public float length => clip != null ? clip.length : 0;

        public bool enabled
        {
            get { Settle(); return playing; }
            set { time = time; playing = value; }
        }

        public float speed
        {
            get => rate;
            set { time = time; rate = value; }
        }

        public float time
        {
            get { Settle(); return playing ? baseTime + (float)(Now - stamp) * rate : baseTime; }
            set { baseTime = value; stamp = Now; }
        }

        public float normalizedTime
        {
            get => length > 0 ? time / length : 0;
            set => time = value * length;
        }

        internal void Start() { time = 0; playing = true; }

        internal void Stop() { playing = false; time = 0; }

        // A clip that plays once stops (and rewinds) at its end.
        void Settle()
        {
            WrapMode w = wrapMode != WrapMode.Default ? wrapMode : clip != null ? clip.wrapMode : WrapMode.Once;
            if (playing && (w == WrapMode.Once || w == WrapMode.Default) && baseTime + (float)(Now - stamp) * rate >= length)
            {
                playing = false;
                baseTime = 0;
            }
        }
    }

    public class Animation : Behaviour
    {
        public AnimationClip clip;
        public bool playAutomatically = true;
        public WrapMode wrapMode;
        List<AnimationState> states = new List<AnimationState>();

        public AnimationState this[string name] => states.Find(s => s.name == name);

        public void AddClip(AnimationClip clip, string newName)
        {
            states.RemoveAll(s => s.name == newName);
            states.Add(new AnimationState { name = newName, clip = clip, wrapMode = wrapMode });
            if (this.clip == null) this.clip = clip;
        }

        public AnimationClip GetClip(string name) => this[name]?.clip;

        public bool Play()
        {
            if (clip == null) return false;
            if (this[clip.name] == null) AddClip(clip, clip.name);
            return Play(clip.name);
        }

        public bool Play(string animation)
        {
            var state = this[animation];
            if (state == null) return false;
            foreach (var s in states) if (s != state) s.Stop();
            state.Start();
            return true;
        }

        // Blending is not modelled: the new clip takes over at once.
        public void CrossFade(string animation) => Play(animation);
        public void CrossFade(string animation, float fadeLength) => Play(animation);

        public void Stop() { foreach (var s in states) s.Stop(); }
        public void Stop(string name) => this[name]?.Stop();

        public bool IsPlaying(string name) => this[name]?.enabled ?? false;
        public bool isPlaying => states.Exists(s => s.enabled);

        internal override void OnEngineEnable() { if (playAutomatically) Play(); }
    }

    // Particles are not simulated: the system keeps its settings, its playing state and the bursts it emitted.
    public class ParticleSystem : Component
    {
        public float startSize = 1, startSpeed = 5, startLifetime = 5, emissionRate = 10, duration = 5;
        public Color startColor = Color.white;
        public bool loop = true, playOnAwake = true;
        bool playing;
        double playStamp;
        List<double> births = new List<double>();

        public bool isPlaying => playing && (loop || Time.timeDouble - playStamp < duration);
        public int particleCount
        {
            get { births.RemoveAll(b => Time.timeDouble - b >= startLifetime); return births.Count; }
        }

        public void Play() { foreach (var ps in GetComponentsInChildren<ParticleSystem>()) ps.Begin(); }
        public void Stop() { foreach (var ps in GetComponentsInChildren<ParticleSystem>()) ps.playing = false; }
        public void Clear() { foreach (var ps in GetComponentsInChildren<ParticleSystem>()) ps.births.Clear(); }

        public void Emit(int count) { for (int i = 0; i < count; i++) births.Add(Time.timeDouble); }

        void Begin() { playing = true; playStamp = Time.timeDouble; }

        internal override void OnEngineEnable() { if (playOnAwake) Begin(); }
    }

    // Unity's immediate-mode GUI: OnGUI is never called here, so nothing is laid out or drawn.
    public class GUISkin : Object { }

    public static class GUI
    {
        public static GUISkin skin { get; set; }
        public static void Label(Rect position, string text) { }
    }

    // Gizmos are drawn only in the editor: never here.
    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
    }
}

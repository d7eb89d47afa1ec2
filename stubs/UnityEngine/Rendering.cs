// Stand-in for Unity's rendering types (UnityEngine.Texture, Texture2D, Mesh, MeshFilter, Renderer, MeshRenderer,
// Material, Shader, Light, LineRenderer, TextMesh, Animation, ParticleSystem, GUI, Gizmos): they hold the values the
// game reads; nothing is drawn.
// Texture2D keeps real pixels (row 0 at the bottom) and reads/writes PNG and JPG through StbImageSharp/StbImageWriteSharp.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public enum TextureFormat { RGBA32 = 4, ARGB32 = 5 }
    public enum FilterMode { Point = 0 }
    public enum TextureWrapMode { Repeat = 0, Clamp = 1 }
    public enum LightShadows { None = 0, Hard = 1 }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
        public FilterMode filterMode;
        public TextureWrapMode wrapMode = TextureWrapMode.Repeat;
    }

    public class Texture2D : Texture
    {
        Color32[] pixels;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.ARGB32, true) { }
        public Texture2D(int width, int height, TextureFormat format, bool mipmap) : this(width, height, format, mipmap, false) { }

        public Texture2D(int width, int height, TextureFormat format, bool mipmap, bool linear)
        {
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

        public Color GetPixel(int x, int y) => pixels[Index(x, y)];
        public void SetPixel(int x, int y, Color color) => pixels[Index(x, y)] = color;

        public void Apply() { }

        // Copies from the active render texture, which holds only the colour it was cleared to.
        public void ReadPixels(Rect source, int destX, int destY)
        {
            Color c = RenderTexture.active != null ? RenderTexture.active.clearColor : Color.black;
            for (int y = 0; y < (int)source.height; y++)
                for (int x = 0; x < (int)source.width; x++)
                    if (destX + x < width && destY + y < height) pixels[(destY + y) * width + destX + x] = c;
        }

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
                    pixels[(height - 1 - y) * width + x] = new Color32(img.Data[o], img.Data[o + 1], img.Data[o + 2], img.Data[o + 3]);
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
        public void SetTexture(string name, Texture t) => textures[Shader.PropertyToID(name)] = t;
        public Texture GetTexture(string name) => GetTexture(Shader.PropertyToID(name));
        public Texture GetTexture(int id) => textures.TryGetValue(id, out var t) ? t : null;
    }

    public class Mesh : Object
    {
        Vector3[] verts = new Vector3[0], norms = new Vector3[0];
        Vector2[] uvs = new Vector2[0];
        int[] tris = new int[0];

        public Vector3[] vertices { get => (Vector3[])verts.Clone(); set => verts = (Vector3[])value.Clone(); }
        public Vector3[] normals { get => (Vector3[])norms.Clone(); set => norms = (Vector3[])value.Clone(); }
        public Vector2[] uv { get => (Vector2[])uvs.Clone(); set => uvs = (Vector2[])value.Clone(); }
        public int[] triangles { get => (int[])tris.Clone(); set => tris = (int[])value.Clone(); }

        internal Mesh Copy() => new Mesh { name = name, verts = verts, norms = norms, uvs = uvs, tris = tris };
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
        public bool enabled = true;
        Material[] shared = new Material[0];
        int materialOwner;

        public Material sharedMaterial
        {
            get => shared.Length > 0 ? shared[0] : null;
            set { shared = new[] { value }; materialOwner = 0; }
        }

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
    }

    public class MeshRenderer : Renderer { }

    public class LineRenderer : Renderer
    {
        public void SetPosition(int index, Vector3 position) { }
    }

    public class TextMesh : Component
    {
        public string text = "";
    }

    public class Light : Behaviour
    {
        public LightShadows shadows;
    }

    // A clip's length is the end of its longest curve, as in Unity; the curves animate nothing here.
    public class AnimationClip : Object
    {
        public float length { get; private set; }

        public void SetCurve(string relativePath, Type type, string propertyName, AnimationCurve curve)
        {
            length = Math.Max(length, curve.end);
        }
    }

    public class AnimationCurve
    {
        internal float end;

        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            return new AnimationCurve { end = timeEnd };
        }
    }

    // One clip's state: nothing plays, so it keeps only its speed.
    [Serializable]
    public class AnimationState
    {
        public string name { get; internal set; }
        public AnimationClip clip { get; internal set; }
        public float speed { get; set; } = 1;
    }

    public class Animation : Behaviour
    {
        public AnimationClip clip;
        public bool playAutomatically = true;
        List<AnimationState> states = new List<AnimationState>();

        public AnimationState this[string name] => states.Find(s => s.name == name);

        public void AddClip(AnimationClip clip, string newName)
        {
            states.RemoveAll(s => s.name == newName);
            states.Add(new AnimationState { name = newName, clip = clip });
            if (this.clip == null) this.clip = clip;
        }

        public AnimationClip GetClip(string name) => this[name]?.clip;

        public bool Play()
        {
            if (clip == null) return false;
            if (this[clip.name] == null) AddClip(clip, clip.name);
            return Play(clip.name);
        }

        public bool Play(string animation) => this[animation] != null;

        public void CrossFade(string animation) { }

        internal override void OnEngineEnable() { if (playAutomatically) Play(); }
    }

    // Particles are not simulated: the system keeps the settings the game sets.
    public class ParticleSystem : Component
    {
        public float startSize = 1, startSpeed = 5;

        public void Emit(int count) { }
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

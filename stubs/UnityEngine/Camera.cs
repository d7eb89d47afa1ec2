// Stand-in for Unity's UnityEngine.Camera, RenderTexture, Screen and Resolution: perspective projection between
// world, screen (origin bottom-left, z = distance) and viewport; rendering gives a blank image.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum CameraClearFlags { Skybox = 1, SolidColor = 2 }

    public class Camera : Behaviour
    {
        static readonly List<Camera> cameras = new List<Camera>();

        public float fieldOfView = 60, nearClipPlane = 0.3f;
        public CameraClearFlags clearFlags = CameraClearFlags.Skybox;
        public Color backgroundColor = new Color(0.19f, 0.3f, 0.47f, 0.02f);
        public RenderTexture targetTexture;

        public static Camera main
        {
            get
            {
                foreach (var c in cameras) if (c.tag == "MainCamera") return c;
                return null;
            }
        }

        internal override void OnEngineEnable() { if (!cameras.Contains(this)) cameras.Add(this); }
        internal override void OnEngineDisable() => cameras.Remove(this);

        Rect pixelRect => targetTexture != null ? new Rect(0, 0, targetTexture.width, targetTexture.height) : new Rect(0, 0, Screen.width, Screen.height);

        // Half the view's height and width at distance z.
        Vector2 HalfView(float z)
        {
            Rect r = pixelRect;
            float h = z * Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            return new Vector2((int)r.height > 0 ? h * r.width / r.height : h, h);
        }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 v = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            Vector2 half = HalfView(v.z);
            return new Vector3((v.x / half.x + 1) * 0.5f, (v.y / half.y + 1) * 0.5f, v.z);
        }

        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            Vector2 half = HalfView(position.z);
            var v = new Vector3((position.x * 2 - 1) * half.x, (position.y * 2 - 1) * half.y, position.z);
            return transform.position + transform.rotation * v;
        }

        public Vector3 WorldToScreenPoint(Vector3 position) => ViewportToScreenPoint(WorldToViewportPoint(position));

        public Vector3 ViewportToScreenPoint(Vector3 p)
        {
            Rect r = pixelRect;
            return new Vector3(r.x + p.x * r.width, r.y + p.y * r.height, p.z);
        }

        public Vector3 ScreenToViewportPoint(Vector3 p)
        {
            Rect r = pixelRect;
            return new Vector3((p.x - r.x) / r.width, (p.y - r.y) / r.height, p.z);
        }

        public Ray ViewportPointToRay(Vector3 p)
        {
            Vector3 origin = ViewportToWorldPoint(new Vector3(p.x, p.y, nearClipPlane));
            return new Ray(origin, origin - transform.position);
        }

        public Ray ScreenPointToRay(Vector3 p) => ViewportPointToRay(ScreenToViewportPoint(p));

        // Nothing is drawn: the target is cleared to the background colour.
        public void Render()
        {
            if (targetTexture != null) targetTexture.clearColor = clearFlags == CameraClearFlags.SolidColor ? backgroundColor : Color.black;
        }
    }

    public class RenderTexture : Texture
    {
        static readonly List<RenderTexture> pool = new List<RenderTexture>();
        public static RenderTexture active;
        public int depth;
        internal Color clearColor = Color.clear;

        public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; this.depth = depth; }

        public static RenderTexture GetTemporary(int width, int height, int depthBuffer = 0)
        {
            var rt = pool.Find(t => t.width == width && t.height == height && t.depth == depthBuffer);
            if (rt == null) return new RenderTexture(width, height, depthBuffer);
            pool.Remove(rt);
            return rt;
        }

        public static void ReleaseTemporary(RenderTexture temp)
        {
            if (temp != null && !pool.Contains(temp)) pool.Add(temp);
        }
    }

    public struct Resolution
    {
        public int width, height;
    }

    public static class Screen
    {
        public static int width { get; private set; } = 1280;
        public static int height { get; private set; } = 720;
        public static bool fullScreen { get; set; }
        public static bool lockCursor { get; set; }

        public static Resolution[] resolutions => new[]
        {
            new Resolution { width = 1024, height = 768 },
            new Resolution { width = 1280, height = 720 },
            new Resolution { width = 1366, height = 768 },
            new Resolution { width = 1920, height = 1080 },
        };

        public static Resolution[] GetResolution => resolutions;

        public static Resolution currentResolution => new Resolution { width = width, height = height };

        public static void SetResolution(int w, int h, bool full)
        {
            width = w;
            height = h;
            fullScreen = full;
        }
    }
}

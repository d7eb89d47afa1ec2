// Stand-in for Unity's colliders (UnityEngine.Collider, BoxCollider, SphereCollider, CapsuleCollider, MeshCollider):
// they hold their shape and give it to Physics in world space (transform position, rotation and scale).
using System;

namespace UnityEngine
{
    // A collider's shape in world space: an oriented box, or a segment a-b swept by a radius (sphere: a == b).
    internal struct Shape
    {
        public bool box;
        public Vector3 c, half, a, b;
        public Quaternion rot;
        public float r;

        public static Shape Box(Vector3 c, Quaternion rot, Vector3 half) => new Shape { box = true, c = c, rot = rot, half = half };
        public static Shape Capsule(Vector3 a, Vector3 b, float r) => new Shape { a = a, b = b, c = (a + b) * 0.5f, r = r };

        public Bounds bounds
        {
            get
            {
                if (!box) return new Bounds((a + b) * 0.5f, Abs(a - b) + Vector3.one * (2 * r));
                Vector3 ext = Vector3.zero;
                for (int i = 0; i < 3; i++) ext += Abs(Axis(i)) * half[i];
                return new Bounds(c, ext * 2);
            }
        }

        public float volume => box ? 8 * half.x * half.y * half.z
            : Mathf.PI * r * r * (a - b).magnitude + 4f / 3f * Mathf.PI * r * r * r;

        public Vector3 Axis(int i) => rot * (i == 0 ? Vector3.right : i == 1 ? Vector3.up : Vector3.forward);

        public Vector3 ClosestOnBox(Vector3 p)
        {
            Vector3 d = p - c, q = c;
            for (int i = 0; i < 3; i++)
            {
                Vector3 ax = Axis(i);
                q += ax * Mathf.Clamp(Vector3.Dot(d, ax), -half[i], half[i]);
            }
            return q;
        }

        public static Vector3 Abs(Vector3 v) => new Vector3(Math.Abs(v.x), Math.Abs(v.y), Math.Abs(v.z));
    }

    public class Collider : Component
    {
        public bool isTrigger;

        public Rigidbody attachedRigidbody
        {
            get
            {
                for (Transform t = transform; t != null; t = t.parent)
                {
                    var rb = t.GetComponent<Rigidbody>();
                    if (rb) return rb;
                }
                return null;
            }
        }

        internal virtual Shape WorldShape() => Shape.Capsule(transform.position, transform.position, 0);

        internal void Changed() => Physics.Changed();

        internal static float MaxAbs(float a, float b) => Math.Max(Math.Abs(a), Math.Abs(b));

        internal override void OnEngineEnable() => Physics.Register(this);
        internal override void OnEngineDisable() => Physics.Unregister(this);
    }

    // Shape changes reach Physics' snapshot at once (Changed); transform moves at the next fixed step or frame.
    public class BoxCollider : Collider
    {
        Vector3 centerField, sizeField = Vector3.one;
        public Vector3 center { get => centerField; set { centerField = value; Changed(); } }
        public Vector3 size { get => sizeField; set { sizeField = value; Changed(); } }

        internal override Shape WorldShape() =>
            Shape.Box(transform.TransformPoint(center), transform.rotation, Vector3.Scale(size, Shape.Abs(transform.lossyScale)) * 0.5f);
    }

    public class SphereCollider : Collider
    {
        Vector3 centerField;
        float radiusField = 0.5f;
        public Vector3 center { get => centerField; set { centerField = value; Changed(); } }
        public float radius { get => radiusField; set { radiusField = value; Changed(); } }

        internal override Shape WorldShape()
        {
            Vector3 p = transform.TransformPoint(center), s = transform.lossyScale;
            return Shape.Capsule(p, p, radius * MaxAbs(s.x, MaxAbs(s.y, s.z)));
        }
    }

    public class CapsuleCollider : Collider
    {
        Vector3 centerField;
        float radiusField = 0.5f, heightField = 2;
        public Vector3 center { get => centerField; set { centerField = value; Changed(); } }
        public float radius { get => radiusField; set { radiusField = value; Changed(); } }
        public float height { get => heightField; set { heightField = value; Changed(); } }

        // Along its local y axis (Unity's default direction, the only one the game uses).
        internal override Shape WorldShape()
        {
            Vector3 p = transform.TransformPoint(center), s = transform.lossyScale;
            Vector3 axis = transform.rotation * Vector3.up;
            float r = radius * MaxAbs(s.z, s.x);
            float half = Math.Max(height * Math.Abs(s.y) * 0.5f - r, 0);
            return Shape.Capsule(p - axis * half, p + axis * half, r);
        }
    }

    // The game never gives it a mesh: a point.
    public class MeshCollider : Collider { }
}

// Stand-in for Unity's physics (UnityEngine.Physics, Rigidbody, RaycastHit, ForceMode, RigidbodyConstraints):
// plain rigid-body integration, trigger enter/exit between box, sphere and capsule colliders, overlap and ray queries.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ForceMode { Force = 0, Acceleration = 5, Impulse = 1, VelocityChange = 2 }

    [Flags]
    public enum RigidbodyConstraints { None = 0, FreezePositionY = 4, FreezeRotationX = 16, FreezeRotationZ = 64 }

    // Its values sit in an immutable record: a struct whose only field is a private reference counts as assigned
    // for the C# compiler, as Unity's did for the scripts (they read hits that an `out` may not have set).
    public struct RaycastHit
    {
        internal sealed record Data(Vector3 point, Vector3 normal, float distance, Collider collider);
        Data data;
        internal RaycastHit(Data d) { data = d; }
        Data D => data ?? new Data(Vector3.zero, Vector3.zero, 0, null);

        public Vector3 point { get => D.point; set => data = D with { point = value }; }
        public float distance { get => D.distance; set => data = D with { distance = value }; }
        public Collider collider => D.collider;
    }

    public class Rigidbody : Component
    {
        public float mass = 1, drag, angularDrag = 0.05f, maxAngularVelocity = 7;
        public bool useGravity = true, isKinematic;
        public RigidbodyConstraints constraints;
        public Vector3 velocity, angularVelocity;
        Vector3 force, accel, impulse, velChange, torque, angAccel, angImpulse, angVelChange;
        Vector3? movePos, setCenterOfMass, setInertia;
        int cachedVersion = -1;
        Vector3 cachedCenter, cachedInertia;

        public Vector3 centerOfMass { get { Measure(); return setCenterOfMass ?? cachedCenter; } set => setCenterOfMass = value; }
        public Vector3 worldCenterOfMass => transform.position + transform.rotation * centerOfMass;
        public Vector3 inertiaTensor { get { Measure(); return setInertia ?? cachedInertia * mass; } set => setInertia = value; }

        public void AddForce(Vector3 f, ForceMode mode = ForceMode.Force)
        {
            if (isKinematic) return;
            switch (mode)
            {
                case ForceMode.Force: force += f; break;
                case ForceMode.Acceleration: accel += f; break;
                case ForceMode.Impulse: impulse += f; break;
                default: velChange += f; break;
            }
        }

        public void AddTorque(Vector3 t, ForceMode mode = ForceMode.Force)
        {
            if (isKinematic) return;
            switch (mode)
            {
                case ForceMode.Force: torque += t; break;
                case ForceMode.Acceleration: angAccel += t; break;
                case ForceMode.Impulse: angImpulse += t; break;
                default: angVelChange += t; break;
            }
        }

        public void AddForceAtPosition(Vector3 f, Vector3 pos, ForceMode mode = ForceMode.Force)
        {
            AddForce(f, mode);
            AddTorque(Vector3.Cross(pos - worldCenterOfMass, f), mode);
        }

        public void MovePosition(Vector3 pos) => movePos = pos;

        public void SetDensity(float density)
        {
            float v = 0;
            foreach (var s in OwnShapes(true)) v += s.volume;
            if (v > 0) mass = density * v;
        }

        IEnumerable<Shape> OwnShapes(bool fresh)
        {
            foreach (var c in Physics.CollidersOf(this, fresh)) if (!c.isTrigger) yield return c.WorldShape();
        }

        // Centre of mass and inertia tensor from the colliders (volume-weighted boxes around their shapes), measured
        // again when the physics snapshot holds changed colliders.
        void Measure()
        {
            if (cachedVersion == Physics.snapVersion) return;
            cachedVersion = Physics.snapVersion;
            Quaternion inv = Quaternion.Inverse(transform.rotation);
            Vector3 pos = transform.position, sum = Vector3.zero, min = Vector3.zero, max = Vector3.zero;
            float vol = 0;
            bool any = false;
            foreach (var s in OwnShapes(false))
            {
                Bounds b = s.bounds;
                float v = Math.Max(s.volume, 1e-6f);
                sum += (inv * (b.center - pos)) * v;
                vol += v;
                for (int i = 0; i < 8; i++)
                {
                    Vector3 p = inv * (b.center + Vector3.Scale(b.extents, new Vector3((i & 1) * 2 - 1, (i & 2) - 1, (i & 4) / 2 - 1)) - pos);
                    min = any ? Vector3.Min(min, p) : p;
                    max = any ? Vector3.Max(max, p) : p;
                    any = true;
                }
            }
            cachedCenter = vol > 0 ? sum / vol : Vector3.zero;
            Vector3 d = any ? max - min : Vector3.one;
            cachedInertia = new Vector3(d.y * d.y + d.z * d.z, d.x * d.x + d.z * d.z, d.x * d.x + d.y * d.y) / 12f;
        }

        Vector3 InvInertia(Vector3 t)
        {
            Vector3 I = inertiaTensor;
            Quaternion r = transform.rotation;
            Vector3 l = Quaternion.Inverse(r) * t;
            return r * new Vector3(I.x > 0 ? l.x / I.x : 0, I.y > 0 ? l.y / I.y : 0, I.z > 0 ? l.z / I.z : 0);
        }

        internal void Step(float dt)
        {
            if (movePos.HasValue) transform.position = movePos.Value;
            movePos = null;
            if (!isKinematic)
            {
                float m = mass > 0 ? mass : 1;
                velocity += (force / m + accel) * dt + impulse / m + velChange;
                if (useGravity) velocity += Physics.gravity * dt;
                velocity *= 1f / (1f + drag * dt);
                angularVelocity += InvInertia(torque * dt + angImpulse) + angAccel * dt + angVelChange;
                angularVelocity *= 1f / (1f + angularDrag * dt);
                if (angularVelocity.magnitude > maxAngularVelocity) angularVelocity = angularVelocity.normalized * maxAngularVelocity;
                for (int i = 0; i < 3; i++)
                {
                    if (((int)constraints & (2 << i)) != 0) velocity[i] = 0;
                    if (((int)constraints & (16 << i)) != 0) angularVelocity[i] = 0;
                }
                Vector3 pos = transform.position, next = pos + velocity * dt;
                float angle = angularVelocity.magnitude * dt * Mathf.Rad2Deg;
                if (angle > 0)
                {
                    Vector3 com = worldCenterOfMass;
                    Quaternion dq = Quaternion.AngleAxis(angle, angularVelocity.normalized);
                    next += com + dq * (pos - com) - pos;
                    transform.rotation = dq * transform.rotation;
                }
                for (int i = 0; i < 3; i++)
                    if (((int)constraints & (2 << i)) != 0) next[i] = pos[i];
                transform.position = next;
            }
            force = accel = impulse = velChange = torque = angAccel = angImpulse = angVelChange = Vector3.zero;
        }

        internal override void OnEngineEnable() => Physics.Register(this);
        internal override void OnEngineDisable() => Physics.Unregister(this);
    }

    public static class Physics
    {
        public const int IgnoreRaycastLayer = 4, DefaultRaycastLayers = ~IgnoreRaycastLayer, AllLayers = -1;
        public static Vector3 gravity = new Vector3(0, -9.81f, 0);

        internal static readonly List<Collider> colliders = new List<Collider>();
        static readonly HashSet<Collider> colliderSet = new HashSet<Collider>();
        static readonly List<Rigidbody> bodies = new List<Rigidbody>();
        static readonly HashSet<(int, int)> ignored = new HashSet<(int, int)>();
        static Dictionary<(int, int), (Collider, Collider)> touching = new Dictionary<(int, int), (Collider, Collider)>();

        internal static void Register(Collider c) { if (colliderSet.Add(c)) colliders.Add(c); Changed(); }
        internal static void Unregister(Collider c) { if (colliderSet.Remove(c)) colliders.Remove(c); Forget(c); Changed(); }
        internal static void Register(Rigidbody rb) { if (!bodies.Contains(rb)) bodies.Add(rb); Changed(); }
        internal static void Unregister(Rigidbody rb) { bodies.Remove(rb); Changed(); }

        // A collider that leaves the world ends its overlaps without OnTriggerExit, as in Unity.
        static void Forget(Collider c)
        {
            List<(int, int)> gone = null;
            foreach (var kv in touching)
                if (kv.Value.Item1 == (object)c || kv.Value.Item2 == (object)c) (gone ??= new List<(int, int)>()).Add(kv.Key);
            if (gone != null) foreach (var k in gone) touching.Remove(k);
        }

        static (int, int) Key(Collider a, Collider b)
        {
            int x = a.GetInstanceID(), y = b.GetInstanceID();
            return x < y ? (x, y) : (y, x);
        }

        public static void IgnoreCollision(Collider a, Collider b, bool ignore = true)
        {
            if (ignore) ignored.Add(Key(a, b)); else ignored.Remove(Key(a, b));
        }

        // The project's layer collision matrix: pairs of layers that never meet.
        static readonly HashSet<(int, int)> ignoredLayers = new HashSet<(int, int)>();
        public static void IgnoreLayerCollision(int a, int b, bool ignore = true)
        {
            var key = a < b ? (a, b) : (b, a);
            if (ignore) ignoredLayers.Add(key); else ignoredLayers.Remove(key);
        }
        static bool LayersMeet(Collider a, Collider b)
        {
            int x = a.gameObject.layer, y = b.gameObject.layer;
            return !ignoredLayers.Contains(x < y ? (x, y) : (y, x));
        }

        // ---- the world's colliders as seen at the start of the current phase (fixed step or frame), on a grid ----

        struct Entry { public Collider c; public Shape s; public Bounds b; public Rigidbody rb; }
        const float Cell = 4;
        static Entry[] snap = new Entry[0];
        static int[] mark = new int[0];
        static int markStamp;
        // Cell -> entries, for all colliders and for triggers only; colliders too big for cells are checked always.
        static readonly Dictionary<(int, int, int), List<int>> grid = new Dictionary<(int, int, int), List<int>>(), triggerGrid = new Dictionary<(int, int, int), List<int>>();
        static readonly List<int> big = new List<int>();
        internal static bool dirty = true;
        internal static int version, snapVersion = -1;
        static int snapFrame = -1, snapStep = -1;

        internal static void Changed() { dirty = true; version++; }

        static void Sync()
        {
            if (!dirty && snapFrame == Time.frameCount && snapStep == GameLoop.fixedSteps) return;
            dirty = false;
            snapFrame = Time.frameCount;
            snapStep = GameLoop.fixedSteps;
            snapVersion = version;
            snap = new Entry[colliders.Count];
            mark = new int[snap.Length];
            if (grid.Count > 8 * snap.Length + 1024) { grid.Clear(); triggerGrid.Clear(); }
            foreach (var l in grid.Values) l.Clear();
            foreach (var l in triggerGrid.Values) l.Clear();
            big.Clear();
            var bodyOf = new Dictionary<GameObject, Rigidbody>();
            for (int i = 0; i < snap.Length; i++)
            {
                var c = colliders[i];
                var s = c.WorldShape();
                if (!bodyOf.TryGetValue(c.gameObject, out var rb)) bodyOf[c.gameObject] = rb = c.attachedRigidbody;
                snap[i] = new Entry { c = c, s = s, b = s.bounds, rb = rb };
                if (!Cells(snap[i].b, out var lo, out var hi, 4096)) { big.Add(i); continue; }
                for (int x = lo.x; x <= hi.x; x++)
                    for (int y = lo.y; y <= hi.y; y++)
                        for (int z = lo.z; z <= hi.z; z++)
                        {
                            Add(grid, (x, y, z), i);
                            if (c.isTrigger) Add(triggerGrid, (x, y, z), i);
                        }
            }
        }

        static void Add(Dictionary<(int, int, int), List<int>> g, (int, int, int) cell, int i)
        {
            if (!g.TryGetValue(cell, out var list)) g[cell] = list = new List<int>();
            list.Add(i);
        }

        static bool Cells(Bounds b, out (int x, int y, int z) lo, out (int x, int y, int z) hi, long maxCells)
        {
            Vector3 min = b.min / Cell, max = b.max / Cell;
            lo = hi = default;
            if (!(Math.Abs(min.x) + Math.Abs(min.y) + Math.Abs(min.z) + Math.Abs(max.x) + Math.Abs(max.y) + Math.Abs(max.z) < 1e8f)) return false;
            lo = (Mathf.FloorToInt(min.x), Mathf.FloorToInt(min.y), Mathf.FloorToInt(min.z));
            hi = (Mathf.FloorToInt(max.x), Mathf.FloorToInt(max.y), Mathf.FloorToInt(max.z));
            return (long)(hi.x - lo.x + 1) * (hi.y - lo.y + 1) * (hi.z - lo.z + 1) <= maxCells;
        }

        // Snapshot entries (all, or triggers only) whose box touches b.
        static List<int> Near(Bounds b, bool triggersOnly = false)
        {
            var found = new List<int>();
            markStamp++;
            if (!Cells(b, out var lo, out var hi, snap.Length))
            {
                for (int i = 0; i < snap.Length; i++)
                    if ((!triggersOnly || snap[i].c.isTrigger) && BoundsTouch(snap[i].b, b)) found.Add(i);
                return found;
            }
            foreach (int i in big)
                if ((!triggersOnly || snap[i].c.isTrigger) && BoundsTouch(snap[i].b, b)) { found.Add(i); mark[i] = markStamp; }
            var g = triggersOnly ? triggerGrid : grid;
            for (int x = lo.x; x <= hi.x; x++)
                for (int y = lo.y; y <= hi.y; y++)
                    for (int z = lo.z; z <= hi.z; z++)
                        if (g.TryGetValue((x, y, z), out var list))
                            foreach (int i in list)
                                if (mark[i] != markStamp && BoundsTouch(snap[i].b, b)) { mark[i] = markStamp; found.Add(i); }
            return found;
        }

        // The colliders of a rigidbody (for its mass properties).
        internal static IEnumerable<Collider> CollidersOf(Rigidbody rb, bool fresh)
        {
            if (fresh) Sync();
            foreach (var e in snap) if (e.rb == rb) yield return e.c;
        }

        static bool Live(Collider c) => c && colliderSet.Contains(c);

        internal static void Simulate(float dt)
        {
            foreach (var rb in bodies.ToArray()) if (rb) rb.Step(dt);
            dirty = true;
            Sync();

            // Pairs with a trigger on one side and a rigidbody on one side (not two colliders of one body).
            var now = new Dictionary<(int, int), (Collider, Collider)>();
            for (int i = 0; i < snap.Length; i++)
            {
                if (snap[i].rb == null) continue;
                foreach (int j in Near(snap[i].b, !snap[i].c.isTrigger))
                {
                    Entry A = snap[i], B = snap[j];
                    if (i == j || A.rb == B.rb || !Overlap(A.s, B.s)) continue;
                    var key = Key(A.c, B.c);
                    if (!ignored.Contains(key) && LayersMeet(A.c, B.c) && !now.ContainsKey(key)) now[key] = (A.c, B.c);
                }
            }
            var before = touching;
            touching = now;
            foreach (var kv in now)
                if (!before.ContainsKey(kv.Key)) Send("OnTriggerEnter", kv.Value.Item1, kv.Value.Item2);
            foreach (var kv in before)
                if (!now.ContainsKey(kv.Key) && Live(kv.Value.Item1) && Live(kv.Value.Item2)) Send("OnTriggerExit", kv.Value.Item1, kv.Value.Item2);
        }

        // Each side hears of the other on its own object and on its rigidbody's object.
        static void Send(string message, Collider a, Collider b)
        {
            Tell(message, a, b);
            Tell(message, b, a);
        }

        static void Tell(string message, Collider self, Collider other)
        {
            if (!self || !other) return;
            GameObject go = self.gameObject;
            Rigidbody rb = self.attachedRigidbody;
            go.SendMessage(message, other);
            if (rb && rb.gameObject != go && rb.gameObject) rb.gameObject.SendMessage(message, other);
        }

        static bool InMask(Collider c, int mask) => c && (mask & (1 << c.gameObject.layer)) != 0;

        // Queries find candidates on the snapshot, then test each against its collider's present shape.
        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers)
        {
            Sync();
            var q = Shape.Capsule(position, position, radius);
            var list = new List<Collider>();
            foreach (int i in Near(q.bounds))
            {
                var c = snap[i].c;
                if (InMask(c, layerMask) && Overlap(c.WorldShape(), q)) list.Add(c);
            }
            return list.ToArray();
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers) =>
            Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask);

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            hitInfo = default;
            bool found = false;
            foreach (var h in RaycastAll(origin, direction, maxDistance, layerMask))
                if (!found || h.distance < hitInfo.distance) { hitInfo = h; found = true; }
            return found;
        }

        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            Sync();
            var hits = new List<RaycastHit>();
            Vector3 dir = direction.normalized;
            foreach (var e in snap)
            {
                if (!InMask(e.c, layerMask) || !RayTouchesBox(e.b, origin, dir, maxDistance)) continue;
                if (Intersect(e.c.WorldShape(), origin, dir, out float t, out Vector3 n) && t <= maxDistance)
                    hits.Add(new RaycastHit(new RaycastHit.Data(origin + dir * t, n, t, e.c)));
            }
            return hits.ToArray();
        }

        static bool RayTouchesBox(Bounds b, Vector3 o, Vector3 d, float maxDistance)
        {
            Vector3 min = b.min, max = b.max;
            float t0 = 0, t1 = maxDistance;
            for (int i = 0; i < 3; i++)
            {
                if (Math.Abs(d[i]) < 1e-9f) { if (o[i] < min[i] || o[i] > max[i]) return false; continue; }
                float a = (min[i] - o[i]) / d[i], c = (max[i] - o[i]) / d[i];
                if (a > c) (a, c) = (c, a);
                t0 = Math.Max(t0, a);
                t1 = Math.Min(t1, c);
                if (t0 > t1) return false;
            }
            return true;
        }

        // ---- geometry ----

        static bool BoundsTouch(Bounds a, Bounds b)
        {
            Vector3 amin = a.min, amax = a.max, bmin = b.min, bmax = b.max;
            return amin.x <= bmax.x && bmin.x <= amax.x && amin.y <= bmax.y && bmin.y <= amax.y && amin.z <= bmax.z && bmin.z <= amax.z;
        }

        internal static bool Overlap(Shape p, Shape q)
        {
            if (p.box && q.box) return BoxBox(p, q);
            if (p.box) return SegmentBoxDistance(q, p) <= q.r;
            if (q.box) return SegmentBoxDistance(p, q) <= p.r;
            return SegmentSegmentDistance(p.a, p.b, q.a, q.b) <= p.r + q.r;
        }

        static Vector3 ClosestOnSegment(Vector3 a, Vector3 b, Vector3 p)
        {
            Vector3 ab = b - a;
            float len2 = ab.sqrMagnitude;
            return len2 < 1e-12f ? a : a + ab * Mathf.Clamp01(Vector3.Dot(p - a, ab) / len2);
        }

        // Alternating projections between the segment and the box converge to their closest points.
        static float SegmentBoxDistance(Shape seg, Shape box)
        {
            Vector3 p = ClosestOnSegment(seg.a, seg.b, box.c), q = p;
            for (int i = 0; i < 16; i++)
            {
                q = box.ClosestOnBox(p);
                Vector3 np = ClosestOnSegment(seg.a, seg.b, q);
                if ((np - p).sqrMagnitude < 1e-10f) break;
                p = np;
            }
            return (p - q).magnitude;
        }

        static float SegmentSegmentDistance(Vector3 p1, Vector3 q1, Vector3 p2, Vector3 q2)
        {
            Vector3 d1 = q1 - p1, d2 = q2 - p2, r = p1 - p2;
            float a = d1.sqrMagnitude, e = d2.sqrMagnitude, f = Vector3.Dot(d2, r), s, t;
            if (a < 1e-12f && e < 1e-12f) return r.magnitude;
            if (a < 1e-12f) { s = 0; t = Mathf.Clamp01(f / e); }
            else
            {
                float c = Vector3.Dot(d1, r);
                if (e < 1e-12f) { t = 0; s = Mathf.Clamp01(-c / a); }
                else
                {
                    float b = Vector3.Dot(d1, d2), den = a * e - b * b;
                    s = den > 1e-12f ? Mathf.Clamp01((b * f - c * e) / den) : 0;
                    t = (b * s + f) / e;
                    if (t < 0) { t = 0; s = Mathf.Clamp01(-c / a); }
                    else if (t > 1) { t = 1; s = Mathf.Clamp01((b - c) / a); }
                }
            }
            return (p1 + d1 * s - (p2 + d2 * t)).magnitude;
        }

        // Separating-axis test for two oriented boxes.
        static bool BoxBox(Shape A, Shape B)
        {
            var axes = new List<Vector3>();
            for (int i = 0; i < 3; i++) { axes.Add(A.Axis(i)); axes.Add(B.Axis(i)); }
            for (int i = 0; i < 3; i++)
                for (int j = 0; j < 3; j++)
                {
                    Vector3 x = Vector3.Cross(A.Axis(i), B.Axis(j));
                    if (x.sqrMagnitude > 1e-8f) axes.Add(x.normalized);
                }
            Vector3 d = B.c - A.c;
            foreach (var ax in axes)
            {
                float ra = 0, rb = 0;
                for (int i = 0; i < 3; i++)
                {
                    ra += A.half[i] * Math.Abs(Vector3.Dot(A.Axis(i), ax));
                    rb += B.half[i] * Math.Abs(Vector3.Dot(B.Axis(i), ax));
                }
                if (Math.Abs(Vector3.Dot(d, ax)) > ra + rb) return false;
            }
            return true;
        }

        // First entry of the ray (unit direction) into the shape; a ray starting inside does not hit it, as in Unity.
        static bool Intersect(Shape s, Vector3 o, Vector3 dir, out float t, out Vector3 n)
        {
            t = float.PositiveInfinity; n = Vector3.zero;
            if (s.box)
            {
                Quaternion inv = Quaternion.Inverse(s.rot);
                Vector3 lo = inv * (o - s.c), ld = inv * dir;
                float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
                int axis = 0;
                for (int i = 0; i < 3; i++)
                {
                    if (Math.Abs(ld[i]) < 1e-9f) { if (Math.Abs(lo[i]) > s.half[i]) return false; continue; }
                    float t1 = (-s.half[i] - lo[i]) / ld[i], t2 = (s.half[i] - lo[i]) / ld[i];
                    if (t1 > t2) (t1, t2) = (t2, t1);
                    if (t1 > tmin) { tmin = t1; axis = i; }
                    tmax = Math.Min(tmax, t2);
                }
                if (tmin > tmax || tmin < 0) return false;
                Vector3 ln = Vector3.zero;
                ln[axis] = ld[axis] > 0 ? -1 : 1;
                t = tmin; n = s.rot * ln;
                return true;
            }
            // Capsule: the cylinder between a and b, then the end spheres.
            Vector3 ab = s.b - s.a, ao = o - s.a;
            float len2 = ab.sqrMagnitude;
            if ((ClosestOnSegment(s.a, s.b, o) - o).sqrMagnitude <= s.r * s.r) return false;
            if (len2 > 1e-12f)
            {
                Vector3 ax = ab / Mathf.Sqrt(len2);
                Vector3 dp = dir - ax * Vector3.Dot(dir, ax), op = ao - ax * Vector3.Dot(ao, ax);
                float qa = dp.sqrMagnitude, qb = 2 * Vector3.Dot(dp, op), qc = op.sqrMagnitude - s.r * s.r;
                float disc = qb * qb - 4 * qa * qc;
                if (qa > 1e-12f && disc >= 0)
                {
                    float tc = (-qb - Mathf.Sqrt(disc)) / (2 * qa);
                    float h = Vector3.Dot(ao + dir * tc, ax);
                    if (tc >= 0 && h >= 0 && h * h <= len2) { t = tc; Vector3 p = o + dir * tc; n = (p - (s.a + ax * h)).normalized; }
                }
            }
            foreach (var cen in new[] { s.a, s.b })
            {
                Vector3 oc = o - cen;
                float b = Vector3.Dot(oc, dir), c = oc.sqrMagnitude - s.r * s.r, disc = b * b - c;
                if (disc < 0) continue;
                float ts = -b - Mathf.Sqrt(disc);
                if (ts >= 0 && ts < t) { t = ts; n = (o + dir * ts - cen).normalized; }
            }
            return t < float.PositiveInfinity;
        }
    }
}

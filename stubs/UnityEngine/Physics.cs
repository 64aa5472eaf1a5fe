// Stand-in for Unity's physics: rigidbodies and colliders as world boxes, a plain step with contacts and triggers, raycasts.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ForceMode { Force = 0, Impulse = 1, VelocityChange = 2, Acceleration = 5 }

    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

    [Flags]
    public enum RigidbodyConstraints
    {
        None = 0, FreezePositionX = 2, FreezePositionY = 4, FreezePositionZ = 8,
        FreezeRotationX = 16, FreezeRotationY = 32, FreezeRotationZ = 64,
        FreezePosition = 14, FreezeRotation = 112, FreezeAll = 126
    }

    public class Rigidbody : Component
    {
        public float mass = 1f;
        public bool useGravity = true;
        public bool isKinematic;
        public RigidbodyConstraints constraints;
        public float maxAngularVelocity = 7f;
        [NonSerialized] Vector3 m_Velocity, m_AngularVelocity;
        [NonSerialized] internal Vector3 acceleration, velocityChange;
        [NonSerialized] internal bool bound;

        public Vector3 velocity { get => m_Velocity; set => m_Velocity = value; }
        public Vector3 angularVelocity { get => m_AngularVelocity; set => m_AngularVelocity = value; }
        public Vector3 position { get => transform.position; set => transform.position = value; }
        public Quaternion rotation { get => transform.rotation; set => transform.rotation = value; }

        /// <summary>
        /// The position is set on the transform at once in this stub, whereas Unity moves a body
        /// given to MovePosition during the next physics step.
        /// </summary>
        public void MovePosition(Vector3 p) => transform.position = p;
        public void MoveRotation(Quaternion r) => transform.rotation = r;

        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            switch (mode)
            {
                case ForceMode.Force: acceleration += force / mass; break;
                case ForceMode.Acceleration: acceleration += force; break;
                case ForceMode.Impulse: velocityChange += force / mass; break;
                case ForceMode.VelocityChange: velocityChange += force; break;
            }
        }

        /// <summary>
        /// In this stub the torque changes angular velocity at once and is scaled by mass. Unity
        /// scales torque by the inertia tensor and applies it in the physics step.
        /// </summary>
        public void AddRelativeTorque(Vector3 torque, ForceMode mode = ForceMode.Force)
        {
            Vector3 t = transform.rotation * torque;
            float step = mode == ForceMode.Force || mode == ForceMode.Acceleration ? Time.fixedDeltaTime : 1f;
            Vector3 change = mode == ForceMode.Force || mode == ForceMode.Impulse ? t / mass : t;
            m_AngularVelocity += change * step;
            if (m_AngularVelocity.magnitude > maxAngularVelocity) m_AngularVelocity = m_AngularVelocity.normalized * maxAngularVelocity;
        }

        /// <summary>A push away from the point, fading to nothing at the radius.</summary>
        public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius)
        {
            Vector3 away = transform.position - explosionPosition;
            float distance = away.magnitude;
            if (distance > explosionRadius) return;
            Vector3 dir = distance < 1e-4f ? Vector3.up : away / distance;
            AddForce(dir * explosionForce * (1f - distance / explosionRadius));
        }

        internal override void Bind() { bound = true; Physics.bodies.Add(this); }
        internal override void Unbind() => bound = false;
    }

    public class ConstantForce : Component
    {
        public Vector3 force;
    }

    public class Collider : Component
    {
        internal bool m_Enabled = true;
        public bool isTrigger;
        [NonSerialized] internal bool bound;
        [NonSerialized] int cachedVersion = -1;
        [NonSerialized] Bounds cachedBounds, cachedLocal;

        public bool enabled { get => m_Enabled; set => m_Enabled = value; }

        internal bool Active => bound && m_Enabled && gameObject.activeInHierarchy;

        internal virtual Bounds LocalBounds => new Bounds(Vector3.zero, Vector3.zero);

        /// <summary>The world box; empty while the collider is disabled or its object inactive, as in Unity.</summary>
        public Bounds bounds
        {
            get
            {
                if (!m_Enabled || !gameObject.activeInHierarchy) return new Bounds();
                Matrix4x4 m = transform.localToWorldMatrix;
                Bounds local = LocalBounds;
                if (cachedVersion != transform.matrixVersion || local.center != cachedLocal.center || local.extents != cachedLocal.extents)
                {
                    cachedLocal = local;
                    cachedBounds = m.TransformBounds(local);
                    cachedVersion = transform.matrixVersion;
                }
                return cachedBounds;
            }
        }

        public Rigidbody attachedRigidbody
        {
            get
            {
                for (Transform t = transform; t != null; t = t.m_Parent)
                {
                    var rb = t.GetComponent<Rigidbody>();
                    if (rb) return rb;
                }
                return null;
            }
        }

        internal override void Bind() { bound = true; Physics.colliders.Add(this); }
        internal override void Unbind() => bound = false;
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;

        /// <summary>As in Unity, a box added to an object with a mesh takes the mesh's bounds.</summary>
        internal override void Added()
        {
            var filter = GetComponent<MeshFilter>();
            if (filter && filter.sharedMesh) { center = filter.sharedMesh.bounds.center; size = filter.sharedMesh.bounds.size; }
        }

        internal override Bounds LocalBounds => new Bounds(center, size);
    }

    public class SphereCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;
        /// <summary>
        /// This stub handles the sphere as its enclosing box, unlike Unity, which collides against
        /// a true sphere.
        /// </summary>
        internal override Bounds LocalBounds => new Bounds(center, Vector3.one * radius * 2);
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;
        public float height = 2f;
        /// <summary>
        /// The capsule is always upright and handled as a box in this stub. Unity's capsule has a
        /// direction property and collides with a rounded shape.
        /// </summary>
        internal override Bounds LocalBounds => new Bounds(center, new Vector3(radius * 2, Math.Max(height, radius * 2), radius * 2));
    }

    /// <summary>A box, or with a mesh that has triangles, a surface such as a slope that bodies stand on.</summary>
    public class MeshCollider : Collider
    {
        public Mesh sharedMesh;
        internal override Bounds LocalBounds => sharedMesh ? sharedMesh.bounds : new Bounds();
        internal bool Surface => sharedMesh && sharedMesh.triangles.Length > 0;

        /// <summary>The highest point of the mesh's triangles straight above or below p, if any lies there.</summary>
        internal float? Top(Vector3 p)
        {
            Vector3[] v = sharedMesh.vertices;
            int[] t = sharedMesh.triangles;
            Matrix4x4 m = transform.localToWorldMatrix;
            for (int i = 0; i < v.Length; i++) v[i] = m.MultiplyPoint3x4(v[i]);
            float? top = null;
            for (int i = 0; i + 2 < t.Length; i += 3)
            {
                Vector3 a = v[t[i]], b = v[t[i + 1]], c = v[t[i + 2]];
                float det = (b.z - c.z) * (a.x - c.x) + (c.x - b.x) * (a.z - c.z);
                if (Math.Abs(det) < 1e-6f) continue;
                float u = ((b.z - c.z) * (p.x - c.x) + (c.x - b.x) * (p.z - c.z)) / det;
                float w = ((c.z - a.z) * (p.x - c.x) + (a.x - c.x) * (p.z - c.z)) / det;
                if (u < -1e-4f || w < -1e-4f || u + w > 1 + 1e-4f) continue;
                float y = u * a.y + w * b.y + (1 - u - w) * c.y;
                if (top == null || y > top) top = y;
            }
            return top;
        }
    }

    public struct ContactPoint
    {
        public Vector3 point;
        public Vector3 normal;
    }

    public class Collision
    {
        public Collider collider { get; internal set; }
        public GameObject gameObject => collider.gameObject;
        public Transform transform => collider.transform;
        public Rigidbody rigidbody => collider.attachedRigidbody;
        public Vector3 relativeVelocity { get; internal set; }
        /// <summary>
        /// This stub leaves contacts empty and relativeVelocity zero, unlike Unity, which fills
        /// both for each collision.
        /// </summary>
        public ContactPoint[] contacts { get; internal set; } = new ContactPoint[0];
    }

    public struct RaycastHit
    {
        public Vector3 point;
        public Vector3 normal;
        public float distance;
        public Collider collider;
        public Transform transform => collider ? collider.transform : null;
        public Rigidbody rigidbody => collider ? collider.attachedRigidbody : null;
    }

    public static class Physics
    {
        public static Vector3 gravity = new Vector3(0, -9.81f, 0);
        internal static readonly List<Collider> colliders = new List<Collider>();
        internal static readonly List<Rigidbody> bodies = new List<Rigidbody>();
        static readonly HashSet<(int, int)> ignored = new HashSet<(int, int)>();
        static Dictionary<(int, int), (Collider a, Collider b)> contacts = new Dictionary<(int, int), (Collider, Collider)>();
        static Dictionary<(int, int), (Collider a, Collider b)> overlaps = new Dictionary<(int, int), (Collider, Collider)>();
        const float Skin = 1e-4f;

        static (int, int) Key(Collider a, Collider b) => a.id < b.id ? (a.id, b.id) : (b.id, a.id);

        public static void IgnoreCollision(Collider a, Collider b, bool ignore = true)
        {
            if (!a || !b) return;
            if (ignore) ignored.Add(Key(a, b));
            else ignored.Remove(Key(a, b));
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance) =>
            Raycast(origin, direction, out _, maxDistance);

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity,
            int layerMask = -5, QueryTriggerInteraction query = QueryTriggerInteraction.UseGlobal)
        {
            hitInfo = default;
            Vector3 dir = direction.normalized;
            float best = maxDistance;
            foreach (Collider c in colliders)
            {
                if (!c.Active || (c.isTrigger && query == QueryTriggerInteraction.Ignore) || (layerMask & (1 << c.gameObject.layer)) == 0) continue;
                Bounds b = c.bounds;
                if (c is MeshCollider surface && surface.Surface)
                {
                    // A surface is taken as the box under it at the ray's start.
                    float? top = surface.Top(origin);
                    if (top == null) continue;
                    b.SetMinMax(b.min, new Vector3(b.max.x, top.Value, b.max.z));
                }
                if (b.Contains(origin)) continue;
                if (RayBox(origin, dir, b, out float d, out Vector3 normal) && d <= best)
                {
                    best = d;
                    hitInfo = new RaycastHit { collider = c, distance = d, point = origin + dir * d, normal = normal };
                }
            }
            return hitInfo.collider != null;
        }

        static bool RayBox(Vector3 o, Vector3 d, Bounds b, out float dist, out Vector3 normal)
        {
            float tmin = 0, tmax = float.MaxValue;
            normal = Vector3.zero;
            dist = 0;
            for (int i = 0; i < 3; i++)
            {
                if (Math.Abs(d[i]) < 1e-8f)
                {
                    if (o[i] < b.min[i] || o[i] > b.max[i]) return false;
                    continue;
                }
                float t1 = (b.min[i] - o[i]) / d[i], t2 = (b.max[i] - o[i]) / d[i];
                float sign = -1;
                if (t1 > t2) { (t1, t2) = (t2, t1); sign = 1; }
                if (t1 > tmin) { tmin = t1; normal = Vector3.zero; normal[i] = sign; }
                tmax = Math.Min(tmax, t2);
                if (tmin > tmax) return false;
            }
            dist = tmin;
            return true;
        }

        static bool Overlap(Bounds a, Bounds b, int skipAxis)
        {
            for (int i = 0; i < 3; i++)
                if (i != skipAxis && (a.min[i] >= b.max[i] - Skin || a.max[i] <= b.min[i] + Skin)) return false;
            return true;
        }

        /// <summary>
        /// One physics step: bodies move by their velocity, stopped by solid boxes axis by axis; new contacts
        /// send OnCollisionEnter and overlaps with triggers send OnTriggerEnter, Stay and Exit to both sides.
        /// </summary>
        internal static void Simulate(float dt)
        {
            // This stub sends OnCollisionEnter only. Unity also sends OnCollisionStay and
            // OnCollisionExit. Bodies here only move in straight steps, with no bounce or
            // friction.
            colliders.RemoveAll(c => !c.bound || c.destroyed);
            bodies.RemoveAll(b => !b.bound || b.destroyed);
            var index = new Index(colliders.FindAll(c => c.Active));
            var owned = new Dictionary<Collider, Rigidbody>();
            foreach (Rigidbody body in bodies)
                if (body.gameObject.activeInHierarchy && (body.isKinematic || !Frozen(body)))
                    foreach (Collider c in body.GetComponentsInChildren<Collider>())
                        if (c.attachedRigidbody == body) owned[c] = body;

            var touching = new Dictionary<(int, int), (Collider, Collider)>();
            foreach (Rigidbody body in bodies.ToArray())
                if (body.gameObject.activeInHierarchy && !body.isKinematic && !Frozen(body)) Move(body, dt, index, owned, touching);
            foreach (var pair in touching)
                if (!contacts.ContainsKey(pair.Key)) SendCollision(pair.Value.Item1, pair.Value.Item2);
            contacts = touching;

            var now = new Dictionary<(int, int), (Collider, Collider)>();
            foreach (var own in new List<KeyValuePair<Collider, Rigidbody>>(owned))
            {
                Collider a = own.Key;
                if (!a.Active) continue;
                Bounds ab = a.bounds;
                foreach (Collider b in index.Near(ab))
                {
                    if (a == b || (!a.isTrigger && !b.isTrigger)) continue;
                    if (owned.TryGetValue(b, out Rigidbody other) && other == own.Value) continue;
                    var key = Key(a, b);
                    if (now.ContainsKey(key) || ignored.Contains(key) || !Overlap(ab, b.bounds, -1) || !b.Active) continue;
                    now[key] = (a, b);
                    bool stay = overlaps.ContainsKey(key);
                    Trigger(a, b, stay ? "OnTriggerStay" : "OnTriggerEnter");
                }
            }
            foreach (var pair in overlaps)
                if (!now.ContainsKey(pair.Key) && pair.Value.a.Active && pair.Value.b.Active) Trigger(pair.Value.a, pair.Value.b, "OnTriggerExit");
            overlaps = now;
        }

        static bool Frozen(Rigidbody body) => (body.constraints & RigidbodyConstraints.FreezePosition) == RigidbodyConstraints.FreezePosition;

        /// <summary>The step's live colliders sorted along x, to find those near a box quickly.</summary>
        sealed class Index
        {
            const float Wide = 50f;
            readonly Collider[] sorted;
            readonly float[] minX;
            readonly List<Collider> wide = new List<Collider>();

            public Index(List<Collider> live)
            {
                var narrow = new List<(float, Collider)>();
                foreach (Collider c in live)
                {
                    Bounds b = c.bounds;
                    if (b.size.x > Wide) wide.Add(c);
                    else narrow.Add((b.min.x, c));
                }
                narrow.Sort((p, q) => p.Item1.CompareTo(q.Item1));
                sorted = narrow.ConvertAll(p => p.Item2).ToArray();
                minX = narrow.ConvertAll(p => p.Item1).ToArray();
            }

            public IEnumerable<Collider> Near(Bounds q)
            {
                foreach (Collider c in wide) yield return c;
                int i = Array.BinarySearch(minX, q.min.x - Wide - 1f);
                for (i = i < 0 ? ~i : i; i < sorted.Length && minX[i] <= q.max.x + 1f; i++) yield return sorted[i];
            }
        }

        /// <summary>
        /// Angular velocity is never turned into rotation here, unlike Unity, which rotates bodies
        /// by their angular velocity in each step.
        /// </summary>
        static void Move(Rigidbody body, float dt, Index index, Dictionary<Collider, Rigidbody> owned,
            Dictionary<(int, int), (Collider, Collider)> touching)
        {
            Vector3 v = body.velocity;
            if (body.useGravity) v += gravity * dt;
            var push = body.GetComponent<ConstantForce>();
            if (push) v += push.force / body.mass * dt;
            v += body.acceleration * dt + body.velocityChange;
            body.acceleration = body.velocityChange = Vector3.zero;
            RigidbodyConstraints rc = body.constraints;
            if ((rc & RigidbodyConstraints.FreezePositionX) != 0) v.x = 0;
            if ((rc & RigidbodyConstraints.FreezePositionY) != 0) v.y = 0;
            if ((rc & RigidbodyConstraints.FreezePositionZ) != 0) v.z = 0;

            var mine = new List<Collider>();
            foreach (var own in owned)
                if (own.Value == body && own.Key.Active && !own.Key.isTrigger) mine.Add(own.Key);
            Vector3 delta = Vector3.zero;
            if (mine.Count > 0)
            {
                Bounds box = mine[0].bounds;
                foreach (Collider c in mine) box.Encapsulate(c.bounds);
                Bounds reach = box;
                reach.Encapsulate(box.center + v * dt);
                reach.extents += Vector3.one * (v.magnitude * dt + 1f);
                var solids = new List<Collider>();
                var surfaces = new List<MeshCollider>();
                foreach (Collider other in index.Near(reach))
                {
                    if (other.isTrigger || (owned.TryGetValue(other, out Rigidbody ob) && ob == body) || !other.bounds.Intersects(reach)) continue;
                    bool ignore = false;
                    foreach (Collider c in mine) if (ignored.Contains(Key(c, other))) ignore = true;
                    if (ignore) continue;
                    if (other is MeshCollider surface && surface.Surface) surfaces.Add(surface);
                    else solids.Add(other);
                }
                Bounds start = box;
                foreach (int axis in new[] { 1, 0, 2 })
                {
                    float d = v[axis] * dt;
                    Collider hit = null;
                    foreach (Collider other in solids)
                    {
                        Bounds ob2 = other.bounds;
                        if (!Overlap(box, ob2, axis)) continue;
                        float gap = d >= 0 ? ob2.min[axis] - box.max[axis] : ob2.max[axis] - box.min[axis];
                        if (d >= 0 ? gap >= -Skin && gap <= d + Skin : gap <= Skin && gap >= d - Skin)
                        {
                            if (Math.Abs(gap) <= Math.Abs(d) || hit == null) { d = gap; hit = other; }
                        }
                    }
                    if (hit != null)
                    {
                        if (Math.Abs(d) < Skin) d = 0;
                        v[axis] = 0;
                        touching[Key(mine[0], hit)] = (mine[0], hit);
                    }
                    box.center += AxisVector(axis, d);
                    delta += AxisVector(axis, d);
                    if (axis == 1) Stand();
                }
                Stand();

                // A body that is not rising keeps its feet on a surface it comes down on or runs along,
                // when the surface is within the step's reach and was not above its feet before.
                void Stand()
                {
                    float step = new Vector2(delta.x, delta.z).magnitude + Math.Abs(delta.y) + Skin;
                    foreach (MeshCollider surface in surfaces)
                    {
                        float? top = Under(surface, box), before = Under(surface, start);
                        if (v.y > 0 || top == null || box.min.y - top > step || start.min.y < (before ?? top) - step) continue;
                        float d = top.Value - box.min.y;
                        v.y = 0;
                        touching[Key(mine[0], surface)] = (mine[0], surface);
                        box.center += AxisVector(1, d);
                        delta += AxisVector(1, d);
                    }
                }
            }
            else delta = v * dt;
            body.velocity = v;
            if (delta.sqrMagnitude > 0) body.transform.position += delta;
        }

        /// <summary>The highest point of the surface under the box, or null where the box is not over it.</summary>
        static float? Under(MeshCollider surface, Bounds box)
        {
            Bounds s = surface.bounds;
            if (box.min.x > s.max.x || box.max.x < s.min.x || box.min.z > s.max.z || box.max.z < s.min.z) return null;
            float? top = null;
            foreach (float x in new[] { box.min.x, box.max.x })
                foreach (float z in new[] { box.min.z, box.max.z })
                {
                    float? y = surface.Top(new Vector3(Mathf.Clamp(x, s.min.x, s.max.x), 0, Mathf.Clamp(z, s.min.z, s.max.z)));
                    if (top == null || y > top) top = y;
                }
            return top;
        }

        static Vector3 AxisVector(int axis, float d) { Vector3 r = Vector3.zero; r[axis] = d; return r; }

        static void SendCollision(Collider a, Collider b)
        {
            if (!a.Active || !b.Active) return;
            Engine.SendMessage(a.gameObject, "OnCollisionEnter", new Collision { collider = b });
            Engine.SendMessage(b.gameObject, "OnCollisionEnter", new Collision { collider = a });
        }

        static void Trigger(Collider a, Collider b, string message)
        {
            Send(a, b, message);
            if (a.Active && b.Active) Send(b, a, message);
        }

        static void Send(Collider to, Collider other, string message)
        {
            Engine.SendMessage(to.gameObject, message, other);
            Rigidbody rb = to.attachedRigidbody;
            if (rb && rb.gameObject != to.gameObject) Engine.SendMessage(rb.gameObject, message, other);
        }
    }
}

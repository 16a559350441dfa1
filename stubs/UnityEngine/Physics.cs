// Stand-in for the Unity engine (UnityEngine): simple but real physics. Box, sphere and capsule
// colliders, raycasts with layer masks, CharacterController.Move stopping at colliders, trigger
// enter and exit events each fixed step, and rigidbodies that fly with gravity.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    [Flags]
    public enum CollisionFlags { None = 0, Sides = 1, Above = 2, Below = 4, CollidedSides = 1, CollidedAbove = 2, CollidedBelow = 4 }


    public struct RaycastHit
    {
        public float distance;
        public Vector3 point;
        public Vector3 normal;
        public Collider collider;
        public Transform transform { get { return collider != null ? collider.transform : null; } }
    }

    public class Collision
    {
        public Collider collider;
        public GameObject gameObject { get { return collider.gameObject; } }
        public Transform transform { get { return collider.transform; } }
    }

    public class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;
        public Bounds bounds { get { return Physics.Shape(this).Box(); } }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;
    }

    public class SphereCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;
        public float height = 2f;
        public int direction = 1;
    }

    public class CharacterController : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;
        public float height = 2f;
        public float stepOffset = 0.3f;
        public CollisionFlags collisionFlags;
        public Vector3 velocity;

        public CollisionFlags Move(Vector3 motion)
        {
            collisionFlags = Physics.MoveController(this, motion);
            // Velocity here is the requested motion divided by the fixed step, even when the move
            // was blocked or made outside a fixed step, while Unity reports the movement actually
            // made.
            velocity = motion / Time.fixedDeltaTime;
            return collisionFlags;
        }
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity;
        public bool useGravity = true;
        public bool isKinematic;
        public float mass = 1f;
        public float drag;


        /// <summary>A push away from the blast centre, weaker with distance, plus the upward lift.</summary>
        public void AddExplosionForce(float force, Vector3 position, float radius, float upwardsModifier)
        {
            // With a radius of 0, a body away from the blast centre gets no push here, while Unity
            // then applies the full force at any distance.
            Vector3 d = transform.position - position;
            float dist = d.magnitude;
            if (dist > radius) return;
            float f = force * (1f - dist / radius);
            Vector3 dir = dist > 1e-4f ? d / dist : Vector3.up;
            // The upwards modifier is added straight as an upward push, while Unity instead moves
            // the apparent blast point down by that amount, so the lift depends on the geometry
            // there.
            velocity += (dir * f + Vector3.up * upwardsModifier) / mass * Time.fixedDeltaTime;
        }
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = ~(1 << 2);
        public static int defaultSolverIterations = 6;
        static readonly bool[,] ignored = new bool[32, 32];

        /// <summary>The layer collision matrix of the project's settings.</summary>
        public static void IgnoreLayerCollision(int layer1, int layer2) { IgnoreLayerCollision(layer1, layer2, true); }
        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore) { ignored[layer1, layer2] = ignored[layer2, layer1] = ignore; }
        static bool Ignored(Collider a, Collider b) { return ignored[a.gameObject.layer & 31, b.gameObject.layer & 31]; }
        public static Vector3 gravity = new Vector3(0f, -9.81f, 0f);

        /// <summary>A collider's shape in world space: a box (centre, axes, half extents), a sphere, or a capsule.</summary>
        internal struct WorldShape
        {
            public int kind; // 0 box, 1 sphere, 2 capsule
            public Vector3 c;
            public Quaternion rot;
            public Vector3 half;
            public float r;
            public Vector3 a, b; // capsule segment

            public Bounds Box()
            {
                if (kind == 0)
                {
                    Vector3 ax = rot * new Vector3(half.x, 0f, 0f), ay = rot * new Vector3(0f, half.y, 0f), az = rot * new Vector3(0f, 0f, half.z);
                    Vector3 e = new Vector3(Math.Abs(ax.x) + Math.Abs(ay.x) + Math.Abs(az.x), Math.Abs(ax.y) + Math.Abs(ay.y) + Math.Abs(az.y), Math.Abs(ax.z) + Math.Abs(ay.z) + Math.Abs(az.z));
                    return new Bounds(c, e * 2f);
                }
                if (kind == 1) return new Bounds(c, Vector3.one * (2f * r));
                Vector3 lo = Vector3.Min(a, b) - Vector3.one * r, hi = Vector3.Max(a, b) + Vector3.one * r;
                return new Bounds((lo + hi) * 0.5f, hi - lo);
            }

            /// <summary>Distance from a point to the shape's surface, 0 when inside.</summary>
            public float Distance(Vector3 p) { return (p - Closest(p)).magnitude; }

            /// <summary>The point of the shape nearest to a point, the point itself when inside.</summary>
            public Vector3 Closest(Vector3 p)
            {
                if (kind == 0)
                {
                    Vector3 l = Quaternion.Inverse(rot) * (p - c);
                    return c + rot * new Vector3(Mathf.Clamp(l.x, -half.x, half.x), Mathf.Clamp(l.y, -half.y, half.y), Mathf.Clamp(l.z, -half.z, half.z));
                }
                Vector3 core = kind == 1 ? c : Physics.Closest(a, b, p);
                float d = (p - core).magnitude;
                return d <= r ? p : core + (p - core) * (r / d);
            }

            /// <summary>Points along the shape's core with the radius around them, for overlap tests.</summary>
            public IEnumerable<KeyValuePair<Vector3, float>> Spheres()
            {
                if (kind == 1) { yield return new KeyValuePair<Vector3, float>(c, r); yield break; }
                float len = (b - a).magnitude;
                int n = Math.Max(1, (int)Math.Ceiling(len / Math.Max(r * 0.5f, 0.05f)));
                for (int i = 0; i <= n; i++) yield return new KeyValuePair<Vector3, float>(Vector3.Lerp(a, b, (float)i / n), r);
            }
        }

        static Vector3 Closest(Vector3 a, Vector3 b, Vector3 p)
        {
            Vector3 ab = b - a;
            float d = Vector3.Dot(ab, ab);
            float t = d > 1e-8f ? Mathf.Clamp01(Vector3.Dot(p - a, ab) / d) : 0f;
            return a + ab * t;
        }

        static float MaxAbs(Vector3 v) { return Math.Max(Math.Abs(v.x), Math.Max(Math.Abs(v.y), Math.Abs(v.z))); }

        internal static WorldShape Shape(Collider col)
        {
            Transform t = col.transform;
            Vector3 s = t.lossyScale;
            WorldShape w = new WorldShape();
            if (col is BoxCollider bc)
            {
                w.kind = 0;
                w.c = t.TransformPoint(bc.center);
                w.rot = t.rotation;
                w.half = new Vector3(Math.Abs(bc.size.x * s.x), Math.Abs(bc.size.y * s.y), Math.Abs(bc.size.z * s.z)) * 0.5f;
            }
            else if (col is SphereCollider sc)
            {
                w.kind = 1;
                w.c = t.TransformPoint(sc.center);
                w.r = sc.radius * MaxAbs(s);
            }
            else
            {
                Vector3 center;
                float radius, height;
                int dir = 1;
                if (col is CharacterController cc) { center = cc.center; radius = cc.radius; height = cc.height; }
                else { CapsuleCollider cap = (CapsuleCollider)col; center = cap.center; radius = cap.radius; height = cap.height; dir = cap.direction; }
                Vector3 axis = dir == 0 ? Vector3.right : (dir == 2 ? Vector3.forward : Vector3.up);
                float axisScale = Math.Abs(s[dir]);
                float other = dir == 1 ? Math.Max(Math.Abs(s.x), Math.Abs(s.z)) : Math.Max(Math.Abs(s[(dir + 1) % 3]), Math.Abs(s[(dir + 2) % 3]));
                w.kind = 2;
                w.r = radius * other;
                float halfSeg = Math.Max(0f, height * axisScale * 0.5f - w.r);
                w.c = t.TransformPoint(center);
                Vector3 wa = t.rotation * axis;
                w.a = w.c - wa * halfSeg;
                w.b = w.c + wa * halfSeg;
            }
            return w;
        }

        static bool Overlap(WorldShape x, WorldShape y, float slack)
        {
            if (x.kind != 0)
            {
                foreach (KeyValuePair<Vector3, float> s in x.Spheres())
                    if (y.Distance(s.Key) < s.Value - slack) return true;
                return false;
            }
            if (y.kind != 0) return Overlap(y, x, slack);
            return BoxesOverlap(x, y);
        }

        static bool BoxesOverlap(WorldShape p, WorldShape q)
        {
            Vector3[] pa = { p.rot * Vector3.right, p.rot * Vector3.up, p.rot * Vector3.forward };
            Vector3[] qa = { q.rot * Vector3.right, q.rot * Vector3.up, q.rot * Vector3.forward };
            List<Vector3> axes = new List<Vector3>(pa);
            axes.AddRange(qa);
            foreach (Vector3 u in pa) foreach (Vector3 v in qa) { Vector3 c = Vector3.Cross(u, v); if (c.sqrMagnitude > 1e-6f) axes.Add(c.normalized); }
            Vector3 d = q.c - p.c;
            foreach (Vector3 ax in axes)
            {
                float rp = p.half.x * Math.Abs(Vector3.Dot(pa[0], ax)) + p.half.y * Math.Abs(Vector3.Dot(pa[1], ax)) + p.half.z * Math.Abs(Vector3.Dot(pa[2], ax));
                float rq = q.half.x * Math.Abs(Vector3.Dot(qa[0], ax)) + q.half.y * Math.Abs(Vector3.Dot(qa[1], ax)) + q.half.z * Math.Abs(Vector3.Dot(qa[2], ax));
                if (Math.Abs(Vector3.Dot(d, ax)) >= rp + rq) return false;
            }
            return true;
        }

        static bool Live(Collider c)
        {
            return c.enabled && !c.destroyed && c.gameObject.inScene && c.gameObject.activeInHierarchy;
        }

        static List<Collider> AllColliders()
        {
            List<Collider> list = new List<Collider>();
            foreach (GameObject root in Engine.SceneRoots()) Gather(root, list);
            return list;
        }
        static void Gather(GameObject g, List<Collider> list)
        {
            if (!g.activeInHierarchy) return;
            foreach (Component c in g.components) if (c is Collider col && Live(col)) list.Add(col);
            foreach (Transform t in g.transform.children) Gather(t.gameObject, list);
        }

        // ---- raycasts ----

        static bool RayShape(Ray ray, WorldShape w, out float dist)
        {
            dist = 0f;
            if (w.kind == 0)
            {
                Quaternion inv = Quaternion.Inverse(w.rot);
                Vector3 o = inv * (ray.origin - w.c), d = inv * ray.direction;
                float tmin = 0f, tmax = float.MaxValue;
                for (int i = 0; i < 3; i++)
                {
                    if (Math.Abs(d[i]) < 1e-8f)
                    {
                        if (o[i] < -w.half[i] || o[i] > w.half[i]) return false;
                        continue;
                    }
                    float t1 = (-w.half[i] - o[i]) / d[i], t2 = (w.half[i] - o[i]) / d[i];
                    if (t1 > t2) { float tt = t1; t1 = t2; t2 = tt; }
                    tmin = Math.Max(tmin, t1);
                    tmax = Math.Min(tmax, t2);
                    if (tmin > tmax) return false;
                }
                if (tmin <= 0f) return false; // the ray starts inside
                dist = tmin;
                return true;
            }
            if (w.kind == 1) return RaySphere(ray, w.c, w.r, out dist);
            // Capsule: the nearest hit of its two end spheres and its cylinder.
            bool hit = false;
            float best = float.MaxValue, dd;
            if (w.Distance(ray.origin) <= 0f) return false;
            if (RaySphere(ray, w.a, w.r, out dd) && dd < best) { best = dd; hit = true; }
            if (RaySphere(ray, w.b, w.r, out dd) && dd < best) { best = dd; hit = true; }
            Vector3 axis = w.b - w.a;
            float len = axis.magnitude;
            if (len > 1e-5f)
            {
                axis /= len;
                Vector3 oc = ray.origin - w.a;
                Vector3 dp = ray.direction - axis * Vector3.Dot(ray.direction, axis);
                Vector3 op = oc - axis * Vector3.Dot(oc, axis);
                float qa = Vector3.Dot(dp, dp), qb = 2f * Vector3.Dot(dp, op), qc = Vector3.Dot(op, op) - w.r * w.r;
                float disc = qb * qb - 4f * qa * qc;
                if (qa > 1e-8f && disc >= 0f)
                {
                    float t = (-qb - (float)Math.Sqrt(disc)) / (2f * qa);
                    float along = Vector3.Dot(oc + ray.direction * t, axis);
                    if (t > 0f && along >= 0f && along <= len && t < best) { best = t; hit = true; }
                }
            }
            dist = best;
            return hit;
        }

        static bool RaySphere(Ray ray, Vector3 c, float r, out float dist)
        {
            dist = 0f;
            Vector3 oc = ray.origin - c;
            float b = Vector3.Dot(oc, ray.direction), cc = Vector3.Dot(oc, oc) - r * r;
            if (cc <= 0f) return false;
            float disc = b * b - cc;
            if (disc < 0f) return false;
            float t = -b - (float)Math.Sqrt(disc);
            if (t <= 0f) return false;
            dist = t;
            return true;
        }

        public static RaycastHit[] RaycastAll(Ray ray) { return RaycastAll(ray, float.PositiveInfinity, DefaultRaycastLayers); }
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance) { return RaycastAll(ray, maxDistance, DefaultRaycastLayers); }
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance, int layerMask)
        {
            List<RaycastHit> hits = new List<RaycastHit>();
            foreach (Collider c in AllColliders())
            {
                // Triggers are always skipped, while Unity's raycasts hit triggers by default
                // unless queriesHitTriggers is turned off.
                if (c.isTrigger || (layerMask & (1 << c.gameObject.layer)) == 0) continue;
                float d;
                // The normal is set to the reversed ray direction, not the surface normal Unity
                // reports, so a ray that meets a flat floor at a slant gets a slanted normal.
                if (RayShape(ray, Shape(c), out d) && d <= maxDistance)
                    hits.Add(new RaycastHit { collider = c, distance = d, point = ray.GetPoint(d), normal = -ray.direction });
            }
            return hits.ToArray();
        }

        public static bool Raycast(Ray ray, out RaycastHit hit) { return Raycast(ray, out hit, float.PositiveInfinity, DefaultRaycastLayers); }
        public static bool Raycast(Ray ray, out RaycastHit hit, float maxDistance) { return Raycast(ray, out hit, maxDistance, DefaultRaycastLayers); }
        public static bool Raycast(Ray ray, out RaycastHit hit, float maxDistance, int layerMask)
        {
            hit = new RaycastHit();
            bool found = false;
            foreach (RaycastHit h in RaycastAll(ray, maxDistance, layerMask))
                if (!found || h.distance < hit.distance) { hit = h; found = true; }
            return found;
        }
        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance)
        {
            RaycastHit hit;
            return Raycast(new Ray(origin, direction), out hit, maxDistance, DefaultRaycastLayers);
        }

        // ---- character controller ----

        internal static CollisionFlags MoveController(CharacterController cc, Vector3 motion)
        {
            Transform t = cc.transform;
            CollisionFlags flags = CollisionFlags.None;
            List<WorldShape> solids = new List<WorldShape>();
            WorldShape me = Shape(cc);
            Bounds reach = me.Box();
            reach.extents += new Vector3(Math.Abs(motion.x), Math.Abs(motion.y), Math.Abs(motion.z)) + Vector3.one * (cc.stepOffset + 0.1f);
            foreach (Collider c in AllColliders())
            {
                // Other character controllers never block the move here, while Unity's character
                // controllers collide with each other.
                if (c.isTrigger || c is CharacterController || c.transform.IsChildOf(t) || t.IsChildOf(c.transform) || Ignored(cc, c)) continue;
                WorldShape w = Shape(c);
                if (!w.Box().Intersects(reach)) continue;
                if (Overlap(me, w, 0.05f)) continue; // already inside: let it move out
                solids.Add(w);
            }
            // A shape that sank a little into a collider is first pushed back out of it, so it
            // slides along it and on along the next one in line.
            Vector3 push = Vector3.zero;
            foreach (WorldShape w in solids)
                foreach (KeyValuePair<Vector3, float> s in me.Spheres())
                {
                    Vector3 p = s.Key + push, q = w.Closest(p);
                    float gap = (p - q).magnitude;
                    if (gap < s.Value && gap > 1e-5f) push += (p - q) / gap * (s.Value - gap + 0.001f);
                }
            me.c += push; me.a += push; me.b += push;
            Func<Vector3, bool> blocked = delta =>
            {
                WorldShape s = me;
                s.c += delta; s.a += delta; s.b += delta;
                foreach (WorldShape w in solids) if (Overlap(s, w, 0.001f)) return true;
                return false;
            };
            Vector3 done = Vector3.zero;
            Vector3 flat = new Vector3(motion.x, 0f, motion.z);
            if (flat.sqrMagnitude > 0f)
            {
                if (Free(blocked, Vector3.zero, flat) >= 1f) done = flat;
                else
                {
                    Vector3 up = Vector3.up * cc.stepOffset;
                    if (cc.stepOffset > 0f && Free(blocked, Vector3.zero, up) >= 1f && Free(blocked, up, flat) >= 1f)
                        done = up + flat - up * Free(blocked, up + flat, -up);
                    else
                    {
                        flags |= CollisionFlags.Sides;
                        Vector3 sx = new Vector3(motion.x, 0f, 0f), sz = new Vector3(0f, 0f, motion.z);
                        if (motion.x != 0f && Free(blocked, Vector3.zero, sx) >= 1f) done = sx;
                        else if (motion.z != 0f && Free(blocked, Vector3.zero, sz) >= 1f) done = sz;
                        else done = flat * Free(blocked, Vector3.zero, flat);
                    }
                }
            }
            if (motion.y != 0f)
            {
                Vector3 v = new Vector3(0f, motion.y, 0f);
                float f = Free(blocked, done, v);
                if (f < 1f) flags |= motion.y < 0f ? CollisionFlags.Below : CollisionFlags.Above;
                done += v * f;
            }
            t.position += push + done;
            return flags;
        }

        /// <summary>
        /// How much of step (a fraction) can be added to start before the shape is blocked: the path
        /// is walked in short steps so thin colliders are not skipped, then the first block is narrowed
        /// and backed off by a thin skin, so a shape that rests against one collider stays clear of it
        /// and can slide on along the next one in line.
        /// </summary>
        static float Free(Func<Vector3, bool> blocked, Vector3 start, Vector3 step)
        {
            int n = Math.Max(1, (int)Math.Ceiling(step.magnitude / 0.2f));
            float lo = 0f;
            for (int i = 1; i <= n; i++)
            {
                float hi = (float)i / n;
                if (!blocked(start + step * hi)) { lo = hi; continue; }
                for (int k = 0; k < 10; k++)
                {
                    float mid = (lo + hi) * 0.5f;
                    if (blocked(start + step * mid)) hi = mid; else lo = mid;
                }
                return Math.Max(0f, lo - 0.002f / step.magnitude);
            }
            return 1f;
        }

        // ---- the fixed step: rigidbodies and triggers ----

        static readonly HashSet<KeyValuePair<Collider, Collider>> touching = new HashSet<KeyValuePair<Collider, Collider>>();

        static bool Moves(Collider c)
        {
            for (Transform t = c.transform; t != null; t = t.parent)
                if (t.GetComponent<Rigidbody>() != null || t.GetComponent<CharacterController>() != null) return true;
            return false;
        }

        internal static void Step()
        {
            foreach (GameObject root in Engine.SceneRoots())
                foreach (Rigidbody rb in root.GetComponentsInChildren<Rigidbody>())
                {
                    // Drag is not applied and no contact with solid colliders is resolved, so a
                    // falling body passes through floors, unlike Unity.
                    if (rb.isKinematic) continue;
                    if (rb.useGravity) rb.velocity += gravity * Time.fixedDeltaTime;
                    rb.transform.position += rb.velocity * Time.fixedDeltaTime;
                }

            List<Collider> all = AllColliders();
            WorldShape[] shapes = new WorldShape[all.Count];
            Bounds[] boxes = new Bounds[all.Count];
            bool[] moving = new bool[all.Count];
            for (int i = 0; i < all.Count; i++) { shapes[i] = Shape(all[i]); boxes[i] = shapes[i].Box(); moving[i] = Moves(all[i]); }
            HashSet<KeyValuePair<Collider, Collider>> now = new HashSet<KeyValuePair<Collider, Collider>>();
            for (int i = 0; i < all.Count; i++)
                for (int j = i + 1; j < all.Count; j++)
                {
                    Collider a = all[i], b = all[j];
                    if (!a.isTrigger && !b.isTrigger) continue;
                    if (!moving[i] && !moving[j]) continue;
                    if (a.gameObject == b.gameObject || Ignored(a, b)) continue;
                    if (!boxes[i].Intersects(boxes[j]) || !Overlap(shapes[i], shapes[j], 0f)) continue;
                    now.Add(new KeyValuePair<Collider, Collider>(a, b));
                }
            List<KeyValuePair<Collider, Collider>> entered = new List<KeyValuePair<Collider, Collider>>();
            foreach (KeyValuePair<Collider, Collider> p in now)
                if (!touching.Contains(p) && !touching.Contains(new KeyValuePair<Collider, Collider>(p.Value, p.Key))) entered.Add(p);
            List<KeyValuePair<Collider, Collider>> exited = new List<KeyValuePair<Collider, Collider>>();
            foreach (KeyValuePair<Collider, Collider> p in touching)
                if (!now.Contains(p) && !now.Contains(new KeyValuePair<Collider, Collider>(p.Value, p.Key))) exited.Add(p);
            foreach (KeyValuePair<Collider, Collider> p in exited) touching.Remove(p);
            foreach (KeyValuePair<Collider, Collider> p in entered) touching.Add(p);
            // Only enter and exit messages are sent; there is no OnTriggerStay each step and no
            // OnCollisionEnter, Stay or Exit for solid contacts, all of which Unity sends.
            foreach (KeyValuePair<Collider, Collider> p in entered) { Notify(p.Key, p.Value, "OnTriggerEnter"); Notify(p.Value, p.Key, "OnTriggerEnter"); }
            foreach (KeyValuePair<Collider, Collider> p in exited)
            {
                if (Live(p.Key) && Live(p.Value)) { Notify(p.Key, p.Value, "OnTriggerExit"); Notify(p.Value, p.Key, "OnTriggerExit"); }
            }
        }

        static void Notify(Collider self, Collider other, string message)
        {
            if (!Live(self) || !Live(other)) return;
            foreach (Component c in self.gameObject.components.ToArray())
                if (c is MonoBehaviour b && !b.destroyed) Engine.Send(b, message, other);
        }

        internal static void Reset() { touching.Clear(); Array.Clear(ignored, 0, ignored.Length); }
    }
}

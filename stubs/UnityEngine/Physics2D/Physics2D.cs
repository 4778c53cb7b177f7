// Stand-in for UnityEngine.Physics2D (Unity engine): the 2D world's step (bodies moved by velocity and gravity, dynamic
// ones swept and stopped against solid colliders, one-way platforms only from above, then trigger and collision messages
// for the pairs that start, keep and stop touching) and its queries.
// Host part: gravity, queriesHitTriggers and IgnoreLayerCollision set the project's physics settings.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum SimulationMode2D
    {
        /// <summary>
        /// Unity also defines Update = 1, which steps the world once per frame. This stub has no
        /// such value, so only FixedUpdate steps the world by itself.
        /// </summary>
        FixedUpdate = 0,
        Script = 2
    }

    public static class Physics2D
    {
        sealed class Contact
        {
            public Collider2D A;
            public Collider2D B;
            public bool Trigger;
            public Vector2 Normal;
        }

        const int DefaultRaycastLayers = ~(1 << 2);
        /// <summary>
        /// This is fixed at 0.01, Unity's default. In Unity the value can be changed through
        /// Physics2D.defaultContactOffset, which this stub does not have.
        /// </summary>
        const float ContactOffset = 0.01f;
        static readonly List<Collider2D> s_Colliders = new List<Collider2D>();
        static readonly List<Rigidbody2D> s_Bodies = new List<Rigidbody2D>();
        static readonly HashSet<(int, int)> s_IgnoredPairs = new HashSet<(int, int)>();
        static readonly HashSet<(int, int)> s_PassingOneWay = new HashSet<(int, int)>();
        static readonly int[] s_LayerMasks = new int[32];
        static Dictionary<(int, int), Contact> s_Contacts = new Dictionary<(int, int), Contact>();

        static Physics2D()
        {
            EngineHost.FixedStep += () =>
            {
                if (simulationMode == SimulationMode2D.FixedUpdate)
                {
                    Simulate(Time.fixedDeltaTime);
                }
            };
            EngineHost.Reseted += Reset;
            Reset();
        }

        static void Reset()
        {
            s_Colliders.Clear();
            s_Bodies.Clear();
            s_IgnoredPairs.Clear();
            s_PassingOneWay.Clear();
            s_Contacts.Clear();
            for (int i = 0; i < 32; i++)
            {
                s_LayerMasks[i] = -1;
            }
            gravity = new Vector2(0f, -9.81f);
            queriesHitTriggers = true;
            simulationMode = SimulationMode2D.FixedUpdate;
        }

        public static Vector2 gravity { get; set; }

        public static bool queriesHitTriggers { get; set; }

        public static SimulationMode2D simulationMode { get; set; }

        internal static void Register(Collider2D collider) => s_Colliders.Add(collider);

        internal static void Register(Rigidbody2D body) => s_Bodies.Add(body);

        static (int, int) Key(Object a, Object b) => a.GetInstanceID() < b.GetInstanceID() ? (a.GetInstanceID(), b.GetInstanceID()) : (b.GetInstanceID(), a.GetInstanceID());

        internal static int Fill<T>(IEnumerable<T> found, T[] results)
        {
            int n = 0;
            foreach (T item in found)
            {
                if (n >= results.Length)
                {
                    break;
                }
                results[n++] = item;
            }
            return n;
        }

        // ---- settings ----

        public static void IgnoreCollision(Collider2D collider1, Collider2D collider2, bool ignore = true)
        {
            if (ignore)
            {
                s_IgnoredPairs.Add(Key(collider1, collider2));
            }
            else
            {
                s_IgnoredPairs.Remove(Key(collider1, collider2));
            }
        }

        public static bool GetIgnoreCollision(Collider2D collider1, Collider2D collider2) =>
            collider1 != null && collider2 != null && s_IgnoredPairs.Contains(Key(collider1, collider2));

        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true)
        {
            // Unity throws ArgumentOutOfRangeException for a layer outside 0 to 31. This stub
            // checks neither layer before using it as an index and a shift.
            s_LayerMasks[layer1] = ignore ? s_LayerMasks[layer1] & ~(1 << layer2) : s_LayerMasks[layer1] | (1 << layer2);
            s_LayerMasks[layer2] = ignore ? s_LayerMasks[layer2] & ~(1 << layer1) : s_LayerMasks[layer2] | (1 << layer1);
        }

        public static bool GetIgnoreLayerCollision(int layer1, int layer2) => (s_LayerMasks[layer1] & (1 << layer2)) == 0;

        public static int GetLayerCollisionMask(int layer) => s_LayerMasks[layer];

        // Transforms are read as they are at each query and step, so there is nothing to copy.
        public static void SyncTransforms()
        {
        }

        // ---- the step ----

        public static bool Simulate(float step)
        {
            s_Bodies.RemoveAll(b => b.m_Destroyed);
            foreach (Rigidbody2D body in s_Bodies.ToList())
            {
                if (!body.m_Destroyed && body.simulated && body.gameObject.activeInHierarchy && body.gameObject.scene.isLoaded)
                {
                    Vector2 start = body.position;
                    body.Integrate(step);
                    // Every dynamic body is swept here, whatever its collision detection mode.
                    // Unity sweeps only bodies set to Continuous and moves Discrete ones, its
                    // default, without a sweep.
                    if (body.bodyType == RigidbodyType2D.Dynamic)
                    {
                        Sweep(body, start);
                        StopAgainstSolids(body);
                    }
                }
            }
            UpdateContacts();
            return true;
        }

        // Continuous collision detection, as Unity's for a player's body: a dynamic body's colliders are swept from where it
        // stood along its move in the step, and it stops at the first solid (by the rules below) that they meet going into
        // it: the rest of its move and its velocity lose their part going into the solid, so that a fast body does not pass
        // through a thin floor but still slides along it. A solid touched at the start gives its contact normal.
        static void Sweep(Rigidbody2D body, Vector2 start)
        {
            Vector2 end = body.position, move = end - start, normal = Vector2.zero;
            RaycastHit2D first = default;
            body.position = start;
            foreach (Collider2D mine in s_Colliders.Where(c => c.IsLive && !c.isTrigger && c.attachedRigidbody == body).ToList())
            {
                List<Shape2D> shapes = mine.WorldShapes();
                var filter = new ContactFilter2D { useLayerMask = true, layerMask = GetLayerCollisionMask(mine.gameObject.layer) };
                foreach (RaycastHit2D hit in CastAll(shapes, Vector2.zero, move, move.magnitude, filter, c => c.attachedRigidbody != body && !GetIgnoreCollision(mine, c)))
                {
                    if (first && hit.distance >= first.distance)
                    {
                        break;
                    }
                    Vector2 n = hit.normal;
                    if (hit.distance == 0f)
                    {
                        Separation(shapes, hit.collider.WorldShapes(), out n);
                    }
                    if (Vector2.Dot(move, n) < 0f && !PassesOneWay(mine, hit.collider, n))
                    {
                        first = hit;
                        normal = n;
                        break;
                    }
                }
            }
            body.position = end - normal * Vector2.Dot(end - start - move.normalized * first.distance, normal);
            body.velocity -= normal * Mathf.Min(Vector2.Dot(body.velocity, normal), 0f);
        }

        // The plainest contact handling: a dynamic body moved into a solid collider that its colliders collide with is
        // pushed back out along the contact normal and loses the part of its velocity going into it, so that it rests on
        // floors, stops at walls and slides along slopes. No solver: no friction, no restitution, the other side not pushed.
        static void StopAgainstSolids(Rigidbody2D body)
        {
            var solids = s_Colliders.Where(c => c.IsLive && !c.isTrigger).ToList();
            foreach (Collider2D mine in solids.Where(c => c.attachedRigidbody == body))
            {
                foreach (Collider2D other in solids.Where(c => c.attachedRigidbody != body))
                {
                    if (GetIgnoreLayerCollision(mine.gameObject.layer, other.gameObject.layer) || GetIgnoreCollision(mine, other) || !Near(other, Box(mine.WorldShapes())))
                    {
                        s_PassingOneWay.Remove(Key(mine, other));
                        continue;
                    }
                    float depth = Separation(mine.WorldShapes(), other.WorldShapes(), out Vector2 normal);
                    if (depth < 0f && !PassesOneWay(mine, other, normal))
                    {
                        body.position += normal * -depth;
                        float into = Vector2.Dot(body.velocity, normal);
                        body.velocity -= normal * Mathf.Min(into, 0f);
                    }
                    else if (depth > 0f)
                    {
                        s_PassingOneWay.Remove(Key(mine, other));
                    }
                }
            }
        }

        // A collider used by its enabled one-way PlatformEffector2D stops only a body that meets it with the contact normal
        // within its surface arc around its up (one landing on it); one that met it otherwise (from below or the side)
        // passes through until they part, as Unity's effector disables such a contact. The contact itself is still reported.
        static bool PassesOneWay(Collider2D body, Collider2D other, Vector2 normal)
        {
            PlatformEffector2D effector = other.usedByEffector ? other.GetComponent<PlatformEffector2D>() : null;
            if (effector == null || !effector.enabled || !effector.useOneWay)
            {
                return false;
            }
            // The arc is centred on the collider's transform up alone. Unity's PlatformEffector2D
            // also turns the arc by its rotationalOffset, which is not read here.
            return s_PassingOneWay.Contains(Key(body, other)) || Vector2.Angle(other.transform.up, normal) >= effector.surfaceArc / 2f && s_PassingOneWay.Add(Key(body, other));
        }

        internal static (Vector2 min, Vector2 max) Box(List<Shape2D> shapes)
        {
            Vector2 min = Vector2.positiveInfinity, max = -Vector2.positiveInfinity;
            foreach (Shape2D s in shapes)
            {
                foreach (Vector2 p in s.P)
                {
                    min = Vector2.Min(min, p - Vector2.one * s.R);
                    max = Vector2.Max(max, p + Vector2.one * s.R);
                }
            }
            return (min, max);
        }

        static float Separation(List<Shape2D> a, List<Shape2D> b, out Vector2 normal)
        {
            float best = float.MaxValue;
            normal = Vector2.up;
            foreach (Shape2D sa in a)
            {
                foreach (Shape2D sb in b)
                {
                    float d = Geometry2D.Separation(sa, sb, out Vector2 n);
                    if (d < best)
                    {
                        best = d;
                        normal = n;
                    }
                }
            }
            return best;
        }

        static void UpdateContacts()
        {
            s_Colliders.RemoveAll(c => c.m_Destroyed);
            var live = s_Colliders.Where(c => c.IsLive).Select(c => (c, body: c.attachedRigidbody, shapes: c.WorldShapes())).ToList();
            var boxes = live.Select(l => l.c.m_Box).ToList();
            var now = new Dictionary<(int, int), Contact>();
            for (int i = 0; i < live.Count; i++)
            {
                var (a, bodyA, shapesA) = live[i];
                if (bodyA == null || !bodyA.simulated)
                {
                    continue;
                }
                for (int j = 0; j < live.Count; j++)
                {
                    var (b, bodyB, shapesB) = live[j];
                    bool trigger = a.isTrigger || b.isTrigger;
                    float slop = trigger ? 0f : ContactOffset;
                    if (j == i || bodyB == bodyA || bodyB != null && (j < i || !bodyB.simulated)
                        || !trigger && bodyA.bodyType != RigidbodyType2D.Dynamic && bodyB?.bodyType != RigidbodyType2D.Dynamic
                        || GetIgnoreLayerCollision(a.gameObject.layer, b.gameObject.layer) || GetIgnoreCollision(a, b)
                        || boxes[i].min.x > boxes[j].max.x + slop || boxes[j].min.x > boxes[i].max.x + slop
                        || boxes[i].min.y > boxes[j].max.y + slop || boxes[j].min.y > boxes[i].max.y + slop)
                    {
                        continue;
                    }
                    if (Separation(shapesA, shapesB, out Vector2 normal) <= slop)
                    {
                        now[Key(a, b)] = new Contact { A = a, B = b, Trigger = trigger, Normal = normal };
                    }
                }
            }
            Dictionary<(int, int), Contact> old = s_Contacts;
            s_Contacts = now;
            foreach (var pair in now.ToList())
            {
                Send(pair.Value, old.ContainsKey(pair.Key) ? "Stay" : "Enter");
            }
            foreach (var pair in old.Where(p => !now.ContainsKey(p.Key)).ToList())
            {
                Send(pair.Value, "Exit");
            }
        }

        static void Send(Contact c, string phase)
        {
            if (c.Trigger)
            {
                Notify(c.A, "OnTrigger" + phase + "2D", c.B);
                Notify(c.B, "OnTrigger" + phase + "2D", c.A);
                return;
            }
            Notify(c.A, "OnCollision" + phase + "2D", Collision(c.B, c.Normal));
            Notify(c.B, "OnCollision" + phase + "2D", Collision(c.A, -c.Normal));
        }

        /// <summary>
        /// Only the other collider and one contact point carrying the normal are set here. Unity
        /// fills in each contact's world position and separation, and the collision's relative
        /// velocity.
        /// </summary>
        static Collision2D Collision(Collider2D other, Vector2 normal) =>
            new Collision2D { m_Collider = other, m_Contacts = new[] { new ContactPoint2D { m_Collider = other, m_Normal = normal } } };

        // Sent to every script on the collider's object and on its rigidbody's object, enabled or not, as Unity does.
        static void Notify(Collider2D self, string message, object argument)
        {
            if (self.m_Destroyed || !self.gameObject.activeInHierarchy)
            {
                return;
            }
            var targets = self.gameObject.m_Components.OfType<MonoBehaviour>().ToList();
            Rigidbody2D body = self.attachedRigidbody;
            if (body != null && body.gameObject != self.gameObject)
            {
                targets.AddRange(body.gameObject.m_Components.OfType<MonoBehaviour>());
            }
            foreach (MonoBehaviour mb in targets)
            {
                if (!mb.m_Destroyed)
                {
                    mb.CallMessage(message, argument);
                }
            }
        }

        // The touching pairs of the last step that involve the collider, with the normal pointing towards it.
        internal static IEnumerable<(Collider2D other, Vector2 normal, bool trigger)> ContactsOf(Collider2D collider)
        {
            if (collider == null || !collider.IsLive)
            {
                yield break;
            }
            foreach (Contact c in s_Contacts.Values.ToList())
            {
                Collider2D other = c.A == collider ? c.B : c.B == collider ? c.A : null;
                if (other != null && other.IsLive)
                {
                    yield return (other, c.A == collider ? c.Normal : -c.Normal, c.Trigger);
                }
            }
        }

        // ---- queries ----

        static ContactFilter2D MaskFilter(int layerMask) => new ContactFilter2D { useTriggers = queriesHitTriggers, useLayerMask = true, layerMask = layerMask };

        static IEnumerable<Collider2D> Candidates(ContactFilter2D filter, Func<Collider2D, bool> also) =>
            s_Colliders.Where(c => filter.Passes(c, false, null) && c.IsLive && (also == null || also(c)));

        static bool Near(Collider2D c, (Vector2 min, Vector2 max) box)
        {
            c.WorldShapes();
            return c.m_Box.min.x <= box.max.x && box.min.x <= c.m_Box.max.x && c.m_Box.min.y <= box.max.y && box.min.y <= c.m_Box.max.y;
        }

        internal static IEnumerable<Collider2D> Overlapping(List<Shape2D> shapes, ContactFilter2D filter, Func<Collider2D, bool> also = null)
        {
            var box = Box(shapes);
            return Candidates(filter, also).Where(c => Near(c, box) && Separation(shapes, c.WorldShapes(), out _) <= 0f);
        }

        internal static IEnumerable<RaycastHit2D> CastAll(List<Shape2D> shapes, Vector2 origin, Vector2 direction, float distance, ContactFilter2D filter, Func<Collider2D, bool> also = null)
        {
            // A cast that starts touching or inside a collider reports it at distance 0. Unity
            // does the same under its default queriesStartInColliders = true, but this stub has no
            // such setting to turn it off.
            Vector2 dir = direction.sqrMagnitude > 1e-12f ? direction.normalized : Vector2.zero;
            bool ray = shapes.Count == 1 && shapes[0].P.Length == 1 && shapes[0].R == 0f;
            var hits = new List<RaycastHit2D>();
            var (min, max) = Box(shapes);
            Vector2 end = dir * Mathf.Min(distance, 1e7f);
            var swept = (min + Vector2.Min(end, Vector2.zero) + origin, max + Vector2.Max(end, Vector2.zero) + origin);
            foreach (Collider2D c in Candidates(filter, also).Where(c => Near(c, swept)))
            {
                float best = float.MaxValue;
                Vector2 normal = Vector2.zero;
                Shape2D target = default;
                foreach (Shape2D t in c.WorldShapes())
                {
                    foreach (Shape2D s in shapes)
                    {
                        if (Geometry2D.Cast(s, origin, dir, distance, t, out float k, out Vector2 n) && k < best)
                        {
                            best = k;
                            normal = n;
                            target = t;
                        }
                    }
                }
                if (best == float.MaxValue || !filter.Passes(c, false, normal))
                {
                    continue;
                }
                Vector2 centroid = origin + dir * best;
                hits.Add(new RaycastHit2D
                {
                    m_Collider = c,
                    point = ray ? centroid : Geometry2D.ClosestPoint(target, centroid),
                    normal = normal,
                    distance = best,
                    fraction = distance > 0f && !float.IsInfinity(distance) ? best / distance : 0f
                });
            }
            return hits.OrderBy(h => h.distance);
        }

        static List<Shape2D> PointShape(Vector2 point, float radius = 0f) => new List<Shape2D> { new Shape2D(radius, point) };

        static List<Shape2D> BoxShape(Vector2 center, Vector2 size, float angle)
        {
            Quaternion q = Quaternion.Euler(0f, 0f, angle);
            Vector2 h = size / 2f;
            Vector2 Corner(float x, float y) => center + (Vector2)(q * new Vector3(x, y, 0f));
            return new List<Shape2D> { new Shape2D(0f, Corner(-h.x, -h.y), Corner(h.x, -h.y), Corner(h.x, h.y), Corner(-h.x, h.y)) };
        }

        static RaycastHit2D First(IEnumerable<RaycastHit2D> hits) => hits.FirstOrDefault();

        /// <summary>
        /// Unity's overload also takes minDepth and maxDepth to filter colliders by their z
        /// position. This stub's queries have no depth filter.
        /// </summary>
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers) =>
            First(CastAll(PointShape(Vector2.zero), origin, direction, distance, MaskFilter(layerMask)));

        public static int Raycast(Vector2 origin, Vector2 direction, ContactFilter2D contactFilter, RaycastHit2D[] results, float distance = float.PositiveInfinity) =>
            Fill(CastAll(PointShape(Vector2.zero), origin, direction, distance, contactFilter), results);

        public static int RaycastNonAlloc(Vector2 origin, Vector2 direction, RaycastHit2D[] results, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers) =>
            Raycast(origin, direction, MaskFilter(layerMask), results, distance);

        public static int Linecast(Vector2 start, Vector2 end, ContactFilter2D contactFilter, RaycastHit2D[] results) =>
            Raycast(start, end - start, contactFilter, results, (end - start).magnitude);

        public static int LinecastNonAlloc(Vector2 start, Vector2 end, RaycastHit2D[] results, int layerMask = DefaultRaycastLayers) =>
            Linecast(start, end, MaskFilter(layerMask), results);

        public static RaycastHit2D CircleCast(Vector2 origin, float radius, Vector2 direction, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers) =>
            First(CastAll(PointShape(Vector2.zero, radius), origin, direction, distance, MaskFilter(layerMask)));

        public static int CircleCast(Vector2 origin, float radius, Vector2 direction, ContactFilter2D contactFilter, RaycastHit2D[] results, float distance = float.PositiveInfinity) =>
            Fill(CastAll(PointShape(Vector2.zero, radius), origin, direction, distance, contactFilter), results);

        public static RaycastHit2D BoxCast(Vector2 origin, Vector2 size, float angle, Vector2 direction, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers) =>
            First(CastAll(BoxShape(Vector2.zero, size, angle), origin, direction, distance, MaskFilter(layerMask)));

        public static int BoxCast(Vector2 origin, Vector2 size, float angle, Vector2 direction, ContactFilter2D contactFilter, RaycastHit2D[] results, float distance = float.PositiveInfinity) =>
            Fill(CastAll(BoxShape(Vector2.zero, size, angle), origin, direction, distance, contactFilter), results);

        public static int BoxCastNonAlloc(Vector2 origin, Vector2 size, float angle, Vector2 direction, RaycastHit2D[] results, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers) =>
            BoxCast(origin, size, angle, direction, MaskFilter(layerMask), results, distance);

        public static Collider2D OverlapPoint(Vector2 point, int layerMask = DefaultRaycastLayers) => Overlapping(PointShape(point), MaskFilter(layerMask)).FirstOrDefault();

        public static int OverlapPointNonAlloc(Vector2 point, Collider2D[] results, int layerMask = DefaultRaycastLayers) => Fill(Overlapping(PointShape(point), MaskFilter(layerMask)), results);

        public static Collider2D OverlapCircle(Vector2 point, float radius, int layerMask = DefaultRaycastLayers) => Overlapping(PointShape(point, radius), MaskFilter(layerMask)).FirstOrDefault();

        public static int OverlapCircleNonAlloc(Vector2 point, float radius, Collider2D[] results, int layerMask = DefaultRaycastLayers) =>
            Fill(Overlapping(PointShape(point, radius), MaskFilter(layerMask)), results);

        public static Collider2D OverlapBox(Vector2 point, Vector2 size, float angle, int layerMask = DefaultRaycastLayers) =>
            Overlapping(BoxShape(point, size, angle), MaskFilter(layerMask)).FirstOrDefault();

        public static int OverlapBoxNonAlloc(Vector2 point, Vector2 size, float angle, Collider2D[] results, int layerMask = DefaultRaycastLayers) =>
            Fill(Overlapping(BoxShape(point, size, angle), MaskFilter(layerMask)), results);

        public static Collider2D[] OverlapBoxAll(Vector2 point, Vector2 size, float angle, int layerMask = DefaultRaycastLayers) =>
            Overlapping(BoxShape(point, size, angle), MaskFilter(layerMask)).ToArray();

        public static Collider2D OverlapArea(Vector2 pointA, Vector2 pointB, int layerMask = DefaultRaycastLayers) =>
            OverlapBox((pointA + pointB) / 2f, new Vector2(Mathf.Abs(pointA.x - pointB.x), Mathf.Abs(pointA.y - pointB.y)), 0f, layerMask);

        public static int OverlapCollider(Collider2D collider, ContactFilter2D contactFilter, Collider2D[] results) => collider.OverlapCollider(contactFilter, results);
    }
}

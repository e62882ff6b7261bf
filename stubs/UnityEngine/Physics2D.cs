// Stand-in for Unity's 2D physics (Physics2D, Rigidbody2D, Collider2D, EdgeCollider2D, AnchoredJoint2D,
// Collision2D): plain bodies that fall under gravity, take forces, and land and slide on edge-collider
// polylines (no friction, no body-to-body collisions). Box colliders are axis-aligned and ignore rotation.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ForceMode2D { Force, Impulse }

    public static class Physics2D
    {
        static readonly Vector2 DefaultGravity = new Vector2(0f, -9.81f);
        public static Vector2 gravity = DefaultGravity;

        // A body whose bottom is this far or less above a line still touches it.
        const float ContactSkin = 0.05f;
        // A body further than this below a line is not pulled up onto it.
        const float MaxPushUp = 10f;
        const float SleepSpeed = 0.5f;
        const float SleepTime = 1f;

        // Which edges each trigger collider touched on the last step.
        static readonly Dictionary<Collider2D, HashSet<EdgeCollider2D>> triggerTouches =
            new Dictionary<Collider2D, HashSet<EdgeCollider2D>>(ReferenceEqualityComparer.Instance);

        static Physics2D()
        {
            Host.Resetting += () => { gravity = DefaultGravity; triggerTouches.Clear(); };
        }

        struct Line
        {
            public EdgeCollider2D edge;
            public Vector2[] pts;
        }

        internal static void Step(float dt)
        {
            List<Line> lines = new List<Line>();
            foreach (EdgeCollider2D e in Object.FindObjectsOfType<EdgeCollider2D>())
                if (e.enabled && !e.isTrigger && e.gameObject.activeInHierarchy)
                    lines.Add(new Line { edge = e, pts = e.WorldPoints() });

            Rigidbody2D[] bodies = Object.FindObjectsOfType<Rigidbody2D>();
            foreach (Rigidbody2D body in bodies)
            {
                if (!body || !body.gameObject.activeInHierarchy)
                    continue;
                // A kinematic body is skipped here and never moves by its own velocity, unlike
                // Unity, where a kinematic Rigidbody2D still moves by the velocity it is given.
                if (body.isKinematic || body.GetComponent<AnchoredJoint2D>() != null)
                {
                    body.ClearForces();
                    body.contacts.Clear();
                    // A jointed body moves with the body it hangs from and goes on from there once its joint is gone.
                    Rigidbody2D from = null;
                    for (Transform t = body.transform.parent; t && !from; t = t.parent)
                        from = t.GetComponent<Rigidbody2D>();
                    body.jointed = !body.isKinematic;
                    if (body.jointed && from)
                        body.SetVelocities(from.velocity, body.angularVelocity);
                    continue;
                }
                if (body.jointed)
                {
                    body.jointed = false;
                    body.WakeUp();
                }
                if (body.sleeping)
                {
                    body.ClearForces();
                    continue;
                }
                Simulate(body, dt, lines);
            }

            HashSet<Collider2D> seen = new HashSet<Collider2D>(ReferenceEqualityComparer.Instance);
            foreach (Rigidbody2D body in bodies)
            {
                if (!body || !body.gameObject.activeInHierarchy)
                    continue;
                // Only colliders on the body's own object are used, both here and in Bottom. In
                // Unity, colliders on child objects also belong to the body.
                foreach (Collider2D trigger in body.GetComponents<Collider2D>())
                {
                    if (!trigger.enabled || !trigger.isTrigger)
                        continue;
                    seen.Add(trigger);
                    UpdateTrigger(body, trigger, lines);
                }
            }

            // Triggers that were touching but are now gone, disabled or inactive get their exits.
            List<Collider2D> stale = new List<Collider2D>();
            foreach (Collider2D t in triggerTouches.Keys)
                if (!seen.Contains(t))
                    stale.Add(t);
            foreach (Collider2D t in stale)
            {
                HashSet<EdgeCollider2D> was = triggerTouches[t];
                triggerTouches.Remove(t);
                if (!t)
                    continue;
                foreach (EdgeCollider2D e in was)
                    t.gameObject.SendMessage("OnTriggerExit2D", e, SendMessageOptions.DontRequireReceiver);
            }
        }

        static void Simulate(Rigidbody2D body, float dt, List<Line> lines)
        {
            float mass = body.mass > 0f ? body.mass : 1f;
            Vector2 v = body.velocity;
            v += gravity * dt + body.force * (dt / mass) + body.impulse / mass;
            v *= 1f / (1f + body.drag * dt);

            float av = body.angularVelocity;
            av += body.torque / body.Inertia(mass) * dt * Mathf.Rad2Deg;
            av *= 1f / (1f + body.angularDrag * dt);
            body.ClearForces();

            body.position = body.position + v * dt;
            body.rotation = body.rotation + av * dt;
            body.SetVelocities(v, av);

            HashSet<EdgeCollider2D> now = new HashSet<EdgeCollider2D>(ReferenceEqualityComparer.Instance);
            List<Collision2D> entered = new List<Collision2D>();
            foreach (Line line in lines)
            {
                if (line.edge.gameObject == body.gameObject)
                    continue;
                Collider2D own;
                float x, bottom;
                body.Bottom(out own, out x, out bottom);
                float h;
                Vector2 normal;
                if (!HeightAt(line.pts, x, bottom + MaxPushUp, out h, out normal))
                    continue;
                if (bottom - h > ContactSkin)
                    continue;

                Vector2 before = body.velocity;
                if (bottom < h)
                {
                    body.position = body.position + new Vector2(0f, h - bottom);
                    Vector2 cv = body.velocity;
                    float into = Vector2.Dot(cv, normal);
                    if (into < 0f)
                        body.SetVelocities(cv - normal * into, body.angularVelocity);
                }
                now.Add(line.edge);
                if (!body.contacts.Contains(line.edge))
                {
                    Vector2 point = new Vector2(x, h);
                    entered.Add(new Collision2D
                    {
                        contacts = new[] { new ContactPoint2D { point = point, normal = normal } },
                        collider = line.edge,
                        otherCollider = own,
                        rigidbody = line.edge.GetComponent<Rigidbody2D>(),
                        gameObject = line.edge.gameObject,
                        relativeVelocity = before
                    });
                    entered.Add(new Collision2D
                    {
                        contacts = new[] { new ContactPoint2D { point = point, normal = -normal } },
                        collider = own,
                        otherCollider = line.edge,
                        rigidbody = body,
                        gameObject = body.gameObject,
                        relativeVelocity = before
                    });
                }
            }
            body.contacts = now;

            if (now.Count > 0 && body.velocity.magnitude < SleepSpeed)
            {
                body.slowTime += dt;
                if (body.slowTime >= SleepTime)
                    body.Sleep();
            }
            else
                body.slowTime = 0f;

            // Pairs: message to the body's object, then to the edge's object.
            for (int i = 0; i < entered.Count; i += 2)
            {
                if (body)
                    body.gameObject.SendMessage("OnCollisionEnter2D", entered[i], SendMessageOptions.DontRequireReceiver);
                EdgeCollider2D edge = (EdgeCollider2D)entered[i + 1].otherCollider;
                if (edge)
                    edge.gameObject.SendMessage("OnCollisionEnter2D", entered[i + 1], SendMessageOptions.DontRequireReceiver);
            }
        }

        /// <summary>
        /// A trigger only reports the edges of solid polylines under its centre, not other
        /// colliders as Unity's triggers do. Only the body's object gets OnTriggerEnter2D and
        /// OnTriggerExit2D, while Unity also sends them to the other collider's object.
        /// </summary>
        static void UpdateTrigger(Rigidbody2D body, Collider2D trigger, List<Line> lines)
        {
            Bounds b = trigger.bounds;
            HashSet<EdgeCollider2D> now = new HashSet<EdgeCollider2D>(ReferenceEqualityComparer.Instance);
            foreach (Line line in lines)
            {
                if (line.edge.gameObject == body.gameObject)
                    continue;
                float h;
                Vector2 normal;
                if (HeightAt(line.pts, b.center.x, b.max.y + MaxPushUp, out h, out normal) && h >= b.min.y)
                    now.Add(line.edge);
            }

            HashSet<EdgeCollider2D> was;
            if (!triggerTouches.TryGetValue(trigger, out was))
                was = new HashSet<EdgeCollider2D>(ReferenceEqualityComparer.Instance);
            triggerTouches[trigger] = now;

            GameObject go = body.gameObject;
            foreach (EdgeCollider2D e in was)
                if (!now.Contains(e) && go)
                    go.SendMessage("OnTriggerExit2D", e, SendMessageOptions.DontRequireReceiver);
            foreach (EdgeCollider2D e in now)
                if (!was.Contains(e) && go)
                    go.SendMessage("OnTriggerEnter2D", e, SendMessageOptions.DontRequireReceiver);
        }

        // Height of the polyline at x: the highest segment over x that is no higher than maxY,
        // with its normal pointing up out of the ground.
        static bool HeightAt(Vector2[] pts, float x, float maxY, out float height, out Vector2 normal)
        {
            bool found = false;
            height = 0f;
            normal = Vector2.up;
            for (int i = 0; i + 1 < pts.Length; i++)
            {
                Vector2 a = pts[i], c = pts[i + 1];
                if (a.x == c.x || x < Mathf.Min(a.x, c.x) || x > Mathf.Max(a.x, c.x))
                    continue;
                float h = a.y + (c.y - a.y) * (x - a.x) / (c.x - a.x);
                if (h > maxY || (found && h <= height))
                    continue;
                found = true;
                height = h;
                Vector2 d = (c - a).normalized;
                normal = new Vector2(-d.y, d.x);
                if (normal.y < 0f)
                    normal = -normal;
            }
            return found;
        }
    }

    public class Rigidbody2D : Component
    {
        public float drag;
        public float angularDrag = 0.05f;
        public float mass = 1f;
        public bool isKinematic;

        Vector2 linearVelocity;
        float spin;

        [NonSerialized] internal Vector2 force, impulse;
        [NonSerialized] internal float torque;
        [NonSerialized] internal bool sleeping, jointed;
        [NonSerialized] internal float slowTime;
        [NonSerialized] HashSet<EdgeCollider2D> contactSet;

        // The edges this body touched on the last step.
        internal HashSet<EdgeCollider2D> contacts
        {
            get { return contactSet ?? (contactSet = new HashSet<EdgeCollider2D>(ReferenceEqualityComparer.Instance)); }
            set { contactSet = value; }
        }

        public Vector2 position
        {
            get { Vector3 p = transform.position; return new Vector2(p.x, p.y); }
            set { Vector3 p = transform.position; transform.position = new Vector3(value.x, value.y, p.z); }
        }

        // Degrees, -180..180.
        public float rotation
        {
            // Wraps the angle into -180..180. In Unity, a body's rotation keeps counting past 360
            // as it spins.
            get { float z = transform.eulerAngles.z % 360f; return z > 180f ? z - 360f : (z <= -180f ? z + 360f : z); }
            set { Vector3 e = transform.eulerAngles; transform.rotation = Quaternion.Euler(e.x, e.y, value); }
        }

        public Vector2 velocity
        {
            get { return linearVelocity; }
            set { linearVelocity = value; if (value != Vector2.zero) WakeUp(); }
        }

        // Degrees per second.
        public float angularVelocity
        {
            get { return spin; }
            set { spin = value; if (value != 0f) WakeUp(); }
        }

        public void AddForce(Vector2 force, ForceMode2D mode = ForceMode2D.Force)
        {
            if (mode == ForceMode2D.Impulse)
                impulse += force;
            else
                this.force += force;
            WakeUp();
        }

        public void AddTorque(float torque)
        {
            this.torque += torque;
            WakeUp();
        }

        public void MoveRotation(float angle)
        {
            // Turns the body at once. In Unity, MoveRotation takes effect during the next physics
            // update.
            rotation = angle;
        }

        public void Sleep()
        {
            sleeping = true;
            linearVelocity = Vector2.zero;
            spin = 0f;
            ClearForces();
        }

        public bool IsSleeping()
        {
            return sleeping;
        }

        public void WakeUp()
        {
            sleeping = false;
            slowTime = 0f;
        }

        internal void ClearForces()
        {
            force = impulse = Vector2.zero;
            torque = 0f;
        }

        internal void SetVelocities(Vector2 v, float av)
        {
            linearVelocity = v;
            spin = av;
        }

        // A box's moment of inertia, from the first collider on this object (a 1x1 box without one).
        internal float Inertia(float m)
        {
            Collider2D col = GetComponent<Collider2D>();
            Vector3 s = col != null ? col.bounds.size : Vector3.one;
            float i = m * (s.x * s.x + s.y * s.y) / 12f;
            return i > 1e-6f ? i : m / 6f;
        }

        // The lowest bottom of this object's enabled solid colliders, and the x under it;
        // the body's position when it has none.
        internal void Bottom(out Collider2D col, out float x, out float y)
        {
            col = null;
            Vector2 p = position;
            x = p.x;
            y = p.y;
            foreach (Collider2D c in GetComponents<Collider2D>())
            {
                if (!c.enabled || c.isTrigger)
                    continue;
                Bounds b = c.bounds;
                if (col == null || b.min.y < y)
                {
                    col = c;
                    x = b.center.x;
                    y = b.min.y;
                }
            }
        }
    }

    public class Collider2D : Behaviour
    {
        public bool isTrigger;
        public Vector2 offset;
        public Vector2 size = Vector2.one;

        // A box of size (scaled by lossyScale) centred on transform.position + offset.
        public virtual Bounds bounds
        {
            get
            {
                Vector3 s = transform.lossyScale;
                Vector3 c = transform.position + new Vector3(offset.x, offset.y, 0f);
                return new Bounds(c, new Vector3(Mathf.Abs(size.x * s.x), Mathf.Abs(size.y * s.y), 0f));
            }
        }
    }

    /// <summary>
    /// Starts with no points, so it forms no line until points are set. In Unity, an edge collider
    /// always holds at least two points.
    /// </summary>
    public class EdgeCollider2D : Collider2D
    {
        // In the object's local space: world = transform.position + offset + point scaled by lossyScale
        // (rotation is ignored).
        public Vector2[] points = new Vector2[0];

        internal Vector2[] WorldPoints()
        {
            Vector3 s = transform.lossyScale;
            Vector3 p = transform.position;
            Vector2[] pts = points ?? new Vector2[0];
            Vector2[] w = new Vector2[pts.Length];
            for (int i = 0; i < pts.Length; i++)
                w[i] = new Vector2(p.x + offset.x + pts[i].x * s.x, p.y + offset.y + pts[i].y * s.y);
            return w;
        }

        public override Bounds bounds
        {
            get
            {
                Vector2[] w = WorldPoints();
                if (w.Length == 0)
                    return new Bounds(transform.position, Vector3.zero);
                Vector2 min = w[0], max = w[0];
                foreach (Vector2 q in w)
                {
                    min = Vector2.Min(min, q);
                    max = Vector2.Max(max, q);
                }
                Bounds b = new Bounds();
                b.SetMinMax(new Vector3(min.x, min.y, 0f), new Vector3(max.x, max.y, 0f));
                return b;
            }
        }
    }

    // The joint itself does nothing: a body with one on its object is left to follow its parent transform,
    // carrying the velocity of the nearest body above it, and wakes when the joint is destroyed.
    public class AnchoredJoint2D : Component
    {
        public Vector2 anchor;
        public Vector2 connectedAnchor;
    }

    public struct ContactPoint2D
    {
        public Vector2 point;
        public Vector2 normal;
    }

    public class Collision2D
    {
        public ContactPoint2D[] contacts { get; internal set; }
        public Collider2D collider { get; internal set; }
        public Collider2D otherCollider { get; internal set; }
        public Rigidbody2D rigidbody { get; internal set; }
        public GameObject gameObject { get; internal set; }
        public Vector2 relativeVelocity { get; internal set; }
    }
}

// A stand-in for Unity's API, not Unity: plain 2D physics. Colliders are axis-aligned, a body moves
// along x then y and stops against the solid colliders of objects without a body; bodies do not meet
// each other, and there is no friction or bounce.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Tilemaps;

namespace UnityEngine
{
    /// <summary>
    /// A box (R 0) or a circle (R its radius) around C, H its half extents.
    /// </summary>
    internal record struct Shape(Vector2 C, Vector2 H, float R)
    {
        public float Lo(int axis) => axis == 0 ? C.x - H.x : C.y - H.y;
        public float Hi(int axis) => axis == 0 ? C.x + H.x : C.y + H.y;

        // Touching edges do not overlap, nor do edges that rounding put a hair inside each other.
        public bool Overlaps(Shape o)
        {
            const float Touch = 1e-4f;
            Vector2 d = new(Mathf.Abs(C.x - o.C.x), Mathf.Abs(C.y - o.C.y));
            if (R > 0f && o.R > 0f) { return d.magnitude < R + o.R - Touch; }
            if (R > 0f || o.R > 0f)
            {
                Shape box = R > 0f ? o : this;
                float r = Mathf.Max(R, o.R) - Touch;
                return new Vector2(Mathf.Max(d.x - box.H.x, 0f), Mathf.Max(d.y - box.H.y, 0f)).sqrMagnitude < r * r;
            }
            return d.x < H.x + o.H.x - Touch && d.y < H.y + o.H.y - Touch;
        }
    }

    public class Collider2D : Behaviour
    {
        public bool isTrigger;
        public Vector2 offset;
        internal Vector2 Center => (Vector2)transform.position + offset;
        internal Rigidbody2D Body => GetComponentInParent<Rigidbody2D>();
        // The shapes of this collider within an area.
        internal virtual IEnumerable<Shape> Shapes(Shape area) => Enumerable.Empty<Shape>();
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = new(1, 1);
        internal override IEnumerable<Shape> Shapes(Shape area) { yield return new(Center, size * 0.5f, 0f); }
    }

    public class CircleCollider2D : Collider2D
    {
        public float radius = 0.5f;
        internal override IEnumerable<Shape> Shapes(Shape area) { yield return new(Center, new(radius, radius), radius); }
    }

    /// <summary>
    /// Each tile of the Tilemap on its object is a 1x1 box.
    /// </summary>
    public class TilemapCollider2D : Collider2D
    {
        internal override IEnumerable<Shape> Shapes(Shape area)
        {
            Tilemap map = GetComponent<Tilemap>();
            Vector2 origin = transform.position;
            for (int x = Mathf.FloorToInt(area.Lo(0) - origin.x); x < area.Hi(0) - origin.x; x++)
            {
                for (int y = Mathf.FloorToInt(area.Lo(1) - origin.y); y < area.Hi(1) - origin.y; y++)
                {
                    if (map.GetTile(new Vector3Int(x, y, 0)) != null) { yield return new(origin + new Vector2(x + 0.5f, y + 0.5f), new(0.5f, 0.5f), 0f); }
                }
            }
        }
    }

    public class Rigidbody2D : Component
    {
        public Vector2 velocity;
        public float gravityScale = 1f;
        public float drag;
        internal Vector2 Force;

        public float rotation
        {
            get => transform.eulerAngles.z;
            set => transform.rotation = Quaternion.AngleAxis(value, Vector3.forward);
        }

        // Mass 1.
        public void AddForce(Vector2 force) => Force += force;
    }

    public static class Physics2D
    {
        const float Slop = 1e-3f;
        static HashSet<(Collider2D, Collider2D)> _touching = new();

        static bool Hits(Collider2D c, Shape query) => c.Shapes(query).Any(s => s.Overlaps(query));

        static Collider2D Overlap(Shape query, int layerMask) =>
            Engine.Live<Collider2D>().FirstOrDefault(c => c.Live && (layerMask & 1 << c.gameObject.layer) != 0 && Hits(c, query));

        public static Collider2D OverlapCircle(Vector2 point, float radius, int layerMask) => Overlap(new(point, new(radius, radius), radius), layerMask);

        // The angle is ignored.
        public static Collider2D OverlapBox(Vector2 point, Vector2 size, float angle, int layerMask) => Overlap(new(point, size * 0.5f, 0f), layerMask);

        internal static void Step(float dt)
        {
            List<Collider2D> colliders = Engine.Live<Collider2D>().Where(c => c.Live).ToList();
            // Which body each collider moves with, looked up once for the step.
            Dictionary<Collider2D, Rigidbody2D> bodyOf = colliders.ToDictionary(c => c, c => c.Body);
            List<Collider2D> solids = colliders.Where(c => !c.isTrigger && bodyOf[c] == null).ToList();
            foreach (Rigidbody2D body in Engine.Live<Rigidbody2D>())
            {
                body.velocity = (body.velocity + (body.Force + Vector2.down * 9.81f * body.gravityScale) * dt) * (1f / (1f + body.drag * dt));
                body.Force = Vector2.zero;
                List<Collider2D> own = colliders.Where(c => !c.isTrigger && bodyOf[c] == body).ToList();
                Vector2 step = body.velocity * dt;
                float dx = Move(own, solids, 0, step.x), dy;
                if (dx != step.x) { body.velocity = new(0f, body.velocity.y); }
                body.transform.position += new Vector3(dx, 0, 0);
                dy = Move(own, solids, 1, step.y);
                if (dy != step.y) { body.velocity = new(body.velocity.x, 0f); }
                body.transform.position += new Vector3(0, dy, 0);
            }

            // Triggers against the colliders of bodies: enter, stay and exit.
            HashSet<(Collider2D, Collider2D)> touching = new();
            List<Collider2D> onBodies = colliders.Where(c => bodyOf[c] != null).ToList();
            foreach (Collider2D trigger in colliders.Where(c => c.isTrigger))
            {
                foreach (Collider2D other in onBodies.Where(c => c != trigger))
                {
                    if (other.Shapes(default).Any(s => Hits(trigger, s))) { touching.Add((trigger, other)); }
                }
            }
            foreach ((Collider2D trigger, Collider2D other) in touching)
            {
                Notify(trigger, _touching.Contains((trigger, other)) ? "OnTriggerStay2D" : "OnTriggerEnter2D", other);
            }
            foreach ((Collider2D trigger, Collider2D other) in _touching.Where(p => !touching.Contains(p)))
            {
                if (trigger) { Notify(trigger, "OnTriggerExit2D", other); }
            }
            _touching = touching;
        }

        static void Notify(Collider2D trigger, string message, Collider2D other)
        {
            foreach (MonoBehaviour b in trigger.gameObject.Components.OfType<MonoBehaviour>().ToList())
            {
                b.Send(message, other);
            }
        }

        // How far the body's solid colliders go along an axis before they meet a solid collider.
        static float Move(List<Collider2D> own, List<Collider2D> solids, int axis, float d)
        {
            int across = 1 - axis;
            foreach (Shape b in own.SelectMany(c => c.Shapes(default)).Select(s => s with { R = 0f }))
            {
                Vector2 grow = axis == 0 ? new(Mathf.Abs(d), 0f) : new(0f, Mathf.Abs(d));
                Shape area = new(b.C, b.H + grow, 0f);
                foreach (Shape s in solids.SelectMany(c => c.Shapes(area)))
                {
                    if (b.Hi(across) - Slop <= s.Lo(across) || b.Lo(across) + Slop >= s.Hi(across)) { continue; }
                    if (d > 0f && b.Hi(axis) <= s.Lo(axis) + Slop) { d = Mathf.Min(d, Mathf.Max(0f, s.Lo(axis) - b.Hi(axis))); }
                    if (d < 0f && b.Lo(axis) >= s.Hi(axis) - Slop) { d = Mathf.Max(d, Mathf.Min(0f, s.Hi(axis) - b.Lo(axis))); }
                }
            }
            return d;
        }
    }
}

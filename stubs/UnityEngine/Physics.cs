// Stand-in for the engine's 2D physics: bodies integrate under gravity and velocity, dynamic bodies
// are pushed out of solid colliders, triggers fire from real overlaps, and rays hit real boxes.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum RigidbodyType2D { Dynamic, Kinematic, Static }

    public class Rigidbody2D : Component
    {
        public RigidbodyType2D bodyType;
        public float gravityScale = 1f;
        public Vector2 linearVelocity;

        public float linearVelocityX { get => linearVelocity.x; set => linearVelocity.x = value; }
        public float linearVelocityY { get => linearVelocity.y; set => linearVelocity.y = value; }

        public Vector2 position
        {
            get => transform.position;
            set => transform.position = new Vector3(value.x, value.y, transform.position.z);
        }
    }

    public class Collider2D : Behaviour
    {
        public bool isTrigger;
        public Vector2 offset;

        /// <summary>
        /// A collider that is not a box gives zero-size bounds at its offset point here, while
        /// Unity's Collider2D.bounds covers the whole shape.
        /// </summary>
        public virtual Bounds bounds => new Bounds { center = transform.TransformPoint(offset) };
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = Vector2.one;

        // The box turned with its transform, as an axis-aligned box around it.
        public override Bounds bounds
        {
            get
            {
                Vector3 scale = transform.lossyScale, turned = transform.rotation * Vector3.right;
                float hx = Math.Abs(size.x * scale.x) / 2f, hy = Math.Abs(size.y * scale.y) / 2f;
                float c = Math.Abs(turned.x), s = Math.Abs(turned.y);
                return new Bounds { center = base.bounds.center, extents = new Vector3(c * hx + s * hy, s * hx + c * hy, 0f) };
            }
        }
    }

    public struct RaycastHit2D
    {
        public Collider2D collider;
    }

    public static class Physics2D
    {
        /// <summary>
        /// A float constant here, while Unity's Physics2D.gravity is a settable Vector2 that
        /// defaults to (0, -9.81).
        /// </summary>
        public const float gravity = -9.81f;
        private static HashSet<(Collider2D, Collider2D)> touching = new HashSet<(Collider2D, Collider2D)>();

        internal static void Clear() => touching.Clear();

        private static Collider2D[] Colliders() =>
            Object.FindObjectsOfType<Collider2D>().Where(c => c.enabled).ToArray();

        private static bool HasBody(Collider2D c) => c.GetComponent<Rigidbody2D>() != null;

        /// <summary>
        /// Distance is counted in lengths of direction, which is not normalized, and the hit
        /// carries only the collider. Unity normalizes the direction and also reports point, normal
        /// and distance.
        /// </summary>
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance, int layerMask)
        {
            RaycastHit2D best = default;
            float nearest = float.MaxValue;
            foreach (Collider2D c in Colliders())
            {
                if ((layerMask & (1 << c.gameObject.layer)) == 0) continue;
                Bounds b = c.bounds;
                float enter = 0f, exit = distance;
                if (!Slab(origin.x, direction.x, b.min.x, b.max.x, ref enter, ref exit)
                    || !Slab(origin.y, direction.y, b.min.y, b.max.y, ref enter, ref exit)
                    || enter >= nearest) continue;
                nearest = enter;
                best = new RaycastHit2D { collider = c };
            }
            return best;
        }

        private static bool Slab(float origin, float direction, float min, float max, ref float enter, ref float exit)
        {
            if (Math.Abs(direction) < 1e-9f) return origin >= min && origin <= max;
            float t1 = (min - origin) / direction, t2 = (max - origin) / direction;
            enter = Math.Max(enter, Math.Min(t1, t2));
            exit = Math.Min(exit, Math.Max(t1, t2));
            return enter <= exit;
        }

        /// <summary>One fixed step: integrate, push dynamic bodies out of solids, then send trigger enters.</summary>
        internal static void Step(float dt)
        {
            Rigidbody2D[] bodies = Object.FindObjectsOfType<Rigidbody2D>();
            foreach (Rigidbody2D body in bodies)
            {
                if (body.bodyType == RigidbodyType2D.Static) continue;
                if (body.bodyType == RigidbodyType2D.Dynamic) body.linearVelocityY += gravity * body.gravityScale * dt;
                body.position += body.linearVelocity * dt;
            }

            Collider2D[] colliders = Colliders();
            foreach (Rigidbody2D body in bodies.Where(b => b.bodyType == RigidbodyType2D.Dynamic))
                foreach (Collider2D own in body.GetComponents<Collider2D>().Where(c => c.enabled && !c.isTrigger))
                    foreach (Collider2D solid in colliders.Where(c => !c.isTrigger && c.gameObject != body.gameObject))
                        PushOut(body, own.bounds, solid.bounds);

            HashSet<(Collider2D, Collider2D)> now = new HashSet<(Collider2D, Collider2D)>();
            foreach (Collider2D trigger in colliders.Where(c => c.isTrigger))
                foreach (Collider2D other in colliders)
                {
                    if (other == trigger || other.gameObject == trigger.gameObject || !(HasBody(other) || HasBody(trigger))
                        || !Overlap(trigger.bounds, other.bounds) || now.Contains((other, trigger))) continue;
                    now.Add((trigger, other));
                    if (touching.Contains((trigger, other)) || touching.Contains((other, trigger))) continue;
                    // Only OnTriggerEnter2D is sent, once for each new overlapping pair. Unity
                    // also sends OnTriggerStay2D and OnTriggerExit2D, and solid contacts here send
                    // no OnCollisionEnter2D.
                    foreach (MonoBehaviour script in trigger.GetComponents<MonoBehaviour>()) Host.Send(script, "OnTriggerEnter2D", other);
                    foreach (MonoBehaviour script in other.GetComponents<MonoBehaviour>()) Host.Send(script, "OnTriggerEnter2D", trigger);
                }
            touching = now;
        }

        private static bool Overlap(Bounds a, Bounds b) =>
            a.min.x < b.max.x && b.min.x < a.max.x && a.min.y < b.max.y && b.min.y < a.max.y;

        // Out along the shallower axis, zeroing the body's speed on that axis.
        private static void PushOut(Rigidbody2D body, Bounds own, Bounds solid)
        {
            if (!Overlap(own, solid)) return;
            float dx = Math.Min(own.max.x - solid.min.x, solid.max.x - own.min.x);
            float dy = Math.Min(own.max.y - solid.min.y, solid.max.y - own.min.y);
            if (dx < dy)
            {
                body.position += new Vector2(own.center.x < solid.center.x ? -dx : dx, 0f);
                body.linearVelocityX = 0f;
            }
            else
            {
                body.position += new Vector2(0f, own.center.y < solid.center.y ? -dy : dy);
                body.linearVelocityY = 0f;
            }
        }
    }
}

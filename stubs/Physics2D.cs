// Stand-in for Unity's 2D physics: axis-aligned box colliders, ray and box casts, and rigid bodies
// with gravity, drag and resting on static ground. No solver behind it beyond that.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ForceMode2D { Force, Impulse }

    public enum RigidbodyConstraints2D { None = 0, FreezeRotation = 4, FreezeAll = 7 }

    public class Collider2D : Behaviour
    {
        public bool isTrigger;

        internal virtual (Vector2 min, Vector2 max) box => (transform.position, transform.position);

        internal bool Live(int a_mask) => !m_destroyed && enabled && gameObject.live && (a_mask & (1 << gameObject.layer)) != 0;
    }

    /*
     * An axis-aligned box at its transform, scaled by its scale
     */
    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = new Vector2(1, 1);
        public Vector2 offset;

        /// <summary>
        /// The box ignores the transform's rotation, unlike Unity, where a BoxCollider2D turns with
        /// its transform.
        /// </summary>
        internal override (Vector2 min, Vector2 max) box
        {
            get
            {
                Vector3 scale = transform.lossyScale;
                Vector2 half = new Vector2(Math.Abs(size.x * scale.x), Math.Abs(size.y * scale.y)) * 0.5f;
                Vector2 centre = (Vector2)transform.position + new Vector2(offset.x * scale.x, offset.y * scale.y);
                return (centre - half, centre + half);
            }
        }
    }

    public struct RaycastHit2D
    {
        public Collider2D collider { get; set; }
        public float distance { get; set; }
        public Transform transform => collider == null ? null : collider.transform;
    }

    public class Rigidbody2D : Component
    {
        public Vector2 velocity;
        public float drag;
        public float gravityScale = 1;
        public RigidbodyConstraints2D constraints;
        private Vector2 force;

        /// <summary>
        /// There is no mass: Impulse adds straight to velocity and Force straight to acceleration,
        /// as a body of mass 1 does in Unity.
        /// </summary>
        public void AddForce(Vector2 a_force, ForceMode2D a_mode = ForceMode2D.Force)
        {
            if (a_mode == ForceMode2D.Impulse) velocity += a_force;
            else force += a_force;
        }

        /*
         * Gravity, forces, drag, then the move; a body falling onto a static solid box comes to rest on its top
         */
        internal void Step(float a_dt)
        {
            if (constraints == RigidbodyConstraints2D.FreezeAll)
            {
                velocity = Vector2.zero;
                force = Vector2.zero;
                return;
            }
            velocity += (new Vector2(0, -9.81f * gravityScale) + force) * a_dt;
            force = Vector2.zero;
            velocity *= 1.0f / (1.0f + a_dt * drag);
            Vector3 position = transform.position + (Vector3)(velocity * a_dt);
            BoxCollider2D own = GetComponent<BoxCollider2D>();
            if (own != null && velocity.y < 0)
            {
                (Vector2 min, Vector2 max) before = own.box;
                float halfHeight = (before.max.y - before.min.y) * 0.5f;
                float bottom = before.min.y + (position.y - transform.position.y);
                foreach (Component c in Host.s_components)
                {
                    if (!(c is Collider2D ground) || ground == own || ground.isTrigger || !ground.Live(~0) || ground.GetComponent<Rigidbody2D>() != null) continue;
                    (Vector2 min, Vector2 max) g = ground.box;
                    float shift = position.x - transform.position.x;
                    bool over = before.max.x + shift > g.min.x && before.min.x + shift < g.max.x;
                    if (over && before.min.y >= g.max.y - 1e-4f && bottom < g.max.y)
                    {
                        position.y = g.max.y + (transform.position.y - before.min.y);
                        velocity.y = 0;
                    }
                }
            }
            transform.position = position;
        }
    }

    public static class Physics2D
    {
        internal static void Step()
        {
            foreach (Component c in Host.s_components.ToArray())
            {
                if (c is Rigidbody2D body && !body.m_destroyed && body.gameObject.live) body.Step(Time.deltaTime);
            }
        }

        /*
         * The nearest collider on a layer in the mask that the segment meets; a zero direction tests the point itself
         */
        public static RaycastHit2D Raycast(Vector2 a_origin, Vector2 a_direction, float a_distance, int a_layerMask)
        {
            return Cast(a_origin, Vector2.zero, a_direction, a_distance, a_layerMask);
        }

        /*
         * Sweeps a box of the given size along the direction, as Raycast does a point
         */
        public static RaycastHit2D BoxCast(Vector2 a_origin, Vector2 a_size, float a_angle, Vector2 a_direction, float a_distance, int a_layerMask)
        {
            // The angle is ignored and the box stays axis-aligned, unlike Unity, which turns the
            // cast box by it.
            return Cast(a_origin, a_size * 0.5f, a_direction, a_distance, a_layerMask);
        }

        private static RaycastHit2D Cast(Vector2 a_origin, Vector2 a_half, Vector2 a_direction, float a_distance, int a_layerMask)
        {
            Vector2 d = a_direction.normalized * a_distance;
            RaycastHit2D best = new RaycastHit2D { distance = float.MaxValue };
            float bestCentre = float.MaxValue;
            foreach (Component c in Host.s_components)
            {
                if (!(c is Collider2D collider) || !collider.Live(a_layerMask)) continue;
                (Vector2 min, Vector2 max) b = collider.box;
                if (!Enter(a_origin, d, b.min - a_half, b.max + a_half, out float t)) continue;
                // of the boxes met at the same distance, the one whose centre is nearest the origin
                float centre = ((b.min + b.max) * 0.5f - a_origin).magnitude;
                if (t * a_distance < best.distance || t * a_distance == best.distance && centre < bestCentre)
                {
                    best = new RaycastHit2D { collider = collider, distance = t * a_distance };
                    bestCentre = centre;
                }
            }
            return best.collider == null ? default : best;
        }

        // slab test: the fraction of the segment at which it enters the box, 0 when it starts inside
        private static bool Enter(Vector2 a_origin, Vector2 a_delta, Vector2 a_min, Vector2 a_max, out float a_t)
        {
            float enter = 0, exit = 1;
            a_t = 0;
            for (int axis = 0; axis < 2; axis++)
            {
                float o = axis == 0 ? a_origin.x : a_origin.y;
                float dd = axis == 0 ? a_delta.x : a_delta.y;
                float lo = axis == 0 ? a_min.x : a_min.y;
                float hi = axis == 0 ? a_max.x : a_max.y;
                if (Math.Abs(dd) < 1e-9f)
                {
                    if (o < lo || o > hi) return false;
                    continue;
                }
                float t1 = (lo - o) / dd, t2 = (hi - o) / dd;
                enter = Math.Max(enter, Math.Min(t1, t2));
                exit = Math.Min(exit, Math.Max(t1, t2));
                if (enter > exit) return false;
            }
            a_t = enter;
            return true;
        }
    }
}

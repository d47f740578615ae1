// Stand-in for the game engine, not the engine itself (see README.md): 2D colliders, queries, rays,
// triggers and bodies, written from what the scripts in src/ expect.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Collider2D : Behaviour
    {
        public bool isTrigger;

        internal virtual Vector2[] WorldPoints()
        {
            return new Vector2[0];
        }

        public bool OverlapPoint(Vector2 point)
        {
            return Geometry.Contains(WorldPoints(), point);
        }
    }

    /// <summary>
    /// A polygon whose points are relative to its object; it serves every collider of the level.
    /// </summary>
    public class PolygonCollider2D : Collider2D
    {
        public Vector2[] points = new Vector2[0];

        internal override Vector2[] WorldPoints()
        {
            return points.Select(p => (Vector2)transform.TransformPoint(p)).ToArray();
        }
    }

    public struct RaycastHit2D
    {
        public Vector2 point;
        public Vector2 normal;
        /// <summary>
        /// distance is internal here, so scripts cannot read it, unlike the public distance of
        /// Unity's RaycastHit2D; this struct also lacks Unity's collider field.
        /// </summary>
        internal float distance;
    }

    public enum ForceMode2D
    {
        Impulse
    }

    public enum RigidbodyConstraints2D
    {
        FreezeRotation = 4
    }

    /// <summary>
    /// Moves its object: by linearVelocity each fixed step, or to a MovePosition target at the next
    /// one. Bodies do not push each other.
    /// </summary>
    public class Rigidbody2D : Component
    {
        public Vector2 linearVelocity;
        public float linearDamping;
        /// <summary>
        /// Step never reads gravityScale, so no body falls, unlike Unity, where a dynamic body with
        /// a gravity scale of 1 speeds up by the global gravity each step.
        /// </summary>
        public float gravityScale = 1f;
        public RigidbodyConstraints2D constraints;
        private Vector2? moveTarget;

        public Vector2 position
        {
            get { return transform.position; }
            set { transform.position = new Vector3(value.x, value.y, transform.position.z); }
        }

        public void MovePosition(Vector2 target)
        {
            moveTarget = target;
        }

        /// <summary>
        /// An impulse on a mass of 1.
        /// </summary>
        public void AddForce(Vector2 force, ForceMode2D mode)
        {
            linearVelocity += force;
        }

        internal void Step(float dt)
        {
            if (moveTarget.HasValue)
            {
                position = moveTarget.Value;
                moveTarget = null;
            }
            else if (linearVelocity.magnitude > 0f)
            {
                position += linearVelocity * dt;
            }
            linearVelocity *= 1f / (1f + dt * linearDamping);
        }
    }

    public struct LayerMask
    {
        /// <summary>
        /// The level's layer names, by layer number.
        /// </summary>
        public static string[] layerNames = new string[32];

        public int value;

        public static implicit operator int(LayerMask mask) { return mask.value; }
        public static implicit operator LayerMask(int value) { return new LayerMask { value = value }; }

        public static int GetMask(params string[] names)
        {
            int mask = 0;
            foreach (string name in names)
            {
                int layer = System.Array.IndexOf(layerNames, name);
                if (layer >= 0)
                {
                    mask |= 1 << layer;
                }
            }
            return mask;
        }
    }

    public static class Physics2D
    {
        internal static HashSet<(Collider2D, Collider2D)> touching = new HashSet<(Collider2D, Collider2D)>();

        private static IEnumerable<Collider2D> Enabled(int layerMask)
        {
            return Engine.Live<Collider2D>().Where(c => c.enabled && (layerMask & (1 << c.gameObject.layer)) != 0);
        }

        public static Collider2D[] OverlapPointAll(Vector2 point)
        {
            return Enabled(~0).Where(c => c.OverlapPoint(point)).ToArray();
        }

        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius, int layerMask)
        {
            return Enabled(layerMask).Where(c => Geometry.TouchesCircle(c.WorldPoints(), point, radius)).ToArray();
        }

        /// <summary>
        /// One hit a collider, the nearest first, each with its point and the normal of the edge
        /// it crossed.
        /// </summary>
        public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction, float distance, int layerMask)
        {
            List<RaycastHit2D> hits = new List<RaycastHit2D>();
            direction = direction.normalized;
            foreach (Collider2D collider in Enabled(layerMask))
            {
                Vector2[] polygon = collider.WorldPoints();
                RaycastHit2D? nearest = null;
                for (int i = 0; i < polygon.Length; i++)
                {
                    Vector2 a = polygon[i];
                    Vector2 b = polygon[(i + 1) % polygon.Length];
                    float? along = Geometry.RayHitsSegment(origin, direction, a, b);
                    if (along.HasValue && along.Value <= distance && (nearest == null || along.Value < nearest.Value.distance))
                    {
                        Vector2 edge = b - a;
                        Vector2 normal = new Vector2(-edge.y, edge.x).normalized;
                        if (Vector3.Dot(normal, direction) > 0f)
                        {
                            normal = normal * -1f;
                        }
                        nearest = new RaycastHit2D { point = origin + direction * along.Value, normal = normal, distance = along.Value };
                    }
                }
                if (nearest.HasValue)
                {
                    hits.Add(nearest.Value);
                }
            }
            return hits.OrderBy(h => h.distance).ToArray();
        }

        /// <summary>
        /// Moves the bodies, then sends OnTriggerEnter2D or OnTriggerStay2D for each overlapping
        /// pair of a trigger and an object with a body, to the behaviours of both.
        /// </summary>
        internal static void Step(float dt)
        {
            foreach (Rigidbody2D body in Engine.Live<Rigidbody2D>().ToArray())
            {
                body.Step(dt);
            }

            Collider2D[] colliders = Enabled(~0).ToArray();
            bool[] hasBody = colliders.Select(c => c.GetComponent<Rigidbody2D>() != null).ToArray();
            Vector2[][] shapes = colliders.Select(c => c.WorldPoints()).ToArray();
            HashSet<(Collider2D, Collider2D)> now = new HashSet<(Collider2D, Collider2D)>();
            for (int i = 0; i < colliders.Length; i++)
            {
                for (int j = i + 1; j < colliders.Length; j++)
                {
                    Collider2D a = colliders[i];
                    Collider2D b = colliders[j];
                    // A pair counts only when the trigger's partner object holds a Rigidbody2D,
                    // whereas Unity also fires when the body is on the trigger's own object. Pairs
                    // that stop overlapping just drop out of touching, and no OnTriggerExit2D is
                    // sent, unlike Unity.
                    bool pair = (a.isTrigger && hasBody[j]) || (b.isTrigger && hasBody[i]);
                    if (!pair || a.gameObject == b.gameObject || !Geometry.Overlap(shapes[i], shapes[j]))
                    {
                        continue;
                    }
                    now.Add((a, b));
                    string message = touching.Contains((a, b)) ? "OnTriggerStay2D" : "OnTriggerEnter2D";
                    Engine.SendTrigger(a.gameObject, message, b);
                    Engine.SendTrigger(b.gameObject, message, a);
                }
            }
            touching = now;
        }
    }

    internal static class Geometry
    {
        public static bool Contains(Vector2[] polygon, Vector2 point)
        {
            bool inside = false;
            for (int i = 0, j = polygon.Length - 1; i < polygon.Length; j = i++)
            {
                Vector2 a = polygon[i];
                Vector2 b = polygon[j];
                if ((a.y > point.y) != (b.y > point.y) && point.x < (b.x - a.x) * (point.y - a.y) / (b.y - a.y) + a.x)
                {
                    inside = !inside;
                }
            }
            return inside;
        }

        public static bool TouchesCircle(Vector2[] polygon, Vector2 centre, float radius)
        {
            if (Contains(polygon, centre))
            {
                return true;
            }
            for (int i = 0; i < polygon.Length; i++)
            {
                Vector2 a = polygon[i];
                Vector2 edge = polygon[(i + 1) % polygon.Length] - a;
                float t = Mathf.Clamp01(Vector3.Dot(centre - a, edge) / Vector3.Dot(edge, edge));
                if (Vector2.Distance(a + edge * t, centre) <= radius)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// How far along the ray it crosses the segment, or null.
        /// </summary>
        public static float? RayHitsSegment(Vector2 origin, Vector2 direction, Vector2 a, Vector2 b)
        {
            Vector2 edge = b - a;
            float denominator = Cross(direction, edge);
            if (Mathf.Abs(denominator) < 1e-7f)
            {
                return null;
            }
            Vector2 toA = a - origin;
            float along = Cross(toA, edge) / denominator;
            float onEdge = Cross(toA, direction) / denominator;
            return along >= 0f && onEdge >= 0f && onEdge <= 1f ? along : (float?)null;
        }

        public static bool Overlap(Vector2[] first, Vector2[] second)
        {
            if (first.Any(p => Contains(second, p)) || second.Any(p => Contains(first, p)))
            {
                return true;
            }
            for (int i = 0; i < first.Length; i++)
            {
                Vector2 a = first[i];
                Vector2 b = first[(i + 1) % first.Length];
                float? along = RayHitsSegmentAny(a, b - a, second);
                if (along.HasValue && along.Value <= 1f)
                {
                    return true;
                }
            }
            return false;
        }

        private static float? RayHitsSegmentAny(Vector2 origin, Vector2 direction, Vector2[] polygon)
        {
            float? nearest = null;
            for (int i = 0; i < polygon.Length; i++)
            {
                float? along = RayHitsSegment(origin, direction, polygon[i], polygon[(i + 1) % polygon.Length]);
                if (along.HasValue && (nearest == null || along.Value < nearest.Value))
                {
                    nearest = along;
                }
            }
            return nearest;
        }

        private static float Cross(Vector2 a, Vector2 b)
        {
            return a.x * b.y - a.y * b.x;
        }
    }
}

// Stand-in for the Unity engine: 2D physics. Bodies move by their velocity each fixed step; circle
// and axis-aligned box colliders report overlaps as trigger and collision messages. Nothing is
// pushed apart.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum RigidbodyConstraints2D
    {
        FreezeRotation = 4
    }

    public enum CollisionDetectionMode2D
    {
        Continuous = 1
    }

    public sealed class Rigidbody2D : Component
    {
        public Vector2 linearVelocity;
        public float angularVelocity;
        public float gravityScale = 1f;
        public RigidbodyConstraints2D constraints;
        public CollisionDetectionMode2D collisionDetectionMode;

        public Vector2 position
        {
            get => transform.position;
            set => transform.position = new Vector3(value.x, value.y, transform.position.z);
        }

        public float rotation
        {
            get => transform.eulerAngles.z;
            set => transform.rotation = Quaternion.Euler(0f, 0f, value);
        }
    }

    public abstract class Collider2D : Behaviour
    {
        public bool isTrigger;

        public Rigidbody2D attachedRigidbody => GetComponentInParent<Rigidbody2D>(true);
        public abstract Bounds bounds { get; }

        internal Vector2 Center => transform.position;

        public abstract Vector2 ClosestPoint(Vector2 position);

        internal bool Overlaps(Collider2D other)
        {
            if (this is CircleCollider2D circle)
            {
                return (other.ClosestPoint(Center) - Center).sqrMagnitude <= circle.WorldRadius * circle.WorldRadius;
            }

            if (other is CircleCollider2D)
            {
                return other.Overlaps(this);
            }

            Vector2 distance = other.Center - Center;
            Vector3 reach = bounds.extents + other.bounds.extents;
            return Mathf.Abs(distance.x) <= reach.x && Mathf.Abs(distance.y) <= reach.y;
        }
    }

    public sealed class CircleCollider2D : Collider2D
    {
        public float radius = 0.5f;

        public override Bounds bounds => new Bounds(Center, new Vector3(WorldRadius * 2f, WorldRadius * 2f, 0f));

        internal float WorldRadius
        {
            get
            {
                Vector3 scale = transform.lossyScale;
                return radius * Mathf.Max(Mathf.Abs(scale.x), Mathf.Abs(scale.y));
            }
        }

        public override Vector2 ClosestPoint(Vector2 position)
        {
            Vector2 fromCenter = position - Center;
            return fromCenter.sqrMagnitude <= WorldRadius * WorldRadius ? position : Center + fromCenter.normalized * WorldRadius;
        }
    }

    /// <summary>
    /// Axis-aligned: the box follows the transform's position and scale, not its rotation.
    /// </summary>
    public sealed class BoxCollider2D : Collider2D
    {
        public Vector2 size = Vector2.one;

        public override Bounds bounds
        {
            get
            {
                Vector3 scale = transform.lossyScale;
                return new Bounds(Center, new Vector3(Mathf.Abs(size.x * scale.x), Mathf.Abs(size.y * scale.y), 0f));
            }
        }

        public override Vector2 ClosestPoint(Vector2 position)
        {
            Bounds box = bounds;
            return new Vector2(Mathf.Clamp(position.x, box.min.x, box.max.x), Mathf.Clamp(position.y, box.min.y, box.max.y));
        }
    }

    public struct ContactPoint2D
    {
        public Vector2 point { get; internal set; }
    }

    public sealed class Collision2D
    {
        private readonly ContactPoint2D contact;

        internal Collision2D(Collider2D other, Vector2 point)
        {
            collider = other;
            contact = new ContactPoint2D { point = point };
        }

        public Collider2D collider { get; }
        /// <summary>
        /// A collision always reports one contact here, unlike Unity, where a collision can report
        /// several contact points.
        /// </summary>
        public int contactCount => 1;

        public ContactPoint2D GetContact(int index) => contact;
    }

    public static class Physics2D
    {
        private static readonly HashSet<(Collider2D, Collider2D)> IgnoredPairs = new HashSet<(Collider2D, Collider2D)>();
        private static HashSet<(Collider2D, Collider2D)> touchingPairs = new HashSet<(Collider2D, Collider2D)>();

        /// <summary>
        /// The ignore argument is not read, so passing false still adds the pair to the ignored
        /// set, unlike Unity, where false lets the two colliders touch again.
        /// </summary>
        public static void IgnoreCollision(Collider2D collider1, Collider2D collider2, bool ignore = true)
        {
            IgnoredPairs.Add(Pair(collider1, collider2));
        }

        public static int OverlapCircleNonAlloc(Vector2 point, float radius, Collider2D[] results)
        {
            int count = 0;
            foreach (Collider2D collider in ActiveColliders())
            {
                if (count < results.Length && (collider.ClosestPoint(point) - point).sqrMagnitude <= radius * radius)
                {
                    results[count++] = collider;
                }
            }

            return count;
        }

        /// <summary>
        /// Moves the bodies, then reports each overlapping pair that has a body on at least one
        /// side: trigger enter or stay when either is a trigger, collision enter when neither is.
        /// </summary>
        internal static void Step(float deltaTime)
        {
            foreach (Rigidbody2D body in EngineHost.LiveObjects.OfType<Rigidbody2D>())
            {
                if (body.gameObject.activeInHierarchy)
                {
                    // Only linear velocity moves a body here; gravityScale, angularVelocity and
                    // constraints are not applied, unlike Unity, which adds gravity scaled by
                    // gravityScale each fixed step and turns bodies by their angular velocity.
                    body.position += body.linearVelocity * deltaTime;
                }
            }

            IgnoredPairs.RemoveWhere(pair => pair.Item1 == null || pair.Item2 == null);
            Collider2D[] colliders = ActiveColliders();
            HashSet<(Collider2D, Collider2D)> touchingNow = new HashSet<(Collider2D, Collider2D)>();
            for (int i = 0; i < colliders.Length; i++)
            {
                for (int j = i + 1; j < colliders.Length; j++)
                {
                    Collider2D first = colliders[i];
                    Collider2D second = colliders[j];
                    Rigidbody2D firstBody = first.attachedRigidbody;
                    Rigidbody2D secondBody = second.attachedRigidbody;
                    (Collider2D, Collider2D) pair = Pair(first, second);
                    if ((firstBody == null && secondBody == null) || firstBody == secondBody
                        || IgnoredPairs.Contains(pair) || !first.Overlaps(second))
                    {
                        continue;
                    }

                    touchingNow.Add(pair);
                    bool began = !touchingPairs.Contains(pair);
                    if (first.isTrigger || second.isTrigger)
                    {
                        string message = began ? "OnTriggerEnter2D" : "OnTriggerStay2D";
                        EngineHost.SendToObject(first.gameObject, message, second);
                        EngineHost.SendToObject(second.gameObject, message, first);
                    }
                    else if (began)
                    {
                        EngineHost.SendToObject(first.gameObject, "OnCollisionEnter2D", new Collision2D(second, second.ClosestPoint(first.Center)));
                        EngineHost.SendToObject(second.gameObject, "OnCollisionEnter2D", new Collision2D(first, first.ClosestPoint(second.Center)));
                    }
                }
            }

            // Pairs that stop touching are simply dropped, so no OnTriggerExit2D or
            // OnCollisionExit2D is sent, and a collision gets no OnCollisionStay2D, unlike Unity,
            // which sends all of these.
            touchingPairs = touchingNow;
        }

        internal static void Reset()
        {
            IgnoredPairs.Clear();
            touchingPairs.Clear();
        }

        private static Collider2D[] ActiveColliders()
        {
            return EngineHost.LiveObjects.OfType<Collider2D>().Where(collider => collider.isActiveAndEnabled).ToArray();
        }

        private static (Collider2D, Collider2D) Pair(Collider2D a, Collider2D b)
        {
            return a.GetInstanceID() < b.GetInstanceID() ? (a, b) : (b, a);
        }
    }
}

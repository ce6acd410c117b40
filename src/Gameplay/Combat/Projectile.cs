/*
 * A 2D bullet that flies in a straight line at constant speed, damages what it hits and then
 * destroys itself. A spawner calls Initialize with a ProjectileSpawnData; until then Update,
 * FixedUpdate and impact handling do nothing. Trigger and collision contacts both go through
 * HandleImpact, which skips the owner, damages the nearest IDamageable on the hit object or its
 * parents, and either keeps flying when the Pierce flag is set or calls DestroyProjectile. Running
 * out of lifetime also ends in DestroyProjectile, which acts at most once per initialization.
 */
using System.Collections.Generic;
using EvsaRia.Core.Data;
using UnityEngine;

namespace EvsaRia.Gameplay.Combat
{
    [DisallowMultipleComponent]
    [RequireComponent(typeof(Collider2D))]
    [RequireComponent(typeof(Rigidbody2D))]
    public sealed class Projectile : MonoBehaviour
    {
        [Header("References")]
        [SerializeField] private Rigidbody2D body;
        [SerializeField] private Collider2D hitCollider;
        private float speed;
        private float damage;
        private float lifetimeRemaining;
        private GameObject ownerRoot;
        private Object instigator;
        private Object damageSource;
        private string projectileTypeId;
        private ProjectileBehaviorFlags projectileFlags;
        private bool isInitialized;
        /// <summary>
        /// Set by DestroyProjectile; because Destroy only takes effect at the end of the frame,
        /// this blocks further hits and a second destroy in the meantime.
        /// </summary>
        private bool hasImpacted;
        private Vector2 travelDirection = Vector2.right;
        /// <summary>
        /// Colliders a piercing shot has already damaged; another contact with the same collider is
        /// ignored, though a different collider on the same target can still be hit.
        /// </summary>
        private readonly HashSet<Collider2D> piercedColliders = new HashSet<Collider2D>();

        public Vector2 TravelDirection => travelDirection;
        public float Speed => speed;
        public float Damage => damage;
        public string ProjectileTypeId => projectileTypeId;
        public ProjectileBehaviorFlags ProjectileFlags => projectileFlags;

        private void Reset()
        {
            CacheReferences();
            ConfigureComponents();
        }

        private void Awake()
        {
            CacheReferences();
        }

        private void OnValidate()
        {
            CacheReferences();
            ConfigureComponents();
        }

        private void Update()
        {
            if (!isInitialized)
            {
                return;
            }

            lifetimeRemaining -= Time.deltaTime;
            if (lifetimeRemaining <= 0f)
            {
                DestroyProjectile();
            }
        }

        private void FixedUpdate()
        {
            if (!isInitialized || body == null)
            {
                return;
            }

            // Velocity is reapplied every physics step, so anything else changing the body's
            // velocity cannot bend or slow the flight.
            body.linearVelocity = travelDirection * speed;
        }

        private void OnTriggerEnter2D(Collider2D other)
        {
            bool hitDamageable = TryResolveDamageable(other, out IDamageable damageable);
            // Non-damageable trigger volumes are passed through instead of stopping the shot.
            if (other != null && other.isTrigger && !hitDamageable)
            {
                return;
            }

            // The hit point is the closest point on the other collider to the projectile's centre.
            HandleImpact(other, damageable, hitDamageable, other != null ? other.ClosestPoint(transform.position) : (Vector2)transform.position);
        }

        private void OnCollisionEnter2D(Collision2D collision)
        {
            Collider2D other = collision.collider;
            bool hitDamageable = TryResolveDamageable(other, out IDamageable damageable);
            // Solid contacts use the first contact point, or the projectile's position when none
            // is reported.
            Vector2 hitPoint = collision.contactCount > 0 ? collision.GetContact(0).point : (Vector2)transform.position;
            HandleImpact(other, damageable, hitDamageable, hitPoint);
        }

        public void Initialize(ProjectileSpawnData spawnData)
        {
            CacheReferences();

            // A zero or near-zero direction falls back to right, so the direction is always a unit
            // vector.
            travelDirection = NormalizeOrFallback(spawnData.Direction, Vector2.right);
            speed = spawnData.Speed;
            damage = spawnData.Damage;
            lifetimeRemaining = spawnData.Lifetime;
            ownerRoot = spawnData.OwnerRoot;
            instigator = spawnData.Instigator;
            // Without an explicit source the projectile itself is reported as the damage source.
            damageSource = spawnData.Source != null ? spawnData.Source : this;
            projectileTypeId = spawnData.ProjectileTypeId;
            projectileFlags = spawnData.ProjectileFlags;
            // Cleared so a repeated Initialize starts with no pierced colliders and can impact
            // again.
            piercedColliders.Clear();
            hasImpacted = false;
            isInitialized = true;

            transform.position = spawnData.Position;
            transform.rotation = Quaternion.Euler(0f, 0f, CalculateRotationDegrees(travelDirection));

            if (body != null)
            {
                // The Rigidbody2D is moved as well as the transform so the physics position
                // matches at once.
                body.position = spawnData.Position;
                body.linearVelocity = travelDirection * speed;
            }

            IgnoreOwnerColliders();
        }

        private void HandleImpact(Collider2D other, IDamageable damageable, bool hitDamageable, Vector2 hitPoint)
        {
            // Uninitialized, already destroyed, null and owner hits are dropped before any damage.
            // IsOwnerCollider compares the hit's root transform with ownerRoot, so it only matches
            // when ownerRoot is itself a scene root.
            if (!isInitialized || hasImpacted || other == null || IsOwnerCollider(other))
            {
                return;
            }

            if (CanIgnorePiercedCollider(other))
            {
                return;
            }

            if (hitDamageable)
            {
                // Without Pierce, damaging a target ends the projectile just as hitting a
                // non-damageable collider does; with Pierce the collider is remembered and flight
                // continues.
                damageable.ApplyDamage(new DamageInfo(damage, instigator, damageSource, hitPoint, travelDirection));

                if (CanPierceThroughDamageable())
                {
                    piercedColliders.Add(other);
                    return;
                }
            }

            DestroyProjectile();
        }

        private bool CanIgnorePiercedCollider(Collider2D other)
        {
            return CanPierceThroughDamageable() && piercedColliders.Contains(other);
        }

        private bool CanPierceThroughDamageable()
        {
            return (projectileFlags & ProjectileBehaviorFlags.Pierce) != 0;
        }

        private void DestroyProjectile()
        {
            if (hasImpacted)
            {
                return;
            }

            hasImpacted = true;
            // Clearing isInitialized also stops Update and FixedUpdate from driving the object
            // before it is gone.
            isInitialized = false;

            if (body != null)
            {
                body.linearVelocity = Vector2.zero;
            }

            Destroy(gameObject);
        }

        private void CacheReferences()
        {
            if (body == null)
            {
                body = GetComponent<Rigidbody2D>();
            }

            if (hitCollider == null)
            {
                hitCollider = GetComponent<Collider2D>();
            }
        }

        private void ConfigureComponents()
        {
            if (body != null)
            {
                body.gravityScale = 0f;
                // Editor-time setup: no gravity, continuous detection so fast shots do not pass
                // through thin colliders, and a trigger collider so hits arrive through
                // OnTriggerEnter2D.
                body.collisionDetectionMode = CollisionDetectionMode2D.Continuous;
                body.constraints = RigidbodyConstraints2D.FreezeRotation;
            }

            if (hitCollider != null)
            {
                hitCollider.isTrigger = true;
            }
        }

        private void IgnoreOwnerColliders()
        {
            if (ownerRoot == null || hitCollider == null)
            {
                return;
            }

            // Covers every collider under the owner, including inactive ones, so the shot does not
            // collide with its shooter on spawn.
            Collider2D[] colliders = ownerRoot.GetComponentsInChildren<Collider2D>(true);
            for (int i = 0; i < colliders.Length; i++)
            {
                Collider2D otherCollider = colliders[i];
                if (otherCollider == null || otherCollider == hitCollider)
                {
                    continue;
                }

                Physics2D.IgnoreCollision(hitCollider, otherCollider, true);
            }
        }

        private bool IsOwnerCollider(Collider2D other)
        {
            return ownerRoot != null && other.transform.root == ownerRoot.transform;
        }

        private static bool TryResolveDamageable(Component target, out IDamageable damageable)
        {
            Transform current = target != null ? target.transform : null;

            while (current != null)
            {
                // Walks from the hit object up through its parents; the first IDamageable found
                // wins, so a child's own receiver takes priority over its parent's.
                MonoBehaviour[] components = current.GetComponents<MonoBehaviour>();
                for (int i = 0; i < components.Length; i++)
                {
                    if (components[i] is IDamageable resolvedDamageable)
                    {
                        damageable = resolvedDamageable;
                        return true;
                    }
                }

                current = current.parent;
            }

            damageable = null;
            return false;
        }

        private static float CalculateRotationDegrees(Vector2 direction)
        {
            // Angle of the direction from +x, e.g. (0, 1) gives 90 degrees, used as the Z
            // rotation.
            return Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg;
        }

        private static Vector2 NormalizeOrFallback(Vector2 value, Vector2 fallback)
        {
            // 0.0001 on the squared length means vectors shorter than 0.01 count as zero.
            if (value.sqrMagnitude > 0.0001f)
            {
                return value.normalized;
            }

            if (fallback.sqrMagnitude > 0.0001f)
            {
                return fallback.normalized;
            }

            return Vector2.right;
        }
    }

    public readonly struct ProjectileSpawnData
    {
        public ProjectileSpawnData(
            Vector2 position,
            Vector2 direction,
            float speed,
            float damage,
            float lifetime,
            GameObject ownerRoot,
            Object instigator = null,
            Object source = null,
            string projectileTypeId = null,
            ProjectileBehaviorFlags projectileFlags = ProjectileBehaviorFlags.None)
        {
            Position = position;
            Direction = direction;
            // Negative speed and damage are clamped to 0, lifetime is raised to the weapon stats
            // minimum, and a blank type id becomes an empty string.
            Speed = Mathf.Max(0f, speed);
            Damage = Mathf.Max(0f, damage);
            Lifetime = Mathf.Max(ProjectileWeaponStats.MinProjectileLifetime, lifetime);
            OwnerRoot = ownerRoot;
            Instigator = instigator;
            Source = source;
            ProjectileTypeId = string.IsNullOrWhiteSpace(projectileTypeId) ? string.Empty : projectileTypeId;
            ProjectileFlags = projectileFlags;
        }

        public Vector2 Position { get; }
        public Vector2 Direction { get; }
        public float Speed { get; }
        public float Damage { get; }
        public float Lifetime { get; }
        public GameObject OwnerRoot { get; }
        public Object Instigator { get; }
        public Object Source { get; }
        public string ProjectileTypeId { get; }
        public ProjectileBehaviorFlags ProjectileFlags { get; }
    }
}

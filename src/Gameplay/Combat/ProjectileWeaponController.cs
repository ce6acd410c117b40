/*
 * Fires projectiles every Update while fire input is held, provided an aim controller and a
 * primary weapon definition exist. Each mount fires on its own cooldown: the primary mount
 * (firePoint plus weaponDefinition) and each additional mount. For each mount, the base stats
 * become a context, pass through every active cached modifier in order, and are sanitized. Then
 * one projectile per spread direction is instantiated. The modifier cache is filled only by
 * RefreshModifiers, so equipment changes need a refresh. Reconfiguring a weapon or the mounts
 * zeroes every cooldown, so the next request fires at once.
 */
using System;
using EvsaRia.Core.Data;
using EvsaRia.Gameplay.Aim;
using UnityEngine;

namespace EvsaRia.Gameplay.Combat
{
    /// <summary>
    /// Reads fire input, rotates weapon mounts, applies optional equipment modifiers, and spawns shared projectile prefabs.
    /// </summary>
    public sealed class ProjectileWeaponController : MonoBehaviour
    {
        [Header("References")]
        [SerializeField] private FireInputSource fireInput;
        [SerializeField] private TopDownAimController aimController;

        [Header("Primary Weapon")]
        [SerializeField] private Transform firePoint;
        [SerializeField] private ProjectileWeaponDefinition weaponDefinition;

        [Header("Additional Weapon Mounts")]
        [SerializeField] private ProjectileWeaponMount[] additionalWeaponMounts = Array.Empty<ProjectileWeaponMount>();

        [Header("Modifiers")]
        [SerializeField] private Transform modifierSourceRoot;

        /// <summary>
        /// Filled only by RefreshModifiers. Modifiers added later are not seen until it runs again.
        /// </summary>
        private ProjectileWeaponModifier[] weaponModifiers = Array.Empty<ProjectileWeaponModifier>();
        /// <summary>
        /// Time.time thresholds per mount. Slot 0 is the primary mount and slot i+1 is
        /// additionalWeaponMounts[i]. A value of 0 means ready.
        /// </summary>
        private float[] nextFireTimesByMount = Array.Empty<float>();

        public ProjectileWeaponDefinition WeaponDefinition => weaponDefinition;
        /// <summary>
        /// With no definition the default stats have no prefab, so HasProjectile is false and
        /// nothing fires.
        /// </summary>
        public ProjectileWeaponStats BaseStats => weaponDefinition != null ? weaponDefinition.BaseStats : default;
        public Transform ModifierSourceRoot => modifierSourceRoot != null ? modifierSourceRoot : transform;
        /// <summary>
        /// The primary mount is always counted, even when it has no definition.
        /// </summary>
        public int WeaponMountCount => 1 + additionalWeaponMounts.Length;

        private void Reset()
        {
            CacheReferences();
        }

        private void Awake()
        {
            CacheReferences();
            EnsureCooldownCapacity();
            RefreshModifiers();
        }

        private void OnValidate()
        {
            CacheReferences();
            EnsureCooldownCapacity();
            RefreshModifiers();
        }

        private void Update()
        {
            // HasFireRequest has already checked aimController, so reading its AimDirection below
            // is guarded.
            if (!HasFireRequest())
            {
                return;
            }

            FireConfiguredWeapons(Time.time, aimController.AimDirection);
        }

        /// <summary>
        /// Rebuilds the cached modifier list from equipment under the configured modifier root.
        /// </summary>
        [ContextMenu("Refresh Weapon Modifiers")]
        public void RefreshModifiers()
        {
            // Inactive children are included so the cache survives toggling. ApplyModifiers skips
            // inactive or disabled ones at fire time. The returned order is the order the
            // modifiers run in.
            weaponModifiers = ModifierSourceRoot.GetComponentsInChildren<ProjectileWeaponModifier>(true);
        }

        /// <summary>
        /// Swaps the modifier root so a runtime equipment parent or upgrade holder can be resolved.
        /// </summary>
        /// <param name="sourceRoot">Equipment root to scan, or null to use this controller's transform.</param>
        public void SetModifierSourceRoot(Transform sourceRoot)
        {
            // Null restores this controller's own transform.
            modifierSourceRoot = sourceRoot != null ? sourceRoot : transform;
            RefreshModifiers();
        }

        /// <summary>
        /// Returns true when the current time is beyond the weapon cooldown.
        /// </summary>
        /// <param name="currentTime">Current game time.</param>
        /// <param name="nextFireTime">Next allowed fire time.</param>
        /// <returns>True when firing is allowed.</returns>
        public static bool CanFire(float currentTime, float nextFireTime)
        {
            // Reaching the threshold exactly counts as ready.
            return currentTime >= nextFireTime;
        }

        /// <summary>
        /// Calculates the next fire time from a desired fire interval.
        /// </summary>
        /// <param name="currentTime">Current game time.</param>
        /// <param name="fireInterval">Delay between shots.</param>
        /// <returns>Next fire time.</returns>
        public static float CalculateNextFireTime(float currentTime, float fireInterval)
        {
            // The interval has a floor of 0.01 s. Example: time 2 with interval 0.25 gives 2.25,
            // and interval 0 gives 2.01.
            return currentTime + Mathf.Max(0.01f, fireInterval);
        }

        /// <summary>
        /// Builds projectile directions around an aim vector.
        /// </summary>
        /// <param name="aimDirection">Center aim direction.</param>
        /// <param name="projectileCount">Number of directions to create.</param>
        /// <param name="spreadAngle">Total spread angle in degrees.</param>
        /// <returns>One direction per projectile.</returns>
        public static Vector2[] BuildShotDirections(Vector2 aimDirection, int projectileCount, float spreadAngle)
        {
            int count = Mathf.Max(1, projectileCount);
            var directions = new Vector2[count];
            // A zero-length aim falls back to pointing right.
            Vector2 baseDirection = NormalizeOrFallback(aimDirection, Vector2.right);
            float totalSpread = Mathf.Max(0f, spreadAngle);

            if (count == 1)
            {
                directions[0] = baseDirection;
                return directions;
            }

            // Angles are spread evenly across the total, centred on the aim. Example: count 3 and
            // spread 30 give step 15 and angles -15, 0, 15. A count of 1 returned earlier, which
            // avoids dividing by zero.
            float step = totalSpread / (count - 1);
            float firstAngle = -totalSpread * 0.5f;

            for (int i = 0; i < count; i++)
            {
                directions[i] = Rotate(baseDirection, firstAngle + step * i);
            }

            return directions;
        }

        /// <summary>
        /// Applies a reusable weapon definition to the primary mount.
        /// </summary>
        public void ConfigureWeapon(ProjectileWeaponDefinition definition)
        {
            weaponDefinition = definition;
            // Zeroed cooldowns let the new weapon fire on the next request.
            ResetCooldowns();
        }

        /// <summary>
        /// Replaces all configured additional mounts with new mount records.
        /// </summary>
        public void ConfigureAdditionalMounts(params ProjectileWeaponMount[] weaponMounts)
        {
            // Null becomes an empty array. ResetCooldowns also resizes the cooldown array to the
            // new mount count.
            additionalWeaponMounts = weaponMounts ?? Array.Empty<ProjectileWeaponMount>();
            ResetCooldowns();
        }

        /// <summary>
        /// Builds a modified firing context for the primary mount, useful for tests and debug.
        /// </summary>
        /// <param name="origin">World-space origin before offsets are applied.</param>
        /// <param name="aimDirection">World-space aim direction.</param>
        /// <returns>The modified context before cooldown or pooling concerns.</returns>
        public ProjectileWeaponContext ResolveWeaponContext(Vector2 origin, Vector2 aimDirection)
        {
            var context = new ProjectileWeaponContext(origin, aimDirection, BaseStats);
            ApplyModifiers(ref context);
            // This second clamp catches modifier results, such as a negative damage becoming 0 or
            // FireRate being raised to 0.01.
            context.Sanitize();
            return context;
        }

        /// <summary>
        /// Builds a modified firing context for a specific configured mount.
        /// </summary>
        /// <param name="weaponMount">Mount to resolve.</param>
        /// <param name="aimDirection">World-space aim direction.</param>
        /// <returns>Modified mount context.</returns>
        public ProjectileWeaponContext ResolveWeaponContext(ProjectileWeaponMount weaponMount, Vector2 aimDirection)
        {
            // A mount without a fire point spawns from this controller's position.
            Vector2 origin = weaponMount.ResolveOrigin(transform);
            var context = new ProjectileWeaponContext(
                origin,
                aimDirection,
                weaponMount.ResolveBaseStats());
            ApplyModifiers(ref context);
            context.Sanitize();
            return context;
        }

        private bool HasFireRequest()
        {
            return fireInput != null && aimController != null && weaponDefinition != null && fireInput.IsFiring;
        }

        private ProjectileWeaponContext ResolveCurrentContext()
        {
            // Takes the same path as a real primary shot, using the current aim.
            return ResolveWeaponContext(GetPrimaryMount(), aimController.AimDirection);
        }

        private void FireConfiguredWeapons(float currentTime, Vector2 aimDirection)
        {
            // The mount array may have been replaced since the last resize, so capacity is checked
            // before indexing by mount.
            EnsureCooldownCapacity();

            TryFireMount(currentTime, 0, GetPrimaryMount(), aimDirection);
            for (int i = 0; i < additionalWeaponMounts.Length; i++)
            {
                TryFireMount(currentTime, i + 1, additionalWeaponMounts[i], aimDirection);
            }
        }

        private void TryFireMount(
            float currentTime,
            int mountIndex,
            ProjectileWeaponMount weaponMount,
            Vector2 aimDirection)
        {
            // An unconfigured or cooling-down mount is skipped and its cooldown is left untouched.
            if (!weaponMount.IsConfigured || !CanFire(currentTime, nextFireTimesByMount[mountIndex]))
            {
                return;
            }

            ProjectileWeaponContext weaponContext = ResolveWeaponContext(weaponMount, aimDirection);
            // Without a prefab, no shot is fired and no cooldown is used up.
            if (!weaponContext.HasProjectile)
            {
                return;
            }

            Fire(weaponContext);
            // The cooldown comes from the modified stats. Example: FireRate 4 gives an interval of
            // 0.25 s.
            nextFireTimesByMount[mountIndex] = CalculateNextFireTime(currentTime, weaponContext.Stats.FireInterval);
        }

        private void Fire(ProjectileWeaponContext context)
        {
            ProjectileWeaponStats stats = context.Stats;
            Projectile projectilePrefab = stats.ResolvedProjectilePrefab;
            if (projectilePrefab == null)
            {
                return;
            }

            Vector2[] shotDirections = BuildShotDirections(context.AimDirection, stats.ProjectileCount, stats.SpreadAngle);
            // Projectiles are attributed to the root object of this hierarchy.
            GameObject owner = transform.root != null ? transform.root.gameObject : gameObject;

            for (int i = 0; i < shotDirections.Length; i++)
            {
                // Every projectile spawns at the same origin with identity rotation. Its direction
                // comes only through the spawn data.
                Projectile projectile = Instantiate(projectilePrefab, context.Origin, Quaternion.identity);
                var spawnData = new ProjectileSpawnData(
                    context.Origin,
                    shotDirections[i],
                    stats.ProjectileSpeed,
                    stats.Damage,
                    stats.ProjectileLifetime,
                    owner,
                    owner,
                    this,
                    stats.ProjectileTypeId,
                    stats.ResolvedProjectileFlags);
                projectile.Initialize(spawnData);
            }
        }

        private void CacheReferences()
        {
            if (fireInput == null)
            {
                // Checks this object first, then its parents.
                fireInput = GetComponent<FireInputSource>();
                if (fireInput == null)
                {
                    fireInput = GetComponentInParent<FireInputSource>();
                }
            }

            if (aimController == null)
            {
                aimController = GetComponent<TopDownAimController>();
                if (aimController == null)
                {
                    aimController = GetComponentInParent<TopDownAimController>();
                }
            }

            if (firePoint == null)
            {
                firePoint = transform;
            }

            if (modifierSourceRoot == null)
            {
                modifierSourceRoot = transform;
            }
        }

        private ProjectileWeaponMount GetPrimaryMount()
        {
            // A fresh struct is built on each call, so changes to firePoint or weaponDefinition
            // apply at once.
            return new ProjectileWeaponMount(firePoint != null ? firePoint : transform, weaponDefinition);
        }

        private void EnsureCooldownCapacity()
        {
            int desiredCount = Mathf.Max(1, WeaponMountCount);
            if (nextFireTimesByMount.Length == desiredCount)
            {
                return;
            }

            // Array.Resize keeps existing times. New slots start at 0, so newly added mounts are
            // ready immediately.
            Array.Resize(ref nextFireTimesByMount, desiredCount);
        }

        private void ResetCooldowns()
        {
            EnsureCooldownCapacity();
            Array.Clear(nextFireTimesByMount, 0, nextFireTimesByMount.Length);
        }

        private void ApplyModifiers(ref ProjectileWeaponContext context)
        {
            for (int i = 0; i < weaponModifiers.Length; i++)
            {
                ProjectileWeaponModifier modifier = weaponModifiers[i];
                // Cached modifiers on inactive objects or disabled components are skipped here.
                if (modifier == null || !modifier.isActiveAndEnabled)
                {
                    continue;
                }

                // The context is passed by ref, so each modifier sees the changes made by earlier
                // ones.
                modifier.Modify(ref context);
            }
        }

        private static Vector2 Rotate(Vector2 direction, float degrees)
        {
            // Standard 2D rotation: positive degrees turn counterclockwise. The result is
            // renormalized.
            float radians = degrees * Mathf.Deg2Rad;
            float sine = Mathf.Sin(radians);
            float cosine = Mathf.Cos(radians);

            return new Vector2(
                direction.x * cosine - direction.y * sine,
                direction.x * sine + direction.y * cosine).normalized;
        }

        private static Vector2 NormalizeOrFallback(Vector2 value, Vector2 fallback)
        {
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
}

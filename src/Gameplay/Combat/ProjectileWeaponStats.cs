using System;
using EvsaRia.Core.Data;
using UnityEngine;

namespace EvsaRia.Gameplay.Combat
{
    /// <summary>
    /// Mutable effective weapon stats after reusable definitions and serialized inspector values are combined.
    /// </summary>
    [Serializable]
    public struct ProjectileWeaponStats
    {
        /// <summary>
        /// The floor keeps FireInterval finite. With a rate of 0.01 shots per second, the interval
        /// is at most 100 seconds.
        /// </summary>
        public const float MinFireRate = 0.01f;
        public const float MinProjectileLifetime = 0.05f;

        public float Damage;
        public float FireRate;
        public int ProjectileCount;
        public float SpreadAngle;
        public float ProjectileSpeed;
        public float ProjectileLifetime;
        public Projectile ProjectilePrefab;
        public ProjectileTypeDefinition ProjectileType;
        public ProjectileBehaviorFlags ExtraFlags;

        /// <summary>
        /// Resolves the effective projectile prefab from the row override or selected data type.
        /// </summary>
        public readonly Projectile ResolvedProjectilePrefab => ProjectilePrefab != null
            ? ProjectilePrefab
            : ProjectileType != null ? ProjectileType.ProjectilePrefab : null;

        /// <summary>
        /// Resolves the stable authored projectile type id used by runtime systems.
        /// </summary>
        public readonly string ProjectileTypeId => ProjectileType != null ? ProjectileType.TypeId : string.Empty;
        /// <summary>
        /// Equipment flags are combined with the type's flags using OR, so equipment can add flags
        /// but cannot remove ones the type sets.
        /// </summary>
        public readonly ProjectileBehaviorFlags ResolvedProjectileFlags => ExtraFlags |
            (ProjectileType != null ? ProjectileType.Flags : ProjectileBehaviorFlags.None);

        /// <summary>
        /// True when this stat block has a usable projectile prefab.
        /// </summary>
        public readonly bool HasSpawnableProjectile => ResolvedProjectilePrefab != null;

        /// <summary>
        /// Converts effective fire rate into seconds between shots.
        /// </summary>
        public readonly float FireInterval => 1f / Mathf.Max(MinFireRate, FireRate);

        /// <summary>
        /// Creates a sanitized stats struct from local values.
        /// </summary>
        /// <param name="damage">Damage per projectile.</param>
        /// <param name="fireRate">Shots per second.</param>
        /// <param name="projectileCount">Projectile count per shot.</param>
        /// <param name="spreadAngle">Total spread angle in degrees.</param>
        /// <param name="projectileSpeed">Projectile speed.</param>
        /// <param name="projectileLifetime">Projectile lifetime.</param>
        /// <param name="projectilePrefab">Projectile prefab override.</param>
        /// <param name="projectileType">Shared projectile type definition.</param>
        /// <param name="extraFlags">Equipment behavior flags.</param>
        /// <returns>Sanitized projectile weapon stats.</returns>
        public static ProjectileWeaponStats Create(
            float damage,
            float fireRate,
            int projectileCount,
            float spreadAngle,
            float projectileSpeed,
            float projectileLifetime,
            Projectile projectilePrefab,
            ProjectileTypeDefinition projectileType,
            ProjectileBehaviorFlags extraFlags)
        {
            var stats = new ProjectileWeaponStats
            {
                Damage = damage,
                FireRate = fireRate,
                ProjectileCount = projectileCount,
                SpreadAngle = spreadAngle,
                ProjectileSpeed = projectileSpeed,
                ProjectileLifetime = projectileLifetime,
                ProjectilePrefab = projectilePrefab,
                ProjectileType = projectileType,
                ExtraFlags = extraFlags
            };
            stats.Sanitize();
            return stats;
        }

        /// <summary>
        /// Sets the fire rate from a desired interval.
        /// </summary>
        /// <param name="fireInterval">Seconds between shots.</param>
        public void SetFireInterval(float fireInterval)
        {
            // SetFireInterval applies the MinFireRate floor to the interval, not the rate. For
            // example, an interval of 0.001 becomes 0.01 and gives a rate of 100, while an
            // interval of 200 gives a rate of 0.005. Sanitize later raises that to 0.01.
            FireRate = 1f / Mathf.Max(MinFireRate, fireInterval);
        }

        /// <summary>
        /// Clamps stats to safe runtime ranges so upgrades cannot create invalid firing values.
        /// </summary>
        public void Sanitize()
        {
            Damage = Mathf.Max(0f, Damage);
            FireRate = Mathf.Max(MinFireRate, FireRate);
            // At least one projectile is always fired, which matches BuildShotDirections.
            ProjectileCount = Mathf.Max(1, ProjectileCount);
            SpreadAngle = Mathf.Max(0f, SpreadAngle);
            ProjectileSpeed = Mathf.Max(0f, ProjectileSpeed);
            // The lifetime floor of 0.05 s keeps a spawned projectile alive for at least a few
            // frames.
            ProjectileLifetime = Mathf.Max(MinProjectileLifetime, ProjectileLifetime);
        }
    }
}

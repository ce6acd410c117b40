using System;
using EvsaRia.Core.Data;
using UnityEngine;

namespace EvsaRia.Gameplay.Combat
{
    /// <summary>
    /// Serialized weapon mount with its own offset transform and reusable projectile definition.
    /// </summary>
    [Serializable]
    public struct ProjectileWeaponMount
    {
        /// <summary>
        /// A null fire point is allowed. ResolveOrigin substitutes the controller's transform in
        /// that case.
        /// </summary>
        [SerializeField] private Transform firePoint;
        [SerializeField] private ProjectileWeaponDefinition weaponDefinition;

        /// <summary>
        /// Creates a configured mount from a transform and data definition.
        /// </summary>
        /// <param name="firePoint">Optional spawn transform; null falls back to the controller transform.</param>
        /// <param name="weaponDefinition">Reusable projectile weapon definition.</param>
        public ProjectileWeaponMount(Transform firePoint, ProjectileWeaponDefinition weaponDefinition)
        {
            this.firePoint = firePoint;
            this.weaponDefinition = weaponDefinition;
        }

        public Transform FirePoint => firePoint;
        public ProjectileWeaponDefinition WeaponDefinition => weaponDefinition;
        /// <summary>
        /// A mount counts as configured only when it has a definition. The fire point is optional.
        /// </summary>
        public bool IsConfigured => weaponDefinition != null;

        /// <summary>
        /// Resolves this mount's world-space spawn origin.
        /// </summary>
        /// <param name="fallbackOrigin">Controller transform used when no fire point is assigned.</param>
        /// <returns>World-space origin for projectile spawning.</returns>
        public Vector2 ResolveOrigin(Transform fallbackOrigin)
        {
            Transform origin = firePoint != null ? firePoint : fallbackOrigin;
            // If both transforms are missing, the mount fires from the world origin.
            return origin != null ? (Vector2)origin.position : Vector2.zero;
        }

        /// <summary>
        /// Resolves this mount's serialized base weapon stats.
        /// </summary>
        public ProjectileWeaponStats ResolveBaseStats()
        {
            // With no definition, this returns default stats: zero values and no prefab. Sanitize
            // then clamps these, and HasProjectile stays false.
            return weaponDefinition != null ? weaponDefinition.BaseStats : default;
        }
    }
}

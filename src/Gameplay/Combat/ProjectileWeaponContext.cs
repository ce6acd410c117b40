using UnityEngine;

namespace EvsaRia.Gameplay.Combat
{
    /// <summary>
    /// Mutable per-shot context passed through all weapon modifiers before projectile spawning.
    /// </summary>
    public struct ProjectileWeaponContext
    {
        public Vector2 Origin;
        public Vector2 AimDirection;
        public ProjectileWeaponStats Stats;

        /// <summary>
        /// Creates a sanitized firing context before modifiers alter stats.
        /// </summary>
        /// <param name="origin">World-space origin.</param>
        /// <param name="aimDirection">World-space aim direction.</param>
        /// <param name="stats">Initial effective weapon stats.</param>
        public ProjectileWeaponContext(Vector2 origin, Vector2 aimDirection, ProjectileWeaponStats stats)
        {
            Origin = origin;
            AimDirection = NormalizeOrFallback(aimDirection, Vector2.right);
            Stats = stats;
            // Base stats are clamped before the modifiers see them, so modifiers always start from
            // valid ranges.
            Stats.Sanitize();
        }

        /// <summary>
        /// True when this shot can spawn at least one configured projectile.
        /// </summary>
        public readonly bool HasProjectile => Stats.HasSpawnableProjectile;

        /// <summary>
        /// Keeps origin and direction usable after modifier stages have run.
        /// </summary>
        public void Sanitize()
        {
            // A modifier may zero the direction, so it is re-normalized with the same fallback to
            // +X.
            AimDirection = NormalizeOrFallback(AimDirection, Vector2.right);
            Stats.Sanitize();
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

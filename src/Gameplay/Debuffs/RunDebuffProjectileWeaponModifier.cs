/*
 * A weapon modifier that applies the DebuffController's weapon debuffs to each shot context: fire
 * rate is multiplied, spread angle gets an additive bonus and the aim direction is rotated by a
 * fixed offset.
 */
using EvsaRia.Core.Data;
using EvsaRia.Core.Flow;
using EvsaRia.Core.Managers;
using EvsaRia.Core.Runtime;
using EvsaRia.Gameplay.Combat;
using EvsaRia.Gameplay.Movement;
using UnityEngine;
using UnityEngine.Events;
using EvsaRia.Gameplay.Aim;

namespace EvsaRia.Gameplay.Debuffs
{
    [DisallowMultipleComponent]
    public sealed class RunDebuffProjectileWeaponModifier : ProjectileWeaponModifier
    {
        [SerializeField]
        private DebuffController debuffController;

        private void Awake()
        {
            CacheReferences();
        }

        private void OnValidate()
        {
            CacheReferences();
        }

        public override void Modify(ref ProjectileWeaponContext context)
        {
            // A missing controller leaves the context untouched.
            if (debuffController == null)
            {
                CacheReferences();

                if (debuffController == null)
                {
                    return;
                }
            }

            WeaponDebuffState weaponState = debuffController.GetWeaponState();
            ProjectileWeaponStats stats = context.Stats;
            // With a multiplier of 0.5 a fire rate of 4 becomes 2; spread adds, so 5 degrees plus
            // 10 gives 15.
            stats.FireRate *= weaponState.FireRateMultiplier;
            stats.SpreadAngle += weaponState.SpreadAngleAdd;
            context.AimDirection = Rotate(context.AimDirection, weaponState.AimOffsetDegrees);
            context.Stats = stats;
        }

        private void CacheReferences()
        {
            if (debuffController == null)
            {
                debuffController = GetComponent<DebuffController>();
            }
        }

        private static Vector2 Rotate(Vector2 direction, float degrees)
        {
            // A near-zero direction becomes +x and a zero offset only normalizes, so the result is
            // always a unit vector.
            if (direction.sqrMagnitude <= 0.0001f || Mathf.Approximately(degrees, 0f))
            {
                return direction.sqrMagnitude > 0.0001f ? direction.normalized : Vector2.right;
            }

            float angleRadians = degrees * Mathf.Deg2Rad;
            float sin = Mathf.Sin(angleRadians);
            float cos = Mathf.Cos(angleRadians);

            // Standard 2D rotation, counter-clockwise for positive degrees: (1, 0) rotated by 90
            // gives (0, 1).
            return new Vector2(
                direction.x * cos - direction.y * sin,
                direction.x * sin + direction.y * cos).normalized;
        }
    }
}

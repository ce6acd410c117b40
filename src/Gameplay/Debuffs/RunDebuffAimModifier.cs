/*
 * Rotates the raw aim direction by the debuff angle offset and, when responsiveness is below 1,
 * eases the output toward that rotated direction over several frames instead of snapping. The
 * smoothed direction is kept between calls and marked unset on enable, so the first call after
 * enabling snaps to the target. Every direction is normalized, with fallbacks for near-zero
 * vectors.
 */
using EvsaRia.Gameplay.Aim;
using UnityEngine;

namespace EvsaRia.Gameplay.Debuffs
{
    [DisallowMultipleComponent]
    public sealed class RunDebuffAimModifier : AimModifier
    {
        [SerializeField] private DebuffController debuffController;
        [SerializeField] private Vector2 smoothedAimDirection = Vector2.right;
        private bool hasSmoothedAimDirection;

        private void Awake()
        {
            CacheReferences();
        }

        private void OnEnable()
        {
            hasSmoothedAimDirection = false;
        }

        private void OnValidate()
        {
            CacheReferences();
        }

        public override void Modify(ref AimModifierContext context)
        {
            if (debuffController == null)
            {
                CacheReferences();
                if (debuffController == null)
                {
                    return;
                }
            }

            var aimState = debuffController.GetAimState();
            var offsetAim = Rotate(context.RawAimDirection, aimState.AngleOffsetDegrees);

            if (!hasSmoothedAimDirection)
            {
                smoothedAimDirection = offsetAim;
                hasSmoothedAimDirection = true;
            }

            // At 1 or above, aim snaps and the smoothed value is kept in step, so a later drop
            // below 1 eases from the current aim.
            if (aimState.ResponsivenessMultiplier >= 1f)
            {
                smoothedAimDirection = offsetAim;
                context.AimDirection = offsetAim;
                return;
            }

            // The blend for each frame is responsiveness times delta times 12, capped at 1:
            // responsiveness 0.5 at 1/60 s gives 0.1, so aim closes a tenth of the gap per frame.
            var blend = Mathf.Clamp01(aimState.ResponsivenessMultiplier * context.DeltaTime * 12f);
            smoothedAimDirection = Vector2.Lerp(smoothedAimDirection, offsetAim, blend);
            context.AimDirection = NormalizeOrFallback(smoothedAimDirection, offsetAim);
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
            // Near-zero input or a zero angle skips rotation and only normalizes, falling back to
            // right.
            if (direction.sqrMagnitude <= 0.0001f || Mathf.Approximately(degrees, 0f))
            {
                return NormalizeOrFallback(direction, Vector2.right);
            }

            var radians = degrees * Mathf.Deg2Rad;
            var sin = Mathf.Sin(radians);
            var cos = Mathf.Cos(radians);
            return NormalizeOrFallback(
                new Vector2(
                    (direction.x * cos) - (direction.y * sin),
                    (direction.x * sin) + (direction.y * cos)),
                direction);
        }

        /// <summary>
        /// Tries the value, then the fallback, then Vector2.right, so the result is a unit vector
        /// in every case.
        /// </summary>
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

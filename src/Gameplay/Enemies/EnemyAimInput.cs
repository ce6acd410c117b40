/*
 * Supplies an enemy's aim point through the AimInputSource boundary. EnemyActor stores a world
 * position here, and TryGetWorldPosition hands it back while ignoring the camera. A normalized
 * default direction and a projection distance produce a point whenever the stored one sits on the
 * aim origin.
 */
using EvsaRia.Gameplay.Aim;
using UnityEngine;

namespace EvsaRia.Gameplay.Enemies
{
    [DisallowMultipleComponent]
    public sealed class EnemyAimInput : AimInputSource
    {
        [SerializeField] private Vector2 defaultAimDirection = Vector2.right;
        [SerializeField, Min(0.01f)] private float aimProjectionDistance = 1f;
        [SerializeField] private Vector2 aimWorldPosition = Vector2.right;

        public Vector2 AimWorldPosition => aimWorldPosition;

        private void Reset()
        {
            defaultAimDirection = NormalizeOrFallback(defaultAimDirection, Vector2.right);
            aimWorldPosition = (Vector2)transform.position + defaultAimDirection * aimProjectionDistance;
        }

        private void OnValidate()
        {
            defaultAimDirection = NormalizeOrFallback(defaultAimDirection, Vector2.right);
            aimProjectionDistance = Mathf.Max(0.01f, aimProjectionDistance);
        }

        public override bool TryGetWorldPosition(Camera aimCamera, Vector2 aimOrigin, out Vector2 worldPosition)
        {
            // Always reports success. If the stored point lies within 0.01 units of the origin, a
            // direction from it would be undefined, so the method substitutes origin + default
            // direction × distance. For example, origin (2,2), direction (1,0) and distance 1 give
            // (3,2).
            if ((aimWorldPosition - aimOrigin).sqrMagnitude <= 0.0001f)
            {
                worldPosition = aimOrigin + defaultAimDirection * aimProjectionDistance;
                return true;
            }

            worldPosition = aimWorldPosition;
            return true;
        }

        public void SetAimWorldPosition(Vector2 worldPosition)
        {
            aimWorldPosition = worldPosition;
        }

        public void ResetAim(Vector2 aimOrigin, Vector2 aimDirection)
        {
            // A zero-length direction keeps the previous default, so a reset can't lose the
            // facing.
            defaultAimDirection = NormalizeOrFallback(aimDirection, defaultAimDirection);
            aimWorldPosition = aimOrigin + defaultAimDirection * aimProjectionDistance;
        }

        /// <summary>
        /// Returns a unit vector, trying direction first, then fallback, then right when both are
        /// near zero.
        /// </summary>
        private static Vector2 NormalizeOrFallback(Vector2 direction, Vector2 fallback)
        {
            if (direction.sqrMagnitude > 0.0001f)
            {
                return direction.normalized;
            }

            if (fallback.sqrMagnitude > 0.0001f)
            {
                return fallback.normalized;
            }

            return Vector2.right;
        }
    }
}

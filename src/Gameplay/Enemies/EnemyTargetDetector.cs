/*
 * Chooses which PlayerTarget an enemy pursues. AcquireTarget keeps the current target while it is
 * still active, alive and within detectionRange of the enemy. Only when that fails does it run a
 * physics circle query, pick the nearest valid target and remember it. Changing the range drops
 * the remembered target, so the next call searches again.
 */
using UnityEngine;

namespace EvsaRia.Gameplay.Enemies
{
    [DisallowMultipleComponent]
    public sealed class EnemyTargetDetector : MonoBehaviour
    {
        [Header("References")]
        [SerializeField] private EnemyActor enemy;

        [Header("Detection")]
        [SerializeField, Min(0f)] private float detectionRange = 8f;

        /// <summary>
        /// Reused query buffer. The non-allocating overlap call fills at most 16 colliders, so any
        /// beyond that in one search are not considered.
        /// </summary>
        private readonly Collider2D[] detectionResults = new Collider2D[16];
        private PlayerTarget currentTarget;

        public float DetectionRange => detectionRange;
        public PlayerTarget CurrentTarget => currentTarget;

        private void Reset()
        {
            CacheReferences();
            SanitizeValues();
        }

        private void Awake()
        {
            CacheReferences();
            SanitizeValues();
        }

        private void OnValidate()
        {
            CacheReferences();
            SanitizeValues();
        }

        public void ConfigureDetection(float configuredDetectionRange)
        {
            CacheReferences();
            detectionRange = configuredDetectionRange;
            SanitizeValues();
            currentTarget = null;
        }

        public void SetTarget(PlayerTarget target)
        {
            CacheReferences();
            // A target out of range is refused, and this clears the current target.
            currentTarget = IsTargetInRange(target) ? target : null;
        }

        public PlayerTarget AcquireTarget()
        {
            CacheReferences();

            // The choice is sticky: a closer player appearing doesn't steal focus while the
            // current one stays valid.
            if (IsTargetInRange(currentTarget))
            {
                return currentTarget;
            }

            currentTarget = FindClosestTargetInRange();
            return currentTarget;
        }

        public bool IsTargetInRange(PlayerTarget target)
        {
            CacheReferences();

            if (enemy == null ||
                target == null ||
                !target.isActiveAndEnabled ||
                !target.IsAlive)
            {
                return false;
            }

            float sqrDistance = (target.Position - enemy.Position).sqrMagnitude;
            // Squared distances avoid a square root. With range 8, a target offset by (6,6) gives
            // 72 > 64 and is out of range.
            return sqrDistance <= detectionRange * detectionRange;
        }

        private PlayerTarget FindClosestTargetInRange()
        {
            // A zero range finds nothing.
            if (enemy == null || detectionRange <= 0f)
            {
                return null;
            }

            int resultCount = Physics2D.OverlapCircleNonAlloc(
                enemy.Position,
                detectionRange,
                detectionResults);
            float closestSqrDistance = float.PositiveInfinity;
            PlayerTarget closestTarget = null;

            for (int i = 0; i < resultCount; i++)
            {
                Collider2D detectedCollider = detectionResults[i];

                if (detectedCollider == null)
                {
                    continue;
                }

                // Searches upward from the collider, so a PlayerTarget on a parent with colliders
                // on its children is still found. Several colliders of one target just repeat the
                // same candidate.
                PlayerTarget candidate = detectedCollider.GetComponentInParent<PlayerTarget>();

                if (!IsTargetInRange(candidate))
                {
                    continue;
                }

                float sqrDistance = (candidate.Position - enemy.Position).sqrMagnitude;

                // Only a strictly closer candidate replaces the current one, so on a tie the first
                // collider returned wins.
                if (sqrDistance >= closestSqrDistance)
                {
                    continue;
                }

                closestSqrDistance = sqrDistance;
                closestTarget = candidate;
            }

            return closestTarget;
        }

        private void CacheReferences()
        {
            if (enemy == null)
            {
                enemy = GetComponent<EnemyActor>();
            }
        }

        private void SanitizeValues()
        {
            detectionRange = Mathf.Max(0f, detectionRange);
        }

        private void OnDrawGizmosSelected()
        {
            Gizmos.color = new Color(0.25f, 0.9f, 0.45f, 0.75f);
            Gizmos.DrawWireSphere(transform.position, detectionRange);
        }
    }
}

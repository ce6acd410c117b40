/*
 * Drives a melee chasing enemy. Each frame the base brain calls Tick, which asks the target
 * detector for a target, aims and steers straight at it through the shared EnemyActor commands,
 * keeps projectile fire off, and lets the close-range attack strike when it is in reach. With no
 * target the enemy stops and holds fire. The detector and attack are looked up on the same object
 * when they are not assigned.
 */
using UnityEngine;

namespace EvsaRia.Gameplay.Enemies
{
    [DisallowMultipleComponent]
    public sealed class ChaserEnemyBrain : EnemyBrain
    {
        [Header("References")]
        [SerializeField] private EnemyCloseRangeAttack closeRangeAttack;
        [SerializeField] private EnemyTargetDetector targetDetector;

        public float DetectionRange => targetDetector != null ? targetDetector.DetectionRange : 0f;
        public PlayerTarget CurrentTarget => targetDetector != null ? targetDetector.CurrentTarget : null;

        protected override void Reset()
        {
            base.Reset();
            CacheReferences();
        }

        protected override void Awake()
        {
            base.Awake();
            CacheReferences();
        }

        protected override void OnValidate()
        {
            base.OnValidate();
            CacheReferences();
        }

        /// <summary>
        /// Writes straight to the detector. EnemyActor.ApplyDefinition configures a detector from
        /// its definition too, so when both reach the same detector the later call decides the
        /// range.
        /// </summary>
        public void ConfigureBehavior(float configuredDetectionRange)
        {
            targetDetector?.ConfigureDetection(configuredDetectionRange);
        }

        public void SetTarget(PlayerTarget target)
        {
            targetDetector?.SetTarget(target);
        }

        /// <summary>
        /// Returns a unit vector toward the target, or zero when the target is closer than 0.01
        /// units (squared 0.0001), so the enemy doesn't jitter on top of it. For example, from
        /// (0,0) to (3,4) it gives (0.6, 0.8).
        /// </summary>
        public static Vector2 CalculateMoveVector(Vector2 currentPosition, Vector2 targetPosition)
        {
            Vector2 directionToTarget = targetPosition - currentPosition;

            if (directionToTarget.sqrMagnitude <= 0.0001f)
            {
                return Vector2.zero;
            }

            return directionToTarget.normalized;
        }

        protected override void Tick(float deltaTime)
        {
            CacheReferences();

            if (Enemy == null)
            {
                return;
            }

            PlayerTarget target = targetDetector != null
                ? targetDetector.AcquireTarget()
                : null;

            if (target == null)
            {
                Move(Vector2.zero);
                Fire(false);
                return;
            }

            Vector2 targetPosition = target.Position;
            AimAt(targetPosition);
            Move(CalculateMoveVector(Enemy.Position, targetPosition));
            // Projectile fire stays off for this brain. Damage comes only from TryAttack, which
            // checks range and cooldown itself, so calling it every frame is expected.
            Fire(false);
            closeRangeAttack?.TryAttack(target);
        }

        protected override void CacheReferences()
        {
            base.CacheReferences();

            if (closeRangeAttack == null)
            {
                closeRangeAttack = GetComponent<EnemyCloseRangeAttack>();
            }

            if (targetDetector == null)
            {
                targetDetector = GetComponent<EnemyTargetDetector>();
            }
        }
    }
}

/*
 * Keeps the enemy in place and fires at whatever its EnemyTargetDetector acquires, stopping fire
 * when nothing is found. Range and target settings are passed on to the detector. Without a
 * detector these calls do nothing and DetectionRange reads 0. The detector is looked up on this
 * object whenever it is unset.
 */
using UnityEngine;

namespace EvsaRia.Gameplay.Enemies
{
    [DisallowMultipleComponent]
    public sealed class StationaryRangedEnemyBrain : EnemyBrain
    {
        [Header("References")]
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

        public void ConfigureBehavior(float configuredDetectionRange)
        {
            targetDetector?.ConfigureDetection(configuredDetectionRange);
        }

        public void SetTarget(PlayerTarget target)
        {
            targetDetector?.SetTarget(target);
        }

        protected override void Tick(float deltaTime)
        {
            // Looked up again each tick, so a detector added at runtime is picked up without
            // re-initialising.
            CacheReferences();

            var detectedTarget = targetDetector != null ? targetDetector.AcquireTarget() : null;

            // Movement is zeroed on every tick, whether or not a target is found, so this enemy
            // never moves itself.
            Move(Vector2.zero);

            if (Enemy == null || detectedTarget == null)
            {
                Fire(false);
                return;
            }

            AimAt(detectedTarget.Position);
            Fire(true);
        }

        protected override void CacheReferences()
        {
            base.CacheReferences();

            if (targetDetector == null)
            {
                targetDetector = GetComponent<EnemyTargetDetector>();
            }
        }
    }
}

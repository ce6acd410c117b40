/*
 * Scales a Health component's maximum by the debuff snapshot's multiplier and deals periodic self
 * damage. On Awake it takes the baseline maximum from Health. Then, on each snapshot change or
 * direct refresh from the controller, it sets the maximum to baseline times multiplier without
 * resetting current health. Update builds up elapsed time and applies SelfDamageAmount once per
 * SelfDamageInterval while both are positive. Unassigned references are looked up on this object
 * and, for Health, also in its children.
 */
using EvsaRia.Gameplay.Combat;
using UnityEngine;

namespace EvsaRia.Gameplay.Debuffs
{
    [DisallowMultipleComponent]
    public sealed class DebuffHealthRuntime : MonoBehaviour
    {
        [SerializeField] private DebuffController debuffController;
        [SerializeField] private Health health;
        /// <summary>
        /// The serialized default is overwritten by Health.MaxHealth in Awake when a Health is
        /// found.
        /// </summary>
        [SerializeField, Min(0f)] private float baselineMaxHealth = 10f;

        private float selfDamageTimer;
        /// <summary>
        /// Last multiplier applied; CaptureBaselineHealth divides it out to recover the unscaled
        /// maximum.
        /// </summary>
        private float appliedMaxHealthMultiplier = 1f;

        private void Awake()
        {
            CacheReferences();
            if (health != null)
            {
                baselineMaxHealth = health.MaxHealth;
            }
        }

        private void OnEnable()
        {
            CacheReferences();
            if (debuffController != null)
            {
                debuffController.SnapshotChanged -= HandleSnapshotChanged;
                debuffController.SnapshotChanged += HandleSnapshotChanged;
                // Applies the current snapshot at once instead of waiting for the next change.
                HandleSnapshotChanged(debuffController.Snapshot);
            }
        }

        private void OnDisable()
        {
            if (debuffController != null)
            {
                debuffController.SnapshotChanged -= HandleSnapshotChanged;
            }
        }

        private void OnValidate()
        {
            CacheReferences();
            baselineMaxHealth = Mathf.Max(0f, baselineMaxHealth);
        }

        private void Update()
        {
            if (health == null || debuffController == null)
            {
                CacheReferences();
            }

            if (health == null || health.IsDead || debuffController == null)
            {
                return;
            }

            var healthState = debuffController.GetHealthState();
            // With either value at zero or below, self damage is off and the timer resets, so a
            // later enable starts with a full interval.
            if (healthState.SelfDamageAmount <= 0f || healthState.SelfDamageInterval <= 0f)
            {
                selfDamageTimer = 0f;
                return;
            }

            selfDamageTimer += Time.deltaTime;
            // Loops so that a long frame can deal several hits: with an interval of 0.5 and 1.2
            // accumulated, two hits land and 0.2 carries over. It stops as soon as Health reports
            // death.
            while (selfDamageTimer >= healthState.SelfDamageInterval)
            {
                selfDamageTimer -= healthState.SelfDamageInterval;
                health.ApplyDamage(new DamageInfo(healthState.SelfDamageAmount, this, debuffController));
                if (health.IsDead)
                {
                    selfDamageTimer = 0f;
                    break;
                }
            }
        }

        [ContextMenu("Capture Baseline Health")]
        public void CaptureBaselineHealth()
        {
            CacheReferences();
            if (health != null)
            {
                // The multiplier this component already applied is divided out, so it is not
                // applied twice; a maximum scaled to zero keeps the old baseline.
                baselineMaxHealth = appliedMaxHealthMultiplier > 0f ? health.MaxHealth / appliedMaxHealthMultiplier : baselineMaxHealth;
                RefreshFromController();
            }
        }

        public void RefreshFromController()
        {
            CacheReferences();
            ApplyHealthState(debuffController != null
                ? debuffController.GetHealthState()
                : new HealthDebuffState(1f, 0f, 0f));
        }

        private void HandleSnapshotChanged(DebuffSnapshot snapshot)
        {
            ApplyHealthState(snapshot.Health);
        }

        private void ApplyHealthState(HealthDebuffState healthState)
        {
            if (health == null)
            {
                return;
            }

            // Example: baseline 10 and multiplier 0.5 give a maximum of 5; current health is not
            // refilled.
            var targetMaxHealth = baselineMaxHealth * healthState.MaxHealthMultiplier;
            health.ConfigureHealth(targetMaxHealth, resetCurrentHealth: false);
            appliedMaxHealthMultiplier = healthState.MaxHealthMultiplier;
        }

        private void CacheReferences()
        {
            if (debuffController == null)
            {
                debuffController = GetComponent<DebuffController>();
            }

            if (health == null)
            {
                health = GetComponent<Health>();
                if (health == null)
                {
                    health = GetComponentInChildren<Health>(true);
                }
            }
        }
    }
}

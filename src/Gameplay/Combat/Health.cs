/*
 * Tracks a float health pool kept within [0, MaxHealth] and a dead flag derived from it, with
 * damage, healing, reset and configure operations. Each successful change builds a
 * HealthChangeInfo and raises the C# HealthChanged event first, then Damaged or Healed, then the
 * matching Inspector UnityEvent, with Died and onDeath last for a killing hit. Once dead, damage
 * and healing are refused until ResetToFullHealth or ConfigureHealth sets health above zero.
 * ConfigureHealth changes values without raising any events.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using EvsaRia.Gameplay.Combat;

namespace EvsaRia.Gameplay.Combat
{
    [DisallowMultipleComponent]
    public sealed class Health : MonoBehaviour, IHealth, IDamageable
    {
        [Header("Health")]
        [SerializeField, Min(0f)] private float maxHealth = 10f;
        [SerializeField, Min(0f)] private float currentHealth = 10f;

        [Header("Callbacks")]
        [SerializeField] private UnityEvent onDamaged = new UnityEvent();
        [SerializeField] private UnityEvent onHealed = new UnityEvent();
        [SerializeField] private UnityEvent onDeath = new UnityEvent();

        /// <summary>
        /// Guards against reporting death twice: ApplyDamage returns early while it is set, so Died
        /// fires once per death.
        /// </summary>
        private bool isDead;

        public event Action<HealthChangeInfo> HealthChanged;
        public event Action<DamageEventData> Damaged;
        public event Action<HealthChangeInfo> Healed;
        public event Action<DamageEventData> Died;

        public float CurrentHealth => currentHealth;
        public float MaxHealth => maxHealth;
        public float NormalizedHealth => maxHealth > 0f ? currentHealth / maxHealth : 0f;
        public bool IsDead => isDead;
        public bool IsAlive => !isDead;

        private void Reset()
        {
            // Editor reset starts the component full, and dead only if maxHealth is 0.
            currentHealth = maxHealth;
            isDead = currentHealth <= 0f;
        }

        private void Awake()
        {
            SanitizeState();
        }

        private void OnValidate()
        {
            SanitizeState();
        }

        public float ApplyDamage(float amount)
        {
            return ApplyDamage(new DamageInfo(amount));
        }

        public float ApplyDamage(DamageInfo damageInfo)
        {
            if (isDead)
            {
                return 0f;
            }

            float requestedDamage = Mathf.Max(0f, damageInfo.Amount);
            if (requestedDamage <= 0f || currentHealth <= 0f)
            {
                return 0f;
            }

            float previousHealth = currentHealth;
            // Clamped at zero so overkill only counts the health that was left: 3 health hit for 5
            // leaves 0 and returns 3.
            currentHealth = Mathf.Max(0f, currentHealth - requestedDamage);

            float appliedDamage = previousHealth - currentHealth;
            if (appliedDamage <= 0f)
            {
                return 0f;
            }

            // Set before any event fires so listeners already see IsDead for the killing hit.
            isDead = currentHealth <= 0f;

            HealthChangeInfo healthChangeInfo = new HealthChangeInfo(this, previousHealth, currentHealth, maxHealth);
            DamageEventData damageEventData = new DamageEventData(this, healthChangeInfo, damageInfo, appliedDamage);

            HealthChanged?.Invoke(healthChangeInfo);
            Damaged?.Invoke(damageEventData);
            onDamaged?.Invoke();

            if (isDead)
            {
                Died?.Invoke(damageEventData);
                onDeath?.Invoke();
            }

            return appliedDamage;
        }

        public float Heal(float amount)
        {
            if (isDead)
            {
                return 0f;
            }

            float requestedHeal = Mathf.Max(0f, amount);
            // Healing never exceeds MaxHealth; at full health the call returns 0 and raises
            // nothing. With 8 of 10, a heal of 5 stores 10 and returns 2.
            if (requestedHeal <= 0f || currentHealth >= maxHealth)
            {
                return 0f;
            }

            float previousHealth = currentHealth;
            currentHealth = Mathf.Min(maxHealth, currentHealth + requestedHeal);

            float appliedHeal = currentHealth - previousHealth;
            if (appliedHeal <= 0f)
            {
                return 0f;
            }

            HealthChangeInfo healthChangeInfo = new HealthChangeInfo(this, previousHealth, currentHealth, maxHealth);

            HealthChanged?.Invoke(healthChangeInfo);
            Healed?.Invoke(healthChangeInfo);
            onHealed?.Invoke();

            return appliedHeal;
        }

        public void ResetToFullHealth()
        {
            float previousHealth = currentHealth;
            currentHealth = maxHealth;
            // This is the revive path: the dead flag is cleared unless MaxHealth is 0.
            isDead = currentHealth <= 0f;

            // No events when health was already full.
            if (Mathf.Approximately(previousHealth, currentHealth))
            {
                return;
            }

            HealthChangeInfo healthChangeInfo = new HealthChangeInfo(this, previousHealth, currentHealth, maxHealth);
            HealthChanged?.Invoke(healthChangeInfo);

            // Only a rise to a living state counts as a heal; Died is never raised from here.
            if (currentHealth > previousHealth && !isDead)
            {
                Healed?.Invoke(healthChangeInfo);
                onHealed?.Invoke();
            }
        }

        public void ConfigureHealth(float configuredMaxHealth, bool resetCurrentHealth = true)
        {
            maxHealth = Mathf.Max(0f, configuredMaxHealth);
            // Without a reset, current health is clamped into the new range, e.g. 8 with a new max
            // of 5 becomes 5.
            currentHealth = resetCurrentHealth ? maxHealth : Mathf.Clamp(currentHealth, 0f, maxHealth);
            isDead = currentHealth <= 0f;
        }

        private void SanitizeState()
        {
            maxHealth = Mathf.Max(0f, maxHealth);
            // Runs on Awake and on every Inspector edit, so serialized values outside [0, max] are
            // pulled back in and the dead flag matches them.
            currentHealth = Mathf.Clamp(currentHealth, 0f, maxHealth);
            isDead = currentHealth <= 0f;
        }
    }

    public readonly struct HealthChangeInfo
    {
        public HealthChangeInfo(IHealth target, float previousHealth, float currentHealth, float maxHealth)
        {
            Target = target;
            PreviousHealth = previousHealth;
            CurrentHealth = currentHealth;
            MaxHealth = maxHealth;
        }

        public IHealth Target { get; }
        public float PreviousHealth { get; }
        public float CurrentHealth { get; }
        public float MaxHealth { get; }
        /// <summary>
        /// Positive for healing, negative for damage; NormalizedHealth below returns 0 rather than
        /// dividing when MaxHealth is 0.
        /// </summary>
        public float Delta => CurrentHealth - PreviousHealth;
        public float NormalizedHealth => MaxHealth > 0f ? CurrentHealth / MaxHealth : 0f;
    }
}

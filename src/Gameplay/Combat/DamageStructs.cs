/*
 * Immutable combat payloads: DamageInfo describes one requested hit, and DamageEventData pairs it
 * with the resulting health change and the damage that actually landed, which Health hands to its
 * Damaged and Died listeners.
 */
using UnityEngine;

namespace EvsaRia.Gameplay.Combat
{
    public readonly struct DamageEventData
    {
        public DamageEventData(IHealth target, HealthChangeInfo healthChange, DamageInfo damageInfo, float appliedDamage)
        {
            Target = target;
            HealthChange = healthChange;
            DamageInfo = damageInfo;
            AppliedDamage = appliedDamage;
        }

        public IHealth Target { get; }
        public HealthChangeInfo HealthChange { get; }
        public DamageInfo DamageInfo { get; }
        public float AppliedDamage { get; }

        /// <summary>
        /// True when the hit left the target at zero health; AppliedDamage can be below
        /// DamageInfo.Amount, e.g. 5 requested against 3 remaining gives 3.
        /// </summary>
        public bool IsFatal => HealthChange.CurrentHealth <= 0f;
    }

    public readonly struct DamageInfo
    {
        public DamageInfo(
            float amount,
            Object instigator = null,
            Object source = null,
            Vector3 hitPoint = default,
            Vector3 hitDirection = default)
        {
            // Negative amounts become 0, so a DamageInfo never describes healing.
            Amount = Mathf.Max(0f, amount);
            Instigator = instigator;
            Source = source;
            HitPoint = hitPoint;
            HitDirection = hitDirection;
        }

        public float Amount { get; }
        public Object Instigator { get; }
        public Object Source { get; }
        public Vector3 HitPoint { get; }
        public Vector3 HitDirection { get; }
    }
}

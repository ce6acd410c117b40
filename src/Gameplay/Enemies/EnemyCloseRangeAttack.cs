/*
 * Deals contact-range damage from an enemy to a PlayerTarget. TryAttack checks that both sides are
 * alive and that the target has Health, then measures the distance. If CanAttack passes, it
 * applies one DamageInfo and pushes the next allowed time forward by the cooldown. Values are
 * clamped so damage and range are never negative and the cooldown is at least 0.01 seconds.
 */
using EvsaRia.Gameplay.Combat;
using UnityEngine;

namespace EvsaRia.Gameplay.Enemies
{
    [DisallowMultipleComponent]
    public sealed class EnemyCloseRangeAttack : MonoBehaviour
    {
        [Header("References")]
        [SerializeField] private EnemyActor enemy;

        [Header("Attack")]
        [SerializeField, Min(0f)] private float damage = 1f;
        [SerializeField, Min(0f)] private float attackRange = 0.75f;
        [SerializeField, Min(0.01f)] private float attackCooldown = 0.5f;

        /// <summary>
        /// Game time in Time.time seconds before which no hit lands; 0 means the attack is ready.
        /// </summary>
        private float nextAttackTime;

        public float Damage => damage;
        public float AttackRange => attackRange;
        public float AttackCooldown => attackCooldown;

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

        private void OnEnable()
        {
            // Re-enabling makes the first attack available at once.
            nextAttackTime = 0f;
        }

        private void OnValidate()
        {
            CacheReferences();
            SanitizeValues();
        }

        public void ConfigureAttack(
            float configuredDamage,
            float configuredAttackRange,
            float configuredAttackCooldown)
        {
            damage = configuredDamage;
            attackRange = configuredAttackRange;
            attackCooldown = configuredAttackCooldown;
            SanitizeValues();
            // New settings also clear any pending cooldown.
            nextAttackTime = 0f;
        }

        public bool TryAttack(PlayerTarget target)
        {
            CacheReferences();

            if (enemy == null ||
                enemy.IsDead ||
                target == null ||
                !target.IsAlive ||
                target.Health == null)
            {
                return false;
            }

            Vector2 targetPosition = target.Position;
            Vector2 offsetToTarget = targetPosition - enemy.Position;
            float distanceToTarget = offsetToTarget.magnitude;

            // Example: range 0.75, distance 0.6, Time.time 10 and nextAttackTime 9.8 pass the
            // check. With a 0.5 cooldown, the next hit becomes possible at 10.5.
            if (!CanAttack(distanceToTarget, attackRange, Time.time, nextAttackTime))
            {
                return false;
            }

            // Damage is credited to the top object of the enemy's hierarchy, with this component
            // passed as the causing object.
            GameObject enemyRoot = enemy.transform.root != null
                ? enemy.transform.root.gameObject
                : enemy.gameObject;
            // Unit vector from enemy to target. It is zero when the two overlap, which avoids
            // dividing by a near-zero distance.
            Vector2 direction = distanceToTarget > 0.0001f
                ? offsetToTarget / distanceToTarget
                : Vector2.zero;

            target.Health.ApplyDamage(new DamageInfo(
                damage,
                enemyRoot,
                this,
                targetPosition,
                direction));
            nextAttackTime = CalculateNextAttackTime(Time.time, attackCooldown);
            return true;
        }

        public static bool CanAttack(
            float distanceToTarget,
            float configuredAttackRange,
            float currentTime,
            float nextAttackTime)
        {
            // Both tests are inclusive: a target exactly at the range edge is hit, and reaching
            // nextAttackTime exactly is enough.
            return distanceToTarget <= Mathf.Max(0f, configuredAttackRange) &&
                   currentTime >= nextAttackTime;
        }

        public static float CalculateNextAttackTime(float currentTime, float configuredAttackCooldown)
        {
            return currentTime + Mathf.Max(0.01f, configuredAttackCooldown);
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
            damage = Mathf.Max(0f, damage);
            attackRange = Mathf.Max(0f, attackRange);
            attackCooldown = Mathf.Max(0.01f, attackCooldown);
        }

        private void OnDrawGizmosSelected()
        {
            Gizmos.color = new Color(1f, 0.35f, 0.35f, 0.75f);
            Gizmos.DrawWireSphere(transform.position, Mathf.Max(0f, attackRange));
        }
    }
}

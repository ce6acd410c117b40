/*
 * Each tick moves the enemy toward the target while it is beyond desiredDistance, away from it
 * inside retreatDistance, and otherwise either circles it or holds position. The enemy always aims
 * at the target and fires only within attackRange. With no enemy or no target it stops and ceases
 * fire.
 */
using UnityEngine;
using UnityEngine.Serialization;

namespace EvsaRia.Gameplay.Enemies
{
    [DisallowMultipleComponent]
    public sealed class MaintainDistanceEnemyBrain : EnemyBrain
    {
        [Header("Behavior")]
        [SerializeField, Min(0f)] private float desiredDistance = 4f;
        [SerializeField, Min(0f)] private float retreatDistance = 2f;
        [SerializeField, Min(0f)] private float attackRange = 7f;

        [Header("Target")]
        [SerializeField] private Transform target;
        [SerializeField] private bool strafeWhenInRange;

        public void SetTarget(Transform newTarget)
        {
            target = newTarget;
        }

        protected override void Tick(float deltaTime)
        {
            if (Enemy == null || target == null)
            {
                Move(Vector2.zero);
                Fire(false);
                return;
            }

            var toTarget = (Vector2)target.position - Enemy.Position;
            var distance = toTarget.magnitude;
            // Avoids dividing by zero when the enemy sits on the target; a zero direction then
            // yields zero movement in every branch.
            var direction = distance > 0.0001f ? toTarget / distance : Vector2.zero;
            var moveDirection = Vector2.zero;

            // Approach is checked first, so retreat applies only at or inside desiredDistance.
            // With 4 and 2: at 5 it approaches, at 1.5 it retreats, and at 3 it strafes or holds.
            if (distance > desiredDistance)
            {
                moveDirection = direction;
            }
            else if (retreatDistance > 0f && distance < retreatDistance)
            {
                moveDirection = -direction;
            }
            else if (strafeWhenInRange && direction.sqrMagnitude > 0f)
            {
                // The direction rotated 90 degrees counter-clockwise, so the enemy circles the
                // target at a roughly constant distance.
                moveDirection = new Vector2(-direction.y, direction.x);
            }

            AimAt(target.position);
            Move(moveDirection);
            Fire(distance <= attackRange);
        }
    }
}

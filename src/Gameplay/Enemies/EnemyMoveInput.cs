/*
 * Stores the movement vector an EnemyActor sets and exposes it through MoveInputSource.
 */
using EvsaRia.Gameplay.Movement;
using UnityEngine;

namespace EvsaRia.Gameplay.Enemies
{
    [DisallowMultipleComponent]
    public sealed class EnemyMoveInput : MoveInputSource
    {
        [SerializeField] private Vector2 moveVector;

        public override Vector2 MoveVector => moveVector;

        public void SetMoveVector(Vector2 desiredMoveVector)
        {
            // Longer vectors are cut to length 1, while shorter ones pass unchanged for partial
            // speed. For example, (3,4) becomes (0.6, 0.8) and (0.3,0) stays.
            moveVector = desiredMoveVector.sqrMagnitude > 1f
                ? desiredMoveVector.normalized
                : desiredMoveVector;
        }

        public void Clear()
        {
            moveVector = Vector2.zero;
        }
    }
}

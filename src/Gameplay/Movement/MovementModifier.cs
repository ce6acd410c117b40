/*
 * Defines the values a movement step runs on, plus a hook for changing them.
 * TopDownMovementController builds a MovementModifierContext each physics step and passes it by
 * reference to each active modifier in turn, so every modifier sees the changes made before it.
 * The base Modify changes nothing.
 */
using UnityEngine;

namespace EvsaRia.Gameplay.Movement
{
    public struct MovementModifierContext
    {
        public Vector2 MoveInput;
        public float MoveSpeed;
        public float Acceleration;
        public float Deceleration;
        public float FixedDeltaTime;

        public MovementModifierContext(
            Vector2 moveInput,
            float moveSpeed,
            float acceleration,
            float deceleration,
            float fixedDeltaTime)
        {
            MoveInput = moveInput;
            MoveSpeed = moveSpeed;
            Acceleration = acceleration;
            Deceleration = deceleration;
            FixedDeltaTime = fixedDeltaTime;
        }
    }

    public abstract class MovementModifier : MonoBehaviour
    {
        public virtual void Modify(ref MovementModifierContext context)
        {
        }
    }
}

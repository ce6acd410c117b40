/*
 * Moves a Rigidbody2D toward the velocity its MoveInputSource asks for. Each physics step,
 * FixedUpdate packs the input and movement settings into a context and lets each active
 * MovementModifier under the source root change it. It then steps the body's velocity toward input
 * × speed by at most rate × fixed delta. The modifier list is gathered on Awake and OnValidate,
 * and again only through RefreshModifiers or SetModifierSourceRoot.
 */
using System;
using UnityEngine;

namespace EvsaRia.Gameplay.Movement
{
    /// <summary>
    /// Converts MoveInputSource intent into Rigidbody2D velocity for top-down games.
    /// Optional MovementModifier siblings can change the context before velocity is applied.
    /// </summary>
    [RequireComponent(typeof(Rigidbody2D))]
    public sealed class TopDownMovementController : MonoBehaviour
    {
        [Header("References")]
        [SerializeField] private MoveInputSource moveInput;
        [SerializeField] private Rigidbody2D body;
        [SerializeField] private Transform modifierSourceRoot;

        [Header("Movement")]
        [SerializeField, Min(0f)] private float moveSpeed = 6f;
        [SerializeField, Min(0f)] private float acceleration = 40f;
        [SerializeField, Min(0f)] private float deceleration = 50f;

        /// <summary>
        /// Starts empty rather than null, so FixedUpdate can loop before the first refresh.
        /// </summary>
        private MovementModifier[] movementModifiers = Array.Empty<MovementModifier>();

        public float MoveSpeed => moveSpeed;
        public float Acceleration => acceleration;
        public float Deceleration => deceleration;
        public Transform ModifierSourceRoot => modifierSourceRoot != null ? modifierSourceRoot : transform;

        public void ConfigureMovement(float configuredMoveSpeed, float configuredAcceleration, float configuredDeceleration)
        {
            // Negative values are clamped to zero. Zero speed makes the target velocity zero, and
            // a zero rate leaves velocity unchanged in that phase.
            moveSpeed = Mathf.Max(0f, configuredMoveSpeed);
            acceleration = Mathf.Max(0f, configuredAcceleration);
            deceleration = Mathf.Max(0f, configuredDeceleration);
        }

        private void Reset()
        {
            CacheReferences();

            if (body == null)
            {
                return;
            }

            // Top-down setup: no gravity pull and no spin from collisions.
            body.gravityScale = 0f;
            body.constraints = RigidbodyConstraints2D.FreezeRotation;
        }

        private void Awake()
        {
            CacheReferences();
            RefreshModifiers();
        }

        private void OnValidate()
        {
            CacheReferences();
            RefreshModifiers();
        }

        private void FixedUpdate()
        {
            if (body == null)
            {
                return;
            }

            Vector2 desiredInput = moveInput != null ? moveInput.MoveVector : Vector2.zero;
            var context = new MovementModifierContext(
                desiredInput,
                moveSpeed,
                acceleration,
                deceleration,
                Time.fixedDeltaTime);

            for (int i = 0; i < movementModifiers.Length; i++)
            {
                MovementModifier movementModifier = movementModifiers[i];

                // Inactive modifiers stay in the list because the search includes them, and they
                // are skipped per step. Enabling one later therefore takes effect without a
                // refresh.
                if (movementModifier == null || !movementModifier.isActiveAndEnabled)
                {
                    continue;
                }

                movementModifier.Modify(ref context);
            }

            body.linearVelocity = CalculateVelocity(body.linearVelocity, context);
        }

        [ContextMenu("Refresh Movement Modifiers")]
        public void RefreshModifiers()
        {
            // Searches the root and all its children, so modifiers on other branches under a
            // shared root also apply. Modifiers added later need another refresh.
            movementModifiers = ModifierSourceRoot.GetComponentsInChildren<MovementModifier>(includeInactive: true);
        }

        public void SetModifierSourceRoot(Transform sourceRoot)
        {
            // Null falls back to this object's own transform.
            modifierSourceRoot = sourceRoot != null ? sourceRoot : transform;
            RefreshModifiers();
        }

        public static Vector2 CalculateVelocity(Vector2 currentVelocity, MovementModifierContext context)
        {
            // Normalized again because modifiers may have scaled the input above length 1.
            Vector2 input = NormalizeMoveInput(context.MoveInput);
            float targetSpeed = Mathf.Max(0f, context.MoveSpeed);
            float accelerationRate = Mathf.Max(0f, context.Acceleration);
            float decelerationRate = Mathf.Max(0f, context.Deceleration);

            Vector2 desiredVelocity = input * targetSpeed;
            // Acceleration applies whenever any input is held, even while turning around;
            // deceleration applies only with no input. Example: from rest toward (6,0), at 40 per
            // second with a 0.02 step, velocity rises by 0.8 per step and reaches 6 on the eighth
            // step.
            float responseRate = input.sqrMagnitude > 0f ? accelerationRate : decelerationRate;

            return Vector2.MoveTowards(
                currentVelocity,
                desiredVelocity,
                responseRate * context.FixedDeltaTime);
        }

        private void CacheReferences()
        {
            if (moveInput == null)
            {
                moveInput = GetComponent<MoveInputSource>();
            }

            if (body == null)
            {
                body = GetComponent<Rigidbody2D>();
            }

            if (modifierSourceRoot == null)
            {
                modifierSourceRoot = transform;
            }
        }

        private static Vector2 NormalizeMoveInput(Vector2 input)
        {
            return input.sqrMagnitude > 1f ? input.normalized : input;
        }
    }
}

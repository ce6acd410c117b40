/*
 * A movement modifier that applies the DebuffController's current input debuffs to the move input:
 * each axis is scaled by its own multiplier, then each non-zero axis may be dropped to zero for
 * that call.
 */
using System;
using EvsaRia.Core.Data;
using EvsaRia.Core.Flow;
using EvsaRia.Core.Managers;
using EvsaRia.Core.Runtime;
using EvsaRia.Gameplay.Combat;
using EvsaRia.Gameplay.Movement;
using UnityEngine;
using UnityEngine.Events;
using EvsaRia.Gameplay.Aim;

namespace EvsaRia.Gameplay.Debuffs
{
    [DisallowMultipleComponent]
    public sealed class RunDebuffMovementModifier : MovementModifier
    {
        [SerializeField]
        private DebuffController debuffController;

        private void Awake()
        {
            CacheReferences();
        }

        private void OnValidate()
        {
            CacheReferences();
        }

        public override void Modify(ref MovementModifierContext context)
        {
            // The lazy lookup covers a controller added after Awake; with none, input passes
            // through unchanged.
            if (debuffController == null)
            {
                CacheReferences();

                if (debuffController == null)
                {
                    return;
                }
            }

            InputDebuffState inputState = debuffController.GetInputState();
            Vector2 modifiedInput = context.MoveInput;
            // Example: input (1, 0.5) with multipliers -1 and 1 becomes (-1, 0.5), so a negative
            // multiplier inverts that axis.
            modifiedInput.x *= inputState.HorizontalMultiplier;
            modifiedInput.y *= inputState.VerticalMultiplier;

            // Each axis rolls separately against InputDropChance, so one axis can be lost while
            // the other survives; axes already near zero do not roll.
            if (inputState.InputDropChance > 0f)
            {
                if (Mathf.Abs(modifiedInput.x) > 0.001f && UnityEngine.Random.value < inputState.InputDropChance)
                {
                    modifiedInput.x = 0f;
                }

                if (Mathf.Abs(modifiedInput.y) > 0.001f && UnityEngine.Random.value < inputState.InputDropChance)
                {
                    modifiedInput.y = 0f;
                }
            }

            context.MoveInput = modifiedInput;
        }

        private void CacheReferences()
        {
            if (debuffController == null)
            {
                debuffController = GetComponent<DebuffController>();
            }
        }
    }
}

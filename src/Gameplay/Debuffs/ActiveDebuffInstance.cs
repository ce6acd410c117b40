/*
 * Holds one applied stack of a debuff: its definition, the choice and source it came from, its
 * severity, the stage index after which it was applied, and a countdown. A negative remaining
 * duration marks the stack as persistent, so Tick leaves it alone and IsExpired stays false. A
 * duration of zero or more counts down on each Tick and stops at zero, at which point IsExpired
 * turns true and the owning controller removes the stack.
 */
using System;
using EvsaRia.Core.Data;
using UnityEngine;

namespace EvsaRia.Gameplay.Debuffs
{
    [Serializable]
    public sealed class ActiveDebuffInstance
    {
        /// <summary>
        /// Any negative value counts as persistent; -1 is only the sentinel that the defaults use.
        /// </summary>
        public const float PersistentDurationSeconds = -1f;

        [SerializeField] private DebuffDefinition definition;
        [SerializeField] private ShellChoiceDefinition sourceChoice;
        [SerializeField] private DebuffActivationSource activationSource;
        [SerializeField] private DebuffSeverityTier severityTier = DebuffSeverityTier.Moderate;
        [SerializeField] private int appliedAfterStageIndex = -1;
        [SerializeField] private float remainingDurationSeconds = PersistentDurationSeconds;

        public ActiveDebuffInstance(
            DebuffDefinition definition,
            DebuffActivationSource activationSource,
            ShellChoiceDefinition sourceChoice,
            int appliedAfterStageIndex,
            DebuffSeverityTier severityTier,
            float durationSeconds)
        {
            this.definition = definition;
            this.activationSource = activationSource;
            this.sourceChoice = sourceChoice;
            this.appliedAfterStageIndex = appliedAfterStageIndex;
            this.severityTier = severityTier;
            remainingDurationSeconds = durationSeconds;
        }

        public DebuffDefinition Definition => definition;
        public ShellChoiceDefinition SourceChoice => sourceChoice;
        public DebuffActivationSource ActivationSource => activationSource;
        public DebuffSeverityTier SeverityTier => severityTier;
        public int AppliedAfterStageIndex => appliedAfterStageIndex;
        public float RemainingDurationSeconds => remainingDurationSeconds;
        public bool IsPersistent => remainingDurationSeconds < 0f;
        /// <summary>
        /// A duration of exactly 0 passed to the constructor is already expired before the first
        /// Tick, because 0 is not below 0 and so is not persistent.
        /// </summary>
        public bool IsExpired => !IsPersistent && remainingDurationSeconds <= 0f;

        public void Tick(float deltaTime)
        {
            if (IsPersistent || deltaTime <= 0f)
            {
                return;
            }

            // Clamping at zero keeps the value from going negative, which would flip IsPersistent
            // and make an expiring stack permanent. Example: 0.5 s left and a delta of 0.8 gives
            // 0, so the stack is expired.
            remainingDurationSeconds = Mathf.Max(0f, remainingDurationSeconds - deltaTime);
        }
    }
}

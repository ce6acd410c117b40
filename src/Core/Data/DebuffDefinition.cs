using System;
using System.Collections.Generic;
using UnityEngine;

namespace EvsaRia.Core.Data
{
    public enum DebuffSeverityTier
    {
        Moderate
    }

    public enum DebuffActivationSource
    {
        Runtime,
        RunSelection
    }

    /// <summary>
    /// The stats that the debuff snapshot is folded from, in the order DebuffController reads them.
    /// </summary>
    public enum DebuffStat
    {
        MoveInputHorizontalMultiplier,
        MoveInputVerticalMultiplier,
        InputDropChance,
        AimResponsivenessMultiplier,
        AimAngleOffsetDegrees,
        FireRateMultiplier,
        SpreadAngleAdd,
        AimOffsetDegrees,
        JamChance,
        TextLagSeconds,
        UiNoiseIntensity,
        FakeInfoIntensity,
        ScreenBlockedFraction,
        GlitchIntensity,
        TimeScaleMultiplier,
        MaxHealthMultiplier,
        SelfDamageAmount,
        SelfDamageInterval
    }

    [Serializable]
    public sealed class DebuffStatModifier
    {
        [SerializeField] private DebuffStat stat;
        [SerializeField] private float magnitude;

        public DebuffStat Stat => stat;
        public float Magnitude => magnitude;
    }

    /// <summary>
    /// A glitch: each active stack folds every modifier into the snapshot.
    /// </summary>
    public sealed class DebuffDefinition : ScriptableObject
    {
        [SerializeField] private string displayName = "Glitch";
        [SerializeField] private DebuffSeverityTier severityTier = DebuffSeverityTier.Moderate;
        [SerializeField, Min(0)] private int maxStacks = 1;
        [SerializeField] private List<DebuffStatModifier> modifiers = new();

        public string DisplayName => displayName;
        public DebuffSeverityTier SeverityTier => severityTier;
        public int MaxStacks => maxStacks;
        public IReadOnlyList<DebuffStatModifier> Modifiers => modifiers;
        public bool HasEffects => modifiers.Count > 0;
    }
}

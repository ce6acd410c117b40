using System;
using System.Collections.Generic;
using UnityEngine;

namespace EvsaRia.Core.Data
{
    /// <summary>
    /// How each stat starts, stacks and is bounded: multipliers start at 1 and multiply, every
    /// other stat starts at 0 and adds.
    /// </summary>
    public static class DebuffStatCatalog
    {
        private static readonly DebuffStat[] AllStats = (DebuffStat[])Enum.GetValues(typeof(DebuffStat));

        public static IReadOnlyList<DebuffStat> Stats => AllStats;
        public static int StatCount => AllStats.Length;

        public static float GetDefaultValue(DebuffStat stat)
        {
            return IsMultiplier(stat) ? 1f : 0f;
        }

        /// <summary>
        /// No clamping here; the controller clamps once after every stack is folded in.
        /// </summary>
        public static float Combine(DebuffStat stat, float current, float magnitude)
        {
            return IsMultiplier(stat) ? current * magnitude : current + magnitude;
        }

        /// <summary>
        /// Chances and fractions stay within 0..1, angle offsets keep their sign, and every other
        /// stat is kept from going below 0.
        /// </summary>
        public static float Clamp(DebuffStat stat, float value)
        {
            switch (stat)
            {
                case DebuffStat.InputDropChance:
                case DebuffStat.JamChance:
                case DebuffStat.ScreenBlockedFraction:
                    return Mathf.Clamp01(value);
                case DebuffStat.AimAngleOffsetDegrees:
                case DebuffStat.AimOffsetDegrees:
                    return value;
                default:
                    return Mathf.Max(0f, value);
            }
        }

        private static bool IsMultiplier(DebuffStat stat)
        {
            switch (stat)
            {
                case DebuffStat.MoveInputHorizontalMultiplier:
                case DebuffStat.MoveInputVerticalMultiplier:
                case DebuffStat.AimResponsivenessMultiplier:
                case DebuffStat.FireRateMultiplier:
                case DebuffStat.TimeScaleMultiplier:
                case DebuffStat.MaxHealthMultiplier:
                    return true;
                default:
                    return false;
            }
        }
    }
}

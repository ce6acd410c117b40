/*
 * Picks a stage's debuff options deterministically from the run's pool, moving the starting point
 * by stage so that consecutive stages get different slices.
 */
using System.Collections.Generic;
using EvsaRia.Core.Data;
using UnityEngine;

namespace EvsaRia.Core.Runtime
{
    public static class ShellChoiceGenerator
    {
        public static List<ShellChoiceDefinition> BuildChoices(RunData runData)
        {
            List<ShellChoiceDefinition> choices = new List<ShellChoiceDefinition>();
            if (runData == null || runData.RunDefinition == null)
            {
                return choices;
            }

            IReadOnlyList<ShellChoiceDefinition> pool = runData.RunDefinition.DebuffChoicePool;
            if (pool == null || pool.Count == 0)
            {
                return choices;
            }

            // The count is limited to between 1 and the pool size. For example, 3 requested with 2
            // in the pool gives 2.
            int desiredCount = Mathf.Clamp(runData.RunDefinition.DebuffChoiceCountPerStage, 1, pool.Count);
            // For example, with a pool of 5 and a count of 2, stage index 0 starts at 0, index 1
            // at 2, index 2 at 4, and index 3 at 1 (6 mod 5).
            int startIndex = (runData.CurrentLevelIndex * desiredCount) % pool.Count;

            // Walks the pool at most once, wrapping around from startIndex. Null and duplicate
            // entries are skipped, so fewer than desiredCount options can come back.
            for (int offset = 0; offset < pool.Count && choices.Count < desiredCount; offset++)
            {
                ShellChoiceDefinition candidate = pool[(startIndex + offset) % pool.Count];
                if (candidate == null || choices.Contains(candidate))
                {
                    continue;
                }

                choices.Add(candidate);
            }

            return choices;
        }
    }
}

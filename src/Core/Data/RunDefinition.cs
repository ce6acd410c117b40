using System.Collections.Generic;
using UnityEngine;

namespace EvsaRia.Core.Data
{
    /// <summary>
    /// One run: its stages in order, the upgrade granted after each stage (same index), and the
    /// debuff choices offered between stages.
    /// </summary>
    public sealed class RunDefinition : ScriptableObject
    {
        [SerializeField] private List<LevelDefinition> stages = new();
        [SerializeField] private List<UpgradeDefinition> upgradesAfterStages = new();
        [SerializeField, Min(1)] private int startingShellTier = 1;
        [SerializeField] private List<ShellChoiceDefinition> debuffChoicePool = new();
        [SerializeField, Min(1)] private int debuffChoiceCountPerStage = 3;

        public IReadOnlyList<LevelDefinition> Stages => stages;
        public int StageCount => stages.Count;
        public int StartingShellTier => startingShellTier;
        public IReadOnlyList<ShellChoiceDefinition> DebuffChoicePool => debuffChoicePool;
        public int DebuffChoiceCountPerStage => debuffChoiceCountPerStage;

        /// <summary>
        /// Null where no upgrade is set for the stage or the index is out of range.
        /// </summary>
        public UpgradeDefinition GetUpgradeGrantedAfterStage(int stageIndex)
        {
            return stageIndex >= 0 && stageIndex < upgradesAfterStages.Count
                ? upgradesAfterStages[stageIndex]
                : null;
        }
    }
}

/*
 * Holds the mutable, serializable state of one run: the definition, the current stage index, the
 * shell tier, records of cleared stages, granted upgrades and chosen debuffs, and the debuff
 * options currently offered. ResetForRun starts a run. After that, each stage's clear, upgrade and
 * debuff are recorded against currentLevelIndex, so they must be applied before AdvanceToNextLevel
 * moves the index. Clear and upgrade records are guarded so that repeating them for the same stage
 * adds nothing. The record classes pair a definition with the stage index it belongs to.
 */
using System;
using System.Collections.Generic;
using EvsaRia.Core.Data;
using UnityEngine;

namespace EvsaRia.Core.Runtime
{
    [Serializable]
    public sealed class RunData
    {
        [SerializeField] private RunDefinition runDefinition;
        [SerializeField] private int currentLevelIndex;
        /// <summary>
        /// Starts at 1, or at the definition's starting tier, and rises by one for each newly
        /// granted upgrade.
        /// </summary>
        [SerializeField] private int shellTier = 1;
        [SerializeField] private List<RunLevelRecord> completedLevels = new();
        [SerializeField] private List<AppliedUpgradeRecord> appliedUpgrades = new();
        [SerializeField] private List<AppliedDebuffChoice> appliedDebuffs = new();
        /// <summary>
        /// Options currently on offer, with no duplicates. They are cleared once a choice is
        /// applied or the level advances.
        /// </summary>
        [SerializeField] private List<ShellChoiceDefinition> currentDebuffChoiceOptions = new();

        public RunDefinition RunDefinition => runDefinition;
        public int CurrentLevelIndex => currentLevelIndex;
        /// <summary>
        /// One-based, so index 0 shows as stage 1.
        /// </summary>
        public int CurrentStageNumber => currentLevelIndex + 1;
        public int ShellTier => shellTier;
        public IReadOnlyList<RunLevelRecord> CompletedLevels => completedLevels;
        public IReadOnlyList<AppliedUpgradeRecord> AppliedUpgrades => appliedUpgrades;
        public IReadOnlyList<AppliedDebuffChoice> AppliedDebuffs => appliedDebuffs;
        public IReadOnlyList<ShellChoiceDefinition> CurrentDebuffChoiceOptions => currentDebuffChoiceOptions;
        public UpgradeDefinition LatestAppliedUpgrade => appliedUpgrades.Count > 0
            ? appliedUpgrades[^1].Upgrade
            : null;

        /// <summary>
        /// Null when there is no definition or the index is outside the stage range.
        /// </summary>
        public LevelDefinition CurrentLevel =>
            runDefinition != null && currentLevelIndex >= 0 && currentLevelIndex < runDefinition.StageCount
                ? runDefinition.Stages[currentLevelIndex]
                : null;

        public bool HasNextLevel => runDefinition != null && currentLevelIndex + 1 < runDefinition.StageCount;
        /// <summary>
        /// Final when the stage is marked as finale or is the last one. For example, with 3 stages,
        /// index 2 has no next level.
        /// </summary>
        public bool IsOnFinalLevel => CurrentLevel != null && (CurrentLevel.IsFinale || !HasNextLevel);

        public void ResetForRun(RunDefinition definition)
        {
            runDefinition = definition;
            currentLevelIndex = 0;
            shellTier = definition != null ? definition.StartingShellTier : 1;
            completedLevels.Clear();
            appliedUpgrades.Clear();
            appliedDebuffs.Clear();
            currentDebuffChoiceOptions.Clear();
        }

        public void MarkCurrentLevelCleared()
        {
            // This guard means a second report for the same stage adds no record.
            if (CurrentLevel == null || HasCompletionRecordForCurrentLevel())
            {
                return;
            }

            completedLevels.Add(new RunLevelRecord(CurrentLevel, currentLevelIndex));
        }

        public void SetDebuffChoiceOptions(IReadOnlyList<ShellChoiceDefinition> options)
        {
            currentDebuffChoiceOptions.Clear();

            if (options == null)
            {
                return;
            }

            for (int i = 0; i < options.Count; i++)
            {
                ShellChoiceDefinition choice = options[i];
                // Nulls and repeats are skipped. For example, [A, null, A, B] is stored as [A, B].
                if (choice == null || currentDebuffChoiceOptions.Contains(choice))
                {
                    continue;
                }

                currentDebuffChoiceOptions.Add(choice);
            }
        }

        public bool ContainsDebuffChoiceOption(ShellChoiceDefinition choice)
        {
            return choice != null && currentDebuffChoiceOptions.Contains(choice);
        }

        public UpgradeDefinition ApplyStageUpgrade()
        {
            UpgradeDefinition upgrade = runDefinition != null
                ? runDefinition.GetUpgradeGrantedAfterStage(currentLevelIndex)
                : null;
            if (upgrade == null)
            {
                return null;
            }

            // A second call at the same stage returns the earlier recorded upgrade without adding
            // a record or raising the tier again.
            for (int i = 0; i < appliedUpgrades.Count; i++)
            {
                if (appliedUpgrades[i].AppliedAfterStageIndex == currentLevelIndex)
                {
                    return appliedUpgrades[i].Upgrade;
                }
            }

            appliedUpgrades.Add(new AppliedUpgradeRecord(upgrade, currentLevelIndex));
            shellTier++;
            return upgrade;
        }

        public void ApplyDebuffChoice(ShellChoiceDefinition choice)
        {
            if (choice == null)
            {
                return;
            }

            // There is no duplicate check here, so each call adds a record.
            appliedDebuffs.Add(new AppliedDebuffChoice(choice, currentLevelIndex));
            currentDebuffChoiceOptions.Clear();
        }

        public void AdvanceToNextLevel()
        {
            // On the last stage the index stays where it is, but the offered options are still
            // cleared.
            if (HasNextLevel)
            {
                currentLevelIndex++;
            }

            currentDebuffChoiceOptions.Clear();
        }

        private bool HasCompletionRecordForCurrentLevel()
        {
            for (int i = 0; i < completedLevels.Count; i++)
            {
                if (completedLevels[i].StageIndex == currentLevelIndex)
                {
                    return true;
                }
            }

            return false;
        }
    }

    /// <summary>
    /// Pairs an upgrade with the stage index after which it was granted.
    /// </summary>
    [Serializable]
    public sealed class AppliedUpgradeRecord
    {
        [SerializeField] private UpgradeDefinition upgrade;
        [SerializeField] private int appliedAfterStageIndex;

        public AppliedUpgradeRecord(UpgradeDefinition upgrade, int appliedAfterStageIndex)
        {
            this.upgrade = upgrade;
            this.appliedAfterStageIndex = appliedAfterStageIndex;
        }

        public UpgradeDefinition Upgrade => upgrade;
        public int AppliedAfterStageIndex => appliedAfterStageIndex;
    }

    [Serializable]
    public sealed class AppliedDebuffChoice
    {
        [SerializeField] private ShellChoiceDefinition sourceChoice;
        [SerializeField] private DebuffDefinition debuff;
        [SerializeField] private int appliedAfterStageIndex;

        public AppliedDebuffChoice(ShellChoiceDefinition sourceChoice, int appliedAfterStageIndex)
        {
            this.sourceChoice = sourceChoice;
            // The debuff reference is captured from the choice when the record is built.
            debuff = sourceChoice != null ? sourceChoice.Debuff : null;
            this.appliedAfterStageIndex = appliedAfterStageIndex;
        }

        public ShellChoiceDefinition SourceChoice => sourceChoice;
        public DebuffDefinition Debuff => debuff;
        public int AppliedAfterStageIndex => appliedAfterStageIndex;
    }

    [Serializable]
    public sealed class RunLevelRecord
    {
        [SerializeField] private LevelDefinition level;
        [SerializeField] private int stageIndex;

        public RunLevelRecord(LevelDefinition level, int stageIndex)
        {
            this.level = level;
            this.stageIndex = stageIndex;
        }

        public LevelDefinition Level => level;
        public int StageIndex => stageIndex;
    }
}

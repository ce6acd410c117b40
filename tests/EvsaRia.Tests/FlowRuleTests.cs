/*
 * Checks the run-flow rules without playing a stage. It checks the state graph's allowed moves,
 * how RunData grants upgrades and holds choice options, and how ShellChoiceGenerator sizes and
 * rotates its choice window. The stage data and choice pool come from the scene built by
 * ArenaScene.Build.
 */
using System;
using System.Linq;
using EvsaRia.Arena;
using EvsaRia.Core.Data;
using EvsaRia.Core.Flow;
using EvsaRia.Core.Managers;
using EvsaRia.Core.Runtime;
using UnityEngine;
using Xunit;
using static EvsaRia.Core.Flow.GameFlowState;

namespace EvsaRia.Tests
{
    public sealed class FlowRuleTests : ArenaTest
    {
        [Fact]
        public void TheGraphAllowsTheRunsOwnStepsAndNoOthers()
        {
            // This is the complete whitelist of ordered pairs, so every other pair must be
            // refused, self-transitions included.
            var allowed = new[]
            {
                (Boot, Transition), (Transition, ArenaCombat), (ArenaCombat, ArenaCleared), (ArenaCleared, ChoiceScreen),
                (ArenaCleared, Finale), (ChoiceScreen, Transition), (Transition, GameOver), (ArenaCombat, GameOver),
                (ArenaCleared, GameOver), (ChoiceScreen, GameOver)
            };

            // Every ordered pair of enum values is checked, so a new GameFlowState value needs its
            // allowed moves added to the list above.
            foreach (GameFlowState from in Enum.GetValues<GameFlowState>())
            {
                foreach (GameFlowState to in Enum.GetValues<GameFlowState>())
                {
                    Assert.Equal(allowed.Contains((from, to)), GameFlowStateGraph.CanTransition(from, to));
                }
            }

            RunManager runManager = Spawn("RunManager", Vector2.zero, typeof(RunManager)).GetComponent<RunManager>();
            // A freshly spawned RunManager sits in Boot, and Boot -> GameOver is not on the list.
            // The state must stay Boot, and the refusal is logged together with the reason.
            runManager.SetGameOver("Test.");
            Assert.Equal(Boot, runManager.CurrentState);
            Assert.Contains("Blocked invalid run transition: Boot -> GameOver. Reason: Test.", Log.ToString());
        }

        [Fact]
        public void RunDataGrantsOneUpgradeAndTierPerStageKeepsOptionsUniqueAndStopsAtTheLastStage()
        {
            RunDefinition definition = ArenaScene.Build().Run;
            RunData run = new RunData();
            run.ResetForRun(definition);

            UpgradeDefinition upgrade = run.ApplyStageUpgrade();
            // A second call in the same stage returns the same upgrade without raising the tier
            // again, so the tier ends at 2 with one applied upgrade.
            Assert.Same(upgrade, run.ApplyStageUpgrade());
            Assert.Equal(2, run.ShellTier);
            Assert.Single(run.AppliedUpgrades);

            ShellChoiceDefinition first = definition.DebuffChoicePool[0];
            ShellChoiceDefinition second = definition.DebuffChoicePool[1];
            // Nulls and repeats are dropped, and the first-seen order is kept.
            run.SetDebuffChoiceOptions(new[] { first, null, first, second });
            Assert.Equal(new[] { first, second }, run.CurrentDebuffChoiceOptions);

            // Four advances against a three-level run must stop at index 2. The final level also
            // clears the choice options.
            for (int i = 0; i < 4; i++)
            {
                run.AdvanceToNextLevel();
            }

            Assert.Equal(2, run.CurrentLevelIndex);
            Assert.True(run.IsOnFinalLevel);
            Assert.Empty(run.CurrentDebuffChoiceOptions);
        }

        [Fact]
        public void TheChoiceWindowRotatesWithTheStageWrapsAndIsClampedToThePool()
        {
            RunDefinition definition = ArenaScene.Build().Run;
            RunData run = new RunData();
            run.ResetForRun(definition);
            // The choices are rebuilt on each call, so later edits to the definition's fields show
            // up in the next result.
            string[] Names() => ShellChoiceGenerator.BuildChoices(run).Select(choice => choice.DisplayName).ToArray();

            run.AdvanceToNextLevel();
            Assert.Equal(new[] { "Cracked Shell", "Loose Servos", "Crooked Optics" }, Names());

            // A count above the pool size is clamped to the pool's four entries. A count of zero
            // still yields one choice.
            SerializedFields.Set(definition, ("debuffChoiceCountPerStage", 9));
            Assert.Equal(4, Names().Length);
            SerializedFields.Set(definition, ("debuffChoiceCountPerStage", 0));
            Assert.Equal(new[] { "Crooked Optics" }, Names());
        }
    }
}

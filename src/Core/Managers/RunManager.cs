/*
 * Drives one run through a cycle of flow states: StartNewRun forces Boot and moves to Transition,
 * then each arena goes Transition, ArenaCombat, ArenaCleared, and either Finale on the final level
 * or ChoiceScreen, where a picked debuff advances the level and returns to Transition. Each public
 * Notify or Select method first checks that the current state is the one its step expects, and
 * otherwise logs a warning and does nothing. Every change goes through ChangeState, which checks
 * GameFlowStateGraph, builds a GameFlowTransition and raises StateChanged with the shared RunData.
 */
using EvsaRia.Core.Data;
using EvsaRia.Core.Flow;
using EvsaRia.Core.Runtime;
using UnityEngine;

namespace EvsaRia.Core.Managers
{
    /// <summary>
    /// Owns the high-level runtime flow of a EvsaRia run.
    /// Scene-level concrete systems should react to this manager rather than
    /// hardcoding their own competing state machines.
    /// </summary>
    public sealed class RunManager : ManagerBehaviour
    {
        [SerializeField]
        private bool verboseLogging = true;

        /// <summary>
        /// Serialized so the state shows in the Inspector; only ChangeState writes it.
        /// </summary>
        [SerializeField]
        private GameFlowState currentState;

        /// <summary>
        /// One RunData object is reused across runs: StartNewRun calls ResetForRun on it instead of
        /// assigning a new object, so a CurrentRun reference held elsewhere keeps pointing at the
        /// live run.
        /// </summary>
        [SerializeField]
        private RunData currentRun = new RunData();

        public GameFlowState CurrentState => currentState;
        public RunData CurrentRun => currentRun;

        /// <summary>
        /// Raised after currentState has been updated, with the transition record and the live run
        /// data.
        /// </summary>
        public event System.Action<GameFlowTransition, RunData> StateChanged;

        public void StartNewRun(RunDefinition definition)
        {
            if (definition == null)
            {
                Debug.LogWarning("Cannot start a run without a RunDefinition.", this);
                return;
            }

            // Boot is forced even when the state is already Boot, so a restart from any state
            // emits a Boot event; the following Boot to Transition change still has to pass the
            // graph check.
            currentRun.ResetForRun(definition);
            ForceState(GameFlowState.Boot, "Initialized a new run.");
            ChangeState(GameFlowState.Transition, "Preparing the first arena.");
        }

        public void NotifyTransitionCompleted()
        {
            if (currentState != GameFlowState.Transition)
            {
                Debug.LogWarning("Transition completion ignored because the run is not transitioning.", this);
                return;
            }

            // A null CurrentLevel sends the run to GameOver instead of ArenaCombat; that change
            // still has to pass the graph check.
            if (currentRun.CurrentLevel == null)
            {
                SetGameOver("No level is configured for the current run index.");
                return;
            }

            ChangeState(GameFlowState.ArenaCombat, $"Entered {currentRun.CurrentLevel.DisplayName}.");
        }

        public void NotifyArenaCleared()
        {
            if (currentState != GameFlowState.ArenaCombat)
            {
                Debug.LogWarning("Arena clear ignored because the run is not in combat.", this);
                return;
            }

            currentRun.MarkCurrentLevelCleared();
            ChangeState(GameFlowState.ArenaCleared, $"Cleared {currentRun.CurrentLevel.DisplayName}.");
        }

        public void NotifyExitReached()
        {
            if (currentState != GameFlowState.ArenaCleared)
            {
                Debug.LogWarning("Exit reached ignored because the arena is not cleared yet.", this);
                return;
            }

            // On the final level no upgrade is applied and no debuff options are built; the run
            // goes straight to Finale.
            if (currentRun.IsOnFinalLevel)
            {
                ChangeState(GameFlowState.Finale, "Reached the final exit.");
                return;
            }

            // The upgrade is applied before the choices are built, so ShellChoiceGenerator sees
            // the run with it already installed; a null result only changes the logged reason.
            var appliedUpgrade = currentRun.ApplyStageUpgrade();
            currentRun.SetDebuffChoiceOptions(ShellChoiceGenerator.BuildChoices(currentRun));

            var reason = appliedUpgrade != null
                ? $"Installed {appliedUpgrade.DisplayName} and opened debuff choice screen."
                : "Opened debuff choice screen.";

            ChangeState(GameFlowState.ChoiceScreen, reason);
        }

        public void SelectDebuffChoice(ShellChoiceDefinition choice)
        {
            if (currentState != GameFlowState.ChoiceScreen)
            {
                Debug.LogWarning("Debuff choice ignored because the choice screen is not active.", this);
                return;
            }

            // Only a choice among the options stored by NotifyExitReached is accepted, so a stale
            // or unrelated definition is never applied.
            if (!currentRun.ContainsDebuffChoiceOption(choice))
            {
                Debug.LogWarning("Debuff choice ignored because it is not part of the current options.", this);
                return;
            }

            // The debuff is applied and the level advanced before the state change, so the
            // Transition event carries the stage number read after the advance.
            currentRun.ApplyDebuffChoice(choice);
            currentRun.AdvanceToNextLevel();
            ChangeState(GameFlowState.Transition, $"Accepted {choice.DisplayName}.");
        }

        /// <summary>
        /// Uses the normal checks, so it does nothing when already in GameOver and is blocked if
        /// the graph has no edge from the current state.
        /// </summary>
        public void SetGameOver(string reason)
        {
            ChangeState(GameFlowState.GameOver, reason);
        }

        /// <summary>
        /// Bypasses both the same-state check and the graph check.
        /// </summary>
        private void ForceState(GameFlowState nextState, string reason)
        {
            ChangeState(nextState, reason, true);
        }

        private void ChangeState(GameFlowState nextState, string reason, bool allowSameState = false)
        {
            // A repeat of the current state returns silently, while a move the graph rejects logs
            // a warning; neither changes state or raises the event.
            if (!allowSameState && currentState == nextState)
            {
                return;
            }

            if (!allowSameState && !GameFlowStateGraph.CanTransition(currentState, nextState))
            {
                Debug.LogWarning(
                    $"Blocked invalid run transition: {currentState} -> {nextState}. Reason: {reason}",
                    this);
                return;
            }

            // The record is built before currentState is overwritten so its source is the previous
            // state.
            var transition = new GameFlowTransition(currentState, nextState, reason, currentRun.CurrentStageNumber);
            currentState = nextState;

            if (verboseLogging)
            {
                Log($"Transition: {transition}");
            }

            StateChanged?.Invoke(transition, currentRun);
        }
    }
}

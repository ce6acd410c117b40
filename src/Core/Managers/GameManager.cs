/*
 * Bootstraps a run by finding the run, level and UI managers among its children, initializing each
 * with itself and relaying events between them. Run state changes from RunManager go to the UI
 * manager and then the level manager. Arena-cleared, exit-reached and transition-completed signals
 * from LevelManager, and choice selections from UIManager, go back into RunManager. Awake must
 * pass its checks and finish wiring before StartDefaultRun does anything, which isBootstrapped
 * records.
 */
using EvsaRia.Core.Data;
using EvsaRia.Core.Flow;
using EvsaRia.Core.Runtime;
using UnityEngine;

namespace EvsaRia.Core.Managers
{
    public sealed class GameManager : MonoBehaviour
    {
        [Header("Run Setup")]
        [SerializeField] private RunDefinition defaultRunDefinition;
        /// <summary>
        /// When true, Awake starts a run from defaultRunDefinition right after wiring. When false,
        /// StartDefaultRun has to be called, for instance from the context menu.
        /// </summary>
        [SerializeField] private bool autoStartOnAwake = true;

        [Header("Managers")]
        [SerializeField] private RunManager runManager;
        [SerializeField] private LevelManager levelManager;
        [SerializeField] private UIManager uiManager;

        /// <summary>
        /// Set only at the end of a successful Awake. It stops StartDefaultRun from running before
        /// the managers are initialized and the events are wired.
        /// </summary>
        private bool isBootstrapped;

        public RunManager RunManager => runManager;
        public LevelManager LevelManager => levelManager;
        public UIManager UIManager => uiManager;

        private void Awake()
        {
            // Empty manager slots are filled from children, including inactive ones, before
            // validation.
            CacheChildReferences();

            // If any manager is missing, the object stays unbootstrapped: nothing is initialized
            // or wired, and StartDefaultRun will refuse to start.
            if (!ValidateReferences())
            {
                return;
            }

            runManager.Initialize(this);
            levelManager.Initialize(this);
            uiManager.Initialize(this);

            // Wiring comes after all three Initialize calls and before the auto start, so any
            // StateChanged raised by StartNewRun already reaches the UI and level handlers.
            WireEvents();
            isBootstrapped = true;

            if (autoStartOnAwake)
            {
                StartDefaultRun();
            }
        }

        private void OnDestroy()
        {
            UnwireEvents();
        }

        /// <summary>
        /// Runs in the editor when values change, so empty manager slots are filled from children
        /// before play.
        /// </summary>
        private void OnValidate()
        {
            CacheChildReferences();
        }

        [ContextMenu("Debug/Start Default Run")]
        public void StartDefaultRun()
        {
            if (!isBootstrapped)
            {
                Debug.LogWarning("GameManager is not bootstrapped yet.", this);
                return;
            }

            if (defaultRunDefinition == null)
            {
                Debug.LogWarning("Assign a RunDefinition before starting a run.", this);
                return;
            }

            runManager.StartNewRun(defaultRunDefinition);
        }

        private void HandleRunStateChanged(GameFlowTransition transition, RunData runData)
        {
            // The UI is told first. The level manager's handling can call back into RunManager
            // through TransitionCompleted before this method returns.
            uiManager.HandleRunStateChanged(runData, transition);
            levelManager.HandleRunStateChanged(runData, transition);
        }

        private void HandleArenaCleared()
        {
            runManager.NotifyArenaCleared();
        }

        private void HandleExitReached()
        {
            runManager.NotifyExitReached();
        }

        private void HandleTransitionCompleted()
        {
            runManager.NotifyTransitionCompleted();
        }

        private void HandleChoiceSelected(ShellChoiceDefinition choice)
        {
            runManager.SelectDebuffChoice(choice);
        }

        private void WireEvents()
        {
            // Unsubscribing first means repeated wiring never adds a handler twice.
            UnwireEvents();

            runManager.StateChanged += HandleRunStateChanged;
            levelManager.ArenaCleared += HandleArenaCleared;
            levelManager.ExitReached += HandleExitReached;
            levelManager.TransitionCompleted += HandleTransitionCompleted;
            uiManager.ChoiceSelected += HandleChoiceSelected;
        }

        private void UnwireEvents()
        {
            // The null checks let this run from OnDestroy even when Awake stopped on missing
            // references.
            if (runManager != null)
            {
                runManager.StateChanged -= HandleRunStateChanged;
            }

            if (levelManager != null)
            {
                levelManager.ArenaCleared -= HandleArenaCleared;
                levelManager.ExitReached -= HandleExitReached;
                levelManager.TransitionCompleted -= HandleTransitionCompleted;
            }

            if (uiManager != null)
            {
                uiManager.ChoiceSelected -= HandleChoiceSelected;
            }
        }

        private void CacheChildReferences()
        {
            if (runManager == null)
            {
                // The true argument makes the search include inactive children.
                runManager = GetComponentInChildren<RunManager>(true);
            }

            if (levelManager == null)
            {
                levelManager = GetComponentInChildren<LevelManager>(true);
            }

            if (uiManager == null)
            {
                uiManager = GetComponentInChildren<UIManager>(true);
            }
        }

        private bool ValidateReferences()
        {
            if (runManager != null && levelManager != null && uiManager != null)
            {
                return true;
            }

            Debug.LogError("GameManager needs RunManager, LevelManager, and UIManager references.", this);
            return false;
        }
    }
}

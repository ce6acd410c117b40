/*
 * Turns run state changes into arena work. On Transition it ends combat tracking, replaces the
 * arena prefab instance under a runtime root, moves the player and the shared exit to the prefab's
 * markers, and can report the transition complete at once. On ArenaCombat it starts combat in the
 * resolved room. It subscribes to one ArenaRoomController at a time, either the loaded instance's
 * room or the scene fallback, and raises that room's clear, exit and progress signals as its own
 * events. The report methods act only when currentState matches the expected state, so
 * out-of-order signals are dropped with a warning.
 */
using EvsaRia.Core.Runtime;
using EvsaRia.Core.Data;
using EvsaRia.Core.Flow;
using EvsaRia.Gameplay.Arena;
using EvsaRia.Gameplay.Enemies;
using UnityEngine;

namespace EvsaRia.Core.Managers
{
    public sealed class LevelManager : ManagerBehaviour
    {
        /// <summary>
        /// Scene room used whenever no loaded arena instance supplies its own room.
        /// </summary>
        [SerializeField] private ArenaRoomController arenaRoom;
        /// <summary>
        /// Parent for instantiated arena prefabs. It is found as a sibling named ArenaRuntimeRoot
        /// or created on demand.
        /// </summary>
        [SerializeField] private Transform arenaInstanceRoot;
        [SerializeField] private Transform playerRoot;
        /// <summary>
        /// A single exit trigger that is moved into each loaded arena and handed to that arena's
        /// room. It defaults to the scene room's exit trigger.
        /// </summary>
        [SerializeField] private ArenaExitTrigger sharedArenaExit;
        [SerializeField] private bool verboseLogging = true;
        /// <summary>
        /// When true, entering Transition immediately reports the transition complete instead of
        /// waiting for an outside CompleteArenaTransition call.
        /// </summary>
        [SerializeField] private bool autoCompleteArenaTransitions = true;

        /// <summary>
        /// Prefab instance for the current level, destroyed and replaced on each Transition.
        /// </summary>
        private ArenaLevelRoot activeArenaInstance;
        /// <summary>
        /// Room whose events are currently subscribed. It is compared with ResolveArenaRoom so
        /// subscriptions are never doubled.
        /// </summary>
        private ArenaRoomController boundArenaRoom;
        private RunData currentRun;
        private LevelDefinition currentLevel;
        /// <summary>
        /// Holds the last NextState received and gates the Report and Complete methods.
        /// </summary>
        private GameFlowState currentState;
        private ArenaProgressState currentArenaProgress = ArenaProgressState.Empty;

        public event System.Action<RunData, GameFlowTransition> ArenaTransitionStarted;
        public event System.Action<RunData, GameFlowTransition> ChoiceFlowStarted;
        public event System.Action TransitionCompleted;
        public event System.Action ArenaCleared;
        public event System.Action ExitReached;
        public event System.Action<ArenaProgressState> ArenaProgressChanged;

        public LevelDefinition CurrentLevel => currentLevel;
        public ArenaProgressState CurrentArenaProgress => currentArenaProgress;
        public int ActiveEnemyCount => currentArenaProgress.ActiveEnemyCount;
        public bool IsArenaCleared => currentArenaProgress.IsCleared;
        public bool IsExitAvailable => currentArenaProgress.IsExitAvailable;
        public bool AutoCompleteArenaTransitions => autoCompleteArenaTransitions;

        private void OnEnable()
        {
            ResolveRuntimeReferences();
            BindArenaRoom();
        }

        private void OnDisable()
        {
            UnbindArenaRoom();
        }

        private void OnValidate()
        {
            CacheSceneReferences();
        }

        public void HandleRunStateChanged(RunData runData, GameFlowTransition transition)
        {
            currentRun = runData;
            // This is set before the switch so that the auto-complete inside BeginTransition
            // already sees Transition and passes its state check.
            currentState = transition.NextState;

            switch (transition.NextState)
            {
                case GameFlowState.Transition:
                    // Ends combat in the old room and clears progress while the old instance still
                    // exists, before BeginTransition destroys it.
                    ResetArenaTracking();
                    BeginTransition(runData, transition);
                    break;
                case GameFlowState.ArenaCombat:
                    // Read from the run, and null when there is no run or the index has no stage.
                    currentLevel = currentRun != null ? currentRun.CurrentLevel : null;
                    BeginArenaCombat();
                    LogArenaStart();
                    break;
                // No level work is needed here, but with currentState now ArenaCleared,
                // ReportExitReached becomes valid.
                case GameFlowState.ArenaCleared:
                    break;
                case GameFlowState.ChoiceScreen:
                    BeginChoiceFlow(runData, transition);
                    break;
                case GameFlowState.Finale:
                    if (verboseLogging)
                    {
                        Log("Finale flow entered.");
                    }
                    break;
                case GameFlowState.GameOver:
                    if (verboseLogging)
                    {
                        Log("Game over flow entered.");
                    }
                    break;
            }
        }

        [ContextMenu("Debug/Report Arena Cleared")]
        public void ReportArenaCleared()
        {
            // This is also reached through the room's Cleared event, so a clear that arrives
            // outside combat is dropped.
            if (currentState != GameFlowState.ArenaCombat)
            {
                Debug.LogWarning("Arena clear can only be reported during ArenaCombat.", this);
                return;
            }

            ArenaCleared?.Invoke();
        }

        [ContextMenu("Debug/Report Exit Reached")]
        public void ReportExitReached()
        {
            if (currentState != GameFlowState.ArenaCleared)
            {
                Debug.LogWarning("Exit can only be reported after the arena is cleared.", this);
                return;
            }

            ExitReached?.Invoke();
        }

        public void CompleteArenaTransition()
        {
            if (currentState != GameFlowState.Transition)
            {
                Debug.LogWarning("Arena transition can only complete while the run is in Transition.", this);
                return;
            }

            // With auto-complete on, this runs inside BeginTransition, still within the
            // HandleRunStateChanged call.
            TransitionCompleted?.Invoke();
        }

        private void BeginTransition(RunData runData, GameFlowTransition transition)
        {
            currentLevel = runData != null ? runData.CurrentLevel : null;
            // Listeners are told before the old arena is unloaded and the new one loaded.
            ArenaTransitionStarted?.Invoke(runData, transition);
            LoadArenaForCurrentLevel();
            // Rebinding after the load moves the subscriptions to the new instance's room, or back
            // to the scene room when the level has no prefab.
            BindArenaRoom();

            if (verboseLogging)
            {
                string levelLabel = currentLevel != null ? currentLevel.DisplayName : "Missing Level";
                string sceneLabel = currentLevel != null ? currentLevel.RuntimeSourceName : "None";
                Log($"Preparing level data for {levelLabel} ({sceneLabel}).");
            }

            // This must stay last, because completing raises TransitionCompleted and the arena has
            // to be loaded and bound by the time listeners react.
            if (autoCompleteArenaTransitions)
            {
                CompleteArenaTransition();
            }
        }

        private void BeginChoiceFlow(RunData runData, GameFlowTransition transition)
        {
            currentLevel = runData != null ? runData.CurrentLevel : null;
            ChoiceFlowStarted?.Invoke(runData, transition);

            if (!verboseLogging)
            {
                return;
            }

            string completedLevelName = currentLevel != null ? currentLevel.DisplayName : "Unknown Arena";
            Log($"Entering choice flow after {completedLevelName}.");
        }

        private void BeginArenaCombat()
        {
            // Rebinds in case the resolved room changed since the transition.
            BindArenaRoom();
            ArenaRoomController runtimeArenaRoom = ResolveArenaRoom();
            if (runtimeArenaRoom == null)
            {
                UpdateArenaProgress(ArenaProgressState.Empty);
                Debug.LogWarning("LevelManager is missing an ArenaRoomController reference.", this);
                return;
            }

            runtimeArenaRoom.BeginCombat();
            // forceNotify makes listeners receive the room's starting progress even when it equals
            // the Empty value stored during the transition.
            UpdateArenaProgress(runtimeArenaRoom.CurrentProgress, true);
        }

        private void ResetArenaTracking()
        {
            ArenaRoomController runtimeArenaRoom = ResolveArenaRoom();
            if (runtimeArenaRoom != null)
            {
                runtimeArenaRoom.EndCombat();
            }

            UpdateArenaProgress(ArenaProgressState.Empty);
        }

        private void HandleArenaRoomCleared()
        {
            ReportArenaCleared();
        }

        private void HandleArenaProgressChanged(ArenaProgressState progress)
        {
            UpdateArenaProgress(progress);
        }

        private void UpdateArenaProgress(ArenaProgressState progress, bool forceNotify = false)
        {
            bool changed = progress != currentArenaProgress;
            // The event fires on a change or when forced, but the log fires only on a real change.
            // For example, a forced call with unchanged progress notifies listeners without
            // logging.
            if (!forceNotify && !changed)
            {
                return;
            }

            currentArenaProgress = progress;

            if (verboseLogging && changed)
            {
                Log($"Arena progress updated: {currentArenaProgress}");
            }

            ArenaProgressChanged?.Invoke(currentArenaProgress);
        }

        /// <summary>
        /// Moves the three subscriptions from the previously bound room to whatever
        /// ResolveArenaRoom returns now. It does nothing when the room is unchanged, so OnEnable,
        /// BeginTransition and BeginArenaCombat can all call it.
        /// </summary>
        private void BindArenaRoom()
        {
            ArenaRoomController runtimeArenaRoom = ResolveArenaRoom();
            if (boundArenaRoom == runtimeArenaRoom)
            {
                return;
            }

            if (boundArenaRoom != null)
            {
                boundArenaRoom.Cleared -= HandleArenaRoomCleared;
                boundArenaRoom.ExitReached -= HandleArenaRoomExitReached;
                boundArenaRoom.ProgressChanged -= HandleArenaProgressChanged;
            }

            boundArenaRoom = runtimeArenaRoom;

            if (boundArenaRoom == null)
            {
                return;
            }

            boundArenaRoom.Cleared += HandleArenaRoomCleared;
            boundArenaRoom.ExitReached += HandleArenaRoomExitReached;
            boundArenaRoom.ProgressChanged += HandleArenaProgressChanged;
        }

        private void UnbindArenaRoom()
        {
            if (boundArenaRoom == null)
            {
                return;
            }

            boundArenaRoom.Cleared -= HandleArenaRoomCleared;
            boundArenaRoom.ExitReached -= HandleArenaRoomExitReached;
            boundArenaRoom.ProgressChanged -= HandleArenaProgressChanged;
            boundArenaRoom = null;
        }

        private void LogArenaStart()
        {
            if (!verboseLogging || currentLevel == null)
            {
                return;
            }

            Log($"Arena started for {currentLevel.DisplayName} ({currentLevel.RuntimeSourceName}).");
        }

        private void HandleArenaRoomExitReached()
        {
            ReportExitReached();
        }

        /// <summary>
        /// Prefers the loaded instance's room and falls back to the scene arenaRoom, which may also
        /// be null.
        /// </summary>
        private ArenaRoomController ResolveArenaRoom()
        {
            if (activeArenaInstance != null && activeArenaInstance.ArenaRoom != null)
            {
                return activeArenaInstance.ArenaRoom;
            }

            return arenaRoom;
        }

        private void LoadArenaForCurrentLevel()
        {
            ResolveRuntimeReferences();
            // The previous instance is destroyed even when the new level uses no prefab, which
            // leaves the scene room as the fallback.
            UnloadActiveArenaInstance();

            if (currentLevel == null || !currentLevel.UsesArenaPrefab)
            {
                return;
            }

            Transform rootTransform = EnsureArenaInstanceRoot();
            if (rootTransform == null)
            {
                Debug.LogWarning("LevelManager could not create an arena instance root.", this);
                return;
            }

            activeArenaInstance = Instantiate(currentLevel.ArenaPrefab, rootTransform);
            // Removes the "(Clone)" suffix that Instantiate adds to the name.
            activeArenaInstance.name = currentLevel.ArenaPrefab.name;
            ConfigureLoadedArena(activeArenaInstance);
        }

        private void ConfigureLoadedArena(ArenaLevelRoot loadedArena)
        {
            if (loadedArena == null)
            {
                return;
            }

            ArenaRoomController runtimeArenaRoom = loadedArena.ArenaRoom;
            if (runtimeArenaRoom == null)
            {
                Debug.LogWarning("Loaded arena prefab is missing an ArenaRoomController.", loadedArena);
                return;
            }

            runtimeArenaRoom.SetTrackingRoot(loadedArena.transform);

            if (playerRoot != null)
            {
                MoveTransformToMarker(playerRoot, loadedArena.PlayerSpawnPoint);
            }
            else
            {
                Debug.LogWarning("LevelManager is missing a player root reference for arena spawn positioning.", this);
            }

            if (sharedArenaExit != null)
            {
                MoveTransformToMarker(sharedArenaExit.transform, loadedArena.ExitSpawnPoint);
                runtimeArenaRoom.SetExitTrigger(sharedArenaExit);
                // The exit starts unavailable in each newly loaded arena.
                sharedArenaExit.SetAvailable(false);
            }
        }

        private void ResolveRuntimeReferences()
        {
            CacheSceneReferences();

            if (playerRoot == null)
            {
                // Falls back to the first PlayerTarget in the scene, and only when no player root
                // is assigned.
                PlayerTarget playerTarget = FindFirstObjectByType<PlayerTarget>();
                if (playerTarget != null)
                {
                    playerRoot = playerTarget.transform;
                }
            }
        }

        private void CacheSceneReferences()
        {
            if (sharedArenaExit == null && arenaRoom != null)
            {
                sharedArenaExit = arenaRoom.ExitTrigger;
            }

            // The lookup runs only when no root is assigned and this object has a parent, since
            // the runtime root is searched for among its siblings.
            if (arenaInstanceRoot != null || transform.parent == null)
            {
                return;
            }

            Transform candidate = transform.parent.Find("ArenaRuntimeRoot");
            if (candidate != null)
            {
                arenaInstanceRoot = candidate;
            }
        }

        private Transform EnsureArenaInstanceRoot()
        {
            if (arenaInstanceRoot != null)
            {
                return arenaInstanceRoot;
            }

            // The root is created as a sibling with the same name that CacheSceneReferences
            // searches for, or at scene level when this object has no parent.
            GameObject newRoot = new GameObject("ArenaRuntimeRoot");
            arenaInstanceRoot = newRoot.transform;
            if (transform.parent != null)
            {
                arenaInstanceRoot.SetParent(transform.parent, false);
            }

            return arenaInstanceRoot;
        }

        private void UnloadActiveArenaInstance()
        {
            if (activeArenaInstance == null)
            {
                return;
            }

            // Unbinds only when bound to this instance's own room, so a bound scene room stays
            // subscribed.
            if (boundArenaRoom != null && boundArenaRoom == activeArenaInstance.ArenaRoom)
            {
                UnbindArenaRoom();
            }

            DestroyObject(activeArenaInstance.gameObject);
            activeArenaInstance = null;
        }

        private static void MoveTransformToMarker(Transform subject, Transform marker)
        {
            if (subject == null || marker == null)
            {
                return;
            }

            subject.SetPositionAndRotation(marker.position, marker.rotation);

            // The Rigidbody2D is also moved, and its velocities are zeroed, so the body does not
            // carry its old motion into the new arena.
            Rigidbody2D subjectRigidbody = subject.GetComponent<Rigidbody2D>();
            if (subjectRigidbody != null)
            {
                subjectRigidbody.linearVelocity = Vector2.zero;
                subjectRigidbody.angularVelocity = 0f;
                subjectRigidbody.position = marker.position;
                // 2D rotation takes only the marker's z angle.
                subjectRigidbody.rotation = marker.eulerAngles.z;
            }
        }

        private static void DestroyObject(Object target)
        {
            if (target == null)
            {
                return;
            }

            // Destroy is deferred and meant for play mode, while in the editor DestroyImmediate is
            // needed.
            if (Application.isPlaying)
            {
                Destroy(target);
                return;
            }

            DestroyImmediate(target);
        }
    }
}

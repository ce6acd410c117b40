/*
 * Decides when an arena fight is won. During combat it tracks enemy participants under an optional
 * tracking root and counts the living ones. The room clears once none are alive, no spawn
 * reservations are pending and an enemy has been seen, unless clearing without enemies is allowed.
 * Participants are found through ArenaEnemyParticipant's static enable and disable events, its
 * registry and a scene-wide scan. Clearing opens the exit trigger and raises Cleared, and entering
 * the open exit raises ExitReached. Every state change is published as an ArenaProgressState
 * snapshot, raised only when it differs from the last one. BeginCombat must run first.
 */
using System;
using System.Collections.Generic;
using EvsaRia.Core.Runtime;
using UnityEngine;

namespace EvsaRia.Gameplay.Arena
{
    [DisallowMultipleComponent]
    public sealed class ArenaRoomController : MonoBehaviour
    {
        [SerializeField] private ArenaExitTrigger exitTrigger;
        [SerializeField] private Transform trackingRoot;
        /// <summary>
        /// When true, a fight that never saw an enemy may clear as soon as reservations reach zero.
        /// </summary>
        [SerializeField] private bool allowClearWithoutEnemies;
        [SerializeField] private bool verboseLogging = true;

        /// <summary>
        /// Tracked holds every participant whose Died event is bound; living is the subset still
        /// alive and is what blocks clearing.
        /// </summary>
        private readonly HashSet<ArenaEnemyParticipant> trackedParticipants = new HashSet<ArenaEnemyParticipant>();
        private readonly HashSet<ArenaEnemyParticipant> livingParticipants = new HashSet<ArenaEnemyParticipant>();

        /// <summary>
        /// The trigger whose PlayerEntered event is currently subscribed; it can differ from
        /// exitTrigger until BindExitTrigger runs.
        /// </summary>
        private ArenaExitTrigger boundExitTrigger;
        /// <summary>
        /// Counts announced spawns not yet released; any positive value blocks clearing.
        /// </summary>
        private int pendingSpawnReservations;
        private bool hasSeenEnemy;
        private bool isCombatActive;
        private bool isCleared;
        private bool areParticipantEventsBound;

        public event Action Cleared;
        public event Action ExitReached;
        public event Action<ArenaProgressState> ProgressChanged;
        public ArenaProgressState CurrentProgress { get; private set; } = ArenaProgressState.Empty;

        public ArenaExitTrigger ExitTrigger => exitTrigger;
        public int ActiveEnemyCount
        {
            get
            {
                // Reading the count rescans participants during active, uncleared combat and may
                // raise ProgressChanged.
                RefreshParticipantsIfNeeded();
                return livingParticipants.Count;
            }
        }
        public int PendingSpawnReservations => pendingSpawnReservations;
        public bool HasSeenEnemy => hasSeenEnemy;
        public bool IsCombatActive => isCombatActive;
        public bool IsCleared => isCleared;
        /// <summary>
        /// Without an exit trigger, availability falls back to whether the room has cleared.
        /// </summary>
        public bool IsExitAvailable => exitTrigger != null ? exitTrigger.IsAvailable : isCleared;

        private void Reset()
        {
            CacheReferences();
        }

        private void OnEnable()
        {
            CacheReferences();
            BindExitTrigger();
            BindParticipantEvents();
        }

        private void OnDisable()
        {
            UnbindParticipantEvents();
            UnbindExitTrigger();
            // Unbinds every Died handler so a disabled room keeps no subscriptions on
            // participants.
            ClearTrackedParticipants();
        }

        private void OnValidate()
        {
            CacheReferences();
            BindExitTrigger();
        }

        public void BeginCombat()
        {
            CacheReferences();
            BindExitTrigger();
            BindParticipantEvents();
            // Dropping and unbinding old participants before the rescan keeps a previous fight
            // from being counted or bound twice.
            ClearTrackedParticipants();
            pendingSpawnReservations = 0;
            hasSeenEnemy = false;
            isCombatActive = true;
            isCleared = false;
            exitTrigger?.SetAvailable(false);
            RefreshParticipants();
            PublishProgress();
            // Runs last, so with allowClearWithoutEnemies set and no enemies present the room
            // clears at once.
            TryClearArena();
        }

        public void EndCombat()
        {
            ClearTrackedParticipants();
            pendingSpawnReservations = 0;
            hasSeenEnemy = false;
            // With combat inactive, new participants are ignored and TryClearArena does nothing
            // until BeginCombat runs again.
            isCombatActive = false;
            isCleared = false;
            exitTrigger?.SetAvailable(false);
            PublishProgress();
        }

        public void SetExitTrigger(ArenaExitTrigger nextExitTrigger)
        {
            if (exitTrigger == nextExitTrigger)
            {
                return;
            }

            // Closes the old trigger before swapping, so a replaced exit is not left open, and
            // opens the new one only if the room has already cleared.
            exitTrigger?.SetAvailable(false);
            exitTrigger = nextExitTrigger;
            exitTrigger?.SetAvailable(isCleared);
            BindExitTrigger();
            PublishProgress();
        }

        public void SetTrackingRoot(Transform nextTrackingRoot)
        {
            if (trackingRoot == nextTrackingRoot)
            {
                return;
            }

            trackingRoot = nextTrackingRoot;

            // Outside combat only the root is stored; during combat the sets and hasSeenEnemy are
            // rebuilt against the new root, while a cleared room stays cleared.
            if (!isCombatActive)
            {
                return;
            }

            ClearTrackedParticipants();
            hasSeenEnemy = false;
            RefreshParticipants();
            PublishProgress();
            TryClearArena();
        }

        public void ReserveSpawn()
        {
            // Each reservation blocks clearing until a matching ReleaseSpawn.
            pendingSpawnReservations++;
            PublishProgress();
        }

        public void ReleaseSpawn()
        {
            // Releases at zero are ignored, so the count never goes negative and nothing is
            // published.
            if (pendingSpawnReservations <= 0)
            {
                return;
            }

            pendingSpawnReservations--;
            PublishProgress();
            // Example: one living enemy and one reservation; the enemy dies (living 0, reserved 1,
            // no clear), then this release brings reservations to 0 and the room clears.
            TryClearArena();
        }

        private void HandleParticipantEnabled(ArenaEnemyParticipant participant)
        {
            // Enemies enabled after clearing are not tracked, so they cannot block a cleared room.
            if (!isCombatActive || isCleared || !BelongsToArena(participant))
            {
                return;
            }

            RegisterParticipant(participant);
            PublishProgress();
        }

        private void HandleParticipantDisabled(ArenaEnemyParticipant participant)
        {
            if (participant == null)
            {
                return;
            }

            // Disabling ends tracking and unbinds Died whether or not the participant is alive.
            bool wasTracked = trackedParticipants.Remove(participant);

            if (wasTracked)
            {
                participant.Died -= HandleParticipantDied;
            }

            // An alive participant stays in livingParticipants after being untracked, so it keeps
            // blocking clearing; if re-enabled during combat it is tracked again.
            if (participant.IsAlive)
            {
                if (wasTracked && verboseLogging)
                {
                    Debug.LogWarning(
                        $"[ArenaRoomController] {participant.name} was disabled before dying. Arena clear will stay blocked until a replacement enemy resolves it.",
                        this);
                }

                PublishProgress();
                return;
            }

            // A dead participant is removed here only if HandleParticipantDied has not already
            // removed it.
            if (livingParticipants.Remove(participant))
            {
                PublishProgress();
                TryClearArena();
            }
        }

        private void HandleParticipantDied(ArenaEnemyParticipant participant)
        {
            // A failed removal means the death was already counted or the participant never lived
            // here, so repeated Died calls publish nothing.
            if (participant == null || !livingParticipants.Remove(participant))
            {
                return;
            }

            PublishProgress();
            TryClearArena();
        }

        private void RefreshParticipants(bool logSnapshot = true)
        {
            ArenaEnemyParticipant.PruneStaleParticipants();

            int registryCount = 0;

            foreach (ArenaEnemyParticipant participant in ArenaEnemyParticipant.ActiveParticipants)
            {
                registryCount++;

                if (BelongsToArena(participant))
                {
                    RegisterParticipant(participant);
                }
            }

            // FindObjectsOfTypeAll also returns inactive objects and objects outside any scene, so
            // the checks below keep only enabled, active components in a valid scene; duplicates
            // of registry entries are dropped by RegisterParticipant.
            ArenaEnemyParticipant[] discoveredParticipants = Resources.FindObjectsOfTypeAll<ArenaEnemyParticipant>();
            for (int i = 0; i < discoveredParticipants.Length; i++)
            {
                ArenaEnemyParticipant participant = discoveredParticipants[i];
                if (participant == null || !participant.enabled || !participant.gameObject.activeInHierarchy)
                {
                    continue;
                }

                if (participant.gameObject.scene.IsValid() && BelongsToArena(participant))
                {
                    RegisterParticipant(participant);
                }
            }

            if (verboseLogging && logSnapshot)
            {
                Debug.Log(
                    $"[{nameof(ArenaRoomController)}] Combat snapshot: registry={registryCount}, discovered={discoveredParticipants.Length}, tracked={trackedParticipants.Count}, living={livingParticipants.Count}.",
                    this);
            }
        }

        private void RegisterParticipant(ArenaEnemyParticipant participant)
        {
            // HashSet.Add returns false for a known participant, so Died is bound at most once
            // while tracked.
            if (participant == null || !trackedParticipants.Add(participant))
            {
                return;
            }

            participant.Died += HandleParticipantDied;

            // Participants already dead when found are tracked but never counted as living or as a
            // seen enemy.
            if (participant.IsAlive)
            {
                livingParticipants.Add(participant);
                hasSeenEnemy = true;
            }
        }

        private bool BelongsToArena(ArenaEnemyParticipant participant)
        {
            if (participant == null)
            {
                return false;
            }

            // With no tracking root every participant belongs to this arena.
            if (trackingRoot == null)
            {
                return true;
            }

            Transform participantTransform = participant.transform;
            // Membership covers the root itself and any descendant at any depth.
            return participantTransform == trackingRoot || participantTransform.IsChildOf(trackingRoot);
        }

        private void TryClearArena()
        {
            // Rescans first, so participants that appeared without an event are counted before the
            // checks.
            RefreshParticipantsIfNeeded();

            if (!isCombatActive || isCleared || pendingSpawnReservations > 0 || livingParticipants.Count > 0)
            {
                return;
            }

            if (!allowClearWithoutEnemies && !hasSeenEnemy)
            {
                return;
            }

            isCleared = true;
            exitTrigger?.SetAvailable(true);

            if (verboseLogging)
            {
                Debug.Log("[ArenaRoomController] Arena cleared.", this);
            }

            PublishProgress();
            // State, exit and progress are updated before Cleared is raised, so listeners read the
            // cleared state.
            Cleared?.Invoke();
        }

        private void ClearTrackedParticipants()
        {
            foreach (ArenaEnemyParticipant participant in trackedParticipants)
            {
                if (participant != null)
                {
                    participant.Died -= HandleParticipantDied;
                }
            }

            trackedParticipants.Clear();
            livingParticipants.Clear();
        }

        private void PublishProgress()
        {
            ArenaProgressState snapshot = new ArenaProgressState(
                isCombatActive,
                hasSeenEnemy,
                livingParticipants.Count,
                pendingSpawnReservations,
                isCleared,
                IsExitAvailable);

            // Unchanged snapshots are not raised, so repeated calls do not notify listeners again.
            if (snapshot == CurrentProgress)
            {
                return;
            }

            CurrentProgress = snapshot;
            ProgressChanged?.Invoke(CurrentProgress);
        }

        private void RefreshParticipantsIfNeeded()
        {
            if (!isCombatActive || isCleared)
            {
                return;
            }

            int trackedCount = trackedParticipants.Count;
            int livingCount = livingParticipants.Count;
            bool sawEnemy = hasSeenEnemy;

            // Rescans without the snapshot log, since this runs from TryClearArena and the
            // ActiveEnemyCount getter.
            RefreshParticipants(false);

            if (trackedParticipants.Count != trackedCount
                || livingParticipants.Count != livingCount
                || hasSeenEnemy != sawEnemy)
            {
                PublishProgress();
            }
        }

        private void CacheReferences()
        {
            if (exitTrigger == null)
            {
                exitTrigger = GetComponentInChildren<ArenaExitTrigger>(true);
            }
        }

        private void BindExitTrigger()
        {
            // An unchanged trigger is not rebound, so calls from OnEnable, OnValidate and
            // BeginCombat do not stack subscriptions.
            if (boundExitTrigger == exitTrigger)
            {
                return;
            }

            if (boundExitTrigger != null)
            {
                boundExitTrigger.PlayerEntered -= HandleExitTriggerPlayerEntered;
            }

            boundExitTrigger = exitTrigger;

            if (boundExitTrigger != null)
            {
                boundExitTrigger.PlayerEntered += HandleExitTriggerPlayerEntered;
            }
        }

        private void UnbindExitTrigger()
        {
            if (boundExitTrigger == null)
            {
                return;
            }

            boundExitTrigger.PlayerEntered -= HandleExitTriggerPlayerEntered;
            boundExitTrigger = null;
        }

        private void BindParticipantEvents()
        {
            // The flag prevents double subscription to the static events, since both OnEnable and
            // BeginCombat call this.
            if (areParticipantEventsBound)
            {
                return;
            }

            ArenaEnemyParticipant.ParticipantEnabled += HandleParticipantEnabled;
            ArenaEnemyParticipant.ParticipantDisabled += HandleParticipantDisabled;
            areParticipantEventsBound = true;
        }

        private void UnbindParticipantEvents()
        {
            if (!areParticipantEventsBound)
            {
                return;
            }

            // Leaving the static events on disable stops a disabled room from receiving
            // participant callbacks.
            ArenaEnemyParticipant.ParticipantEnabled -= HandleParticipantEnabled;
            ArenaEnemyParticipant.ParticipantDisabled -= HandleParticipantDisabled;
            areParticipantEventsBound = false;
        }

        private void HandleExitTriggerPlayerEntered()
        {
            // A player reaching the exit before clearing, or after EndCombat, raises nothing.
            if (!isCombatActive || !isCleared || !IsExitAvailable)
            {
                return;
            }

            if (verboseLogging)
            {
                Debug.Log("[ArenaRoomController] Exit reached after arena clear.", this);
            }

            ExitReached?.Invoke();
        }
    }
}

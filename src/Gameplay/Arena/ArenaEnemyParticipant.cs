/*
 * Keeps a static set of arena enemies whose components are enabled on active objects, and
 * announces each one being enabled or disabled through static events. Each participant finds its
 * Health on the same object, subscribes to that Health's death, and re-raises it as its own Died
 * event. Reset, Awake, OnValidate and OnEnable all resolve the Health and register; OnDisable
 * removes the entry and drops the subscription, so an enable after a disable subscribes again.
 */
using EvsaRia.Gameplay.Combat;
using System.Collections.Generic;
using UnityEngine;

namespace EvsaRia.Gameplay.Arena
{
    /// <summary>
    /// Tracks one spawned arena enemy for runtime wave progression.
    /// </summary>
    [DisallowMultipleComponent]
    [RequireComponent(typeof(Health))]
    public sealed class ArenaEnemyParticipant : MonoBehaviour
    {
        /// <summary>
        /// One set is shared by every instance. Because it is a HashSet, the repeated registration
        /// from Awake, OnValidate and OnEnable stores each participant only once.
        /// </summary>
        private static readonly HashSet<ArenaEnemyParticipant> ActiveParticipantsInternal = new HashSet<ArenaEnemyParticipant>();

        public static event System.Action<ArenaEnemyParticipant> ParticipantEnabled;
        public static event System.Action<ArenaEnemyParticipant> ParticipantDisabled;

        [SerializeField] private Health health;

        private Health subscribedHealth;

        /// <summary>
        /// Returns the live set itself rather than a copy, so it reflects later adds and removals.
        /// </summary>
        public static IReadOnlyCollection<ArenaEnemyParticipant> ActiveParticipants => ActiveParticipantsInternal;

        public static void PruneStaleParticipants()
        {
            // Uses Unity's overloaded equality, so destroyed participants that are still in the
            // set compare equal to null and are removed.
            ActiveParticipantsInternal.RemoveWhere(participant => participant == null);
        }

        /// <summary>
        /// Raised from HandleDied when the subscribed Health reports a death. The damage data is
        /// not passed on.
        /// </summary>
        public event System.Action<ArenaEnemyParticipant> Died;

        public Health Health
        {
            get
            {
                // Resolving on read lets callers use this before Awake has run, and it also
                // subscribes to the found Health.
                CacheReferences();
                return health;
            }
        }

        public bool IsAlive
        {
            get
            {
                CacheReferences();
                // A participant with no Health component counts as not alive.
                return health != null && health.IsAlive;
            }
        }

        private void Reset()
        {
            CacheReferences();
            RegisterSelfIfActive();
        }

        private void Awake()
        {
            CacheReferences();
            RegisterSelfIfActive();
        }

        private void OnValidate()
        {
            CacheReferences();
            RegisterSelfIfActive();
        }

        private void OnEnable()
        {
            CacheReferences();
            RegisterSelfIfActive();
            // Registration happens before the event, so listeners already find this participant in
            // ActiveParticipants.
            ParticipantEnabled?.Invoke(this);
        }

        private void OnDisable()
        {
            // Removal comes before the event, so listeners no longer count this participant.
            ActiveParticipantsInternal.Remove(this);
            // Setting subscribedHealth to null means the next SyncHealthSubscription sees a
            // mismatch and subscribes again on re-enable.
            ClearHealthSubscription();
            ParticipantDisabled?.Invoke(this);
        }

        private void HandleDied(DamageEventData damageEvent)
        {
            Died?.Invoke(this);
        }

        private void CacheReferences()
        {
            if (health == null)
            {
                health = GetComponent<Health>();
            }

            SyncHealthSubscription();
        }

        private void RegisterSelfIfActive()
        {
            // An object that awakens while inactive is not listed here; OnEnable adds it once it
            // becomes active.
            if (!enabled || !gameObject.activeInHierarchy)
            {
                return;
            }

            ActiveParticipantsInternal.Add(this);
        }

        private void SyncHealthSubscription()
        {
            // Same reference, so nothing is done. Without this check the repeated CacheReferences
            // calls would stack duplicate Died handlers.
            if (subscribedHealth == health)
            {
                return;
            }

            if (subscribedHealth != null)
            {
                subscribedHealth.Died -= HandleDied;
            }

            subscribedHealth = health;

            if (subscribedHealth != null)
            {
                subscribedHealth.Died += HandleDied;
            }
        }

        private void ClearHealthSubscription()
        {
            if (subscribedHealth == null)
            {
                return;
            }

            subscribedHealth.Died -= HandleDied;
            subscribedHealth = null;
        }
    }
}

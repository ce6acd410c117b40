/*
 * Shows an arena exit only while it is available and reports the player entering it once per
 * available period. SetAvailable switches the trigger collider, listed GameObjects, behaviours and
 * renderers on or off together. While the exit is available, the first collider that belongs to a
 * PlayerTarget hierarchy raises PlayerEntered and sets a latch. The latch clears only when the
 * exit is made unavailable. The file also declares an empty component that marks exit spawn
 * positions.
 */
using System;
using EvsaRia.Gameplay.Enemies;
using UnityEngine;

namespace EvsaRia.Gameplay.Arena
{
    /// <summary>
    /// Marker component for arena exit spawn positions.
    /// </summary>
    [DisallowMultipleComponent]
    public sealed class ArenaExitSpawnPoint : MonoBehaviour
    {
    }

    /// <summary>
    /// Detects the player entering the arena exit and notifies listeners.
    /// </summary>
    [DisallowMultipleComponent]
    [RequireComponent(typeof(Collider2D))]
    public sealed class ArenaExitTrigger : MonoBehaviour
    {
        /// <summary>
        /// These arrays default to empty so ApplyAvailability can loop over them without a null
        /// check. Null entries inside an array are skipped.
        /// </summary>
        [SerializeField] private GameObject[] availabilityTargets = Array.Empty<GameObject>();
        [SerializeField] private Behaviour[] behavioursToToggle = Array.Empty<Behaviour>();
        [SerializeField] private Renderer[] renderersToToggle = Array.Empty<Renderer>();
        [SerializeField] private Collider2D triggerCollider;
        /// <summary>
        /// Copied into isAvailable and applied in Awake. OnValidate applies the current isAvailable
        /// instead.
        /// </summary>
        [SerializeField] private bool availableOnAwake;

        private bool isAvailable;
        /// <summary>
        /// Latch that limits PlayerEntered to a single call per available period.
        /// </summary>
        private bool hasReportedExit;

        public event Action PlayerEntered;

        public bool IsAvailable => isAvailable;

        private void Reset()
        {
            CacheReferences();
        }

        private void Awake()
        {
            CacheReferences();
            isAvailable = availableOnAwake;
            ApplyAvailability();
        }

        private void OnValidate()
        {
            CacheReferences();
            ApplyAvailability();
        }

        public void SetAvailable(bool available)
        {
            // Setting the same state again returns early, so it neither reapplies the toggles nor
            // clears the latch.
            if (isAvailable == available)
            {
                return;
            }

            isAvailable = available;
            // The latch clears only on the way to unavailable, so the next available period can
            // report the exit again.
            if (!isAvailable)
            {
                hasReportedExit = false;
            }

            ApplyAvailability();
        }

        private void OnTriggerEnter2D(Collider2D other)
        {
            TryNotifyPlayerEntered(other);
        }

        private void OnTriggerStay2D(Collider2D other)
        {
            // This runs every physics step while something overlaps the trigger. hasReportedExit
            // reduces it to one PlayerEntered call.
            TryNotifyPlayerEntered(other);
        }

        private void ApplyAvailability()
        {
            if (triggerCollider != null)
            {
                // Forcing trigger mode makes the OnTrigger callbacks fire instead of solid
                // collisions.
                triggerCollider.isTrigger = true;
                // A disabled collider gets no trigger callbacks at all while the exit is
                // unavailable.
                triggerCollider.enabled = isAvailable;
            }

            for (int i = 0; i < availabilityTargets.Length; i++)
            {
                if (availabilityTargets[i] != null)
                {
                    availabilityTargets[i].SetActive(isAvailable);
                }
            }

            for (int i = 0; i < behavioursToToggle.Length; i++)
            {
                if (behavioursToToggle[i] != null)
                {
                    behavioursToToggle[i].enabled = isAvailable;
                }
            }

            for (int i = 0; i < renderersToToggle.Length; i++)
            {
                if (renderersToToggle[i] != null)
                {
                    renderersToToggle[i].enabled = isAvailable;
                }
            }
        }

        private void CacheReferences()
        {
            if (triggerCollider == null)
            {
                triggerCollider = GetComponent<Collider2D>();
            }
        }

        private void TryNotifyPlayerEntered(Collider2D other)
        {
            if (!isAvailable || hasReportedExit || other == null)
            {
                return;
            }

            // Searches the collider's own object and then its parents, so a child collider of the
            // player also counts.
            if (other.GetComponentInParent<PlayerTarget>() == null)
            {
                return;
            }

            // The latch is set before listeners run, so a trigger callback during the invoke
            // cannot report the exit a second time.
            hasReportedExit = true;
            PlayerEntered?.Invoke();
        }
    }
}

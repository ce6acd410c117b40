/*
 * An immutable snapshot of an arena's combat progress: two counts and four flags, with value
 * equality over all six, so two snapshots can be compared to tell whether anything changed. Empty
 * gives the starting state.
 */
using System;
using UnityEngine;

namespace EvsaRia.Core.Runtime
{
    [Serializable]
    public readonly struct ArenaProgressState : IEquatable<ArenaProgressState>
    {
        /// <summary>
        /// Values are stored exactly as passed, with no range checks, so callers must keep the
        /// counts non-negative and the flags consistent with each other.
        /// </summary>
        public ArenaProgressState(
            bool isCombatActive,
            bool hasSeenEnemy,
            int activeEnemyCount,
            int pendingSpawnReservations,
            bool isCleared,
            bool isExitAvailable)
        {
            IsCombatActive = isCombatActive;
            HasSeenEnemy = hasSeenEnemy;
            ActiveEnemyCount = activeEnemyCount;
            PendingSpawnReservations = pendingSpawnReservations;
            IsCleared = isCleared;
            IsExitAvailable = isExitAvailable;
        }

        public bool IsCombatActive { get; }
        public bool HasSeenEnemy { get; }
        public int ActiveEnemyCount { get; }
        public int PendingSpawnReservations { get; }
        public bool IsCleared { get; }
        public bool IsExitAvailable { get; }

        /// <summary>
        /// This is the default struct: every flag false and both counts zero, so it equals
        /// default(ArenaProgressState).
        /// </summary>
        public static ArenaProgressState Empty => new ArenaProgressState();

        /// <summary>
        /// Compares field by field, so snapshots that differ only in PendingSpawnReservations, such
        /// as 0 versus 1, are unequal.
        /// </summary>
        public bool Equals(ArenaProgressState other)
        {
            return IsCombatActive == other.IsCombatActive
                && HasSeenEnemy == other.HasSeenEnemy
                && ActiveEnemyCount == other.ActiveEnemyCount
                && PendingSpawnReservations == other.PendingSpawnReservations
                && IsCleared == other.IsCleared
                && IsExitAvailable == other.IsExitAvailable;
        }

        public override bool Equals(object obj)
        {
            // A null argument or any other type gives false.
            return obj is ArenaProgressState other && Equals(other);
        }

        public override int GetHashCode()
        {
            // Hashes the same six fields that Equals compares, so equal states always produce
            // equal hashes.
            return HashCode.Combine(
                IsCombatActive,
                HasSeenEnemy,
                ActiveEnemyCount,
                PendingSpawnReservations,
                IsCleared,
                IsExitAvailable);
        }

        public override string ToString()
        {
            return $"CombatActive={IsCombatActive}, SeenEnemy={HasSeenEnemy}, ActiveEnemies={ActiveEnemyCount}, PendingSpawns={PendingSpawnReservations}, Cleared={IsCleared}, ExitAvailable={IsExitAvailable}";
        }

        /// <summary>
        /// Delegates to Equals, so == and != always agree with it.
        /// </summary>
        public static bool operator ==(ArenaProgressState left, ArenaProgressState right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(ArenaProgressState left, ArenaProgressState right)
        {
            return !left.Equals(right);
        }
    }
}

/*
 * Gives callers one place to find an arena's room controller and its player and exit spawn
 * transforms. In Reset and OnValidate, unassigned references are filled from children, inactive
 * ones included. When no marker is found, the spawn properties fall back to this root's transform.
 */
using EvsaRia.Gameplay.Arena;
using UnityEngine;

namespace EvsaRia.Gameplay.Arena
{
    [DisallowMultipleComponent]
    public sealed class ArenaLevelRoot : MonoBehaviour
    {
        [SerializeField] private ArenaRoomController arenaRoom;
        [SerializeField] private ArenaPlayerSpawnPoint playerSpawnPoint;
        [SerializeField] private ArenaExitSpawnPoint exitSpawnPoint;

        public ArenaRoomController ArenaRoom => arenaRoom;

        public Transform PlayerSpawnPoint => playerSpawnPoint != null
            ? playerSpawnPoint.transform
            : transform;

        public Transform ExitSpawnPoint => exitSpawnPoint != null
            ? exitSpawnPoint.transform
            : transform;

        private void Reset()
        {
            CacheReferences();
        }

        private void OnValidate()
        {
            CacheReferences();
        }

        private void CacheReferences()
        {
            // Only empty fields are searched, so inspector assignments are kept.
            if (arenaRoom == null)
            {
                arenaRoom = GetComponentInChildren<ArenaRoomController>(true);
            }

            if (playerSpawnPoint == null)
            {
                playerSpawnPoint = GetComponentInChildren<ArenaPlayerSpawnPoint>(true);
            }

            if (exitSpawnPoint == null)
            {
                exitSpawnPoint = GetComponentInChildren<ArenaExitSpawnPoint>(true);
            }
        }
    }
}

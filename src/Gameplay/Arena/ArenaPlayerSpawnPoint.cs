/*
 * Empty marker whose transform ArenaLevelRoot exposes as the player spawn.
 */
using UnityEngine;

namespace EvsaRia.Gameplay.Arena
{
    [DisallowMultipleComponent]
    public sealed class ArenaPlayerSpawnPoint : MonoBehaviour
    {
    }
}

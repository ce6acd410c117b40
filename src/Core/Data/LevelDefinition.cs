using EvsaRia.Gameplay.Arena;
using UnityEngine;

namespace EvsaRia.Core.Data
{
    /// <summary>
    /// One stage. Without an arena prefab the stage is played in the scene's own arena room.
    /// </summary>
    public sealed class LevelDefinition : ScriptableObject
    {
        [SerializeField] private string displayName = "Arena";
        [SerializeField] private ArenaLevelRoot arenaPrefab;
        [SerializeField] private bool isFinale;

        public string DisplayName => displayName;
        public ArenaLevelRoot ArenaPrefab => arenaPrefab;
        public bool UsesArenaPrefab => arenaPrefab != null;
        public string RuntimeSourceName => UsesArenaPrefab ? arenaPrefab.name : "scene arena";
        public bool IsFinale => isFinale;
    }
}

using System;
using EvsaRia.Gameplay.Combat;
using UnityEngine;

namespace EvsaRia.Core.Data
{
    [Flags]
    public enum ProjectileBehaviorFlags
    {
        None = 0,
        Pierce = 1 << 0
    }

    /// <summary>
    /// A shared projectile type: its id, prefab and behaviour flags.
    /// </summary>
    public sealed class ProjectileTypeDefinition : ScriptableObject
    {
        [SerializeField] private string typeId;
        [SerializeField] private Projectile projectilePrefab;
        [SerializeField] private ProjectileBehaviorFlags flags;

        public string TypeId => typeId;
        public Projectile ProjectilePrefab => projectilePrefab;
        public ProjectileBehaviorFlags Flags => flags;
    }
}

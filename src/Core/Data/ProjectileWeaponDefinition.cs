using EvsaRia.Gameplay.Combat;
using UnityEngine;

namespace EvsaRia.Core.Data
{
    /// <summary>
    /// A reusable weapon: the stats a mount fires with before modifiers.
    /// </summary>
    public sealed class ProjectileWeaponDefinition : ScriptableObject
    {
        [SerializeField] private ProjectileWeaponStats baseStats;

        public ProjectileWeaponStats BaseStats => baseStats;
    }
}

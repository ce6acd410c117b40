using UnityEngine;

namespace EvsaRia.Gameplay.Combat
{
    /// <summary>
    /// Base class for equipment pieces that alter projectile firing through a shared context.
    /// </summary>
    public abstract class ProjectileWeaponModifier : MonoBehaviour
    {
        /// <summary>
        /// Applies this modifier's effect to a mutable projectile firing context.
        /// </summary>
        /// <param name="context">Mutable per-shot context shared by modifier components.</param>
        public virtual void Modify(ref ProjectileWeaponContext context)
        {
        }
    }
}

/*
 * Holds a fire flag that EnemyActor sets and that is read through the FireInputSource boundary.
 * The flag stays as set until it is changed or cleared.
 */
using EvsaRia.Gameplay.Combat;
using UnityEngine;

namespace EvsaRia.Gameplay.Enemies
{
    [DisallowMultipleComponent]
    public sealed class EnemyFireInput : FireInputSource
    {
        [SerializeField] private bool isFiring;

        public override bool IsFiring => isFiring;

        public void SetIsFiring(bool shouldFire)
        {
            isFiring = shouldFire;
        }

        public void Clear()
        {
            isFiring = false;
        }
    }
}

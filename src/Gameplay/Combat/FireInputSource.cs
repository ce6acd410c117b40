/*
 * Base for components that report whether firing is currently held.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.UI;

namespace EvsaRia.Gameplay.Combat
{
    public abstract class FireInputSource : MonoBehaviour
    {
        public abstract bool IsFiring { get; }
    }
}

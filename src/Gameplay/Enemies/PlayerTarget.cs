/*
 * Gives enemies an aim point, a position and a liveness flag for a target. Missing references are
 * filled from this transform and from a Health found on this object or a parent, whenever the
 * component is reset, loaded or edited.
 */
using EvsaRia.Gameplay.Combat;
using UnityEngine;

namespace EvsaRia.Gameplay.Enemies
{
    [DisallowMultipleComponent]
    public sealed class PlayerTarget : MonoBehaviour
    {
        [SerializeField] private Transform aimPoint;
        [SerializeField] private Health health;

        public Transform AimPoint => aimPoint != null ? aimPoint : transform;
        /// <summary>
        /// The conversion to Vector2 drops the aim point's z.
        /// </summary>
        public Vector2 Position => AimPoint.position;
        public Health Health => health;
        /// <summary>
        /// A target without any Health counts as alive.
        /// </summary>
        public bool IsAlive => health == null || health.IsAlive;

        private void Reset()
        {
            CacheReferences();
        }

        private void Awake()
        {
            CacheReferences();
        }

        private void OnValidate()
        {
            CacheReferences();
        }

        private void CacheReferences()
        {
            if (aimPoint == null)
            {
                aimPoint = transform;
            }

            if (health == null)
            {
                health = GetComponent<Health>();

                if (health == null)
                {
                    health = GetComponentInParent<Health>();
                }
            }
        }
    }
}

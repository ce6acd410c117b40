/*
 * Destroys its GameObject when the assigned Health, or the one on the same object, raises Died,
 * either at once or after the configured delay in seconds.
 */
using UnityEngine;
using EvsaRia.Core.Managers;
using UnityEngine.Events;

namespace EvsaRia.Gameplay.Combat
{
    [DisallowMultipleComponent]
    public sealed class DestroyGameObjectOnDeath : MonoBehaviour
    {
        [SerializeField]
        private Health health;

        [SerializeField, Min(0f)]
        private float delay;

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

        private void OnEnable()
        {
            // Subscription follows enable state, so while this component is disabled the object
            // survives death; with no Health found nothing is ever destroyed.
            if (health != null)
            {
                health.Died += HandleDied;
            }
        }

        private void OnDisable()
        {
            if (health != null)
            {
                health.Died -= HandleDied;
            }
        }

        private void HandleDied(DamageEventData _)
        {
            if (delay > 0f)
            {
                Destroy(gameObject, delay);
                return;
            }

            Destroy(gameObject);
        }

        private void CacheReferences()
        {
            // An Inspector-assigned Health is kept; only an empty field falls back to a lookup on
            // this object.
            if (health == null)
            {
                health = GetComponent<Health>();
            }
        }
    }
}

/*
 * Rotates a transform about the z axis to face the controller's final aim direction plus a fixed
 * offset. Running in LateUpdate places the rotation after every Update, including the one where
 * the controller recalculates aim.
 */
using UnityEngine;

namespace EvsaRia.Gameplay.Aim
{
    [DisallowMultipleComponent]
    public sealed class TopDownAimFacing : MonoBehaviour
    {
        [Header("Orientation")]
        [SerializeField] private float rotationOffsetDegrees;

        [Header("References")]
        [SerializeField] private TopDownAimController aimController;
        [SerializeField] private Transform facingTransform;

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

        private void LateUpdate()
        {
            if (aimController == null || facingTransform == null)
            {
                return;
            }

            facingTransform.rotation = Quaternion.Euler(
                0f,
                0f,
                CalculateRotationDegrees(aimController.AimDirection, rotationOffsetDegrees));
        }

        /// <summary>
        /// The angle is atan2(y, x) in degrees plus the offset, e.g. (0,1) with offset -90 gives 0;
        /// a near-zero direction returns just the offset.
        /// </summary>
        public static float CalculateRotationDegrees(Vector2 aimDirection, float rotationOffsetDegrees = 0f)
        {
            if (aimDirection.sqrMagnitude <= 0.0001f)
            {
                return rotationOffsetDegrees;
            }

            return Mathf.Atan2(aimDirection.y, aimDirection.x) * Mathf.Rad2Deg + rotationOffsetDegrees;
        }

        private void CacheReferences()
        {
            // Searches this GameObject first, then its parents, and keeps any controller already
            // assigned.
            if (aimController == null)
            {
                aimController = GetComponent<TopDownAimController>();
                if (aimController == null)
                {
                    aimController = GetComponentInParent<TopDownAimController>();
                }
            }

            if (facingTransform == null)
            {
                facingTransform = transform;
            }
        }
    }
}

/*
 * Each frame this asks an AimInputSource for a world-space cursor point and turns the offset from
 * the aim origin into a unit raw direction. That direction then passes through every active
 * AimModifier under the modifier source root before the final direction is stored. The three aim
 * vectors keep their last values whenever input or conversion fails. References are filled lazily
 * from this GameObject and Camera.main, and RefreshModifiers must run again after modifiers are
 * added or removed.
 */
using System;
using UnityEngine;

namespace EvsaRia.Gameplay.Aim
{
    [DisallowMultipleComponent]
    public sealed class TopDownAimController : MonoBehaviour
    {
        [Header("Aiming")]
        [SerializeField] private Vector2 defaultAimDirection = Vector2.right;

        [Header("References")]
        [SerializeField] private AimInputSource aimInput;
        [SerializeField] private Camera aimCamera;
        [SerializeField] private Transform aimOrigin;
        [SerializeField] private Transform modifierSourceRoot;

        /// <summary>
        /// Starts empty, so no modifiers run until RefreshModifiers fills the cache.
        /// </summary>
        private AimModifier[] aimModifiers = Array.Empty<AimModifier>();
        private Vector2 rawAimDirection = Vector2.right;
        private Vector2 aimDirection = Vector2.right;
        private Vector2 cursorWorldPosition = Vector2.right;

        public Vector2 RawAimDirection => rawAimDirection;
        public Vector2 AimDirection => aimDirection;
        public Vector2 CursorWorldPosition => cursorWorldPosition;
        public Vector2 AimOriginPosition => aimOrigin != null ? aimOrigin.position : transform.position;
        public Transform ModifierSourceRoot => modifierSourceRoot != null ? modifierSourceRoot : transform;

        private void Reset()
        {
            CacheReferences();
            defaultAimDirection = NormalizeOrFallback(defaultAimDirection, Vector2.right);
        }

        private void Awake()
        {
            CacheReferences();
            RefreshModifiers();
            // Seeds the aim from the default direction, e.g. (0,2) gives aim (0,1) and a cursor
            // one unit above the origin.
            InitializeAimState();
        }

        private void OnValidate()
        {
            CacheReferences();
            RefreshModifiers();
            defaultAimDirection = NormalizeOrFallback(defaultAimDirection, Vector2.right);

            // Only outside Play mode, so inspector edits during play do not reset the live aim.
            if (!Application.isPlaying)
            {
                InitializeAimState();
            }
        }

        private void Update()
        {
            RecalculateAim();
        }

        [ContextMenu("Refresh Aim Modifiers")]
        public void RefreshModifiers()
        {
            // Passing true also caches inactive modifiers; they are skipped per frame, so toggling
            // one takes effect without another refresh.
            aimModifiers = ModifierSourceRoot.GetComponentsInChildren<AimModifier>(true);
        }

        public void SetModifierSourceRoot(Transform sourceRoot)
        {
            modifierSourceRoot = sourceRoot != null ? sourceRoot : transform;
            RefreshModifiers();
        }

        public void RecalculateAim()
        {
            if (aimInput == null)
            {
                aimInput = GetComponent<AimInputSource>();
            }

            // With no input source the previous aim values stay as they are.
            if (aimInput == null)
            {
                return;
            }

            if (aimInput.RequiresAimCamera && aimCamera == null)
            {
                aimCamera = Camera.main;
            }

            // This Vector3 is narrowed to Vector2 for the input source, the direction math and the
            // context, so only x and y take part.
            Vector3 origin = aimOrigin != null ? aimOrigin.position : transform.position;
            Vector2 screenPosition = aimInput.ScreenPosition;
            // A failed conversion, such as no camera or an origin behind it, keeps the last cursor
            // and directions.
            if (!aimInput.TryGetWorldPosition(aimCamera, origin, out Vector2 worldPosition))
            {
                return;
            }

            cursorWorldPosition = worldPosition;
            // Falls back to the previous final direction when the cursor sits on the origin.
            rawAimDirection = CalculateAimDirection(origin, worldPosition, aimDirection);

            AimModifierContext context = new AimModifierContext(
                origin,
                screenPosition,
                worldPosition,
                rawAimDirection,
                Time.deltaTime);

            // Modifiers run in cached hierarchy order and share one context by ref, so each sees
            // the direction the previous one left.
            for (int i = 0; i < aimModifiers.Length; i++)
            {
                AimModifier modifier = aimModifiers[i];
                if (modifier == null || !modifier.isActiveAndEnabled)
                {
                    continue;
                }

                modifier.Modify(ref context);
            }

            // A modifier that sets a near-zero direction keeps the previous aim instead of
            // producing a zero vector.
            aimDirection = NormalizeOrFallback(context.AimDirection, aimDirection);
        }

        public static bool TryGetCursorWorldPosition(Camera camera, Vector2 screenPosition, Vector3 aimOrigin, out Vector2 worldPosition)
        {
            if (camera == null)
            {
                worldPosition = default;
                return false;
            }

            // A negative z means the origin lies behind the camera, where no valid projection
            // exists.
            Vector3 screenAnchor = camera.WorldToScreenPoint(aimOrigin);
            if (screenAnchor.z < 0f)
            {
                worldPosition = default;
                return false;
            }

            // Using the origin's depth puts the cursor point on the plane through the origin
            // rather than on the near plane.
            worldPosition = camera.ScreenToWorldPoint(new Vector3(screenPosition.x, screenPosition.y, screenAnchor.z));
            return true;
        }

        public static Vector2 CalculateAimDirection(Vector2 aimOrigin, Vector2 cursorWorldPosition, Vector2 fallbackDirection)
        {
            // Example: origin (1,1) and cursor (4,5) give offset (3,4) and direction (0.6,0.8).
            return NormalizeOrFallback(cursorWorldPosition - aimOrigin, fallbackDirection);
        }

        /// <summary>
        /// Fills only null references, so inspector assignments are kept.
        /// </summary>
        private void CacheReferences()
        {
            if (aimInput == null)
            {
                aimInput = GetComponent<AimInputSource>();
            }

            if (aimOrigin == null)
            {
                aimOrigin = transform;
            }

            if (aimInput != null && aimInput.RequiresAimCamera && aimCamera == null)
            {
                aimCamera = Camera.main;
            }

            if (modifierSourceRoot == null)
            {
                modifierSourceRoot = transform;
            }
        }

        private void InitializeAimState()
        {
            aimDirection = NormalizeOrFallback(defaultAimDirection, Vector2.right);
            rawAimDirection = aimDirection;
            cursorWorldPosition = AimOriginPosition + aimDirection;
        }

        private static Vector2 NormalizeOrFallback(Vector2 direction, Vector2 fallbackDirection)
        {
            // Squared length at or below 0.0001 counts as zero, e.g. (0.005,0.005) gives 0.00005;
            // if the fallback is also that short, the result is Vector2.right.
            if (direction.sqrMagnitude > 0.0001f)
            {
                return direction.normalized;
            }

            if (fallbackDirection.sqrMagnitude > 0.0001f)
            {
                return fallbackDirection.normalized;
            }

            return Vector2.right;
        }
    }
}

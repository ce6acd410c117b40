/*
 * Places this transform, used as a camera follow target, each LateUpdate. It starts from a point
 * blended from the player toward the cursor by cursorInfluence. It then limits that point's
 * viewport distance from the player to playerCenterRadiusViewport, so a camera centred on the
 * target keeps the player near the middle of the screen. Missing references are resolved from the
 * aim controller, the parent or Camera.main. DefaultExecutionOrder(-100) makes this LateUpdate run
 * before scripts with default order.
 */
using EvsaRia.Gameplay.Aim;
using UnityEngine;

namespace EvsaRia.Gameplay.Cameras
{
    /// <summary>
    /// Moves the camera follow target between the player and cursor while keeping the player near the center of the view.
    /// </summary>
    [DefaultExecutionOrder(-100)]
    [DisallowMultipleComponent]
    public sealed class TopDownCursorCameraTarget : MonoBehaviour
    {
        [Header("References")]
        [SerializeField] private Transform playerTarget;
        [SerializeField] private TopDownAimController aimController;
        [SerializeField] private Camera referenceCamera;

        [Header("Behavior")]
        [SerializeField, Range(0f, 1f)] private float cursorInfluence = 1f;
        /// <summary>
        /// The viewport is 0 to 1 with its centre at 0.5, so the 0.45 cap keeps the player's offset
        /// from the view centre inside the screen.
        /// </summary>
        [SerializeField, Range(0f, 0.45f)] private float playerCenterRadiusViewport = 0.18f;

        /// <summary>
        /// Reading position as a Vector2 drops z.
        /// </summary>
        public Vector2 CurrentTargetPosition => transform.position;
        public float CursorInfluence => cursorInfluence;
        public float PlayerCenterRadiusViewport => playerCenterRadiusViewport;

        private void Reset()
        {
            CacheReferences();
            SnapToPlayer();
        }

        private void Awake()
        {
            CacheReferences();
            SnapToPlayer();
        }

        private void OnValidate()
        {
            CacheReferences();
            // These clamps repeat the Range limits for values that do not come from the inspector
            // slider.
            cursorInfluence = Mathf.Clamp01(cursorInfluence);
            playerCenterRadiusViewport = Mathf.Clamp(playerCenterRadiusViewport, 0f, 0.45f);
            // In edit mode the target sits on the player. During play, LateUpdate moves it.
            if (!Application.isPlaying)
            {
                SnapToPlayer();
            }
        }

        private void LateUpdate()
        {
            RecalculateTargetPosition();
        }

        /// <summary>
        /// Recalculates the camera follow target from the player and current cursor position.
        /// </summary>
        public void RecalculateTargetPosition()
        {
            CacheReferences();
            // Without a player or an aim controller, the target keeps its last position.
            if (playerTarget == null || aimController == null)
            {
                return;
            }

            if (referenceCamera == null)
            {
                referenceCamera = Camera.main;
            }

            Vector3 playerPosition = playerTarget.position;
            Vector2 followPosition = CalculateFollowPosition(
                referenceCamera,
                playerPosition,
                aimController.CursorWorldPosition,
                cursorInfluence,
                playerCenterRadiusViewport);
            // The target stays at the player's depth.
            transform.position = new Vector3(followPosition.x, followPosition.y, playerPosition.z);
        }

        /// <summary>
        /// Calculates a follow point that keeps the player fixed near the camera center.
        /// </summary>
        /// <param name="referenceCamera">Camera used for viewport conversions.</param>
        /// <param name="playerPosition">World-space player position.</param>
        /// <param name="cursorWorldPosition">World-space cursor position.</param>
        /// <param name="cursorInfluence">0 = player, 1 = cursor.</param>
        /// <param name="playerCenterRadiusViewport">Max viewport distance from camera center for the player.</param>
        /// <returns>World-space X/Y follow position.</returns>
        public static Vector2 CalculateFollowPosition(
            Camera referenceCamera,
            Vector3 playerPosition,
            Vector2 cursorWorldPosition,
            float cursorInfluence,
            float playerCenterRadiusViewport)
        {
            // Example: player (0,0), cursor (10,0) and influence 0.5 give (5,0). Influence 0 stays
            // on the player.
            Vector2 desiredWorldPosition = Vector2.Lerp(
                playerPosition,
                cursorWorldPosition,
                Mathf.Clamp01(cursorInfluence));

            // Without a camera there is no viewport clamp, only the blend.
            if (referenceCamera == null)
            {
                return desiredWorldPosition;
            }

            Vector3 playerViewport = referenceCamera.WorldToViewportPoint(playerPosition);
            // A negative viewport z means the player is behind the camera. The player's own X/Y
            // are returned in that case.
            if (playerViewport.z < 0f)
            {
                return playerPosition;
            }

            // Both points are projected at the player's z so their viewport coordinates are
            // comparable.
            Vector3 desiredViewport = referenceCamera.WorldToViewportPoint(new Vector3(
                desiredWorldPosition.x,
                desiredWorldPosition.y,
                playerPosition.z));

            // The Vector2 conversion drops viewport depth, so the offset is in screen fractions.
            Vector2 playerOffset = desiredViewport - playerViewport;
            // Example: offset (0.3,0.4) has length 0.5. With radius 0.18 it shrinks to
            // (0.108,0.144).
            Vector2 clampedOffset = Vector2.ClampMagnitude(
                playerOffset,
                Mathf.Clamp(playerCenterRadiusViewport, 0f, 0.45f));

            Vector2 destinationViewport = (Vector2)playerViewport + clampedOffset;
            // Unprojecting at the player's viewport depth puts the result back on the player's
            // plane.
            Vector3 followWorld = referenceCamera.ViewportToWorldPoint(new Vector3(destinationViewport.x, destinationViewport.y, playerViewport.z));
            return new Vector2(followWorld.x, followWorld.y);
        }

        private void CacheReferences()
        {
            // Fallback order: the aim controller's transform, then this object's parent. An aim
            // controller is then looked up on the resolved player.
            if (playerTarget == null && aimController != null)
            {
                playerTarget = aimController.transform;
            }

            if (playerTarget == null && transform.parent != null)
            {
                playerTarget = transform.parent;
            }

            if (aimController == null && playerTarget != null)
            {
                aimController = playerTarget.GetComponent<TopDownAimController>();
            }

            if (referenceCamera == null)
            {
                referenceCamera = Camera.main;
            }
        }

        private void SnapToPlayer()
        {
            // With no player there is nothing to snap to, so the position is left unchanged.
            if (playerTarget == null)
            {
                return;
            }

            transform.position = playerTarget.position;
        }
    }
}

/*
 * Turns a Vector2 action from an Input System asset into the MoveVector that movement reads. The
 * action is looked up by name on Awake and enable, enabled only when it is not already on, and
 * read each frame with its length capped at 1. Disabling zeroes the vector and turns the action
 * off only if this component turned it on.
 */
using UnityEngine;
using UnityEngine.InputSystem;

namespace EvsaRia.Gameplay.Movement
{
    /// <summary>
    /// Reads a configured InputActionAsset through a MoveInputSource boundary.
    /// The asset is configured in Inspector so Unity can choose the active input backend.
    /// </summary>
    public sealed class TopDownMoveInput : MoveInputSource
    {
        private const string DefaultInputActionsAssetPath = "Assets/InputSystem_Actions.inputactions";

        /// <summary>
        /// Looked up in the asset as a map name and an action name separated by a slash. A blank
        /// value is restored in OnValidate.
        /// </summary>
        [SerializeField] private string moveActionName = "Player/Move";
        [Header("Input")]
        [SerializeField] private InputActionAsset inputActions;

        [SerializeField] private bool autoEnableAction = true;

        private InputAction moveAction;
        /// <summary>
        /// Records whether this component turned the action on, so OnDisable doesn't disable an
        /// action that other code enabled.
        /// </summary>
        private bool enabledActionLocally;
        private Vector2 moveVector;

        public override Vector2 MoveVector => moveVector;

        private void Awake()
        {
            moveAction = FindMoveAction();
        }

        private void OnEnable()
        {
            moveAction = FindMoveAction();

            // With auto-enable off, enabling the action is left to other code.
            if (!autoEnableAction || moveAction == null || moveAction.enabled)
            {
                return;
            }

            moveAction.Enable();
            enabledActionLocally = true;
        }

        private void OnDisable()
        {
            if (enabledActionLocally && moveAction != null)
            {
                moveAction.Disable();
            }

            enabledActionLocally = false;
            moveVector = Vector2.zero;
        }

        private void Update()
        {
            // Retries the lookup, and the enable, each frame until the asset or action exists,
            // reporting no movement meanwhile.
            if (moveAction == null)
            {
                OnEnable();
                moveVector = Vector2.zero;
                return;
            }

            // Input longer than 1 is normalized, so (1,1) becomes about (0.71, 0.71). Analog
            // values below length 1 keep their size.
            moveVector = NormalizeMoveInput(moveAction.ReadValue<Vector2>());
        }

        private void OnValidate()
        {
            if (string.IsNullOrWhiteSpace(moveActionName))
            {
                moveActionName = "Player/Move";
            }
        }

        private InputAction FindMoveAction()
        {
            // A missing asset returns null without a warning.
            if (inputActions == null)
            {
                return null;
            }

            InputAction foundMoveAction = inputActions.FindAction(moveActionName, throwIfNotFound: false);

            if (foundMoveAction == null)
            {
                Debug.LogWarning($"{nameof(TopDownMoveInput)} could not find the action '{moveActionName}'.", this);
            }

            return foundMoveAction;
        }

        private static Vector2 NormalizeMoveInput(Vector2 input)
        {
            return input.sqrMagnitude > 1f ? input.normalized : input;
        }
    }
}

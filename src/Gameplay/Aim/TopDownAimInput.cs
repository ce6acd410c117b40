/*
 * Supplies the aim cursor from the pointer. It reads a screen position from a named action in an
 * input action asset, or from the current pointer device when no action is resolved, and converts
 * it to world space through TopDownAimController's projection helper. Because RequiresAimCamera is
 * true, the controller looks up Camera.main for it.
 */
using UnityEngine;
using UnityEngine.InputSystem;

namespace EvsaRia.Gameplay.Aim
{
    public sealed class TopDownAimInput : AimInputSource
    {
        private const string DefaultInputActionsAssetPath = "Assets/InputSystem_Actions.inputactions";

        [Header("Input")]
        [SerializeField] private InputActionAsset inputActions;
        [SerializeField] private string pointerActionName = "UI/Point";
        [SerializeField] private bool autoEnableAction = true;

        private InputAction pointerAction;
        /// <summary>
        /// Records whether OnEnable turned the action on, so OnDisable only disables an action this
        /// component enabled and leaves others running.
        /// </summary>
        private bool enabledActionLocally;

        public override bool RequiresAimCamera => true;

        public override Vector2 ScreenPosition => ReadScreenPosition();

        public override bool TryGetWorldPosition(Camera aimCamera, Vector2 aimOrigin, out Vector2 worldPosition)
        {
            Vector2 screenPosition = ReadScreenPosition();
            return TopDownAimController.TryGetCursorWorldPosition(aimCamera, screenPosition, aimOrigin, out worldPosition);
        }

        private void Awake()
        {
            pointerAction = FindPointerAction();
        }

        private void OnEnable()
        {
            // The action is resolved again on every enable, picking up an asset or name changed
            // while disabled.
            pointerAction = FindPointerAction();
            if (!autoEnableAction || pointerAction == null || pointerAction.enabled)
            {
                return;
            }

            pointerAction.Enable();
            enabledActionLocally = true;
        }

        private void OnDisable()
        {
            if (enabledActionLocally && pointerAction != null)
            {
                pointerAction.Disable();
            }

            enabledActionLocally = false;
        }

        private void OnValidate()
        {
            if (string.IsNullOrWhiteSpace(pointerActionName))
            {
                pointerActionName = "UI/Point";
            }
        }

        private InputAction FindPointerAction()
        {
            if (inputActions == null)
            {
                return null;
            }

            // A missing action returns null instead of throwing, so ReadScreenPosition reads the
            // pointer device directly; a missing asset returns null without a warning.
            InputAction action = inputActions.FindAction(pointerActionName, throwIfNotFound: false);
            if (action == null)
            {
                Debug.LogWarning(
                    $"{nameof(TopDownAimInput)} could not find the action '{pointerActionName}'. Falling back to the active pointer device.",
                    this);
            }

            return action;
        }

        private Vector2 ReadScreenPosition()
        {
            if (pointerAction != null)
            {
                return pointerAction.ReadValue<Vector2>();
            }

            // With neither an action nor a pointer device the position is the screen origin (0,0).
            return Pointer.current != null
                ? Pointer.current.position.ReadValue()
                : Vector2.zero;
        }
    }
}

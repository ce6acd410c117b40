/*
 * Reports fire input as true while a named action from an assigned Input System asset is pressed.
 * The action is looked up on Awake and again on every enable. It is enabled only when
 * autoEnableAction is set and the action is not already enabled. On disable it is turned off only
 * if this component was the one that enabled it.
 */
using UnityEngine;
using UnityEngine.InputSystem;

namespace EvsaRia.Gameplay.Combat
{
    /// <summary>
    /// Reads the attack action from the shared Input System asset.
    /// </summary>
    public sealed class TopDownFireInput : FireInputSource
    {
        private const string DefaultInputActionsAssetPath = "Assets/InputSystem_Actions.inputactions";

        [Header("Input")]
        [SerializeField] private InputActionAsset inputActions;
        /// <summary>
        /// The "Map/Action" path form is accepted by InputActionAsset.FindAction.
        /// </summary>
        [SerializeField] private string fireActionName = "Player/Attack";
        [SerializeField] private bool autoEnableAction = true;

        private InputAction fireAction;
        /// <summary>
        /// Records that this component enabled the action, so OnDisable leaves actions enabled
        /// elsewhere alone.
        /// </summary>
        private bool enabledActionLocally;

        public override bool IsFiring => ReadIsFiring();

        private void Awake()
        {
            fireAction = FindFireAction();
        }
        private void OnEnable()
        {
            // Looking the action up again on each enable picks up a changed asset or action name.
            fireAction = FindFireAction();
            // An action that is already enabled is not flagged, so this component will not disable
            // it later.
            if (!autoEnableAction || fireAction == null || fireAction.enabled)
            {
                return;
            }

            fireAction.Enable();
            enabledActionLocally = true;
        }

        private void OnDisable()
        {
            if (enabledActionLocally && fireAction != null)
            {
                fireAction.Disable();
            }

            enabledActionLocally = false;
        }

        private void OnValidate()
        {
            if (string.IsNullOrWhiteSpace(fireActionName))
            {
                fireActionName = "Player/Attack";
            }
        }

        private InputAction FindFireAction()
        {
            if (inputActions == null)
            {
                return null;
            }

            InputAction action = inputActions.FindAction(fireActionName);
            if (action == null)
            {
                // On a failed lookup the action is null and IsFiring stays false.
                Debug.LogWarning($"{nameof(TopDownFireInput)} could not find the action '{fireActionName}'.", this);
            }

            return action;
        }

        private bool ReadIsFiring()
        {
            return fireAction != null && fireAction.IsPressed();
        }
    }
}

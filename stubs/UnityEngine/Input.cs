// Stand-in for Unity's Input System package: action assets, actions and the pointer. SetValue is
// the stand-in's own entry: the keyboard and mouse stand-in sets an action's value or the
// pointer's position through it.
using System;
using System.Collections.Generic;

namespace UnityEngine.InputSystem
{
    public sealed class InputActionAsset : ScriptableObject
    {
        private readonly List<InputActionMap> actionMaps = new List<InputActionMap>();

        public InputActionMap AddActionMap(string name)
        {
            InputActionMap map = new InputActionMap(name);
            actionMaps.Add(map);
            return map;
        }

        /// <summary>
        /// Takes "Map/Action".
        /// </summary>
        public InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false)
        {
            // Only the "Map/Action" form is found here; a bare action name or an action id, which
            // Unity also accepts, gives null or throws.
            string[] parts = actionNameOrId.Split('/');
            InputActionMap map = parts.Length == 2 ? actionMaps.Find(candidate => candidate.name == parts[0]) : null;
            InputAction action = map?.FindAction(parts[1]);
            if (action == null && throwIfNotFound)
            {
                throw new ArgumentException($"No action '{actionNameOrId}' in asset '{name}'.");
            }

            return action;
        }
    }

    public sealed class InputActionMap
    {
        private readonly List<InputAction> actions = new List<InputAction>();

        internal InputActionMap(string name)
        {
            this.name = name;
        }

        public string name { get; }

        public InputAction AddAction(string name)
        {
            InputAction action = new InputAction(name);
            actions.Add(action);
            return action;
        }

        internal InputAction FindAction(string actionName) => actions.Find(action => action.name == actionName);
    }

    public sealed class InputAction
    {
        private object value;

        internal InputAction(string name)
        {
            this.name = name;
        }

        public string name { get; }
        public bool enabled { get; private set; }

        public void Enable() => enabled = true;
        public void Disable() => enabled = false;

        /// <summary>
        /// A disabled action reads as its default value.
        /// </summary>
        public TValue ReadValue<TValue>() where TValue : struct
        {
            // A value stored as another type also reads as default here, where Unity throws.
            return enabled && value is TValue typed ? typed : default;
        }

        public bool IsPressed() => enabled && value is float amount && amount >= 0.5f;

        public void SetValue(object newValue) => value = newValue;
    }

    public sealed class Vector2Control
    {
        private Vector2 value;

        public Vector2 ReadValue() => value;

        public void SetValue(Vector2 newValue) => value = newValue;
    }

    public sealed class Pointer
    {
        /// <summary>
        /// Never null here, while Unity's Pointer.current is null when no pointer device is
        /// present.
        /// </summary>
        public static Pointer current { get; internal set; } = new Pointer();

        public Vector2Control position { get; } = new Vector2Control();
    }
}

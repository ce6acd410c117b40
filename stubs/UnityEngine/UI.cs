// Stand-in for Unity's UI (uGUI), its EventSystem, the Input System's UI module and TextMeshPro.
// Layout and looks are kept as values. The UI module is also the UI side of the keyboard and mouse
// stand-in: Move, Submit and Click are its own entries, not Unity names.
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

namespace UnityEngine
{
    public enum RenderMode
    {
        ScreenSpaceOverlay = 0
    }

    public sealed class Canvas : Behaviour
    {
        public RenderMode renderMode;
        public int sortingOrder;
    }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha = 1f;
        public bool interactable = true;
        public bool blocksRaycasts = true;
    }
}

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        public Color color = Color.white;
    }

    public sealed class Image : Graphic
    {
    }

    public sealed class CanvasScaler : MonoBehaviour
    {
        public enum ScaleMode
        {
            ScaleWithScreenSize = 1
        }

        public enum ScreenMatchMode
        {
            MatchWidthOrHeight = 0
        }

        public ScaleMode uiScaleMode;
        public Vector2 referenceResolution;
        public ScreenMatchMode screenMatchMode;
        public float matchWidthOrHeight;
    }

    public sealed class GraphicRaycaster : MonoBehaviour
    {
    }

    [Serializable]
    public struct Navigation
    {
        public enum Mode
        {
            None = 0,
            Explicit = 4
        }

        public Mode mode;
        public Selectable selectOnUp;
        public Selectable selectOnDown;
        public Selectable selectOnLeft;
        public Selectable selectOnRight;
    }

    [Serializable]
    public struct ColorBlock
    {
        public Color normalColor;
        public Color highlightedColor;
        public Color pressedColor;
        public Color selectedColor;
        public Color disabledColor;
        public float colorMultiplier;
        public float fadeDuration;
    }

    public class Selectable : MonoBehaviour
    {
        public enum Transition
        {
            ColorTint = 1
        }

        public Transition transition;
        public Graphic targetGraphic;
        public ColorBlock colors;
        public Navigation navigation;

        /// <summary>
        /// Reached only while it is active and enabled and every CanvasGroup above it is interactable
        /// and blocks raycasts.
        /// </summary>
        internal bool IsReachable()
        {
            if (!isActiveAndEnabled)
            {
                return false;
            }

            for (Transform current = transform; current != null; current = current.parent)
            {
                foreach (CanvasGroup group in current.GetComponents<CanvasGroup>())
                {
                    if (!group.interactable || !group.blocksRaycasts)
                    {
                        return false;
                    }
                }
            }

            return true;
        }
    }

    public sealed class Button : Selectable
    {
        public ButtonClickedEvent onClick = new ButtonClickedEvent();

        [Serializable]
        public sealed class ButtonClickedEvent : UnityEvent
        {
        }
    }
}

namespace UnityEngine.EventSystems
{
    public enum MoveDirection
    {
        Left = 0,
        Up = 1,
        Right = 2
    }

    public sealed class EventSystem : MonoBehaviour
    {
        public static EventSystem current { get; private set; }

        public GameObject currentSelectedGameObject { get; private set; }

        /// <summary>
        /// Only stores the object; Unity's version also sends deselect and select events to the old
        /// and new selections.
        /// </summary>
        public void SetSelectedGameObject(GameObject selected) => currentSelectedGameObject = selected;

        private void OnEnable() => current = this;

        private void OnDisable()
        {
            if (current == this)
            {
                current = null;
            }
        }
    }
}

namespace UnityEngine.InputSystem.UI
{
    public sealed class InputSystemUIInputModule : MonoBehaviour
    {
        public InputActionAsset actionsAsset { get; set; }
        public bool deselectOnBackgroundClick { get; set; } = true;

        public void AssignDefaultActions()
        {
            // Only sets a new asset; Unity's version also builds the default UI actions and points
            // the module's point, click, move, submit and other action references at them.
            actionsAsset = ScriptableObject.CreateInstance<InputActionAsset>();
        }

        /// <summary>
        /// Moves the selection along the selected button's explicit navigation.
        /// </summary>
        public bool Move(MoveDirection direction)
        {
            Selectable selected = Selected();
            if (selected == null || selected.navigation.mode != Navigation.Mode.Explicit)
            {
                return false;
            }

            Navigation navigation = selected.navigation;
            Selectable next = direction switch
            {
                MoveDirection.Left => navigation.selectOnLeft,
                MoveDirection.Right => navigation.selectOnRight,
                MoveDirection.Up => navigation.selectOnUp,
                _ => navigation.selectOnDown
            };
            if (next == null || !next.IsReachable())
            {
                return false;
            }

            GetComponent<EventSystem>().SetSelectedGameObject(next.gameObject);
            return true;
        }

        public bool Submit() => Press(Selected() as Button);

        public bool Click(GameObject target)
        {
            Button button = target != null ? target.GetComponentInParent<Button>() : null;
            if (button == null || !button.IsReachable())
            {
                return false;
            }

            GetComponent<EventSystem>().SetSelectedGameObject(button.gameObject);
            return Press(button);
        }

        private Selectable Selected()
        {
            GameObject selected = GetComponent<EventSystem>().currentSelectedGameObject;
            return selected != null ? selected.GetComponent<Selectable>() : null;
        }

        private static bool Press(Button button)
        {
            if (button == null || !button.IsReachable())
            {
                return false;
            }

            button.onClick.Invoke();
            return true;
        }
    }
}

namespace TMPro
{
    public enum FontStyles
    {
        Normal = 0,
        Bold = 1
    }

    public enum TextAlignmentOptions
    {
        TopLeft = 257,
        Center = 514
    }

    public enum TextWrappingModes
    {
        Normal = 1
    }

    public enum TextOverflowModes
    {
        Overflow = 0
    }

    public sealed class TMP_FontAsset : ScriptableObject
    {
    }

    /// <summary>
    /// Loading the settings provides a default font asset, as TMP's essential resources do.
    /// </summary>
    public sealed class TMP_Settings : ScriptableObject
    {
        private TMP_FontAsset defaultFont;

        /// <summary>
        /// Stays null until LoadDefaultSettings or GetSettings runs, so defaultFontAsset gives null
        /// before then; in TextMesh Pro, reading instance loads the settings asset from Resources
        /// on first use.
        /// </summary>
        public static TMP_Settings instance { get; private set; }

        public static TMP_FontAsset defaultFontAsset => instance != null ? instance.defaultFont : null;

        public static TMP_Settings LoadDefaultSettings()
        {
            if (instance == null)
            {
                instance = CreateInstance<TMP_Settings>();
                instance.defaultFont = CreateInstance<TMP_FontAsset>();
                instance.defaultFont.name = "LiberationSans SDF";
            }

            return instance;
        }

        public static TMP_Settings GetSettings() => LoadDefaultSettings();
    }

    public sealed class TextMeshProUGUI : Graphic
    {
        public string text;
        public TMP_FontAsset font;
        public float fontSize;
        public FontStyles fontStyle;
        public TextAlignmentOptions alignment;
        public TextWrappingModes textWrappingMode;
        public TextOverflowModes overflowMode;
        public bool richText;
        public bool enableAutoSizing;
    }
}

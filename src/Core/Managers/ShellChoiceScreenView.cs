/*
 * Builds a full-screen overlay canvas in code on first use and reuses it for every later showing.
 * Show fills the header from RunData, rebuilds one button card per debuff option laid out in a
 * centered row with wrap-around keyboard and gamepad navigation, makes the canvas visible and
 * selects the first card. A clicked or submitted card reports its position in the option list
 * through the callback given to Show; Hide drops that callback, makes the canvas invisible and
 * non-interactive, and clears the EventSystem selection. Showing and hiding only change the
 * CanvasGroup, so the hierarchy stays alive between showings.
 */
using System;
using System.Collections.Generic;
using EvsaRia.Core.Data;
using EvsaRia.Core.Runtime;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem.UI;
using UnityEngine.UI;

namespace EvsaRia.Core.Managers
{
    /// <summary>
    /// Builds the current option-selection UI at runtime: a subdued full-screen overlay,
    /// a translucent center dialog, and floating debuff choice cards.
    /// </summary>
    [DisallowMultipleComponent]
    public sealed class ShellChoiceScreenView : MonoBehaviour
    {
        private static readonly Color OverlayColor = new Color(0.04f, 0.06f, 0.08f, 0.86f);
        private static readonly Color PanelColor = new Color(0.09f, 0.12f, 0.16f, 0.98f);
        private static readonly Color CardColor = new Color(0.16f, 0.20f, 0.25f, 1f);
        private static readonly Color AccentColor = new Color(0.31f, 0.85f, 0.96f, 1f);
        private static readonly Color DebuffColor = new Color(1f, 0.54f, 0.54f, 1f);
        /// <summary>
        /// Design-space size: every size and offset below is in these units, and the CanvasScaler
        /// rescales them to the real screen.
        /// </summary>
        private static readonly Vector2 ReferenceResolution = new Vector2(1920f, 1080f);

        private Canvas screenCanvas;
        private CanvasScaler canvasScaler;
        private GraphicRaycaster graphicRaycaster;
        private CanvasGroup canvasGroup;

        private RectTransform panelRoot;
        private RectTransform cardContainer;
        private TextMeshProUGUI titleText;
        private TextMeshProUGUI subtitleText;
        private TextMeshProUGUI footerText;

        private TMP_FontAsset sharedFontAsset;
        /// <summary>
        /// Set by Show and cleared by Hide, so a card click after hiding invokes nothing.
        /// </summary>
        private Action<int> onChoiceSelected;

        /// <summary>
        /// One entry per card on screen; emptied and refilled on every Show.
        /// </summary>
        private readonly List<ChoiceCardWidgets> choiceCards = new List<ChoiceCardWidgets>();

        /// <summary>
        /// True only when alpha is above 0.001 and raycasts are blocked, which SetVisible always
        /// sets together.
        /// </summary>
        public bool IsVisible => canvasGroup != null && canvasGroup.alpha > 0.001f && canvasGroup.blocksRaycasts;
        public int VisibleChoiceCount => choiceCards.Count;

        private void Awake()
        {
            // Building and then hiding at once keeps the overlay from appearing or blocking input
            // before the first Show.
            EnsureBuilt();
            HideImmediate();
        }

        public void Show(RunData runData, Action<int> choiceSelectedCallback)
        {
            EnsureBuilt();
            // The EventSystem is ensured here so SelectFirstChoice at the end of Show has one to
            // set the selection on.
            EnsureEventSystem();

            onChoiceSelected = choiceSelectedCallback;
            PopulateHeader(runData);
            // runData may be null; PopulateChoices then gets null and shows the empty-options
            // footer.
            PopulateChoices(runData?.CurrentDebuffChoiceOptions);
            SetVisible(true);
            SelectFirstChoice();
        }

        public void Hide()
        {
            onChoiceSelected = null;
            SetVisible(false);
            ClearSelection();
        }

        public void HideImmediate()
        {
            // Same as Hide: alpha is written directly, so there is no fade to skip.
            Hide();
        }

        private void EnsureBuilt()
        {
            // canvasGroup serves as the built flag: it is assigned only in this method, so later
            // calls return early instead of creating a second overlay.
            if (canvasGroup != null)
            {
                return;
            }

            EnsureTmpResources();
            sharedFontAsset = LoadSharedFontAsset();

            var rootRect = GetComponent<RectTransform>();
            if (rootRect == null)
            {
                rootRect = gameObject.AddComponent<RectTransform>();
            }

            // Stretching the root to its parent with zero offsets makes the overlay cover the
            // whole screen.
            rootRect.anchorMin = Vector2.zero;
            rootRect.anchorMax = Vector2.one;
            rootRect.offsetMin = Vector2.zero;
            rootRect.offsetMax = Vector2.zero;

            screenCanvas = GetComponent<Canvas>();
            if (screenCanvas == null)
            {
                screenCanvas = gameObject.AddComponent<Canvas>();
            }

            screenCanvas.renderMode = RenderMode.ScreenSpaceOverlay;
            // Sort order 200 draws this overlay above screen-space overlay canvases with a lower
            // sort order.
            screenCanvas.sortingOrder = 200;

            canvasScaler = GetComponent<CanvasScaler>();
            if (canvasScaler == null)
            {
                canvasScaler = gameObject.AddComponent<CanvasScaler>();
            }

            canvasScaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            canvasScaler.referenceResolution = ReferenceResolution;
            canvasScaler.screenMatchMode = CanvasScaler.ScreenMatchMode.MatchWidthOrHeight;
            // 0.5 weighs width and height equally, so a screen whose aspect differs from 1920x1080
            // scales by a compromise between the two ratios.
            canvasScaler.matchWidthOrHeight = 0.5f;

            graphicRaycaster = GetComponent<GraphicRaycaster>();
            if (graphicRaycaster == null)
            {
                graphicRaycaster = gameObject.AddComponent<GraphicRaycaster>();
            }

            canvasGroup = GetComponent<CanvasGroup>();
            if (canvasGroup == null)
            {
                canvasGroup = gameObject.AddComponent<CanvasGroup>();
            }

            // Overlay, panel, header and footer are created once here; only the cards inside
            // cardContainer change per Show.
            var overlayRoot = CreateRect("Overlay", transform, Vector2.zero, Vector2.one, Vector2.zero, Vector2.zero);
            overlayRoot.gameObject.AddComponent<Image>().color = OverlayColor;

            panelRoot = CreateRect("Panel", overlayRoot, new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f), new Vector2(1440f, 820f), Vector2.zero);
            panelRoot.gameObject.AddComponent<Image>().color = PanelColor;

            CreateAccentBar(panelRoot, new Vector2(0.5f, 1f), new Vector2(0.5f, 1f), new Vector2(1160f, 8f), new Vector2(0f, -24f));

            titleText = CreateText(
                "Title",
                panelRoot,
                "BODY STABILIZATION",
                54,
                FontStyles.Bold,
                TextAlignmentOptions.Center,
                Color.white,
                new Vector2(0.5f, 1f),
                new Vector2(0.5f, 1f),
                new Vector2(1160f, 72f),
                new Vector2(0f, -88f));

            subtitleText = CreateText(
                "Subtitle",
                panelRoot,
                string.Empty,
                24,
                FontStyles.Normal,
                TextAlignmentOptions.Center,
                new Color(0.84f, 0.90f, 0.95f, 1f),
                new Vector2(0.5f, 1f),
                new Vector2(0.5f, 1f),
                new Vector2(1180f, 86f),
                new Vector2(0f, -156f));

            // The 1240-unit width of this container is the row that PopulateChoices divides among
            // the cards.
            cardContainer = CreateRect("Cards", panelRoot, new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f), new Vector2(1240f, 410f), new Vector2(0f, -10f));

            footerText = CreateText(
                "Footer",
                panelRoot,
                "Click a glitch or navigate with keyboard/gamepad and submit.",
                22,
                FontStyles.Normal,
                TextAlignmentOptions.Center,
                new Color(0.76f, 0.83f, 0.88f, 1f),
                new Vector2(0.5f, 0f),
                new Vector2(0.5f, 0f),
                new Vector2(1180f, 72f),
                new Vector2(0f, 52f));
        }

        private void PopulateHeader(RunData runData)
        {
            // Every header part has a fallback, so a null run, level or upgrade still yields a
            // full sentence such as "Arena cleared. Installed new body at shell tier 0." followed
            // by the default hint.
            var levelName = runData != null && runData.CurrentLevel != null
                ? runData.CurrentLevel.DisplayName
                : "Arena";

            var shellTier = runData != null ? runData.ShellTier : 0;
            var latestUpgrade = runData != null ? runData.LatestAppliedUpgrade : null;
            var upgradeName = latestUpgrade != null ? latestUpgrade.DisplayName : "new body";
            var upgradeSummary = latestUpgrade != null && !string.IsNullOrWhiteSpace(latestUpgrade.ShortDescription)
                ? latestUpgrade.ShortDescription
                : "Choose one glitch to stabilize it for the next arena.";

            titleText.text = "BODY STABILIZATION";
            subtitleText.text = $"{levelName} cleared. Installed {upgradeName} at shell tier {shellTier}. {upgradeSummary}";
        }

        private void PopulateChoices(IReadOnlyList<ShellChoiceDefinition> choices)
        {
            // Old cards go first, so an empty or null list leaves no stale cards behind.
            ClearChoiceCards();

            if (choices == null || choices.Count == 0)
            {
                footerText.text = "No debuff choices are configured for this stage.";
                return;
            }

            footerText.text = "Click a glitch or navigate with keyboard/gamepad and submit.";

            var actualCount = choices.Count;
            var spacing = 36f;
            // Cards share the 1240-unit row with 36-unit gaps: for 3 options, width = (1240 - 2 *
            // 36) / 3 ≈ 389.3.
            var width = actualCount > 0 ? (1240f - spacing * (actualCount - 1)) / actualCount : 1240f;

            for (int i = 0; i < actualCount; i++)
            {
                // Offsets center the row on the container: with 3 cards the step is about 425.3,
                // giving x of -425.3, 0 and 425.3, so the outer edges land at ±620.
                var offsetX = (width + spacing) * i - (width + spacing) * (actualCount - 1) * 0.5f;
                var card = CreateChoiceCard(i, width, new Vector2(offsetX, 0f));
                // The loop index is the position in choices, and it is the value the callback
                // later receives.
                ConfigureChoiceCard(card, choices[i], i);
                choiceCards.Add(card);
            }

            // Navigation is wired only after all cards exist, since each card links to its
            // neighbours.
            ConfigureNavigation();
        }

        private void ConfigureChoiceCard(ChoiceCardWidgets card, ShellChoiceDefinition choice, int index)
        {
            // A null entry still gets a card with placeholder text, and clicking it still reports
            // its index.
            var debuffName = choice != null && choice.Debuff != null ? choice.Debuff.DisplayName : "No glitch data";
            var summary = choice != null ? choice.Summary : "Unavailable glitch data.";

            card.HotkeyText.text = $"GLITCH {index + 1}";
            card.TitleText.text = choice != null ? choice.DisplayName : "Unavailable Glitch";
            card.SummaryText.text = summary;
            card.DebuffText.text = $"- {debuffName}";
            // Clearing first leaves exactly one click handler on the button.
            card.Button.onClick.RemoveAllListeners();
            // index is a method parameter, so each lambda captures its own value.
            card.Button.onClick.AddListener(() => HandleChoiceSelected(index));
        }

        private void ConfigureNavigation()
        {
            for (int i = 0; i < choiceCards.Count; i++)
            {
                var button = choiceCards[i].Button;
                var navigation = new Navigation();

                // A lone card gets no navigation, so directional input does nothing.
                if (choiceCards.Count <= 1)
                {
                    navigation.mode = Navigation.Mode.None;
                }
                else
                {
                    navigation.mode = Navigation.Mode.Explicit;
                    // Neighbours wrap around: with 3 cards, left from card 0 goes to card 2, since
                    // (0 - 1 + 3) % 3 = 2, and right from card 2 goes to card 0; up and down reuse
                    // left and right.
                    navigation.selectOnLeft = choiceCards[(i - 1 + choiceCards.Count) % choiceCards.Count].Button;
                    navigation.selectOnRight = choiceCards[(i + 1) % choiceCards.Count].Button;
                    navigation.selectOnUp = navigation.selectOnLeft;
                    navigation.selectOnDown = navigation.selectOnRight;
                }

                button.navigation = navigation;
            }
        }

        private void SelectFirstChoice()
        {
            if (choiceCards.Count == 0)
            {
                return;
            }

            // Falls back to a scene search when EventSystem.current is null; with no EventSystem
            // at all the selection is skipped.
            var eventSystem = EventSystem.current != null ? EventSystem.current : FindFirstObjectByType<EventSystem>();
            if (eventSystem == null)
            {
                return;
            }

            eventSystem.SetSelectedGameObject(choiceCards[0].Button.gameObject);
        }

        private void ClearSelection()
        {
            var eventSystem = EventSystem.current != null ? EventSystem.current : FindFirstObjectByType<EventSystem>();
            if (eventSystem == null)
            {
                return;
            }

            // The hidden cards no longer hold the UI selection after this.
            eventSystem.SetSelectedGameObject(null);
        }

        private void SetVisible(bool visible)
        {
            // alpha, interactable and blocksRaycasts always change together, which is what
            // IsVisible relies on.
            canvasGroup.alpha = visible ? 1f : 0f;
            canvasGroup.interactable = visible;
            canvasGroup.blocksRaycasts = visible;
        }

        private void HandleChoiceSelected(int choiceIndex)
        {
            onChoiceSelected?.Invoke(choiceIndex);
        }

        private void ClearChoiceCards()
        {
            for (int i = 0; i < choiceCards.Count; i++)
            {
                if (choiceCards[i].Root != null)
                {
                    // Destroy is only allowed in play mode and takes effect at the end of the
                    // frame, so edit mode uses DestroyImmediate; in play mode the old cards exist
                    // alongside the new ones until that frame ends.
                    if (Application.isPlaying)
                    {
                        Destroy(choiceCards[i].Root.gameObject);
                    }
                    else
                    {
                        DestroyImmediate(choiceCards[i].Root.gameObject);
                    }
                }
            }

            // The list is emptied at once even though play-mode destruction is deferred, so
            // VisibleChoiceCount counts only the new cards.
            choiceCards.Clear();
        }

        private ChoiceCardWidgets CreateChoiceCard(int index, float width, Vector2 anchoredPosition)
        {
            // Each card is 410 units tall, the full container height, and is placed horizontally
            // by its offset from the container center.
            var cardRoot = CreateRect($"ChoiceCard_{index + 1}", cardContainer, new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f), new Vector2(width, 410f), anchoredPosition);
            var background = cardRoot.gameObject.AddComponent<Image>();
            background.color = CardColor;

            // Anchors span the card's top edge, so the zero width in sizeDelta makes the bar as
            // wide as the card, and height 10 at y -5 sets it flush against the top.
            var accent = CreateRect("Accent", cardRoot, new Vector2(0f, 1f), new Vector2(1f, 1f), new Vector2(0f, 10f), new Vector2(0f, -5f));
            accent.gameObject.AddComponent<Image>().color = AccentColor;

            var button = cardRoot.gameObject.AddComponent<Button>();
            button.transition = Selectable.Transition.ColorTint;
            // The background image is the tint target, so the highlight, press and selection
            // colors below show on the card itself.
            button.targetGraphic = background;
            // ColorBlock is a struct, so it is edited as a copy and must be written back to take
            // effect.
            var colors = button.colors;
            colors.normalColor = CardColor;
            colors.highlightedColor = new Color(0.23f, 0.30f, 0.36f, 1f);
            colors.pressedColor = new Color(0.30f, 0.44f, 0.51f, 1f);
            colors.selectedColor = new Color(0.26f, 0.38f, 0.45f, 1f);
            colors.disabledColor = new Color(0.12f, 0.12f, 0.12f, 0.8f);
            colors.colorMultiplier = 1f;
            colors.fadeDuration = 0.08f;
            button.colors = colors;

            // Text rows stretch across the card: the -56 x in sizeDelta makes each row 56 units
            // narrower than the card, and the x offset of 28 moves it right.
            var hotkeyText = CreateText(
                "Hotkey",
                cardRoot,
                string.Empty,
                18,
                FontStyles.Bold,
                TextAlignmentOptions.TopLeft,
                AccentColor,
                new Vector2(0f, 1f),
                new Vector2(1f, 1f),
                new Vector2(-56f, 34f),
                new Vector2(28f, -42f));

            var titleText = CreateText(
                "ChoiceTitle",
                cardRoot,
                string.Empty,
                34,
                FontStyles.Bold,
                TextAlignmentOptions.TopLeft,
                Color.white,
                new Vector2(0f, 1f),
                new Vector2(1f, 1f),
                new Vector2(-56f, 58f),
                new Vector2(28f, -96f));

            var summaryText = CreateText(
                "Summary",
                cardRoot,
                string.Empty,
                22,
                FontStyles.Normal,
                TextAlignmentOptions.TopLeft,
                new Color(0.85f, 0.90f, 0.95f, 1f),
                new Vector2(0f, 1f),
                new Vector2(1f, 1f),
                new Vector2(-56f, 120f),
                new Vector2(28f, -156f));

            // Anchored to the bottom edge, so this line's center stays 64 units above the card's
            // bottom whatever the card height.
            var debuffText = CreateText(
                "Debuff",
                cardRoot,
                string.Empty,
                24,
                FontStyles.Bold,
                TextAlignmentOptions.TopLeft,
                DebuffColor,
                new Vector2(0f, 0f),
                new Vector2(1f, 0f),
                new Vector2(-56f, 40f),
                new Vector2(28f, 64f));

            return new ChoiceCardWidgets(cardRoot, button, hotkeyText, titleText, summaryText, debuffText);
        }

        private RectTransform CreateAccentBar(Transform parent, Vector2 anchorMin, Vector2 anchorMax, Vector2 sizeDelta, Vector2 anchoredPosition)
        {
            var rect = CreateRect("AccentBar", parent, anchorMin, anchorMax, sizeDelta, anchoredPosition);
            rect.gameObject.AddComponent<Image>().color = AccentColor;
            return rect;
        }

        private RectTransform CreateRect(string name, Transform parent, Vector2 anchorMin, Vector2 anchorMax, Vector2 sizeDelta, Vector2 anchoredPosition)
        {
            // Parenting with worldPositionStays false keeps the anchors and offsets set below
            // relative to the parent instead of converting them from world space.
            var obj = new GameObject(name, typeof(RectTransform));
            obj.transform.SetParent(parent, false);

            var rect = obj.GetComponent<RectTransform>();
            rect.anchorMin = anchorMin;
            rect.anchorMax = anchorMax;
            rect.sizeDelta = sizeDelta;
            rect.anchoredPosition = anchoredPosition;
            rect.localScale = Vector3.one;
            return rect;
        }

        private TextMeshProUGUI CreateText(
            string name,
            Transform parent,
            string value,
            int fontSize,
            FontStyles fontStyle,
            TextAlignmentOptions alignment,
            Color color,
            Vector2 anchorMin,
            Vector2 anchorMax,
            Vector2 sizeDelta,
            Vector2 anchoredPosition)
        {
            var rect = CreateRect(name, parent, anchorMin, anchorMax, sizeDelta, anchoredPosition);
            var text = rect.gameObject.AddComponent<TextMeshProUGUI>();

            // If no font was found, the component keeps its own default font.
            if (sharedFontAsset != null)
            {
                text.font = sharedFontAsset;
            }

            text.fontSize = fontSize;
            text.fontStyle = fontStyle;
            text.alignment = alignment;
            text.color = color;
            // With wrapping on and overflow allowed, long text wraps within the rect width and may
            // run past its bottom instead of being cut.
            text.textWrappingMode = TextWrappingModes.Normal;
            text.overflowMode = TextOverflowModes.Overflow;
            text.richText = true;
            text.enableAutoSizing = false;
            text.text = value;
            return text;
        }

        private TMP_FontAsset LoadSharedFontAsset()
        {
            // Tries the cached asset, then TMP's default font, reloading the settings once if that
            // is null, then a Resources path; if every step fails it logs a warning and returns
            // null.
            if (sharedFontAsset != null)
            {
                return sharedFontAsset;
            }

            EnsureTmpResources();

            sharedFontAsset = TMP_Settings.defaultFontAsset;
            if (sharedFontAsset == null)
            {
                TMP_Settings.GetSettings();
                sharedFontAsset = TMP_Settings.defaultFontAsset;
            }

            if (sharedFontAsset == null)
            {
                sharedFontAsset = Resources.Load<TMP_FontAsset>("Fonts & Materials/LiberationSans SDF");
            }

            if (sharedFontAsset == null)
            {
                Debug.LogWarning("ShellChoiceScreenView could not find a TMP font asset. Import TMP Essential Resources if text renders incorrectly.", this);
            }

            return sharedFontAsset;
        }

        private void EnsureTmpResources()
        {
            // Default settings are loaded only when no TMP settings instance exists yet.
            if (TMP_Settings.instance != null)
            {
                return;
            }

            TMP_Settings.LoadDefaultSettings();
        }

        private static void EnsureEventSystem()
        {
            var eventSystem = EventSystem.current;
            if (eventSystem == null)
            {
                // A new EventSystem comes with the Input System UI module, so UI navigation uses
                // the Input System.
                var systemObject = new GameObject("EventSystem", typeof(EventSystem), typeof(InputSystemUIInputModule));
                eventSystem = systemObject.GetComponent<EventSystem>();
            }

            var inputModule = eventSystem.GetComponent<InputSystemUIInputModule>();
            if (inputModule == null)
            {
                inputModule = eventSystem.gameObject.AddComponent<InputSystemUIInputModule>();
            }

            // Default UI actions are assigned only when none are set, so an existing action setup
            // is left as it is.
            if (inputModule.actionsAsset == null)
            {
                inputModule.AssignDefaultActions();
            }

            // Clicking the overlay background keeps the current card selected, so keyboard and
            // gamepad navigation still have a starting point.
            inputModule.deselectOnBackgroundClick = false;
        }

        /// <summary>
        /// Groups the references for one card's button and text fields; copies of the struct point
        /// to the same UI objects.
        /// </summary>
        private readonly struct ChoiceCardWidgets
        {
            public ChoiceCardWidgets(
                RectTransform root,
                Button button,
                TextMeshProUGUI hotkeyText,
                TextMeshProUGUI titleText,
                TextMeshProUGUI summaryText,
                TextMeshProUGUI debuffText)
            {
                Root = root;
                Button = button;
                HotkeyText = hotkeyText;
                TitleText = titleText;
                SummaryText = summaryText;
                DebuffText = debuffText;
            }

            public RectTransform Root { get; }
            public Button Button { get; }
            public TextMeshProUGUI HotkeyText { get; }
            public TextMeshProUGUI TitleText { get; }
            public TextMeshProUGUI SummaryText { get; }
            public TextMeshProUGUI DebuffText { get; }
        }
    }
}

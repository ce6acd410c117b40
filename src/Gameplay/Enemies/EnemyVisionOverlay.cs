/*
 * Draws a square targeting frame and a text label around the combined bounds of a tracked object,
 * inside a separate scene object that this component builds and destroys itself. Each LateUpdate
 * calls RefreshNow, which measures the bounds every frame. Frame size and offset are resampled
 * only once per trackingUpdateInterval of unscaled time, and label text and jitter once per
 * labelRefreshInterval. All variation comes from a deterministic integer hash of the GameObject
 * instance id, a counter (trackingSampleIndex or labelSequence) and a salt. The mesh, material and
 * font are static and shared by every instance, while each frame renderer gets its own
 * MaterialPropertyBlock.
 */
using System.Globalization;
using EvsaRia.Gameplay.Combat;
using UnityEngine;
using UnityEngine.Rendering;

namespace EvsaRia.Gameplay.Enemies
{
    [DisallowMultipleComponent]
    public sealed class EnemyVisionOverlay : MonoBehaviour
    {
        /// <summary>
        /// Chooses the formula in CalculateLabelBasePosition; any value other than InsideFrame or
        /// Free falls into the AboveFrame branch there.
        /// </summary>
        private enum LabelPlacementMode
        {
            AboveFrame = 0,
            InsideFrame = 1,
            Free = 2
        }

        /// <summary>
        /// GetFrameMaterial tries this Resources path first and only then builds a material from
        /// ShaderName.
        /// </summary>
        private const string MaterialResourcePath = "Materials/EnemyVisionFrame";
        private const string ShaderName = "EvsaRia/VFX/EnemyVisionFrame";
        /// <summary>
        /// Pool that BuildDynamicTelemetryLabel draws from when it scrambles letters and digits;
        /// separators in the label are never replaced.
        /// </summary>
        private const string GlitchCharacters = "X01?/%#_=-";

        /// <summary>
        /// Property ids are resolved once per type; the strings must match the property names in
        /// the frame shader or ApplyFrameProperties has no visible effect.
        /// </summary>
        private static readonly int LineColorId = Shader.PropertyToID("_LineColor");
        private static readonly int FillColorId = Shader.PropertyToID("_FillColor");
        private static readonly int LineThicknessId = Shader.PropertyToID("_LineThickness");
        private static readonly int CornerLengthId = Shader.PropertyToID("_CornerLength");
        private static readonly int BandHeightId = Shader.PropertyToID("_BandHeight");
        private static readonly int FlickerStrengthId = Shader.PropertyToID("_FlickerStrength");
        private static readonly int ScanStrengthId = Shader.PropertyToID("_ScanStrength");
        private static readonly int PhaseOffsetId = Shader.PropertyToID("_PhaseOffset");
        /// <summary>
        /// Created lazily on first use and shared by all overlays, so editing one of these assets
        /// changes every instance.
        /// </summary>
        private static Material sharedFrameMaterial;
        private static Mesh sharedQuadMesh;
        private static Font sharedLabelFont;

        [SerializeField, Min(0f)] private float squarePadding = 0.28f;
        [SerializeField, Min(0.02f)] private float trackingUpdateInterval = 0.11f;
        /// <summary>
        /// Fraction by which the side may grow or shrink per sample: the side is multiplied by 1 +
        /// noise * sizeVariance with noise in -1..1, so 0.1 gives 0.9x to 1.1x.
        /// </summary>
        [SerializeField, Range(0f, 0.35f)] private float sizeVariance = 0.1f;
        [SerializeField] private Vector2 frameOffsetVariance = new Vector2(0.12f, 0.12f);
        /// <summary>
        /// Grid the side snaps to, which makes it jump in visible steps; it also sets the smallest
        /// allowed side, so a zero-size target never collapses the frame.
        /// </summary>
        [SerializeField, Min(0f)] private float sizeStep = 0.04f;
        [SerializeField, Min(0f)] private float offsetStep = 0.02f;
        /// <summary>
        /// The frame sits at local z = -depthOffset and the label at -2 * depthOffset, so the label
        /// always stays one offset ahead of the frame.
        /// </summary>
        [SerializeField, Min(0f)] private float depthOffset = 0.02f;

        [Header("Frame Look")]
        [SerializeField] private Color lineColor = new Color(0.15f, 1f, 0.78f, 0.95f);
        [SerializeField] private Color fillColor = new Color(0.15f, 1f, 0.78f, 0.12f);
        [SerializeField, Range(0.01f, 0.16f)] private float lineThickness = 0.045f;
        [SerializeField, Range(0.08f, 0.35f)] private float cornerLength = 0.18f;
        [SerializeField, Range(0.04f, 0.24f)] private float labelBandHeight = 0.11f;
        [SerializeField, Range(0f, 1f)] private float flickerStrength = 0.25f;
        [SerializeField, Range(0f, 1f)] private float scanStrength = 0.14f;
        /// <summary>
        /// The label renderer uses sortingOrder + 1 so it draws above the frame.
        /// </summary>
        [SerializeField] private int sortingOrder = 32;

        [Header("Tracking")]
        [SerializeField] private Transform trackingRoot;
        [SerializeField] private Transform trackingAnchor;

        [Header("Telemetry Label")]
        [SerializeField] private bool showTelemetryLabel = true;
        [SerializeField] private LabelPlacementMode labelPlacement = LabelPlacementMode.InsideFrame;
        [SerializeField, Min(0.25f)] private float labelScale = 1f;
        /// <summary>
        /// Used only in InsideFrame mode, as fractions of the padded half-side: -1 is the left (or
        /// bottom) edge and 1 is the right (or top) edge.
        /// </summary>
        [SerializeField, Range(-1f, 1f)] private float labelAnchorX = -0.72f;
        [SerializeField, Range(-1f, 1f)] private float labelAnchorY = 0.82f;
        [SerializeField, Min(0f)] private float labelFramePadding = 0.12f;
        /// <summary>
        /// Added to the base position in every placement mode; in Free mode it is the whole
        /// position.
        /// </summary>
        [SerializeField] private float labelHorizontalInset;
        [SerializeField] private float labelVerticalOffset;
        [SerializeField, Min(0.05f)] private float labelRefreshInterval = 0.12f;
        /// <summary>
        /// Per-character probability that a letter or digit is swapped for a glitch character on
        /// each label refresh.
        /// </summary>
        [SerializeField, Range(0f, 1f)] private float labelScrambleChance = 0.5f;
        /// <summary>
        /// Maximum label displacement on each axis; the sampled jitter is snapped to half of
        /// offsetStep.
        /// </summary>
        [SerializeField] private Vector2 labelJitterRange = new Vector2(0.05f, 0.02f);

        private MaterialPropertyBlock framePropertyBlock;
        private Renderer[] trackedRenderers;
        private Collider2D[] trackedColliders;
        private GameObject overlayRoot;
        private Transform frameTransform;
        private MeshRenderer frameRenderer;
        private TextMesh labelMesh;
        private MeshRenderer labelRenderer;
        /// <summary>
        /// Valid only while hasCurrentSide is true; it is cleared whenever the overlay objects are
        /// destroyed, which forces a fresh sample.
        /// </summary>
        private float currentSide;
        private bool hasCurrentSide;
        /// <summary>
        /// Advanced when the overlay is built and on every dynamic label rebuild, so each refresh
        /// hashes to a different label and jitter.
        /// </summary>
        private int labelSequence;
        private int phaseSeed;
        private float nextLabelRefreshTime;
        private float nextTrackingSampleTime;
        /// <summary>
        /// Incremented at the start of each tracking sample so the size and offset noise differ
        /// between samples.
        /// </summary>
        private int trackingSampleIndex;
        private Vector2 currentFrameOffset;
        private Vector2 currentLabelJitter;

        /// <summary>
        /// Re-fetches the tracked components on every call, then unions the bounds of enabled
        /// renderers and then enabled colliders. Destroyed and disabled entries are skipped. With
        /// nothing usable, it returns a 1x1x1 box at the tracking anchor. The z centre is always
        /// replaced with this object's z, so the frame depth follows the overlay owner and not the
        /// target.
        /// </summary>
        public Bounds CalculateTrackedBounds()
        {
            CacheTrackedTargets();

            var hasBounds = false;
            var combinedBounds = new Bounds();

            if (trackedRenderers != null)
            {
                for (var i = 0; i < trackedRenderers.Length; i++)
                {
                    var trackedRenderer = trackedRenderers[i];
                    if (trackedRenderer == null || !trackedRenderer.enabled)
                    {
                        continue;
                    }

                    // The first valid bounds seeds the union; encapsulating into the default
                    // zero-size Bounds at the origin would stretch the result to include the
                    // origin.
                    if (!hasBounds)
                    {
                        combinedBounds = trackedRenderer.bounds;
                        hasBounds = true;
                        continue;
                    }

                    combinedBounds.Encapsulate(trackedRenderer.bounds);
                }
            }

            if (trackedColliders != null)
            {
                for (var i = 0; i < trackedColliders.Length; i++)
                {
                    var trackedCollider = trackedColliders[i];
                    if (trackedCollider == null || !trackedCollider.enabled)
                    {
                        continue;
                    }

                    if (!hasBounds)
                    {
                        combinedBounds = trackedCollider.bounds;
                        hasBounds = true;
                        continue;
                    }

                    combinedBounds.Encapsulate(trackedCollider.bounds);
                }
            }

            if (!hasBounds)
            {
                var fallbackCenter = GetTrackingAnchor().position;
                combinedBounds = new Bounds(fallbackCenter, Vector3.one);
            }

            combinedBounds.center = new Vector3(combinedBounds.center.x, combinedBounds.center.y, transform.position.z);
            return combinedBounds;
        }

        /// <summary>
        /// Builds a short code that is deterministic for a given seed and sequence. A mixed
        /// signature picks a prefix (signature % 8), a two-digit code in 10..99, a hex byte, a
        /// suffix ((signature / 7) % 8) and one of four layouts (signature % 4). Example: a
        /// signature of 100 gives prefix index 4 "SIG", code 10 + 12 = 22, suffix index 14 % 8 = 6
        /// "Q" and layout 0, so the result is "SIG-22Q".
        /// </summary>
        public static string BuildTelemetryLabel(int enemySeed, int sequence)
        {
            var prefixes = new[] { "TRK", "LCK", "HOST", "SCAN", "SIG", "CV", "BOX", "ID" };
            var suffixes = new[] { "A", "R", "X", "V", "K", "N", "Q", "Z" };
            var signature = Mathf.Abs((enemySeed * 73856093) ^ (sequence * 19349663));
            var prefix = prefixes[signature % prefixes.Length];
            var code = 10 + ((signature / prefixes.Length) % 90);
            var hex = (signature & 0xFF).ToString("X2", CultureInfo.InvariantCulture);
            var suffix = suffixes[(signature / 7) % suffixes.Length];
            var variant = signature % 4;

            switch (variant)
            {
                case 0:
                    return $"{prefix}-{code:00}{suffix}";
                case 1:
                    return $"{prefix}:{hex}{suffix}";
                case 2:
                    return $"{prefix}/{suffix}{code:00}";
                default:
                    return $"{prefix}_{code:00}{suffix}{(signature / 11) % 10}";
            }
        }

        /// <summary>
        /// Also callable from the inspector context menu, so the overlay can be previewed in edit
        /// mode. It returns early when the frame could not be built.
        /// </summary>
        [ContextMenu("Refresh Vision Overlay")]
        public void RefreshNow()
        {
            EnsureOverlayObjects();
            if (overlayRoot == null || frameTransform == null || frameRenderer == null)
            {
                return;
            }

            var trackedBounds = CalculateTrackedBounds();
            var time = GetCurrentTime();

            // A new size and offset are sampled when none exist yet, whenever the game is not
            // playing (time is always 0 then), or once the sampling interval has passed.
            if (!hasCurrentSide || !Application.isPlaying || time >= nextTrackingSampleTime)
            {
                SampleTrackingSolution(trackedBounds);
                nextTrackingSampleTime = time + trackingUpdateInterval;
            }

            // The rotation is reset every frame so the square stays axis-aligned whatever the
            // target does.
            overlayRoot.transform.position = trackedBounds.center + new Vector3(currentFrameOffset.x, currentFrameOffset.y, 0f);
            overlayRoot.transform.rotation = Quaternion.identity;

            frameTransform.localPosition = Vector3.back * depthOffset;
            // The shared quad is one unit wide, so scaling it by currentSide makes the frame
            // exactly currentSide across.
            frameTransform.localScale = new Vector3(currentSide, currentSide, 1f);

            ApplyFrameProperties();
            UpdateLabel();
        }

        private void Awake()
        {
            Initialize();
        }

        /// <summary>
        /// Initialize resets nextTrackingSampleTime and rebuilds the overlay that OnDisable
        /// destroyed, so re-enabling shows a frame right away with freshly sampled values.
        /// </summary>
        private void OnEnable()
        {
            Initialize();
            RefreshNow();
        }

        private void LateUpdate()
        {
            RefreshNow();
        }

        /// <summary>
        /// The overlay root is created without a parent, so disabling this object would not hide
        /// it; it is destroyed here instead.
        /// </summary>
        private void OnDisable()
        {
            DestroyOverlayObjects();
        }

        private void OnDestroy()
        {
            DestroyOverlayObjects();
        }

        /// <summary>
        /// Repeats the inspector limits for values set from code or by old serialized data. The
        /// variances are made positive because they are sampled symmetrically around zero.
        /// </summary>
        private void OnValidate()
        {
            squarePadding = Mathf.Max(0f, squarePadding);
            trackingUpdateInterval = Mathf.Max(0.02f, trackingUpdateInterval);
            frameOffsetVariance = new Vector2(Mathf.Abs(frameOffsetVariance.x), Mathf.Abs(frameOffsetVariance.y));
            sizeStep = Mathf.Max(0f, sizeStep);
            offsetStep = Mathf.Max(0f, offsetStep);
            depthOffset = Mathf.Max(0f, depthOffset);
            labelScale = Mathf.Max(0.25f, labelScale);
            labelFramePadding = Mathf.Max(0f, labelFramePadding);
            labelRefreshInterval = Mathf.Max(0.05f, labelRefreshInterval);
            labelJitterRange = new Vector2(Mathf.Abs(labelJitterRange.x), Mathf.Abs(labelJitterRange.y));
        }

        private void Initialize()
        {
            if (framePropertyBlock == null)
            {
                framePropertyBlock = new MaterialPropertyBlock();
            }

            // The instance id seeds every hash, so overlays on different objects flicker and label
            // differently, and PhaseOffset differs per object.
            phaseSeed = gameObject.GetInstanceID();
            nextTrackingSampleTime = 0f;
            CacheTrackedTargets();
            EnsureOverlayObjects();
        }

        /// <summary>
        /// Only active children are collected (includeInactive is false), so objects that are
        /// inactive at this moment are left out of the bounds.
        /// </summary>
        private void CacheTrackedTargets()
        {
            var trackedRoot = GetTrackingRoot();
            trackedRenderers = trackedRoot != null
                ? trackedRoot.GetComponentsInChildren<Renderer>(false)
                : GetComponentsInChildren<Renderer>(false);

            trackedColliders = trackedRoot != null
                ? trackedRoot.GetComponentsInChildren<Collider2D>(false)
                : GetComponentsInChildren<Collider2D>(false);
        }

        /// <summary>
        /// Builds the overlay only when no root exists: an unparented root named after this object,
        /// with a "Frame" child carrying the shared quad and material and a "Telemetry" child
        /// carrying a TextMesh.
        /// </summary>
        private void EnsureOverlayObjects()
        {
            if (overlayRoot != null)
            {
                return;
            }

            overlayRoot = new GameObject($"{name}_VisionOverlay");
            var overlayTransform = overlayRoot.transform;
            overlayTransform.position = transform.position;
            overlayTransform.rotation = Quaternion.identity;
            overlayTransform.localScale = Vector3.one;

            var frameObject = new GameObject("Frame");
            frameObject.transform.SetParent(overlayTransform, false);

            var meshFilter = frameObject.AddComponent<MeshFilter>();
            meshFilter.sharedMesh = GetOrCreateQuadMesh();

            frameRenderer = frameObject.AddComponent<MeshRenderer>();
            // This can be null when neither the resource nor the shader is found; the renderer
            // then has no material.
            frameRenderer.sharedMaterial = GetFrameMaterial();
            frameRenderer.shadowCastingMode = ShadowCastingMode.Off;
            frameRenderer.receiveShadows = false;
            frameRenderer.lightProbeUsage = LightProbeUsage.Off;
            frameRenderer.reflectionProbeUsage = ReflectionProbeUsage.Off;
            frameRenderer.sortingOrder = sortingOrder;

            frameTransform = frameObject.transform;

            var labelObject = new GameObject("Telemetry");
            labelObject.transform.SetParent(overlayTransform, false);

            labelMesh = labelObject.AddComponent<TextMesh>();
            labelMesh.font = GetLabelFont();
            labelMesh.fontSize = 36;
            labelMesh.characterSize = 0.05f;
            labelMesh.anchor = TextAnchor.MiddleLeft;
            labelMesh.alignment = TextAlignment.Left;
            labelMesh.fontStyle = FontStyle.Bold;
            // The first label is the plain code, without scrambling, and it consumes one sequence
            // value.
            labelMesh.text = BuildTelemetryLabel(phaseSeed, labelSequence++);
            labelMesh.color = lineColor;

            // A TextMesh brings its own MeshRenderer, so this fetches that renderer rather than
            // adding one.
            labelRenderer = labelObject.GetComponent<MeshRenderer>();
            if (labelRenderer != null)
            {
                labelRenderer.shadowCastingMode = ShadowCastingMode.Off;
                labelRenderer.receiveShadows = false;
                labelRenderer.lightProbeUsage = LightProbeUsage.Off;
                labelRenderer.reflectionProbeUsage = ReflectionProbeUsage.Off;
                labelRenderer.sortingOrder = sortingOrder + 1;
            }
        }

        /// <summary>
        /// Rewrites every property each frame, so inspector changes show up at once. PhaseOffset is
        /// |phaseSeed % 1024|, which lies in 0..1023; for example a seed of -5000 gives -904, and
        /// so 904.
        /// </summary>
        private void ApplyFrameProperties()
        {
            if (framePropertyBlock == null || frameRenderer == null)
            {
                return;
            }

            framePropertyBlock.Clear();
            framePropertyBlock.SetColor(LineColorId, lineColor);
            framePropertyBlock.SetColor(FillColorId, fillColor);
            framePropertyBlock.SetFloat(LineThicknessId, lineThickness);
            framePropertyBlock.SetFloat(CornerLengthId, cornerLength);
            framePropertyBlock.SetFloat(BandHeightId, labelBandHeight);
            framePropertyBlock.SetFloat(FlickerStrengthId, flickerStrength);
            framePropertyBlock.SetFloat(ScanStrengthId, scanStrength);
            framePropertyBlock.SetFloat(PhaseOffsetId, Mathf.Abs(phaseSeed % 1024));
            frameRenderer.SetPropertyBlock(framePropertyBlock);
        }

        /// <summary>
        /// Turns the label object on or off to match showTelemetryLabel. Text and jitter change
        /// only on refresh, but colour, position and scale are re-applied every frame, so the label
        /// follows the frame size between refreshes.
        /// </summary>
        private void UpdateLabel()
        {
            if (labelMesh == null)
            {
                return;
            }

            labelMesh.gameObject.SetActive(showTelemetryLabel);
            if (!showTelemetryLabel)
            {
                return;
            }

            var time = GetCurrentTime();
            if (!Application.isPlaying || time >= nextLabelRefreshTime)
            {
                labelMesh.text = BuildDynamicTelemetryLabel();
                // BuildDynamicTelemetryLabel has just advanced labelSequence, so this jitter is
                // hashed from the next sequence value, not the one used for the text.
                currentLabelJitter = new Vector2(
                    Quantize(SampleTrackingNoise(labelSequence + 401) * labelJitterRange.x, offsetStep * 0.5f),
                    Quantize(SampleTrackingNoise(labelSequence + 503) * labelJitterRange.y, offsetStep * 0.5f));
                nextLabelRefreshTime = time + labelRefreshInterval;
            }

            labelMesh.color = lineColor;
            var basePosition = CalculateLabelBasePosition();
            labelMesh.transform.localPosition = new Vector3(
                basePosition.x + currentLabelJitter.x,
                basePosition.y + currentLabelJitter.y,
                -depthOffset * 2f);
            labelMesh.transform.localRotation = Quaternion.identity;
            labelMesh.transform.localScale = Vector3.one * labelScale;
        }

        /// <summary>
        /// The side is the larger bounds dimension plus padding on both sides, scaled by noise and
        /// then snapped. Example: bounds 1.0 x 0.6 with padding 0.28 gives 1.56. Noise 0.5 with
        /// variance 0.1 multiplies it by 1.05, giving 1.638. With step 0.04 this rounds to 41
        /// steps, so the side is 1.64.
        /// </summary>
        private void SampleTrackingSolution(Bounds trackedBounds)
        {
            trackingSampleIndex++;

            var baseSide = Mathf.Max(trackedBounds.size.x, trackedBounds.size.y) + (squarePadding * 2f);
            var sizeMultiplier = 1f + SampleTrackingNoise(101) * sizeVariance;
            currentSide = Mathf.Max(sizeStep, Quantize(baseSide * sizeMultiplier, sizeStep));
            currentFrameOffset = new Vector2(
                Quantize(SampleTrackingNoise(211) * frameOffsetVariance.x, offsetStep),
                Quantize(SampleTrackingNoise(307) * frameOffsetVariance.y, offsetStep));
            hasCurrentSide = true;
        }

        /// <summary>
        /// Scrambles the code for the current sequence. All per-character noise uses that same
        /// sequence because the counter is only advanced afterwards. When a further noise value is
        /// below 0.35, a space and a digit 0..9 are appended.
        /// </summary>
        private string BuildDynamicTelemetryLabel()
        {
            var baseLabel = BuildTelemetryLabel(phaseSeed, labelSequence).ToCharArray();

            for (var i = 0; i < baseLabel.Length; i++)
            {
                if (!char.IsLetterOrDigit(baseLabel[i]))
                {
                    continue;
                }

                if (SampleLabelNoise(i) >= labelScrambleChance)
                {
                    continue;
                }

                // The clamp keeps a noise value of exactly 1 from indexing one past the end of the
                // pool.
                var replacementIndex = Mathf.Clamp(Mathf.FloorToInt(SampleLabelNoise(i + 97) * GlitchCharacters.Length), 0, GlitchCharacters.Length - 1);
                baseLabel[i] = GlitchCharacters[replacementIndex];
            }

            labelSequence++;

            if (SampleLabelNoise(701) < 0.35f)
            {
                return new string(baseLabel) + " " + Mathf.FloorToInt(SampleLabelNoise(809) * 10f).ToString(CultureInfo.InvariantCulture);
            }

            return new string(baseLabel);
        }

        /// <summary>
        /// Rescales the 0..1 hash to -1..1, so offsets and size changes go both ways around their
        /// base values.
        /// </summary>
        private float SampleTrackingNoise(int salt)
        {
            return (Hash01(phaseSeed, trackingSampleIndex, salt) * 2f) - 1f;
        }

        private float SampleLabelNoise(int salt)
        {
            return Hash01(phaseSeed, labelSequence, salt);
        }

        /// <summary>
        /// Unchecked integer multiplies and xor-shifts mix the three inputs. The low 24 bits are
        /// then divided by 2^24 - 1, which gives a value from 0 to 1 inclusive that is identical
        /// for identical inputs.
        /// </summary>
        private static float Hash01(int seedA, int seedB, int salt)
        {
            unchecked
            {
                var hash = (seedA * 374761393) + (seedB * 668265263) + (salt * 1442695041);
                hash = (hash ^ (int)((uint)hash >> 13)) * 1274126177;
                return ((hash ^ (int)((uint)hash >> 16)) & 0x00FFFFFF) / 16777215f;
            }
        }

        /// <summary>
        /// A non-positive step turns snapping off. Otherwise the value rounds to the nearest
        /// multiple: 0.13 with step 0.04 is 3.25 steps, which rounds to 3, giving 0.12.
        /// </summary>
        private static float Quantize(float value, float step)
        {
            if (step <= 0f)
            {
                return value;
            }

            return Mathf.Round(value / step) * step;
        }

        /// <summary>
        /// Returns a position relative to the overlay root, which is the frame centre. Example for
        /// InsideFrame: side 1.64 with padding 0.12 gives a usable half-side of 0.70, so anchors
        /// (-0.72, 0.82) give (-0.504, 0.574) before offsets. The default branch puts the
        /// middle-left of the text on the frame's top-left corner.
        /// </summary>
        private Vector2 CalculateLabelBasePosition()
        {
            var halfSide = 0.5f * currentSide;
            switch (labelPlacement)
            {
                case LabelPlacementMode.InsideFrame:
                {
                    var usableHalfSide = Mathf.Max(0f, halfSide - labelFramePadding);
                    return new Vector2(
                        (labelAnchorX * usableHalfSide) + labelHorizontalInset,
                        (labelAnchorY * usableHalfSide) + labelVerticalOffset);
                }
                case LabelPlacementMode.Free:
                    return new Vector2(labelHorizontalInset, labelVerticalOffset);
                default:
                    return new Vector2(
                        -halfSide + labelHorizontalInset,
                        halfSide + labelVerticalOffset);
            }
        }

        private Transform GetTrackingRoot()
        {
            if (trackingRoot != null)
            {
                return trackingRoot;
            }

            return transform.parent != null ? transform.parent : transform;
        }

        private Transform GetTrackingAnchor()
        {
            return trackingAnchor != null ? trackingAnchor : GetTrackingRoot();
        }

        /// <summary>
        /// Destroy is deferred in play mode, and edit mode needs DestroyImmediate. Clearing
        /// hasCurrentSide and the offsets makes the next build sample from scratch.
        /// </summary>
        private void DestroyOverlayObjects()
        {
            if (overlayRoot == null)
            {
                return;
            }

            if (Application.isPlaying)
            {
                Destroy(overlayRoot);
            }
            else
            {
                DestroyImmediate(overlayRoot);
            }

            overlayRoot = null;
            frameTransform = null;
            frameRenderer = null;
            labelMesh = null;
            labelRenderer = null;
            hasCurrentSide = false;
            currentFrameOffset = Vector2.zero;
            currentLabelJitter = Vector2.zero;
        }

        /// <summary>
        /// Looks in three places in order: the cached material, then the Resources asset, then a
        /// new material built from the shader. A shader-built material is cached too, so it is
        /// created only once.
        /// </summary>
        private static Material GetFrameMaterial()
        {
            if (sharedFrameMaterial != null)
            {
                return sharedFrameMaterial;
            }

            sharedFrameMaterial = Resources.Load<Material>(MaterialResourcePath);
            if (sharedFrameMaterial != null)
            {
                return sharedFrameMaterial;
            }

            var shader = Shader.Find(ShaderName);
            if (shader == null)
            {
                return null;
            }

            sharedFrameMaterial = new Material(shader)
            {
                hideFlags = HideFlags.HideAndDontSave,
                name = "EnemyVisionFrame_Runtime"
            };
            return sharedFrameMaterial;
        }

        /// <summary>
        /// A unit quad centred on the origin with 0..1 UVs, built from two triangles. Centring lets
        /// scaling by the side grow the square evenly around the overlay root.
        /// </summary>
        private static Mesh GetOrCreateQuadMesh()
        {
            if (sharedQuadMesh != null)
            {
                return sharedQuadMesh;
            }

            sharedQuadMesh = new Mesh
            {
                name = "EnemyVisionOverlayQuad",
                hideFlags = HideFlags.HideAndDontSave
            };

            sharedQuadMesh.SetVertices(new[]
            {
                new Vector3(-0.5f, -0.5f, 0f),
                new Vector3(-0.5f, 0.5f, 0f),
                new Vector3(0.5f, 0.5f, 0f),
                new Vector3(0.5f, -0.5f, 0f)
            });
            sharedQuadMesh.SetUVs(0, new[]
            {
                new Vector2(0f, 0f),
                new Vector2(0f, 1f),
                new Vector2(1f, 1f),
                new Vector2(1f, 0f)
            });
            sharedQuadMesh.SetTriangles(new[] { 0, 1, 2, 0, 2, 3 }, 0);
            sharedQuadMesh.RecalculateBounds();
            sharedQuadMesh.RecalculateNormals();
            return sharedQuadMesh;
        }

        private static Font GetLabelFont()
        {
            if (sharedLabelFont == null)
            {
                sharedLabelFont = Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
            }

            return sharedLabelFont;
        }

        /// <summary>
        /// Outside play mode this always returns 0, which is why the refresh checks also test
        /// Application.isPlaying.
        /// </summary>
        private static float GetCurrentTime()
        {
            return Application.isPlaying ? Time.unscaledTime : 0f;
        }
    }
}

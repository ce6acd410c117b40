/*
 * Immutable value types carry the aggregated debuff stats, grouped by the system that reads them,
 * and DebuffSnapshot bundles one of each. DebuffController builds a fresh set on every rebuild,
 * and consumers read them through the snapshot or the controller's getters. Because every property
 * is get-only on a readonly struct, a published state cannot be changed in place.
 */
namespace EvsaRia.Gameplay.Debuffs
{
    /// <summary>
    /// Scale factors for horizontal and vertical movement input, plus an input-drop chance value;
    /// the controller fills them from the move-input and input-drop stats.
    /// </summary>
    public readonly struct InputDebuffState
    {
        public InputDebuffState(float horizontalMultiplier, float verticalMultiplier, float inputDropChance)
        {
            HorizontalMultiplier = horizontalMultiplier;
            VerticalMultiplier = verticalMultiplier;
            InputDropChance = inputDropChance;
        }

        public float HorizontalMultiplier { get; }
        public float VerticalMultiplier { get; }
        public float InputDropChance { get; }
    }

    /// <summary>
    /// Aim responsiveness factor and a fixed angle offset in degrees; RunDebuffAimModifier rotates
    /// aim by the offset and smooths it when the factor is below 1.
    /// </summary>
    public readonly struct AimDebuffState
    {
        public AimDebuffState(float responsivenessMultiplier, float angleOffsetDegrees)
        {
            ResponsivenessMultiplier = responsivenessMultiplier;
            AngleOffsetDegrees = angleOffsetDegrees;
        }

        public float ResponsivenessMultiplier { get; }
        public float AngleOffsetDegrees { get; }
    }

    /// <summary>
    /// Fire rate factor, added spread angle, aim offset in degrees and jam chance for projectile
    /// weapons, filled from the matching weapon stats.
    /// </summary>
    public readonly struct WeaponDebuffState
    {
        public WeaponDebuffState(float fireRateMultiplier, float spreadAngleAdd, float aimOffsetDegrees, float jamChance)
        {
            FireRateMultiplier = fireRateMultiplier;
            SpreadAngleAdd = spreadAngleAdd;
            AimOffsetDegrees = aimOffsetDegrees;
            JamChance = jamChance;
        }

        public float FireRateMultiplier { get; }
        public float SpreadAngleAdd { get; }
        public float AimOffsetDegrees { get; }
        public float JamChance { get; }
    }

    /// <summary>
    /// HUD text lag in seconds plus noise and fake-info intensities; NoiseIntensity is filled from
    /// the UiNoiseIntensity stat.
    /// </summary>
    public readonly struct UiHudDebuffState
    {
        public UiHudDebuffState(float textLagSeconds, float noiseIntensity, float fakeInfoIntensity)
        {
            TextLagSeconds = textLagSeconds;
            NoiseIntensity = noiseIntensity;
            FakeInfoIntensity = fakeInfoIntensity;
        }

        public float TextLagSeconds { get; }
        public float NoiseIntensity { get; }
        public float FakeInfoIntensity { get; }
    }

    /// <summary>
    /// BlockedScreenFraction is filled from the ScreenBlockedFraction stat, so the two names put
    /// their words in a different order.
    /// </summary>
    public readonly struct CameraDebuffState
    {
        public CameraDebuffState(float blockedScreenFraction, float glitchIntensity)
        {
            BlockedScreenFraction = blockedScreenFraction;
            GlitchIntensity = glitchIntensity;
        }

        public float BlockedScreenFraction { get; }
        public float GlitchIntensity { get; }
    }

    /// <summary>
    /// Time scale factor filled from TimeScaleMultiplier; the starting snapshot uses 1.
    /// </summary>
    public readonly struct PacingDebuffState
    {
        public PacingDebuffState(float timeScaleMultiplier)
        {
            TimeScaleMultiplier = timeScaleMultiplier;
        }

        public float TimeScaleMultiplier { get; }
    }

    /// <summary>
    /// Max health factor plus self damage amount and interval; DebuffHealthRuntime treats an amount
    /// or interval of zero or below as no self damage.
    /// </summary>
    public readonly struct HealthDebuffState
    {
        public HealthDebuffState(float maxHealthMultiplier, float selfDamageAmount, float selfDamageInterval)
        {
            MaxHealthMultiplier = maxHealthMultiplier;
            SelfDamageAmount = selfDamageAmount;
            SelfDamageInterval = selfDamageInterval;
        }

        public float MaxHealthMultiplier { get; }
        public float SelfDamageAmount { get; }
        public float SelfDamageInterval { get; }
    }

    /// <summary>
    /// Groups all seven states; being a readonly struct, a copy held by a listener keeps its values
    /// when the controller later rebuilds.
    /// </summary>
    public readonly struct DebuffSnapshot
    {
        public DebuffSnapshot(
            InputDebuffState input,
            AimDebuffState aim,
            WeaponDebuffState weapon,
            UiHudDebuffState uiHud,
            CameraDebuffState camera,
            PacingDebuffState pacing,
            HealthDebuffState health)
        {
            Input = input;
            Aim = aim;
            Weapon = weapon;
            UiHud = uiHud;
            Camera = camera;
            Pacing = pacing;
            Health = health;
        }

        public InputDebuffState Input { get; }
        public AimDebuffState Aim { get; }
        public WeaponDebuffState Weapon { get; }
        public UiHudDebuffState UiHud { get; }
        public CameraDebuffState Camera { get; }
        public PacingDebuffState Pacing { get; }
        public HealthDebuffState Health { get; }
    }
}

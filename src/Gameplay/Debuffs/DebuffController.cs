/*
 * Keeps the list of active debuff stacks on one object, folds their stat modifiers into a
 * DebuffSnapshot, and pushes each change to listeners. Stacks arrive two ways: ActivateDebuff adds
 * runtime effects, and SynchronizeWithRun, which runs on every run manager state change, drops all
 * RunSelection stacks and re-adds them from the run's applied choices. Each change ends in a
 * snapshot rebuild followed by RaiseChangeEvents, which refreshes child health runtimes before
 * firing ActiveDebuffsChanged and SnapshotChanged. Update counts down timed stacks and removes
 * expired ones. Awake can also add adapter components so that movement, aim, weapon and health
 * read from this controller.
 */
using System;
using System.Collections.Generic;
using EvsaRia.Core.Data;
using EvsaRia.Core.Flow;
using EvsaRia.Core.Managers;
using EvsaRia.Core.Runtime;
using EvsaRia.Gameplay.Aim;
using EvsaRia.Gameplay.Combat;
using EvsaRia.Gameplay.Movement;
using UnityEngine;

namespace EvsaRia.Gameplay.Debuffs
{
    [DisallowMultipleComponent]
    public sealed class DebuffController : MonoBehaviour
    {
        /// <summary>
        /// When true, Awake adds the matching adapter component to this object for each controller
        /// type found in the hierarchy.
        /// </summary>
        [SerializeField] private bool autoAddGameplayAdapters = true;
        [SerializeField] private RunManager runManager;
        [SerializeField] private List<DebuffDefinition> registeredDebuffs = new();
        /// <summary>
        /// Serialized so stacks show in the inspector; entries may be null, and every loop over
        /// this list either skips nulls or removes them.
        /// </summary>
        [SerializeField] private List<ActiveDebuffInstance> activeDebuffs = new();
        [SerializeField] private bool verboseLogging;

        /// <summary>
        /// Scratch list reused by TickTemporaryDebuffs so that expired stacks are removed after the
        /// scan, not during it.
        /// </summary>
        private readonly List<ActiveDebuffInstance> debuffsToRemove = new();
        /// <summary>
        /// Indexed by (int)DebuffStat; EnsureStatStorage sizes it to DebuffStatCatalog.StatCount
        /// before any read or write.
        /// </summary>
        private float[] aggregatedStatValues = Array.Empty<float>();
        /// <summary>
        /// Starting snapshot holds 1 for the multipliers and 0 for the other values until the first
        /// rebuild replaces it.
        /// </summary>
        private DebuffSnapshot snapshot = new(
            new InputDebuffState(1f, 1f, 0f),
            new AimDebuffState(1f, 0f),
            new WeaponDebuffState(1f, 0f, 0f, 0f),
            new UiHudDebuffState(0f, 0f, 0f),
            new CameraDebuffState(0f, 0f),
            new PacingDebuffState(1f),
            new HealthDebuffState(1f, 0f, 0f));

        public event Action<IReadOnlyList<ActiveDebuffInstance>> ActiveDebuffsChanged;
        public event Action<DebuffSnapshot> SnapshotChanged;

        public IReadOnlyList<DebuffDefinition> RegisteredDebuffs => registeredDebuffs;
        public IReadOnlyList<ActiveDebuffInstance> ActiveDebuffs => activeDebuffs;
        public DebuffSnapshot Snapshot => snapshot;

        /// <summary>
        /// Stat storage is sized first because RebuildSnapshot indexes into it. Adapters are added
        /// before the bindings point child controllers at this transform.
        /// </summary>
        private void Awake()
        {
            EnsureStatStorage();
            EnsureGameplayAdapters();
            RefreshGameplayBindings();
            RebuildSnapshot();
        }

        /// <summary>
        /// Runs after Awake on first enable; it re-subscribes and pulls the current run, so
        /// RunSelection stacks match the run even if state changes were missed while disabled.
        /// </summary>
        private void OnEnable()
        {
            BindRunManager();
            SynchronizeWithRun(runManager != null ? runManager.CurrentRun : null);
        }

        private void OnDisable()
        {
            UnbindRunManager();
        }

        /// <summary>
        /// In edit mode the snapshot is rebuilt from the inspector list so edits show without
        /// entering play mode; in play mode only the storage is resized.
        /// </summary>
        private void OnValidate()
        {
            EnsureStatStorage();
            if (!Application.isPlaying)
            {
                RefreshGameplayBindings();
                RebuildSnapshot();
            }
        }

        /// <summary>
        /// Uses scaled delta time, so timed stacks stop counting down while the time scale is zero.
        /// </summary>
        private void Update()
        {
            TickTemporaryDebuffs(Time.deltaTime);
        }

        /// <summary>
        /// Unsubscribes from the old manager before storing the new one, then syncs with the new
        /// run; a null manager just clears the run stacks. Passing the current instance does
        /// nothing.
        /// </summary>
        public void ConfigureRunManager(RunManager configuredRunManager)
        {
            if (runManager == configuredRunManager)
            {
                return;
            }

            UnbindRunManager();
            runManager = configuredRunManager;
            BindRunManager();
            SynchronizeWithRun(runManager != null ? runManager.CurrentRun : null);
        }

        /// <summary>
        /// Registration only records the definition and does not activate it. Returns false for
        /// null or an already registered definition.
        /// </summary>
        public bool RegisterDebuff(DebuffDefinition definition)
        {
            if (definition == null || registeredDebuffs.Contains(definition))
            {
                return false;
            }

            registeredDebuffs.Add(definition);
            return true;
        }

        public bool IsRegistered(DebuffDefinition definition)
        {
            return definition != null && registeredDebuffs.Contains(definition);
        }

        public bool HasActiveDebuff(DebuffDefinition definition)
        {
            return GetActiveStackCount(definition) > 0;
        }

        /// <summary>
        /// Counts matching entries in a linear scan of the whole list; null entries are ignored.
        /// </summary>
        public int GetActiveStackCount(DebuffDefinition definition)
        {
            if (definition == null)
            {
                return 0;
            }

            var stackCount = 0;
            for (var i = 0; i < activeDebuffs.Count; i++)
            {
                var activeDebuff = activeDebuffs[i];
                if (activeDebuff != null && activeDebuff.Definition == definition)
                {
                    stackCount++;
                }
            }

            return stackCount;
        }

        /// <summary>
        /// With its defaults this adds a persistent runtime stack at the definition's own severity.
        /// It returns false for null, or when the definition already has MaxStacks active stacks,
        /// and in that case no event fires.
        /// </summary>
        public bool ActivateDebuff(
            DebuffDefinition definition,
            DebuffActivationSource activationSource = DebuffActivationSource.Runtime,
            ShellChoiceDefinition sourceChoice = null,
            int appliedAfterStageIndex = -1,
            float durationSeconds = ActiveDebuffInstance.PersistentDurationSeconds,
            DebuffSeverityTier? severityOverride = null)
        {
            if (definition == null)
            {
                return false;
            }

            RegisterDebuff(definition);
            if (!TryAddActiveDebuff(
                    definition,
                    activationSource,
                    sourceChoice,
                    appliedAfterStageIndex,
                    durationSeconds,
                    severityOverride))
            {
                return false;
            }

            HandleDebuffStateChanged(definition, "Activated");
            return true;
        }

        /// <summary>
        /// Removes that exact instance; the rebuild and events run only if it was in the list.
        /// </summary>
        public bool DeactivateDebuff(ActiveDebuffInstance activeDebuff)
        {
            if (activeDebuff == null || !activeDebuffs.Remove(activeDebuff))
            {
                return false;
            }

            HandleDebuffStateChanged(activeDebuff.Definition, "Deactivated");
            return true;
        }

        /// <summary>
        /// With a filter, only stacks from that source are removed, walking backward so RemoveAt
        /// does not skip entries; without a filter every stack goes. The rebuild and events fire
        /// even when nothing was removed.
        /// </summary>
        public void ClearActiveDebuffs(DebuffActivationSource? sourceFilter = null)
        {
            if (sourceFilter.HasValue)
            {
                for (var i = activeDebuffs.Count - 1; i >= 0; i--)
                {
                    if (activeDebuffs[i] != null && activeDebuffs[i].ActivationSource == sourceFilter.Value)
                    {
                        activeDebuffs.RemoveAt(i);
                    }
                }
            }
            else
            {
                activeDebuffs.Clear();
            }

            HandleDebuffStateChanged(null, "Cleared");
        }

        /// <summary>
        /// Rebuilds the RunSelection stacks from scratch so repeated calls do not pile up: all of
        /// them are removed, then each applied choice is added again. Runtime stacks are untouched
        /// and count toward MaxStacks. Example: MaxStacks 2, one runtime stack and three applied
        /// choices of the same debuff give one run stack.
        /// </summary>
        public void SynchronizeWithRun(RunData runData)
        {
            var anyChanged = ClearRunSelectionDebuffs();
            // With no run, or a run without a definition, no run stacks remain; events fire only
            // if that removed something.
            if (runData == null || runData.RunDefinition == null)
            {
                if (anyChanged)
                {
                    RebuildSnapshot();
                    RaiseChangeEvents();
                }

                return;
            }

            for (var i = 0; i < runData.AppliedDebuffs.Count; i++)
            {
                var appliedDebuffChoice = runData.AppliedDebuffs[i];
                var debuffDefinition = appliedDebuffChoice != null ? appliedDebuffChoice.Debuff : null;
                // Null choices and choices without a debuff are skipped.
                if (debuffDefinition == null)
                {
                    continue;
                }

                // A pure add also triggers a rebuild. Duplicate choices add stacks up to MaxStacks.
                anyChanged |= TryAddActiveDebuff(
                    debuffDefinition,
                    DebuffActivationSource.RunSelection,
                    appliedDebuffChoice.SourceChoice,
                    appliedDebuffChoice.AppliedAfterStageIndex,
                    ActiveDebuffInstance.PersistentDurationSeconds,
                    debuffDefinition.SeverityTier);
            }

            if (anyChanged)
            {
                RebuildSnapshot();
                RaiseChangeEvents();
            }
        }

        /// <summary>
        /// Returns the aggregated, clamped value from the last rebuild; nothing is recomputed here.
        /// </summary>
        public float GetStatValue(DebuffStat stat)
        {
            EnsureStatStorage();
            return aggregatedStatValues[(int)stat];
        }

        /// <summary>
        /// These getters return parts of the last built snapshot as struct values.
        /// </summary>
        public InputDebuffState GetInputState()
        {
            return snapshot.Input;
        }

        public AimDebuffState GetAimState()
        {
            return snapshot.Aim;
        }

        public WeaponDebuffState GetWeaponState()
        {
            return snapshot.Weapon;
        }

        public UiHudDebuffState GetUiHudState()
        {
            return snapshot.UiHud;
        }

        public CameraDebuffState GetCameraState()
        {
            return snapshot.Camera;
        }

        public PacingDebuffState GetPacingState()
        {
            return snapshot.Pacing;
        }

        public HealthDebuffState GetHealthState()
        {
            return snapshot.Health;
        }

        /// <summary>
        /// Points every movement, aim and weapon controller below this object, inactive ones
        /// included, at this transform as its modifier source. It can also be run from the
        /// inspector's context menu.
        /// </summary>
        [ContextMenu("Refresh Debuff Gameplay Bindings")]
        public void RefreshGameplayBindings()
        {
            var movementControllers = GetComponentsInChildren<TopDownMovementController>(true);
            var aimControllers = GetComponentsInChildren<TopDownAimController>(true);
            var weaponControllers = GetComponentsInChildren<ProjectileWeaponController>(true);

            for (var i = 0; i < movementControllers.Length; i++)
            {
                if (movementControllers[i] != null)
                {
                    movementControllers[i].SetModifierSourceRoot(transform);
                }
            }

            for (var i = 0; i < aimControllers.Length; i++)
            {
                if (aimControllers[i] != null)
                {
                    aimControllers[i].SetModifierSourceRoot(transform);
                }
            }

            for (var i = 0; i < weaponControllers.Length; i++)
            {
                if (weaponControllers[i] != null)
                {
                    weaponControllers[i].SetModifierSourceRoot(transform);
                }
            }
        }

        /// <summary>
        /// The transition is ignored; every state change resyncs with the run data it carries.
        /// </summary>
        private void HandleRunStateChanged(GameFlowTransition transition, RunData runData)
        {
            SynchronizeWithRun(runData);
        }

        /// <summary>
        /// Adds an adapter only when a matching controller exists somewhere below and the adapter
        /// is not already here. The adapter goes on this object, not on the child that owns the
        /// controller.
        /// </summary>
        private void EnsureGameplayAdapters()
        {
            if (!autoAddGameplayAdapters)
            {
                return;
            }

            if (GetComponentInChildren<TopDownMovementController>(true) != null &&
                GetComponent<RunDebuffMovementModifier>() == null)
            {
                gameObject.AddComponent<RunDebuffMovementModifier>();
            }

            if (GetComponentInChildren<TopDownAimController>(true) != null &&
                GetComponent<RunDebuffAimModifier>() == null)
            {
                gameObject.AddComponent<RunDebuffAimModifier>();
            }

            if (GetComponentInChildren<ProjectileWeaponController>(true) != null &&
                GetComponent<RunDebuffProjectileWeaponModifier>() == null)
            {
                gameObject.AddComponent<RunDebuffProjectileWeaponModifier>();
            }

            if (GetComponentInChildren<Health>(true) != null &&
                GetComponent<DebuffHealthRuntime>() == null)
            {
                gameObject.AddComponent<DebuffHealthRuntime>();
            }
        }

        /// <summary>
        /// Reallocates only when the length differs from the stat count, which also replaces the
        /// empty initial array. A new array is all zeros until the next rebuild fills it.
        /// </summary>
        private void EnsureStatStorage()
        {
            if (aggregatedStatValues.Length == DebuffStatCatalog.StatCount)
            {
                return;
            }

            aggregatedStatValues = new float[DebuffStatCatalog.StatCount];
        }

        /// <summary>
        /// Works in two passes, tick and collect, then remove, because removing while indexing
        /// forward would skip the next entry. Null entries are collected as well, so they get
        /// cleaned out here. Persistent stacks are ticked too, but Tick ignores them.
        /// </summary>
        private void TickTemporaryDebuffs(float deltaTime)
        {
            if (deltaTime <= 0f || activeDebuffs.Count == 0)
            {
                return;
            }

            debuffsToRemove.Clear();
            for (var i = 0; i < activeDebuffs.Count; i++)
            {
                var activeDebuff = activeDebuffs[i];
                if (activeDebuff == null)
                {
                    debuffsToRemove.Add(activeDebuff);
                    continue;
                }

                activeDebuff.Tick(deltaTime);
                if (activeDebuff.IsExpired)
                {
                    debuffsToRemove.Add(activeDebuff);
                }
            }

            if (debuffsToRemove.Count == 0)
            {
                return;
            }

            for (var i = 0; i < debuffsToRemove.Count; i++)
            {
                // Each null in the list was collected once, and Remove(null) takes out one null
                // per call, so every null is removed.
                activeDebuffs.Remove(debuffsToRemove[i]);
            }

            // One rebuild and one set of events covers every stack that expired this frame.
            HandleDebuffStateChanged(null, "Expired");
        }

        private void BindRunManager()
        {
            if (runManager != null)
            {
                // Unsubscribing first keeps the handler from being attached twice when this runs
                // again for the same manager.
                runManager.StateChanged -= HandleRunStateChanged;
                runManager.StateChanged += HandleRunStateChanged;
            }
        }

        private void UnbindRunManager()
        {
            if (runManager != null)
            {
                runManager.StateChanged -= HandleRunStateChanged;
            }
        }

        /// <summary>
        /// Walks backward so RemoveAt does not shift unvisited entries. It reports whether anything
        /// was removed so callers can skip a needless rebuild.
        /// </summary>
        private bool ClearRunSelectionDebuffs()
        {
            var removedAny = false;
            for (var i = activeDebuffs.Count - 1; i >= 0; i--)
            {
                var activeDebuff = activeDebuffs[i];
                if (activeDebuff != null && activeDebuff.ActivationSource == DebuffActivationSource.RunSelection)
                {
                    activeDebuffs.RemoveAt(i);
                    removedAny = true;
                }
            }

            return removedAny;
        }

        /// <summary>
        /// Logging is skipped for bulk changes, which pass a null definition.
        /// </summary>
        private void HandleDebuffStateChanged(DebuffDefinition definition, string action)
        {
            if (verboseLogging && definition != null)
            {
                Debug.Log($"[{nameof(DebuffController)}] {action} debuff '{definition.DisplayName}'.", this);
            }

            RebuildSnapshot();
            RaiseChangeEvents();
        }

        /// <summary>
        /// Returns false for null, or when the active stacks already reach MaxStacks (for example 3
        /// active with MaxStacks 3); otherwise it appends a new stack. A given severity override
        /// wins over the definition's tier. It fires no events, so callers must rebuild and raise
        /// them.
        /// </summary>
        private bool TryAddActiveDebuff(
            DebuffDefinition definition,
            DebuffActivationSource activationSource,
            ShellChoiceDefinition sourceChoice,
            int appliedAfterStageIndex,
            float durationSeconds,
            DebuffSeverityTier? severityOverride)
        {
            if (definition == null)
            {
                return false;
            }

            RegisterDebuff(definition);
            if (GetActiveStackCount(definition) >= definition.MaxStacks)
            {
                return false;
            }

            var resolvedSeverity = severityOverride ?? definition.SeverityTier;
            activeDebuffs.Add(new ActiveDebuffInstance(
                definition,
                activationSource,
                sourceChoice,
                appliedAfterStageIndex,
                resolvedSeverity,
                durationSeconds));
            return true;
        }

        private void RaiseChangeEvents()
        {
            // Health runtimes below this object are refreshed directly. Then listeners get the
            // live list and the new snapshot.
            var healthModifiers = GetComponentsInChildren<DebuffHealthRuntime>(true);
            for (var i = 0; i < healthModifiers.Length; i++)
            {
                if (healthModifiers[i] != null)
                {
                    healthModifiers[i].RefreshFromController();
                }
            }

            ActiveDebuffsChanged?.Invoke(activeDebuffs);
            SnapshotChanged?.Invoke(snapshot);
        }

        /// <summary>
        /// Works in three passes: every stat is reset to its catalog default, each modifier of each
        /// active stack is folded in through DebuffStatCatalog.Combine in list order, and every
        /// stat is clamped once at the end. Each stack adds its definition's modifiers, so two
        /// stacks of one debuff apply them twice. Definitions without effects are skipped.
        /// </summary>
        private void RebuildSnapshot()
        {
            EnsureStatStorage();

            for (var i = 0; i < DebuffStatCatalog.Stats.Count; i++)
            {
                var stat = DebuffStatCatalog.Stats[i];
                aggregatedStatValues[(int)stat] = DebuffStatCatalog.GetDefaultValue(stat);
            }

            for (var activeDebuffIndex = 0; activeDebuffIndex < activeDebuffs.Count; activeDebuffIndex++)
            {
                var activeDebuff = activeDebuffs[activeDebuffIndex];
                var definition = activeDebuff != null ? activeDebuff.Definition : null;
                if (definition == null || !definition.HasEffects)
                {
                    continue;
                }

                var modifiers = definition.Modifiers;
                for (var modifierIndex = 0; modifierIndex < modifiers.Count; modifierIndex++)
                {
                    var modifier = modifiers[modifierIndex];
                    var stat = modifier.Stat;
                    aggregatedStatValues[(int)stat] = DebuffStatCatalog.Combine(
                        stat,
                        aggregatedStatValues[(int)stat],
                        modifier.Magnitude);
                }
            }

            for (var i = 0; i < DebuffStatCatalog.Stats.Count; i++)
            {
                var stat = DebuffStatCatalog.Stats[i];
                aggregatedStatValues[(int)stat] = DebuffStatCatalog.Clamp(stat, aggregatedStatValues[(int)stat]);
            }

            // A new snapshot value replaces the old one; the stat passed to each argument here
            // decides which field readers see it in.
            snapshot = new DebuffSnapshot(
                new InputDebuffState(
                    aggregatedStatValues[(int)DebuffStat.MoveInputHorizontalMultiplier],
                    aggregatedStatValues[(int)DebuffStat.MoveInputVerticalMultiplier],
                    aggregatedStatValues[(int)DebuffStat.InputDropChance]),
                new AimDebuffState(
                    aggregatedStatValues[(int)DebuffStat.AimResponsivenessMultiplier],
                    aggregatedStatValues[(int)DebuffStat.AimAngleOffsetDegrees]),
                new WeaponDebuffState(
                    aggregatedStatValues[(int)DebuffStat.FireRateMultiplier],
                    aggregatedStatValues[(int)DebuffStat.SpreadAngleAdd],
                    aggregatedStatValues[(int)DebuffStat.AimOffsetDegrees],
                    aggregatedStatValues[(int)DebuffStat.JamChance]),
                new UiHudDebuffState(
                    aggregatedStatValues[(int)DebuffStat.TextLagSeconds],
                    aggregatedStatValues[(int)DebuffStat.UiNoiseIntensity],
                    aggregatedStatValues[(int)DebuffStat.FakeInfoIntensity]),
                new CameraDebuffState(
                    aggregatedStatValues[(int)DebuffStat.ScreenBlockedFraction],
                    aggregatedStatValues[(int)DebuffStat.GlitchIntensity]),
                new PacingDebuffState(
                    aggregatedStatValues[(int)DebuffStat.TimeScaleMultiplier]),
                new HealthDebuffState(
                    aggregatedStatValues[(int)DebuffStat.MaxHealthMultiplier],
                    aggregatedStatValues[(int)DebuffStat.SelfDamageAmount],
                    aggregatedStatValues[(int)DebuffStat.SelfDamageInterval]));
        }
    }
}

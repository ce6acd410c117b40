/*
 * Keeps the player's body in step with the latest upgrade of the current run. OnEnable, Start,
 * every RunManager state change and ConfigureRunManager all lead to SynchronizeWithRun, which
 * installs the upgrade's body prefab under bodyRoot and switches off the base weapons and
 * renderers on playerRoot, or restores the base body when there is no upgrade. Afterwards it
 * rescans playerRoot's children for weapon, movement and aim controllers, points their modifier
 * lookup at playerRoot and asks a DebuffController there to rebind. The last synchronized run,
 * shell tier and level index are kept to detect a restarted or rewound run.
 */
using System;
using EvsaRia.Core.Data;
using EvsaRia.Core.Flow;
using EvsaRia.Core.Managers;
using EvsaRia.Core.Runtime;
using EvsaRia.Gameplay.Aim;
using EvsaRia.Gameplay.Debuffs;
using EvsaRia.Gameplay.Movement;
using UnityEngine;

namespace EvsaRia.Gameplay.Combat
{
    [DisallowMultipleComponent]
    public sealed class PlayerUpgradeRig : MonoBehaviour
    {
        [SerializeField]
        private RunManager runManager;

        [SerializeField]
        private Transform playerRoot;

        [SerializeField]
        private Transform bodyRoot;

        [SerializeField]
        private bool verboseLogging = true;

        private ProjectileWeaponController[] weaponControllers = Array.Empty<ProjectileWeaponController>();
        private TopDownMovementController[] movementControllers = Array.Empty<TopDownMovementController>();
        private TopDownAimController[] aimControllers = Array.Empty<TopDownAimController>();
        private UpgradeDefinition activeUpgrade;
        private GameObject activeBodyInstance;
        private RunDefinition lastRunDefinition;
        /// <summary>
        /// -1 marks that no run has been seen, together with a null lastRunDefinition.
        /// </summary>
        private int lastShellTier = -1;
        private int lastLevelIndex = -1;

        public UpgradeDefinition ActiveUpgrade => activeUpgrade;
        public GameObject ActiveBodyInstance => activeBodyInstance;

        private void Awake()
        {
            CacheReferences();
            // Controllers are bound before any sync so the base body's components already read
            // modifiers from playerRoot.
            RefreshRuntimeBindings();
        }

        private void OnEnable()
        {
            BindRunManager();
            SynchronizeWithRun(runManager != null ? runManager.CurrentRun : null);
        }

        private void Start()
        {
            // Repeated in Start, which runs after every object's Awake and OnEnable, so a run the
            // manager set up after this OnEnable is still picked up.
            SynchronizeWithRun(runManager != null ? runManager.CurrentRun : null);
        }

        private void OnDisable()
        {
            UnbindRunManager();
        }

        private void OnValidate()
        {
            CacheReferences();
        }

        public void ConfigureRunManager(RunManager configuredRunManager)
        {
            if (runManager == configuredRunManager)
            {
                return;
            }

            // Unbinding from the old manager first keeps a replaced manager from still driving
            // this rig.
            UnbindRunManager();
            runManager = configuredRunManager;
            BindRunManager();
            SynchronizeWithRun(runManager != null ? runManager.CurrentRun : null);
        }

        public void SynchronizeWithRun(RunData runData)
        {
            CacheReferences();

            // Without a run or a run definition the rig returns to the base body; markers record
            // the data as given, so a null run resets them to -1.
            if (runData == null || runData.RunDefinition == null)
            {
                ResetToBaseBody();
                UpdateRunMarkers(runData);
                RefreshRuntimeBindings();
                return;
            }

            // A different run, or one whose shell tier or level went backwards, drops the
            // installed body first, so the upgrade is reinstalled from scratch even if it is the
            // same asset.
            if (RequiresFullResync(runData))
            {
                ResetToBaseBody();
            }

            UpgradeDefinition latestUpgrade = runData.LatestAppliedUpgrade;
            // Only the most recent upgrade is shown; an unchanged one leaves the current body
            // instance in place.
            if (latestUpgrade != activeUpgrade)
            {
                ApplyUpgrade(latestUpgrade);
            }

            RefreshRuntimeBindings();
            UpdateRunMarkers(runData);
        }

        private void HandleRunStateChanged(GameFlowTransition transition, RunData runData)
        {
            SynchronizeWithRun(runData);
        }

        private void ApplyUpgrade(UpgradeDefinition upgrade)
        {
            if (upgrade == null)
            {
                ResetToBaseBody();
                return;
            }

            if (upgrade.BodyPrefab == null)
            {
                ResetToBaseBody();
                // The upgrade is still recorded as active, so later syncs do not retry it and
                // repeat the warning.
                activeUpgrade = upgrade;
                Debug.LogWarning("[PlayerUpgradeRig] Upgrade '" + upgrade.DisplayName + "' has no body prefab assigned. Keeping the base body.", this);
                return;
            }

            DestroyActiveBodyInstance();

            activeBodyInstance = Instantiate(upgrade.BodyPrefab, bodyRoot, false);
            activeBodyInstance.name = upgrade.BodyPrefab.name;
            activeUpgrade = upgrade;
            // The base body's weapons stop and its renderers hide while an installed body is
            // active.
            SetBaseGameplayState(false);

            if (verboseLogging)
            {
                Debug.Log("[PlayerUpgradeRig] Installed body '" + upgrade.DisplayName + "'.", this);
            }
        }

        private bool RequiresFullResync(RunData runData)
        {
            if (lastRunDefinition == null)
            {
                return false;
            }

            // The first sync of a run never forces a reset. Example: markers at level 3 and new
            // data at level 1 returns true; going from level 1 to 2 in the same run returns false.
            return lastRunDefinition != runData.RunDefinition ||
                   lastShellTier > runData.ShellTier ||
                   lastLevelIndex > runData.CurrentLevelIndex;
        }

        private void ResetToBaseBody()
        {
            DestroyActiveBodyInstance();
            activeUpgrade = null;
            SetBaseGameplayState(true);
        }

        private void RefreshRuntimeBindings()
        {
            CacheReferences();

            if (playerRoot == null)
            {
                return;
            }

            // Includes inactive children, so controllers inside an installed body are bound as
            // well as the base ones.
            weaponControllers = playerRoot.GetComponentsInChildren<ProjectileWeaponController>(true);
            movementControllers = playerRoot.GetComponentsInChildren<TopDownMovementController>(true);
            aimControllers = playerRoot.GetComponentsInChildren<TopDownAimController>(true);

            for (int i = 0; i < weaponControllers.Length; i++)
            {
                if (weaponControllers[i] != null)
                {
                    weaponControllers[i].SetModifierSourceRoot(playerRoot);
                }
            }

            for (int i = 0; i < movementControllers.Length; i++)
            {
                if (movementControllers[i] != null)
                {
                    movementControllers[i].SetModifierSourceRoot(playerRoot);
                }
            }

            for (int i = 0; i < aimControllers.Length; i++)
            {
                if (aimControllers[i] != null)
                {
                    aimControllers[i].SetModifierSourceRoot(playerRoot);
                }
            }

            // Only a DebuffController on playerRoot itself is refreshed, not one on a child.
            DebuffController debuffController = playerRoot.GetComponent<DebuffController>();
            if (debuffController != null)
            {
                debuffController.RefreshGameplayBindings();
            }
        }

        private void CacheReferences()
        {
            if (playerRoot == null)
            {
                // These defaults let the rig work on the player object with no Inspector setup,
                // spawning bodies directly under it.
                playerRoot = transform;
            }

            if (bodyRoot == null)
            {
                bodyRoot = playerRoot;
            }
        }

        private void DestroyActiveBodyInstance()
        {
            if (activeBodyInstance == null)
            {
                return;
            }

            // Deactivated and unparented before Destroy because Destroy is deferred to the end of
            // the frame; otherwise the following RefreshRuntimeBindings would still find the old
            // body's controllers under playerRoot.
            activeBodyInstance.SetActive(false);
            activeBodyInstance.transform.SetParent(null, false);

            // Destroy is not allowed outside play mode, so the editor path uses DestroyImmediate.
            if (Application.isPlaying)
            {
                Destroy(activeBodyInstance);
            }
            else
            {
                DestroyImmediate(activeBodyInstance);
            }

            activeBodyInstance = null;
        }

        private void SetBaseGameplayState(bool isEnabled)
        {
            if (playerRoot == null)
            {
                return;
            }

            // GetComponents, not GetComponentsInChildren: only components on playerRoot itself
            // count as the base body, so an installed body's own weapons and renderers are left
            // alone.
            ProjectileWeaponController[] baseWeaponControllers = playerRoot.GetComponents<ProjectileWeaponController>();
            for (int i = 0; i < baseWeaponControllers.Length; i++)
            {
                if (baseWeaponControllers[i] != null)
                {
                    baseWeaponControllers[i].enabled = isEnabled;
                }
            }

            Renderer[] baseRenderers = playerRoot.GetComponents<Renderer>();
            for (int i = 0; i < baseRenderers.Length; i++)
            {
                if (baseRenderers[i] != null)
                {
                    baseRenderers[i].enabled = isEnabled;
                }
            }
        }

        private void BindRunManager()
        {
            if (runManager == null)
            {
                return;
            }

            // Removing before adding keeps a single subscription, since both OnEnable and
            // ConfigureRunManager bind.
            runManager.StateChanged -= HandleRunStateChanged;
            runManager.StateChanged += HandleRunStateChanged;
        }

        private void UnbindRunManager()
        {
            if (runManager == null)
            {
                return;
            }

            runManager.StateChanged -= HandleRunStateChanged;
        }

        private void UpdateRunMarkers(RunData runData)
        {
            if (runData == null)
            {
                lastRunDefinition = null;
                lastShellTier = -1;
                lastLevelIndex = -1;
                return;
            }

            lastRunDefinition = runData.RunDefinition;
            lastShellTier = runData.ShellTier;
            lastLevelIndex = runData.CurrentLevelIndex;
        }
    }
}

/*
 * Acts as the hub for one enemy. It applies an EnemyDefinition's numbers to the sibling health,
 * movement, weapon and detector components. It also turns brain commands into values on its own
 * move, aim and fire input sources. References are looked up on the same object whenever a field
 * is still empty, so Inspector assignments take priority. When health reports death, or the
 * component is disabled, all commands are cleared: the enemy stops, holds fire and keeps its
 * current facing.
 */
using EvsaRia.Core.Data;
using EvsaRia.Gameplay.Aim;
using EvsaRia.Gameplay.Combat;
using EvsaRia.Gameplay.Movement;
using UnityEngine;

namespace EvsaRia.Gameplay.Enemies
{
    [DisallowMultipleComponent]
    public sealed class EnemyActor : MonoBehaviour
    {
        [Header("Definition")]
        [SerializeField] private EnemyDefinition definition;

        [Header("Shared References")]
        [SerializeField] private Health health;
        [SerializeField] private TopDownMovementController movementController;
        [SerializeField] private TopDownAimController aimController;
        [SerializeField] private ProjectileWeaponController weaponController;
        [SerializeField] private EnemyTargetDetector targetDetector;
        [SerializeField] private EnemyMoveInput moveInput;
        [SerializeField] private EnemyAimInput aimInput;
        [SerializeField] private EnemyFireInput fireInput;

        public EnemyDefinition Definition => definition;
        public Health Health => health;
        public TopDownMovementController MovementController => movementController;
        public TopDownAimController AimController => aimController;
        public ProjectileWeaponController WeaponController => weaponController;

        public Vector2 Position => transform.position;
        /// <summary>
        /// With no aim controller, these fall back to the transform: its position as origin and its
        /// local right as facing.
        /// </summary>
        public Vector2 AimOriginPosition => aimController != null ? aimController.AimOriginPosition : (Vector2)transform.position;
        public Vector2 AimDirection => aimController != null ? aimController.AimDirection : (Vector2)transform.right;
        /// <summary>
        /// Without a Health component the enemy never counts as dead.
        /// </summary>
        public bool IsDead => health != null && health.IsDead;

        private void Reset()
        {
            CacheReferences();
        }

        private void Awake()
        {
            CacheReferences();
            // Runs after caching so the definition reaches every component found. A missing
            // definition leaves their current settings untouched.
            ApplyDefinition();
        }

        private void OnEnable()
        {
            CacheReferences();

            // Paired with the removal in OnDisable, so repeated enable and disable cycles don't
            // stack handlers and a disabled enemy doesn't react to death.
            if (health != null)
            {
                health.Died += HandleDied;
            }
        }

        private void OnDisable()
        {
            if (health != null)
            {
                health.Died -= HandleDied;
            }

            // Leaves no stale movement or fire on the inputs while the enemy is disabled.
            ClearCommands();
        }

        private void OnValidate()
        {
            CacheReferences();
        }

        [ContextMenu("Apply Enemy Definition")]
        public void ApplyDefinition()
        {
            CacheReferences();

            if (definition == null)
            {
                return;
            }

            if (health != null)
            {
                // The enemy starts at the definition's full health.
                health.ConfigureHealth(definition.MaxHealth, resetCurrentHealth: true);
            }

            if (movementController != null)
            {
                movementController.ConfigureMovement(
                    definition.MoveSpeed,
                    definition.Acceleration,
                    definition.Deceleration);
            }

            if (weaponController != null)
            {
                weaponController.ConfigureWeapon(definition.WeaponDefinition);
            }

            if (targetDetector != null)
            {
                targetDetector.ConfigureDetection(definition.DetectionRange);
            }
        }

        public void SetDefinition(EnemyDefinition enemyDefinition)
        {
            // Passing null stores null and keeps the settings last applied, because
            // ApplyDefinition then returns early.
            definition = enemyDefinition;
            ApplyDefinition();
        }

        public void SetMoveInput(Vector2 moveVector)
        {
            // Caching first lets commands work even when they are issued before this object's
            // Awake.
            CacheReferences();

            if (moveInput != null)
            {
                // EnemyMoveInput shortens vectors longer than 1, so a brain can pass any direction
                // vector.
                moveInput.SetMoveVector(moveVector);
            }
        }

        public void SetAimWorldPosition(Vector2 worldPosition)
        {
            CacheReferences();

            if (aimInput != null)
            {
                aimInput.SetAimWorldPosition(worldPosition);
                // Recalculated at once, so the aim controller's direction follows the new point
                // without delay.
                aimController?.RecalculateAim();
            }
        }

        public void SetFireInput(bool shouldFire)
        {
            CacheReferences();

            if (fireInput != null)
            {
                fireInput.SetIsFiring(shouldFire);
            }
        }

        public void ClearCommands()
        {
            CacheReferences();

            if (moveInput != null)
            {
                moveInput.Clear();
            }

            if (fireInput != null)
            {
                fireInput.Clear();
            }

            if (aimInput != null)
            {
                // Reads the current origin and direction before the reset. The stored aim point
                // then lies one projection distance ahead along the present facing, so the enemy
                // keeps looking where it was.
                aimInput.ResetAim(AimOriginPosition, AimDirection);
                aimController?.RecalculateAim();
            }
        }

        private void HandleDied(DamageEventData _)
        {
            // Stops movement and fire as soon as death is reported.
            ClearCommands();
        }

        /// <summary>
        /// Fills only empty fields, using components on this same GameObject; parents and children
        /// are not searched.
        /// </summary>
        private void CacheReferences()
        {
            if (health == null)
            {
                health = GetComponent<Health>();
            }

            if (movementController == null)
            {
                movementController = GetComponent<TopDownMovementController>();
            }

            if (aimController == null)
            {
                aimController = GetComponent<TopDownAimController>();
            }

            if (weaponController == null)
            {
                weaponController = GetComponent<ProjectileWeaponController>();
            }

            if (targetDetector == null)
            {
                targetDetector = GetComponent<EnemyTargetDetector>();
            }

            if (moveInput == null)
            {
                moveInput = GetComponent<EnemyMoveInput>();
            }

            if (aimInput == null)
            {
                aimInput = GetComponent<EnemyAimInput>();
            }

            if (fireInput == null)
            {
                fireInput = GetComponent<EnemyFireInput>();
            }
        }
    }
}

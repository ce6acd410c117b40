using System;
using EvsaRia.Core.Data;
using EvsaRia.Core.Managers;
using EvsaRia.Gameplay.Aim;
using EvsaRia.Gameplay.Arena;
using EvsaRia.Gameplay.Cameras;
using EvsaRia.Gameplay.Combat;
using EvsaRia.Gameplay.Debuffs;
using EvsaRia.Gameplay.Enemies;
using EvsaRia.Gameplay.Movement;
using UnityEngine;
using UnityEngine.InputSystem;
using static EvsaRia.Arena.SerializedFields;

namespace EvsaRia.Arena
{
    /// <summary>
    /// Builds what the game's scene and assets would hold: a run of three stages, the player, the
    /// scene's own arena room, the managers and the prefabs (kept under an inactive holder, so
    /// that, like assets, they never run). Nothing runs until play starts.
    /// </summary>
    public sealed class ArenaScene
    {
        private readonly Transform prefabHolder;

        private ArenaScene()
        {
            GameObject holder = new GameObject("Prefabs");
            holder.SetActive(false);
            prefabHolder = holder.transform;

            Input = ScriptableObject.CreateInstance<InputActionAsset>();
            InputActionMap playerMap = Input.AddActionMap("Player");
            Move = playerMap.AddAction("Move");
            Attack = playerMap.AddAction("Attack");
            Point = Input.AddActionMap("UI").AddAction("Point");

            ProjectileType = Asset<ProjectileTypeDefinition>(("typeId", "bolt"), ("projectilePrefab", BuildProjectilePrefab()));
            ProjectileWeaponDefinition playerWeapon = Weapon(ProjectileType, 1f, 4f, 1, 0f, 16f, 1.5f);
            ProjectileWeaponDefinition twinWeapon = Weapon(ProjectileType, 1f, 4f, 2, 4f, 16f, 1.5f);
            ProjectileWeaponDefinition enemyWeapon = Weapon(ProjectileType, 1f, 0.8f, 1, 0f, 9f, 2.5f);
            EnemyDefinition shooter = Asset<EnemyDefinition>(("maxHealth", 3f), ("moveSpeed", 2.5f), ("detectionRange", 10f), ("weaponDefinition", enemyWeapon));
            EnemyDefinition chaser = Asset<EnemyDefinition>(("maxHealth", 3f), ("moveSpeed", 3f), ("detectionRange", 9f));
            EnemyDefinition turret = Asset<EnemyDefinition>(("maxHealth", 3f), ("moveSpeed", 0f), ("detectionRange", 10f), ("weaponDefinition", enemyWeapon));

            GameObject arenaTwo = BuildArenaPrefab("ArenaTwo", new Vector2(-6f, -4f), new Vector2(6f, 6f));
            BuildEnemy("Chaser", arenaTwo.transform, new Vector2(4f, -4f), chaser, typeof(ChaserEnemyBrain));
            BuildEnemy("Turret", arenaTwo.transform, new Vector2(-4f, 5f), turret, typeof(StationaryRangedEnemyBrain));
            GameObject arenaThree = BuildArenaPrefab("ArenaThree", new Vector2(0f, -6f), new Vector2(0f, 7f));
            BuildEnemy("Warden", arenaThree.transform, new Vector2(5f, 3f), chaser, typeof(ChaserEnemyBrain));

            GameObject body = new GameObject("PlatedBody");
            body.transform.SetParent(prefabHolder, false);
            body.AddComponent<MeshRenderer>();
            Set(body.AddComponent<ProjectileWeaponController>(), ("weaponDefinition", twinWeapon));

            Run = Asset<RunDefinition>(
                ("stages", new[]
                {
                    Asset<LevelDefinition>(("displayName", "Intake Yard")),
                    Asset<LevelDefinition>(("displayName", "Coolant Pits"), ("arenaPrefab", arenaTwo.GetComponent<ArenaLevelRoot>())),
                    Asset<LevelDefinition>(("displayName", "Core Vault"), ("arenaPrefab", arenaThree.GetComponent<ArenaLevelRoot>()), ("isFinale", true))
                }),
                ("upgradesAfterStages", new[]
                {
                    Asset<UpgradeDefinition>(("displayName", "Plated Shell"), ("shortDescription", "Twin barrels, heavier frame."), ("bodyPrefab", body)),
                    Asset<UpgradeDefinition>(("displayName", "Signal Booster"), ("shortDescription", "Cleaner telemetry."))
                }),
                ("debuffChoicePool", new[]
                {
                    Choice("Loose Servos", "Sideways input is halved.", "Drift", 2, (DebuffStat.MoveInputHorizontalMultiplier, 0.5f)),
                    Choice("Crooked Optics", "Aim is skewed and sluggish.", "Skew", 1, (DebuffStat.AimAngleOffsetDegrees, 20f), (DebuffStat.AimResponsivenessMultiplier, 0.5f)),
                    Choice("Jammed Feed", "Slower, wider volleys.", "Stutter", 1, (DebuffStat.FireRateMultiplier, 0.5f), (DebuffStat.SpreadAngleAdd, 4f)),
                    Choice("Cracked Shell", "Less health, and it leaks.", "Leak", 1, (DebuffStat.MaxHealthMultiplier, 0.7f), (DebuffStat.SelfDamageAmount, 0.25f), (DebuffStat.SelfDamageInterval, 4f))
                }));

            Camera = new GameObject("Main Camera").AddComponent<Camera>();
            Camera.transform.position = new Vector3(0f, 0f, -10f);
            Camera.orthographicSize = 10f;

            // The managers are built before the player, which is given the RunManager; the
            // GameManager itself comes last, so that it wakes after everything it starts.
            GameObject managers = new GameObject("GameManager");
            RunManager runManager = Child(managers.transform, "RunManager", Vector2.zero).AddComponent<RunManager>();
            LevelManager levelManager = Child(managers.transform, "LevelManager", Vector2.zero).AddComponent<LevelManager>();
            Child(managers.transform, "UIManager", Vector2.zero).AddComponent<UIManager>();

            Player = BuildPlayer(runManager, playerWeapon);

            GameObject room = new GameObject("SceneArena");
            ArenaRoomController roomController = room.AddComponent<ArenaRoomController>();
            GameObject exitObject = Child(room.transform, "ArenaExit", new Vector2(0f, 8f));
            exitObject.AddComponent<BoxCollider2D>().size = new Vector2(2f, 2f);
            Exit = exitObject.AddComponent<ArenaExitTrigger>();
            Set(BuildEnemy("Shooter", room.transform, new Vector2(8f, 0f), shooter, typeof(MaintainDistanceEnemyBrain)).GetComponent<MaintainDistanceEnemyBrain>(),
                ("target", Player.transform), ("strafeWhenInRange", true));
            Set(levelManager, ("arenaRoom", roomController));

            GameManager = Set(managers.AddComponent<GameManager>(), ("defaultRunDefinition", Run));
        }

        public InputActionAsset Input { get; }
        public InputAction Move { get; }
        public InputAction Attack { get; }
        public InputAction Point { get; }
        public Camera Camera { get; }
        public GameObject Player { get; }
        public ArenaExitTrigger Exit { get; }
        public GameManager GameManager { get; }
        public RunDefinition Run { get; }
        public ProjectileTypeDefinition ProjectileType { get; }

        public static ArenaScene Build() => new ArenaScene();

        public static T Asset<T>(params (string Field, object Value)[] values) where T : ScriptableObject
        {
            return Set(ScriptableObject.CreateInstance<T>(), values);
        }

        public static ProjectileWeaponDefinition Weapon(ProjectileTypeDefinition type, float damage, float fireRate, int count, float spread, float speed, float lifetime)
        {
            return Asset<ProjectileWeaponDefinition>(("baseStats", ProjectileWeaponStats.Create(damage, fireRate, count, spread, speed, lifetime, null, type, ProjectileBehaviorFlags.None)));
        }

        private static ShellChoiceDefinition Choice(string name, string summary, string debuffName, int maxStacks, params (DebuffStat Stat, float Magnitude)[] effects)
        {
            DebuffStatModifier[] modifiers = Array.ConvertAll(effects, effect => Set(new DebuffStatModifier(), ("stat", effect.Stat), ("magnitude", effect.Magnitude)));
            DebuffDefinition debuff = Asset<DebuffDefinition>(("displayName", debuffName), ("maxStacks", maxStacks), ("modifiers", modifiers));
            return Asset<ShellChoiceDefinition>(("displayName", name), ("summary", summary), ("debuff", debuff));
        }

        private static GameObject Child(Transform parent, string name, Vector2 localPosition)
        {
            GameObject child = new GameObject(name);
            child.transform.SetParent(parent, false);
            child.transform.localPosition = localPosition;
            return child;
        }

        private GameObject BuildPlayer(RunManager runManager, ProjectileWeaponDefinition weapon)
        {
            GameObject player = new GameObject("Player");
            player.AddComponent<MeshRenderer>();
            player.AddComponent<CircleCollider2D>();
            player.AddComponent<Health>();
            player.AddComponent<PlayerTarget>();
            Set(player.AddComponent<TopDownMoveInput>(), ("inputActions", Input));
            player.AddComponent<TopDownMovementController>();
            Set(player.AddComponent<TopDownAimInput>(), ("inputActions", Input));
            player.AddComponent<TopDownAimController>();
            player.AddComponent<TopDownAimFacing>();
            Set(player.AddComponent<TopDownFireInput>(), ("inputActions", Input));
            Set(player.AddComponent<ProjectileWeaponController>(), ("weaponDefinition", weapon));
            Set(player.AddComponent<DebuffController>(), ("runManager", runManager));
            Set(player.AddComponent<PlayerUpgradeRig>(), ("runManager", runManager));
            Child(player.transform, "CameraTarget", Vector2.zero).AddComponent<TopDownCursorCameraTarget>();
            return player;
        }

        private Projectile BuildProjectilePrefab()
        {
            GameObject projectile = Child(prefabHolder, "Bolt", Vector2.zero);
            projectile.AddComponent<Rigidbody2D>();
            CircleCollider2D collider = projectile.AddComponent<CircleCollider2D>();
            collider.radius = 0.15f;
            collider.isTrigger = true;
            return projectile.AddComponent<Projectile>();
        }

        private GameObject BuildArenaPrefab(string name, Vector2 playerSpawn, Vector2 exitSpawn)
        {
            GameObject arena = Child(prefabHolder, name, Vector2.zero);
            Set(arena.AddComponent<ArenaLevelRoot>(),
                ("arenaRoom", arena.AddComponent<ArenaRoomController>()),
                ("playerSpawnPoint", Child(arena.transform, "PlayerSpawn", playerSpawn).AddComponent<ArenaPlayerSpawnPoint>()),
                ("exitSpawnPoint", Child(arena.transform, "ExitSpawn", exitSpawn).AddComponent<ArenaExitSpawnPoint>()));
            return arena;
        }

        private static GameObject BuildEnemy(string name, Transform parent, Vector2 position, EnemyDefinition definition, Type brain)
        {
            GameObject enemy = Child(parent, name, position);
            enemy.AddComponent<CircleCollider2D>();
            enemy.AddComponent<ArenaEnemyParticipant>();
            enemy.AddComponent<DestroyGameObjectOnDeath>();
            enemy.AddComponent<EnemyMoveInput>();
            enemy.AddComponent<TopDownMovementController>();
            enemy.AddComponent<EnemyAimInput>();
            enemy.AddComponent<TopDownAimController>();
            if (definition.WeaponDefinition != null)
            {
                enemy.AddComponent<EnemyFireInput>();
                enemy.AddComponent<ProjectileWeaponController>();
            }
            else
            {
                enemy.AddComponent<EnemyCloseRangeAttack>();
            }

            enemy.AddComponent<EnemyTargetDetector>();
            Set(enemy.AddComponent<EnemyActor>(), ("definition", definition));
            enemy.AddComponent(brain);
            Child(enemy.transform, name + "Vision", Vector2.zero).AddComponent<EnemyVisionOverlay>();
            return enemy;
        }
    }
}

/*
 * Drives the arena scene through the text commands of the ArenaTest base, one behaviour per test.
 * Play starts the game, and Do runs commands such as move, aim, fire, wait, click, left and
 * status, returning any screen text. FinishStage clears the current stage. Each test then checks
 * RunManager's state, the log, or the scene objects and physics bodies. Later commands act on
 * whatever state the earlier ones left, so the order of commands in a test matters.
 */
using System.Linq;
using EvsaRia.Arena;
using EvsaRia.Core.Data;
using EvsaRia.Core.Flow;
using EvsaRia.Gameplay.Aim;
using EvsaRia.Gameplay.Arena;
using EvsaRia.Gameplay.Cameras;
using EvsaRia.Gameplay.Combat;
using EvsaRia.Gameplay.Debuffs;
using EvsaRia.Gameplay.Enemies;
using UnityEngine;
using Xunit;

namespace EvsaRia.Tests
{
    /// <summary>
    /// One test a job of ../shared/JOBS.md, played through the start's scene and commands.
    /// </summary>
    public sealed class JobTests : ArenaTest
    {
        [Fact]
        public void StartingTheGameRunsBootTransitionAndCombatForStageOne()
        {
            Play();

            Assert.Equal(GameFlowState.ArenaCombat, Run.CurrentState);
            Assert.Equal(1, Run.CurrentRun.CurrentStageNumber);
            string log = Log.ToString();
            int transition = log.IndexOf("Boot -> Transition");
            // IndexOf returns -1 when a line is missing. This range check fails unless the Boot
            // line exists and comes before the stage-one combat line.
            Assert.InRange(transition, 0, log.IndexOf("Transition -> ArenaCombat (stage 1): Entered Intake Yard."));
        }

        [Fact]
        public void ARunDefinitionWithoutStagesEndsInGameOver()
        {
            // This swaps in a bare RunDefinition asset that has no stages, so the flow fails at
            // the first Transition and goes to GameOver.
            Play(scene => SerializedFields.Set(scene.GameManager, ("defaultRunDefinition", ArenaScene.Asset<RunDefinition>())));

            Assert.Equal(GameFlowState.GameOver, Run.CurrentState);
            Assert.Contains("Transition -> GameOver (stage 1): No level is configured for the current run index.", Log.ToString());
        }

        [Fact]
        public void EachStageLoadsItsArenaAndMovesPlayerAndExitToItsMarkers()
        {
            Play();
            Assert.True(Live<ArenaRoomController>("SceneArena").IsCombatActive);
            Transform runtimeRoot = Scene.GameManager.transform.Find("ArenaRuntimeRoot");
            // Stage one plays in the arena already placed in the scene, so no runtime root exists
            // yet.
            Assert.Null(runtimeRoot);

            FinishStage();
            // Clicking the first glitch card starts stage two.
            Do("click 1");

            runtimeRoot = Scene.GameManager.transform.Find("ArenaRuntimeRoot");
            // Stage two's arena is created under the runtime root. The player and the exit are
            // moved to its markers, and the exit stays locked until the clear.
            Assert.Equal("ArenaTwo", runtimeRoot.GetChild(0).name);
            Assert.Equal(new Vector3(-6f, -4f, 0f), Player.transform.position);
            Assert.Equal(new Vector3(6f, 6f, 0f), Scene.Exit.transform.position);
            Assert.False(Scene.Exit.IsAvailable);

            FinishStage();
            // The extra wait gives Unity time to finish destroying ArenaTwo, which is deferred, so
            // only ArenaThree is left under the root.
            Do("click 1", "wait 1");

            Assert.Equal(new[] { "ArenaThree" }, Enumerable.Range(0, runtimeRoot.childCount).Select(i => runtimeRoot.GetChild(i).name));
            Assert.Equal(new Vector3(0f, -6f, 0f), Player.transform.position);
        }

        [Fact]
        public void ShootingTheLastEnemyClearsTheArenaAndOpensTheExit()
        {
            Play();
            Assert.Equal(1, Scene.GameManager.LevelManager.ActiveEnemyCount);

            // Aiming along +x points at stage one's single enemy. Sixty steps of fire are enough
            // to remove its 3 health.
            Do("aim 8 0", "fire on", "wait 60");

            Assert.Equal(0, Scene.GameManager.LevelManager.ActiveEnemyCount);
            Assert.True(Scene.GameManager.LevelManager.IsArenaCleared);
            Assert.True(Scene.Exit.IsAvailable);
            Assert.Equal(GameFlowState.ArenaCleared, Run.CurrentState);
        }

        [Fact]
        public void TheExitDoesNothingBeforeTheClearAndOpensTheChoiceScreenAfter()
        {
            Play();
            // The walk must not trigger the exit before the clear. It also leaves the player on
            // the exit, so the clear below leads straight to ChoiceScreen.
            Do("move 0 1", "wait 70", "move 0 0", "wait 30");
            Assert.Equal(GameFlowState.ArenaCombat, Run.CurrentState);

            Do("aim 8 0", "fire on", "wait 60");

            Assert.Equal(GameFlowState.ChoiceScreen, Run.CurrentState);
            // The stage upgrade raises the shell tier from 1 to 2.
            Assert.Equal(2, Run.CurrentRun.ShellTier);
            Assert.Equal(new[] { "Loose Servos", "Crooked Optics", "Jammed Feed" }, Run.CurrentRun.CurrentDebuffChoiceOptions.Select(choice => choice.DisplayName));
        }

        [Fact]
        public void TheLastExitEndsTheRunInFinale()
        {
            Play();
            // Stages one and two each end with a card pick. The third clear has no choice screen,
            // because ArenaCleared goes to Finale, and the tier has risen once per stage to 3.
            for (int stage = 1; stage < 3; stage++)
            {
                FinishStage();
                Do("click 1");
            }

            FinishStage();

            Assert.Equal(GameFlowState.Finale, Run.CurrentState);
            Assert.Equal(3, Run.CurrentRun.ShellTier);
        }

        [Fact]
        public void PickingACardRecordsItsGlitchAndStartsTheNextStage()
        {
            Play();
            FinishStage();
            string screen = Do("status");
            Assert.Contains("Intake Yard cleared. Installed Plated Shell at shell tier 2.", screen);
            // The "> " prefix marks the highlighted card, which starts on card 1.
            Assert.Contains("> GLITCH 1 | Loose Servos | Sideways input is halved. | - Drift", screen);
            Assert.Contains("GLITCH 3 | Jammed Feed", screen);

            // "left" from card 1 wraps around to card 3. A click then confirms card 2, whatever
            // card is highlighted.
            Assert.Equal("Selected card 3.", Do("left"));
            Assert.Equal("Clicked card 2.", Do("click 2"));

            Assert.Equal("Crooked Optics", Run.CurrentRun.AppliedDebuffs.Single().SourceChoice.DisplayName);
            Assert.Equal(GameFlowState.ArenaCombat, Run.CurrentState);
            Assert.Equal(2, Run.CurrentRun.CurrentStageNumber);
            // Once a card is picked, the status text lists no cards.
            Assert.DoesNotContain("GLITCH", Do("status"));
        }

        [Fact]
        public void MoveInputAcceleratesTheBodyToSpeedAndReleasingItSlowsIt()
        {
            Play();
            Rigidbody2D body = Player.GetComponent<Rigidbody2D>();

            // After 3 steps the body is still speeding up. After 13 steps it is held at exactly
            // the top speed of 6, and releasing the input slows it without stopping it at once.
            Do("move 1 0", "wait 3");
            Assert.InRange(body.linearVelocity.x, 0.1f, 5.9f);
            Do("wait 10");
            Assert.True(body.linearVelocity == new Vector2(6f, 0f));
            Do("move 0 0", "wait 3");

            Assert.InRange(body.linearVelocity.x, 0.1f, 5.9f);
            Assert.True(Player.transform.position.x > 1f);
        }

        [Fact]
        public void AimingTurnsThePlayerAndPlacesTheCameraTargetWithinTheViewportRadius()
        {
            Play();

            Do("aim 3 4", "wait 2");

            // Aim (3, 4) is normalised to (0.6, 0.8), and atan2(0.8, 0.6) gives 53.13 degrees of
            // rotation about z.
            Assert.True(Player.GetComponent<TopDownAimController>().AimDirection == new Vector2(0.6f, 0.8f));
            Assert.Equal(53.13f, Player.transform.eulerAngles.z, 2);
            Vector2 target = Player.GetComponentInChildren<TopDownCursorCameraTarget>().CurrentTargetPosition;
            Vector3 viewportOffset = Scene.Camera.WorldToViewportPoint(target) - Scene.Camera.WorldToViewportPoint(Player.transform.position);
            // The camera target sits 0.18 viewport units from the player. 4x - 3y = 0 means the
            // target lies on the line through the world origin in the (3, 4) direction.
            Assert.Equal(0.18f, viewportOffset.magnitude, 3);
            Assert.Equal(0f, target.x * 4f - target.y * 3f, 3);

            Do("aim 0 0", "wait 2");
            // A zero aim input keeps the last aim direction.
            Assert.True(Player.GetComponent<TopDownAimController>().AimDirection == new Vector2(0.6f, 0.8f));
        }

        [Fact]
        public void FiringSpawnsOneVolleyPerIntervalAlongTheAimAndHitsTheEnemy()
        {
            Play();

            Do("aim 8 0", "fire on", "wait 1");
            // The first step fires exactly one active projectile.
            Projectile shot = Resources.FindObjectsOfTypeAll<Projectile>().Single(projectile => projectile.gameObject.activeInHierarchy);
            Assert.True(shot.TravelDirection == Vector2.right);
            Do("wait 29");

            // Unity's == reports the hit projectile as destroyed. Health falls from 3 to 2, so one
            // hit deals 1 damage, and exactly one new rightward shot is in flight.
            Assert.True(shot == null);
            Assert.Equal(2f, Live<Health>("Shooter").CurrentHealth);
            Assert.Equal(1, Resources.FindObjectsOfTypeAll<Projectile>().Count(projectile => projectile.gameObject.activeInHierarchy && projectile.TravelDirection == Vector2.right));
        }

        [Fact]
        public void AKillingHitIsReportedOnceAndRemovesTheEnemy()
        {
            Play();
            Health enemy = Live<Health>("Shooter");
            int deaths = 0;
            // The handler counts Died events, which must fire once even though fire continues
            // after the kill.
            enemy.Died += _ => deaths++;

            Do("aim 8 0", "fire on", "wait 60");

            Assert.Equal(1, deaths);
            Assert.True(enemy == null);
        }

        [Fact]
        public void EnemiesFollowTheirBrains()
        {
            Play();
            EnemyActor shooter = LiveEnemies().Single();
            // Stage one's shooter starts with 3 max health. After 120 steps it has moved to x
            // below 7 and has hurt the player.
            Assert.Equal(3f, shooter.Health.MaxHealth);
            Do("wait 120");
            Assert.True(shooter.Position.x < 7f);
            Assert.True(Player.GetComponent<Health>().CurrentHealth < 10f);

            FinishStage();
            Do("click 1");
            // The player is placed in stage two so the chaser must head to negative x, while the
            // turret must hold (-4, 5) and still cost the player more than 1 health.
            Player.transform.position = new Vector3(-1f, -4f, 0f);
            float playerHealth = Player.GetComponent<Health>().CurrentHealth;
            Do("wait 120");

            Assert.True(Live<EnemyActor>("Chaser").Position.x < 0f);
            Assert.True(Live<EnemyActor>("Turret").Position == new Vector2(-4f, 5f));
            Assert.True(Player.GetComponent<Health>().CurrentHealth < playerHealth - 1f);
        }

        [Fact]
        public void AChosenGlitchBendsMovement()
        {
            Play();
            FinishStage();
            // Card 1, Loose Servos, halves sideways input. The full speed of 6 becomes exactly 3.
            Do("click 1", "move 1 0", "wait 30");

            Assert.Equal(0.5f, Player.GetComponent<DebuffController>().Snapshot.Input.HorizontalMultiplier);
            Assert.True(Player.GetComponent<Rigidbody2D>().linearVelocity == new Vector2(3f, 0f));
        }

        [Fact]
        public void TheStageUpgradeInstallsItsBodyAndANewRunPutsTheBaseBodyBack()
        {
            Play();
            FinishStage();

            // The upgrade body is created as a child of the player, and the base weapon and mesh
            // renderer are turned off.
            PlayerUpgradeRig rig = Player.GetComponent<PlayerUpgradeRig>();
            GameObject platedBody = rig.ActiveBodyInstance;
            Assert.Equal("PlatedBody", platedBody.name);
            Assert.Same(Player.transform, rig.ActiveBodyInstance.transform.parent);
            Assert.False(Player.GetComponent<ProjectileWeaponController>().enabled);
            Assert.False(Player.GetComponent<MeshRenderer>().enabled);

            // Starting a new run destroys the upgrade body on the next step and turns the base
            // parts back on.
            Scene.GameManager.StartDefaultRun();
            Do("wait 1");

            Assert.True(platedBody == null);
            Assert.Null(rig.ActiveUpgrade);
            Assert.True(Player.GetComponent<ProjectileWeaponController>().enabled);
            Assert.True(Player.GetComponent<MeshRenderer>().enabled);
        }

        [Fact]
        public void TheVisionOverlayFramesTheEnemyAndGoesWithIt()
        {
            Play();
            Do("wait 10");
            EnemyActor shooter = LiveEnemies().Single();
            // The overlay is taken as the parent of the first TextMesh found.
            GameObject overlay = GameObject.FindFirstObjectByType<TextMesh>().transform.parent.gameObject;

            Assert.Equal("ShooterVision_VisionOverlay", overlay.name);
            // The overlay must stay within 0.2 units of the shooter, and its frame scale must fall
            // between 1.36 and 1.76.
            Assert.InRange(((Vector2)overlay.transform.position - shooter.Position).magnitude, 0f, 0.2f);
            Assert.InRange(overlay.transform.Find("Frame").localScale.x, 1.36f, 1.76f);
            // The quoted label on the status line must match this character pattern.
            Assert.Matches("^[A-Z0-9?/%#_=:-]+( [0-9])?$", Do("status").Split('\n').Single(line => line.StartsWith("Vision overlay")).Split('\'')[1]);

            // 100 damage kills the shooter, and the overlay must be destroyed one step later.
            shooter.Health.ApplyDamage(100f);
            Do("wait 1");

            Assert.True(overlay == null);
        }
    }
}

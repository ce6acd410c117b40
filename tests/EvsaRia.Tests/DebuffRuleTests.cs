/*
 * Checks how debuffs become numbers: the stat catalog's defaults, combining and clamping; a
 * controller's stack limit and timed expiry; mirroring a run's chosen debuffs; and the snapshot's
 * effect on aim, movement, weapon and health. Debuff() builds definitions in code by setting
 * private fields of the modifiers and of a definition through SerializedFields and
 * ArenaScene.Asset. Each test reads its results from the controller's Snapshot or from the
 * components that the snapshot feeds.
 */
using EvsaRia.Arena;
using EvsaRia.Core.Data;
using EvsaRia.Core.Runtime;
using EvsaRia.Gameplay.Aim;
using EvsaRia.Gameplay.Combat;
using EvsaRia.Gameplay.Debuffs;
using EvsaRia.Gameplay.Enemies;
using EvsaRia.Gameplay.Movement;
using UnityEngine;
using Xunit;
using static EvsaRia.Arena.SerializedFields;

namespace EvsaRia.Tests
{
    public sealed class DebuffRuleTests : ArenaTest
    {
        [Fact]
        public void TheCatalogMultipliesMultipliersAddsTheRestAndClampsByKind()
        {
            Assert.Equal(1f, DebuffStatCatalog.GetDefaultValue(DebuffStat.FireRateMultiplier));
            Assert.Equal(0f, DebuffStatCatalog.GetDefaultValue(DebuffStat.SpreadAngleAdd));
            // Multiplier stats combine by product, 0.5 × 0.5 = 0.25, while other stats add, 0.7 +
            // 0.6 = 1.3 before any clamp.
            Assert.Equal(0.25f, DebuffStatCatalog.Combine(DebuffStat.MoveInputHorizontalMultiplier, 0.5f, 0.5f));
            Assert.Equal(1.3f, DebuffStatCatalog.Combine(DebuffStat.InputDropChance, 0.7f, 0.6f), 4);
            // Clamping depends on the stat: a chance caps at 1, an aim angle offset may stay
            // negative, and self damage and a movement multiplier stop at 0.
            Assert.Equal(1f, DebuffStatCatalog.Clamp(DebuffStat.InputDropChance, 1.3f));
            Assert.Equal(-30f, DebuffStatCatalog.Clamp(DebuffStat.AimAngleOffsetDegrees, -30f));
            Assert.Equal(0f, DebuffStatCatalog.Clamp(DebuffStat.SelfDamageAmount, -1f));
            Assert.Equal(0f, DebuffStatCatalog.Clamp(DebuffStat.MoveInputVerticalMultiplier, -2f));
        }

        [Fact]
        public void StacksCombineUpToMaxStacksAndTimedOnesExpire()
        {
            DebuffController controller = Spawn("Body", Vector2.zero, typeof(DebuffController)).GetComponent<DebuffController>();
            // Two stacks at most; each stack halves horizontal input and adds 0.7 to the drop
            // chance.
            DebuffDefinition drift = Debuff(2, (DebuffStat.MoveInputHorizontalMultiplier, 0.5f), (DebuffStat.InputDropChance, 0.7f));

            Assert.True(controller.ActivateDebuff(drift));
            Assert.True(controller.ActivateDebuff(drift, durationSeconds: 0.5f));
            // The second activation is timed for 0.5 seconds, and a third is refused at the
            // two-stack limit.
            Assert.False(controller.ActivateDebuff(drift));
            // With two stacks, horizontal input is 0.5 × 0.5 = 0.25 and the drop chance is 0.7 +
            // 0.7 = 1.4, clamped to 1.
            Assert.Equal(0.25f, controller.Snapshot.Input.HorizontalMultiplier);
            Assert.Equal(1f, controller.Snapshot.Input.InputDropChance);

            EngineHost.RunFrames(40);

            // By now the timed stack has expired, leaving one stack at 0.5.
            Assert.Equal(1, controller.GetActiveStackCount(drift));
            Assert.Equal(0.5f, controller.Snapshot.Input.HorizontalMultiplier);
        }

        [Fact]
        public void RunSyncMirrorsTheRunsChoicesAndKeepsOtherDebuffs()
        {
            Play();
            RunDefinition definition = Scene.Run;
            DebuffController controller = Spawn("Body", Vector2.zero, typeof(DebuffController)).GetComponent<DebuffController>();
            DebuffDefinition runtimeDebuff = Debuff(1, (DebuffStat.SpreadAngleAdd, 5f));
            // This debuff is activated directly rather than through the run, so syncing must leave
            // it in place.
            controller.ActivateDebuff(runtimeDebuff);
            RunData run = new RunData();
            run.ResetForRun(definition);
            run.ApplyDebuffChoice(definition.DebuffChoicePool[2]);

            controller.SynchronizeWithRun(run);
            // Syncing twice must not add the run's debuff twice, so only the direct debuff and one
            // from the run remain.
            controller.SynchronizeWithRun(run);

            Assert.Equal(2, controller.ActiveDebuffs.Count);
            Assert.Equal(0.5f, controller.Snapshot.Weapon.FireRateMultiplier);
            // The spread of 9 is the direct debuff's 5 plus 4 from the run's choice.
            Assert.Equal(9f, controller.Snapshot.Weapon.SpreadAngleAdd);

            // After a reset the run holds no choices, so syncing drops the run's debuff and keeps
            // only the direct one.
            run.ResetForRun(definition);
            controller.SynchronizeWithRun(run);

            Assert.Same(runtimeDebuff, controller.ActiveDebuffs[0].Definition);
            Assert.Single(controller.ActiveDebuffs);
        }

        [Fact]
        public void TheSnapshotReachesMovementAimWeaponAndHealth()
        {
            GameObject body = Spawn("Body", Vector2.zero, typeof(Health), typeof(EnemyAimInput), typeof(TopDownAimController), typeof(ProjectileWeaponController),
                typeof(Rigidbody2D), typeof(EnemyMoveInput), typeof(TopDownMovementController), typeof(DebuffController));
            // The damage of 2 leaves 8 of 10 before the debuff applies.
            body.GetComponent<ProjectileWeaponController>().ConfigureWeapon(ArenaScene.Weapon(null, 1f, 4f, 1, 0f, 10f, 1f));
            body.GetComponent<Health>().ApplyDamage(2f);
            body.GetComponent<DebuffController>().ActivateDebuff(Debuff(1,
                (DebuffStat.AimAngleOffsetDegrees, 90f),
                (DebuffStat.AimResponsivenessMultiplier, 0.5f),
                (DebuffStat.AimOffsetDegrees, -90f),
                (DebuffStat.InputDropChance, 1f),
                (DebuffStat.FireRateMultiplier, 0.5f),
                (DebuffStat.SpreadAngleAdd, 10f),
                (DebuffStat.MaxHealthMultiplier, 0.9f),
                (DebuffStat.SelfDamageAmount, 1f),
                (DebuffStat.SelfDamageInterval, 0.5f)));

            body.GetComponent<EnemyAimInput>().SetAimWorldPosition(new Vector2(5f, 0f));
            body.GetComponent<EnemyMoveInput>().SetMoveVector(Vector2.right);
            EngineHost.RunFrames(65);

            TopDownAimController aim = body.GetComponent<TopDownAimController>();
            // Aiming at (5,0), straight right, is turned 90 degrees by the aim angle offset, so
            // the aim points up.
            Assert.True(aim.AimDirection == new Vector2(0f, 1f));
            // A drop chance of 1 drops every move input, so the body never moves.
            Assert.True(body.GetComponent<Rigidbody2D>().linearVelocity == Vector2.zero);
            body.GetComponent<EnemyAimInput>().SetAimWorldPosition(new Vector2(0f, 5f));
            EngineHost.RunFrames(1);
            // The new target straight up turns to the left; with halved responsiveness, one frame
            // moves the aim only part way, leaving x slightly negative.
            Assert.InRange(aim.AimDirection.x, -0.5f, -0.01f);
            ProjectileWeaponContext shot = body.GetComponent<ProjectileWeaponController>().ResolveWeaponContext(Vector2.zero, new Vector2(0f, 1f));
            // The -90 degree offset turns an upward shot to the right.
            Assert.True(shot.AimDirection == Vector2.right);
            // The 0.5 multiplier halves the fire rate to 2, and the spread is raised by 10.
            Assert.Equal(2f, shot.Stats.FireRate);
            Assert.Equal(10f, shot.Stats.SpreadAngle);
            // Max health is 10 × 0.9 = 9; current health is the 8 left after the damage, less two
            // self-damage ticks of 1.
            Assert.Equal(9f, body.GetComponent<Health>().MaxHealth, 3);
            Assert.Equal(6f, body.GetComponent<Health>().CurrentHealth);
        }

        private static DebuffDefinition Debuff(int maxStacks, params (DebuffStat Stat, float Magnitude)[] effects)
        {
            // Each (stat, magnitude) pair becomes a modifier with its private fields set by name;
            // the definition gets the stack limit and the modifiers the same way.
            DebuffStatModifier[] modifiers = System.Array.ConvertAll(effects, effect => Set(new DebuffStatModifier(), ("stat", effect.Stat), ("magnitude", effect.Magnitude)));
            return ArenaScene.Asset<DebuffDefinition>(("maxStacks", maxStacks), ("modifiers", modifiers));
        }
    }
}

/*
 * Checks enemy parts one at a time: how the detector picks and keeps a target, the close-range
 * attack's reach and cooldown, the keep-distance brain's move and fire choices, and the vision
 * overlay's telemetry labels. Each test spawns only the components it needs and steps frames
 * through EngineHost where time must pass.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using EvsaRia.Arena;
using EvsaRia.Gameplay.Aim;
using EvsaRia.Gameplay.Combat;
using EvsaRia.Gameplay.Enemies;
using UnityEngine;
using Xunit;

namespace EvsaRia.Tests
{
    public sealed class EnemyRuleTests : ArenaTest
    {
        [Fact]
        public void TheDetectorPicksTheClosestTargetInRangeAndKeepsIt()
        {
            EnemyTargetDetector detector = Spawn("Enemy", Vector2.zero, typeof(EnemyActor), typeof(EnemyTargetDetector)).GetComponent<EnemyTargetDetector>();
            // With range 6 the target at x 9 is out; of the two in range, (0,3) at distance 3 is
            // closer than (5,0).
            detector.ConfigureDetection(6f);
            Target(new Vector2(9f, 0f));
            Target(new Vector2(5f, 0f));
            PlayerTarget near = Target(new Vector2(0f, 3f));

            Assert.Same(near, detector.AcquireTarget());
            // A closer target that appears later does not replace the one already held.
            Target(new Vector2(1f, 0f));
            Assert.Same(near, detector.AcquireTarget());

            // At distance 7 the held target leaves range, so the detector moves on to the closest
            // one left, at (1,0).
            near.transform.position = new Vector3(0f, 7f, 0f);
            Assert.Equal(1f, detector.AcquireTarget().Position.x);
        }

        [Fact]
        public void TheCloseRangeAttackHitsOnlyInRangeAndOncePerCooldown()
        {
            EnemyCloseRangeAttack attack = Spawn("Chaser", Vector2.zero, typeof(EnemyActor), typeof(EnemyCloseRangeAttack)).GetComponent<EnemyCloseRangeAttack>();
            PlayerTarget target = Spawn("Player", new Vector2(0.5f, 0f), typeof(Health), typeof(PlayerTarget)).GetComponent<PlayerTarget>();
            EngineHost.RunFrames(1);

            Assert.True(attack.TryAttack(target));
            // A second attack right away is refused by the cooldown.
            Assert.False(attack.TryAttack(target));
            EngineHost.RunFrames(31);
            target.transform.position = new Vector3(1f, 0f, 0f);
            // After 31 frames, distance 1 still fails while 0.75 succeeds, so the reach lies
            // between them.
            Assert.False(attack.TryAttack(target));
            target.transform.position = new Vector3(0.75f, 0f, 0f);
            Assert.True(attack.TryAttack(target));
            // The two hits that landed took health from 10 to 8.
            Assert.Equal(8f, target.Health.CurrentHealth);
        }

        [Fact]
        public void AMaintainDistanceEnemyApproachesBacksOffCirclesAndShootsInRange()
        {
            GameObject enemy = Spawn("Keeper", Vector2.zero, typeof(Health), typeof(EnemyMoveInput), typeof(EnemyAimInput), typeof(TopDownAimController), typeof(EnemyFireInput), typeof(EnemyActor), typeof(MaintainDistanceEnemyBrain));
            Transform target = new GameObject("Player").transform;
            // strafeWhenInRange is switched on, and the Tick(3f) case relies on it.
            SerializedFields.Set(enemy.GetComponent<MaintainDistanceEnemyBrain>(), ("target", target), ("strafeWhenInRange", true));

            (Vector2 move, bool firing) Tick(float x)
            {
                // Moves the target along x, runs one frame and reads what the brain wrote to the
                // move and fire inputs.
                target.position = new Vector3(x, 0f, 0f);
                EngineHost.RunFrames(1);
                return (enemy.GetComponent<EnemyMoveInput>().MoveVector, enemy.GetComponent<EnemyFireInput>().IsFiring);
            }

            // At 8 the target is out of firing range, so the enemy only approaches.
            Assert.Equal((Vector2.right, false), Tick(8f));
            // At 6 it keeps approaching and starts firing.
            Assert.Equal((Vector2.right, true), Tick(6f));
            // At 3 it is inside its band and strafes upward.
            Assert.Equal((new Vector2(0f, 1f), true), Tick(3f));
            // At 1 it is too close, so it backs away while still firing and aiming right.
            Assert.Equal((-Vector2.right, true), Tick(1f));
            Assert.True(enemy.GetComponent<TopDownAimController>().AimDirection == Vector2.right);

            enemy.GetComponent<Health>().ApplyDamage(100f);
            // Once dead, the brain sends no movement and no fire, even with the target back at 8.
            Assert.Equal((Vector2.zero, false), Tick(8f));
        }

        [Fact]
        public void TelemetryLabelsAreStableAndFollowTheirFourLayouts()
        {
            // The first character of the second group, one of -, :, / or _, marks which of the
            // four layouts a label uses.
            Regex layouts = new Regex("^(TRK|LCK|HOST|SCAN|SIG|CV|BOX|ID)(-[0-9]{2}[ARXVKNQZ]|:[0-9A-F]{2}[ARXVKNQZ]|/[ARXVKNQZ][0-9]{2}|_[0-9]{2}[ARXVKNQZ][0-9])$");
            HashSet<string> layoutsSeen = new HashSet<string>();
            // There are 86 seeds from -300 to 295, negatives included, each with six sequence
            // numbers; every label must match, and all four layouts must appear.
            for (int seed = -300; seed < 300; seed += 7)
            {
                for (int sequence = 0; sequence < 6; sequence++)
                {
                    Match label = layouts.Match(EnemyVisionOverlay.BuildTelemetryLabel(seed, sequence));
                    Assert.True(label.Success);
                    layoutsSeen.Add(label.Groups[2].Value.Substring(0, 1));
                }
            }

            Assert.Equal(4, layoutsSeen.Count);

            // The same seed and sequence give the same label, and changing only the sequence
            // changes it.
            Assert.Equal(EnemyVisionOverlay.BuildTelemetryLabel(12345, 3), EnemyVisionOverlay.BuildTelemetryLabel(12345, 3));
            Assert.NotEqual(EnemyVisionOverlay.BuildTelemetryLabel(12345, 3), EnemyVisionOverlay.BuildTelemetryLabel(12345, 4));
        }

        private static PlayerTarget Target(Vector2 position)
        {
            return Spawn("Player", position, typeof(CircleCollider2D), typeof(PlayerTarget)).GetComponent<PlayerTarget>();
        }
    }
}

/*
 * Checks health bookkeeping, shot spread and per-mount cooldowns, and projectile hits, each on
 * objects spawned in play with frames stepped through EngineHost. Health is judged by the amounts
 * its calls return. The weapon is judged by counting projectiles near the gunner after 60 frames,
 * and projectiles by the health left on three bodies in a line.
 */
using System.Linq;
using EvsaRia.Arena;
using EvsaRia.Core.Data;
using EvsaRia.Gameplay.Aim;
using EvsaRia.Gameplay.Combat;
using EvsaRia.Gameplay.Enemies;
using UnityEngine;
using Xunit;

namespace EvsaRia.Tests
{
    public sealed class CombatRuleTests : ArenaTest
    {
        [Fact]
        public void HealthAppliesWhatIsLeftReportsDeathOnceCapsHealsAndReconfigures()
        {
            Health health = Spawn("Target", Vector2.zero, typeof(Health)).GetComponent<Health>();
            int deaths = 0;
            health.Died += _ => deaths++;

            // Heal returns what it actually restored, so at full health it gives 0.
            Assert.Equal(0f, health.Heal(100f));
            Assert.Equal(5f, health.ApplyDamage(5f));
            Assert.Equal(5f, health.Heal(100f));
            // Lowering the maximum to 6 without a reset caps the current health, full again after
            // the heal, at 6.
            health.ConfigureHealth(6f, resetCurrentHealth: false);
            Assert.Equal(6f, health.CurrentHealth);
            // Damage beyond what is left returns only the 6 taken; further damage or healing on
            // the dead returns 0, and Died fires just once.
            Assert.Equal(6f, health.ApplyDamage(10f));
            Assert.Equal(0f, health.ApplyDamage(10f));
            Assert.Equal(0f, health.Heal(3f));
            Assert.Equal(1, deaths);

            // The default reset brings the dead body back at the new maximum of 8.
            health.ConfigureHealth(8f);
            Assert.True(health.IsAlive);
            Assert.Equal(8f, health.CurrentHealth);
        }

        [Fact]
        public void ShotsSpreadEvenlyAndEachMountKeepsItsOwnCooldown()
        {
            // Three shots across 30 degrees land at -15, 0 and 15 degrees from the aim.
            Vector2[] directions = ProjectileWeaponController.BuildShotDirections(Vector2.right, 3, 30f);
            Assert.Equal(new[] { -15f, 0f, 15f }, directions.Select(direction => Mathf.Round(Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg)));
            // A zero aim and a zero count still give a single shot pointing right.
            Assert.True(ProjectileWeaponController.BuildShotDirections(Vector2.zero, 0, 30f).Single() == Vector2.right);

            Play();
            ProjectileTypeDefinition bolt = Scene.ProjectileType;
            GameObject gunner = Spawn("Gunner", new Vector2(0f, -100f), typeof(EnemyFireInput), typeof(EnemyAimInput), typeof(TopDownAimController), typeof(ProjectileWeaponController));
            ProjectileWeaponController weapon = gunner.GetComponent<ProjectileWeaponController>();
            weapon.ConfigureWeapon(ArenaScene.Weapon(bolt, 1f, 4f, 1, 0f, 1f, 5f));
            weapon.ConfigureAdditionalMounts(new ProjectileWeaponMount(null, ArenaScene.Weapon(bolt, 2f, 1f, 2, 10f, 1f, 5f)));
            gunner.GetComponent<EnemyFireInput>().SetIsFiring(true);

            EngineHost.RunFrames(60);

            // Only shots below y -50, near the gunner at y -100, are counted, and their damage
            // tells the main weapon's shots from the extra mount's.
            Projectile[] shots = Resources.FindObjectsOfTypeAll<Projectile>().Where(shot => shot.gameObject.activeInHierarchy && shot.transform.position.y < -50f).ToArray();
            Assert.Equal(4, shots.Count(shot => shot.Damage == 1f));
            Assert.Equal(2, shots.Count(shot => shot.Damage == 2f));
        }

        [Fact]
        public void AProjectileHitsTheFirstDamageablePiercesWithTheFlagNeverHitsItsOwnerAndExpires()
        {
            Health owner = Spawn("Owner", Vector2.zero, typeof(CircleCollider2D), typeof(Health)).GetComponent<Health>();
            Health near = Spawn("Near", new Vector2(2f, 0f), typeof(CircleCollider2D), typeof(Health)).GetComponent<Health>();
            Health far = Spawn("Far", new Vector2(4f, 0f), typeof(CircleCollider2D), typeof(Health)).GetComponent<Health>();

            Projectile plain = Shoot(owner, ProjectileBehaviorFlags.None);
            Projectile piercing = Shoot(owner, ProjectileBehaviorFlags.Pierce);
            EngineHost.RunFrames(30);

            // Near takes a hit from each shot, going from 10 to 8, far only from the piercing one,
            // going to 9, and the owner at the origin takes none.
            Assert.Equal(10f, owner.CurrentHealth);
            Assert.Equal(8f, near.CurrentHealth);
            Assert.Equal(9f, far.CurrentHealth);
            // Unity-style == reads a destroyed object as null, so the plain shot was destroyed by
            // its hit while the piercing one lives.
            Assert.True(plain == null);
            Assert.True(piercing != null);

            // The piercing shot is gone 280 frames later without hitting anything more.
            EngineHost.RunFrames(280);
            Assert.True(piercing == null);
        }

        private static Projectile Shoot(Health owner, ProjectileBehaviorFlags flags)
        {
            GameObject shot = Spawn("Shot", Vector2.zero, typeof(Rigidbody2D), typeof(CircleCollider2D), typeof(Projectile));
            shot.GetComponent<CircleCollider2D>().isTrigger = true;
            Projectile projectile = shot.GetComponent<Projectile>();
            projectile.Initialize(new ProjectileSpawnData(Vector2.zero, Vector2.right, 10f, 1f, 5f, owner.gameObject, projectileFlags: flags));
            return projectile;
        }
    }
}

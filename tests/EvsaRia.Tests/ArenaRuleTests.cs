/*
 * Checks when an arena room counts as cleared and when its exit trigger opens, using a bare room
 * spawned in play rather than a full scene. Room() builds a room with a child exit, hands that
 * exit to the room and makes the room its own tracking root, and Enemy() parents a participant
 * under that root. Each test then drives BeginCombat, spawn reservations, damage and activation,
 * and reads IsCleared, the counts and the exit's availability.
 */
using EvsaRia.Arena;
using EvsaRia.Gameplay.Arena;
using EvsaRia.Gameplay.Combat;
using EvsaRia.Gameplay.Enemies;
using UnityEngine;
using Xunit;

namespace EvsaRia.Tests
{
    public sealed class ArenaRuleTests : ArenaTest
    {
        [Fact]
        public void TheRoomStaysBlockedByReservedSpawnsAndByAnEnemyDisabledAlive()
        {
            ArenaRoomController room = Room();
            GameObject lurker = Enemy(room, "Lurker");
            GameObject grunt = Enemy(room, "Grunt");
            room.BeginCombat();
            // One reservation is taken before any enemy dies; by the end it alone keeps the room
            // uncleared.
            room.ReserveSpawn();

            // A disabled enemy that is still alive keeps counting, so once the grunt dies the
            // active count is 1, the lurker.
            lurker.SetActive(false);
            grunt.GetComponent<Health>().ApplyDamage(100f);
            Assert.Equal(1, room.ActiveEnemyCount);

            lurker.SetActive(true);
            lurker.GetComponent<Health>().ApplyDamage(100f);
            // Both enemies are dead, but the reservation taken above still holds the room
            // uncleared.
            Assert.False(room.IsCleared);
            Assert.Equal(1, room.PendingSpawnReservations);

            // Releasing the only reservation clears the room and opens its exit in the same call.
            room.ReleaseSpawn();
            Assert.True(room.IsCleared);
            Assert.True(room.ExitTrigger.IsAvailable);
        }

        [Fact]
        public void AnEmptyRoomClearsOnlyWhenAllowedToClearWithoutEnemies()
        {
            ArenaRoomController room = Room();
            room.BeginCombat();
            // With no enemies and the flag off, combat begins but the room does not clear.
            Assert.False(room.IsCleared);

            SerializedFields.Set(room, ("allowClearWithoutEnemies", true));
            // BeginCombat runs again after the private field is set, so the clear check sees the
            // flag on.
            room.BeginCombat();
            Assert.True(room.IsCleared);
        }

        [Fact]
        public void AReplacedExitOpensOnlyWhenTheRoomHasCleared()
        {
            ArenaRoomController room = Room();
            ArenaExitTrigger openExit = Spawn("OpenExit", Vector2.zero, typeof(BoxCollider2D)).AddComponent<ArenaExitTrigger>();
            openExit.SetAvailable(true);
            room.SetExitTrigger(openExit);
            // An exit handed over before the room clears is closed, even though it was opened just
            // before.
            Assert.False(openExit.IsAvailable);

            SerializedFields.Set(room, ("allowClearWithoutEnemies", true));
            room.BeginCombat();
            ArenaExitTrigger lateExit = Spawn("LateExit", Vector2.zero, typeof(BoxCollider2D)).AddComponent<ArenaExitTrigger>();
            // An exit set after the room has cleared opens at once, and the progress snapshot
            // reports it open.
            room.SetExitTrigger(lateExit);

            Assert.True(lateExit.IsAvailable);
            Assert.True(room.CurrentProgress.IsExitAvailable);
        }

        [Fact]
        public void TheExitReportsThePlayerOncePerOpening()
        {
            ArenaExitTrigger exit = Room().ExitTrigger;
            Spawn("Player", Vector2.zero, typeof(Rigidbody2D), typeof(CircleCollider2D), typeof(PlayerTarget));
            int entries = 0;
            exit.PlayerEntered += () => entries++;

            // The player already stands on the exit, yet a closed exit reports nothing.
            EngineHost.RunFrames(10);
            Assert.Equal(0, entries);
            exit.SetAvailable(true);
            EngineHost.RunFrames(10);
            Assert.Equal(1, entries);
            // Closing and reopening is a new opening, so the player still inside is reported a
            // second time.
            exit.SetAvailable(false);
            exit.SetAvailable(true);
            EngineHost.RunFrames(10);

            Assert.Equal(2, entries);
        }

        private static ArenaRoomController Room()
        {
            GameObject exit = Spawn("Exit", Vector2.zero, typeof(BoxCollider2D));
            exit.AddComponent<ArenaExitTrigger>();
            ArenaRoomController room = Spawn("Room", Vector2.zero, typeof(ArenaRoomController)).GetComponent<ArenaRoomController>();
            // The exit sits under the room, which is also the tracking root that Enemy() parents
            // participants to.
            exit.transform.SetParent(room.transform);
            room.SetExitTrigger(exit.GetComponent<ArenaExitTrigger>());
            room.SetTrackingRoot(room.transform);
            return room;
        }

        private static GameObject Enemy(ArenaRoomController room, string name)
        {
            GameObject enemy = Spawn(name, Vector2.zero, typeof(ArenaEnemyParticipant));
            enemy.transform.SetParent(room.transform);
            return enemy;
        }
    }
}

using System;
using System.IO;
using System.Linq;
using EvsaRia.Arena;
using EvsaRia.Core.Managers;
using EvsaRia.Gameplay.Enemies;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace EvsaRia.Tests
{
    /// <summary>
    /// Every test starts from a cleared engine with the game's log captured; Play builds the
    /// start's scene and drives it with the start's own commands.
    /// </summary>
    public abstract class ArenaTest : IDisposable
    {
        private readonly TextWriter console = Console.Out;

        protected ArenaTest()
        {
            EngineHost.Clear();
            Console.SetOut(Log);
        }

        protected StringWriter Log { get; } = new StringWriter();
        protected ArenaScene Scene { get; private set; }
        protected ArenaCommands Commands { get; private set; }
        protected RunManager Run => Scene.GameManager.RunManager;
        protected GameObject Player => Scene.Player;

        public void Dispose()
        {
            EngineHost.Clear();
            Console.SetOut(console);
        }

        protected void Play(Action<ArenaScene> beforePlay = null)
        {
            Scene = ArenaScene.Build();
            beforePlay?.Invoke(Scene);
            EngineHost.StartPlay();
            Commands = new ArenaCommands(Scene);
        }

        protected string Do(params string[] lines) => string.Join("\n", lines.Select(Commands.Execute));

        protected static EnemyActor[] LiveEnemies()
        {
            return Resources.FindObjectsOfTypeAll<EnemyActor>().Where(enemy => enemy.gameObject.activeInHierarchy).ToArray();
        }

        protected static T Live<T>(string name) where T : Component
        {
            return Resources.FindObjectsOfTypeAll<T>().Single(component => component.name == name && component.gameObject.activeInHierarchy);
        }

        /// <summary>
        /// Kills the arena's enemies and puts the player on the open exit, which opens the choice
        /// screen (or ends the run on the last stage).
        /// </summary>
        protected void FinishStage()
        {
            foreach (EnemyActor enemy in LiveEnemies())
            {
                enemy.Health.ApplyDamage(100f);
            }

            Do("wait 1");
            Player.transform.position = Scene.Exit.transform.position;
            Do("wait 2");
        }

        /// <summary>
        /// Builds objects in play, outside the scene, for rules tested on their own.
        /// </summary>
        protected static GameObject Spawn(string name, Vector2 position, params Type[] components)
        {
            if (!EngineHost.IsPlaying)
            {
                EngineHost.StartPlay();
            }

            GameObject spawned = new GameObject(name);
            spawned.transform.position = position;
            Array.ForEach(components, component => spawned.AddComponent(component));
            return spawned;
        }
    }
}

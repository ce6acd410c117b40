using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using EvsaRia.Core.Managers;
using EvsaRia.Gameplay.Cameras;
using EvsaRia.Gameplay.Combat;
using EvsaRia.Gameplay.Debuffs;
using EvsaRia.Gameplay.Enemies;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.UI;
using UnityEngine.UI;

namespace EvsaRia.Arena
{
    /// <summary>
    /// Typed commands as the keyboard, the mouse and the screen: each line sets input, runs
    /// frames, or reads back what the screen would show.
    /// </summary>
    public sealed class ArenaCommands
    {
        public const string Help = "Commands: move X Y, aim X Y, fire on|off, wait N, click N, left, right, submit, status, quit.";

        private readonly ArenaScene scene;

        public ArenaCommands(ArenaScene scene)
        {
            this.scene = scene;
        }

        public string Execute(string line)
        {
            string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            if (words.Length == 0)
            {
                return Help;
            }

            switch (words[0].ToLowerInvariant())
            {
                case "move" when TryVector(words, out Vector2 move):
                    scene.Move.SetValue(move);
                    return $"Move input is {Format(move)}.";
                case "aim" when TryVector(words, out Vector2 worldPoint):
                    Vector2 screenPoint = scene.Camera.WorldToScreenPoint(worldPoint);
                    scene.Point.SetValue(screenPoint);
                    Pointer.current.position.SetValue(screenPoint);
                    return $"Mouse over world point {Format(worldPoint)} (screen {Format(screenPoint)}).";
                case "fire" when words.Length == 2 && (words[1] == "on" || words[1] == "off"):
                    scene.Attack.SetValue(words[1] == "on" ? 1f : 0f);
                    return $"Attack button {(words[1] == "on" ? "held" : "released")}.";
                case "wait" when words.Length == 2 && int.TryParse(words[1], out int frames) && frames > 0:
                    EngineHost.RunFrames(frames);
                    return $"Ran {frames} frames.";
                case "click" when words.Length == 2 && int.TryParse(words[1], out int card):
                    Button[] cards = Cards();
                    return card < 1 || card > cards.Length || !UiModule().Click(cards[card - 1].gameObject)
                        ? $"Card {card} is not on the screen."
                        : $"Clicked card {card}.";
                case "left":
                case "right":
                    return UiModule() != null && UiModule().Move(words[0] == "left" ? MoveDirection.Left : MoveDirection.Right)
                        ? $"Selected card {Array.FindIndex(Cards(), button => button.gameObject == EventSystem.current.currentSelectedGameObject) + 1}."
                        : "Nothing to move to.";
                case "submit":
                    return UiModule() != null && UiModule().Submit() ? "Submitted the selected card." : "Nothing to submit.";
                case "status":
                    return Status();
                case "quit":
                    return "Bye.";
                case "move":
                case "aim":
                case "fire":
                case "wait":
                case "click":
                    return $"Bad arguments for '{words[0]}'. {Help}";
                default:
                    return $"Unknown command '{words[0]}'. {Help}";
            }
        }

        public string Status()
        {
            RunManager runManager = scene.GameManager.RunManager;
            Health health = scene.Player.GetComponent<Health>();
            PlayerUpgradeRig rig = scene.Player.GetComponent<PlayerUpgradeRig>();
            IEnumerable<string> debuffs = scene.Player.GetComponent<DebuffController>().ActiveDebuffs.Select(debuff => debuff.Definition.DisplayName);
            StringBuilder status = new StringBuilder();
            status.AppendLine($"Run: {runManager.CurrentState}, stage {runManager.CurrentRun.CurrentStageNumber} ({runManager.CurrentRun.CurrentLevel?.DisplayName}), shell tier {runManager.CurrentRun.ShellTier}");
            status.AppendLine($"Player: at {Format(scene.Player.transform.position)}, facing {Format(scene.Player.transform.eulerAngles.z)} degrees, health {Format(health.CurrentHealth)}/{Format(health.MaxHealth)}, body {(rig.ActiveBodyInstance != null ? rig.ActiveBodyInstance.name : "base")}, glitches: {string.Join(", ", debuffs.DefaultIfEmpty("none"))}");
            status.AppendLine($"Camera target: at {Format(scene.Player.GetComponentInChildren<TopDownCursorCameraTarget>().CurrentTargetPosition)}");
            foreach (EnemyActor enemy in Resources.FindObjectsOfTypeAll<EnemyActor>().Where(enemy => enemy.gameObject.activeInHierarchy))
            {
                status.AppendLine($"Enemy {enemy.name}: at {Format(enemy.Position)}, health {Format(enemy.Health.CurrentHealth)}/{Format(enemy.Health.MaxHealth)}");
            }

            foreach (TextMesh label in Resources.FindObjectsOfTypeAll<TextMesh>().Where(label => label.gameObject.activeInHierarchy))
            {
                status.AppendLine($"Vision overlay: '{label.text}' at {Format(label.transform.position)}");
            }

            status.Append($"Exit: at {Format(scene.Exit.transform.position)}, {(scene.Exit.IsAvailable ? "open" : "closed")}");
            ShellChoiceScreenView view = scene.GameManager.UIManager.GetComponentInChildren<ShellChoiceScreenView>(true);
            if (view != null && view.IsVisible)
            {
                status.AppendLine().Append(string.Join(" | ", Texts(view.transform.Find("Overlay").Find("Panel"))));
                foreach (Button card in Cards())
                {
                    string selected = EventSystem.current.currentSelectedGameObject == card.gameObject ? "> " : "  ";
                    status.AppendLine().Append(selected + string.Join(" | ", card.GetComponentsInChildren<TextMeshProUGUI>().Select(text => text.text)));
                }
            }

            return status.ToString();
        }

        private static IEnumerable<string> Texts(Transform panel)
        {
            for (int i = 0; i < panel.childCount; i++)
            {
                if (panel.GetChild(i).GetComponent<TextMeshProUGUI>() is TextMeshProUGUI text)
                {
                    yield return text.text;
                }
            }
        }

        private Button[] Cards()
        {
            ShellChoiceScreenView view = scene.GameManager.UIManager.GetComponentInChildren<ShellChoiceScreenView>(true);
            return view != null ? view.GetComponentsInChildren<Button>() : Array.Empty<Button>();
        }

        private static InputSystemUIInputModule UiModule()
        {
            return EventSystem.current != null ? EventSystem.current.GetComponent<InputSystemUIInputModule>() : null;
        }

        private static bool TryVector(string[] words, out Vector2 value)
        {
            bool parsed = words.Length == 3
                & float.TryParse(words.ElementAtOrDefault(1), NumberStyles.Float, CultureInfo.InvariantCulture, out float x)
                & float.TryParse(words.ElementAtOrDefault(2), NumberStyles.Float, CultureInfo.InvariantCulture, out float y);
            value = new Vector2(x, y);
            return parsed;
        }

        private static string Format(Vector2 value) => string.Format(CultureInfo.InvariantCulture, "({0:0.##}, {1:0.##})", value.x, value.y);

        private static string Format(float value) => value.ToString("0.##", CultureInfo.InvariantCulture);
    }
}

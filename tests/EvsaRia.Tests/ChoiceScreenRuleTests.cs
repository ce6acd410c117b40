/*
 * Checks the run's debuff choice screen: a choice outside the offered options leaves the run on
 * the choice screen with nothing applied, and the card view spaces its cards in one row and wires
 * their navigation.
 */
using System.Linq;
using EvsaRia.Core.Data;
using EvsaRia.Core.Flow;
using EvsaRia.Core.Managers;
using EvsaRia.Core.Runtime;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace EvsaRia.Tests
{
    public sealed class ChoiceScreenRuleTests : ArenaTest
    {
        [Fact]
        public void AStaleChoiceChangesNothing()
        {
            Play();
            FinishStage();
            // For this choice to count as stale, pool entry 3 must not be among the options
            // offered after the first stage.
            ShellChoiceDefinition stale = Scene.Run.DebuffChoicePool[3];
            Run.SelectDebuffChoice(stale);

            Assert.Equal(GameFlowState.ChoiceScreen, Run.CurrentState);
            Assert.Empty(Run.CurrentRun.AppliedDebuffs);
            Assert.Contains("Debuff choice ignored because it is not part of the current options.", Log.ToString());
        }

        [Fact]
        public void CardsShareTheRowAndNavigationWrapsUnlessThereIsOnlyOne()
        {
            Play();
            RunDefinition definition = Scene.Run;
            ShellChoiceScreenView view = Spawn("Screen", Vector2.zero, typeof(ShellChoiceScreenView)).GetComponent<ShellChoiceScreenView>();
            RunData run = new RunData();
            run.ResetForRun(definition);
            run.SetDebuffChoiceOptions(definition.DebuffChoicePool.Take(3).ToList());

            view.Show(run, _ => { });
            Button[] cards = view.GetComponentsInChildren<Button>();
            // Centres lie 425.33 apart and each card is 389.33 wide, leaving 36 between
            // neighbours; positions are rounded to two places before comparing.
            Assert.Equal(new[] { -425.33f, 0f, 425.33f }, cards.Select(card => Mathf.Round(((RectTransform)card.transform).anchoredPosition.x * 100f) / 100f));
            Assert.Equal(389.33f, ((RectTransform)cards[0].transform).sizeDelta.x, 2);
            // Moving right from the last card wraps to the first.
            Assert.Same(cards[0], cards[2].navigation.selectOnRight);

            run.SetDebuffChoiceOptions(definition.DebuffChoicePool.Take(1).ToList());
            view.Show(run, _ => { });
            // Show runs again on the same view; after one frame, Single requires exactly one
            // button left under it.
            EngineHost.RunFrames(1);

            Assert.Equal(Navigation.Mode.None, view.GetComponentsInChildren<Button>().Single().navigation.mode);
        }
    }
}

using System;
using EvsaRia.Core.Data;
using EvsaRia.Core.Flow;
using EvsaRia.Core.Runtime;
using UnityEngine;

namespace EvsaRia.Core.Managers
{
    /// <summary>
    /// Shows the choice screen while the run is on it and hides it otherwise, turning a picked
    /// card back into the option it shows.
    /// </summary>
    public sealed class UIManager : ManagerBehaviour
    {
        [SerializeField] private ShellChoiceScreenView choiceScreenView;

        private RunData currentRun;

        public event Action<ShellChoiceDefinition> ChoiceSelected;

        protected override void OnInitialized()
        {
            if (choiceScreenView == null)
            {
                choiceScreenView = GetComponentInChildren<ShellChoiceScreenView>(true);
            }

            if (choiceScreenView == null)
            {
                var viewObject = new GameObject("ShellChoiceScreen");
                viewObject.transform.SetParent(transform, false);
                choiceScreenView = viewObject.AddComponent<ShellChoiceScreenView>();
            }
        }

        public void HandleRunStateChanged(RunData runData, GameFlowTransition transition)
        {
            currentRun = runData;

            if (transition.NextState == GameFlowState.ChoiceScreen)
            {
                choiceScreenView.Show(runData, HandleChoiceIndexSelected);
                return;
            }

            choiceScreenView.Hide();
        }

        /// <summary>
        /// An index with no option behind it is ignored.
        /// </summary>
        private void HandleChoiceIndexSelected(int choiceIndex)
        {
            var options = currentRun != null ? currentRun.CurrentDebuffChoiceOptions : null;
            if (options == null || choiceIndex < 0 || choiceIndex >= options.Count)
            {
                return;
            }

            ChoiceSelected?.Invoke(options[choiceIndex]);
        }
    }
}

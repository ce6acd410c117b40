namespace EvsaRia.Core.Flow
{
    /// <summary>
    /// The steps RunManager may take. Finale and GameOver lead nowhere, so a new run is forced
    /// through Boot.
    /// </summary>
    public static class GameFlowStateGraph
    {
        public static bool CanTransition(GameFlowState from, GameFlowState to)
        {
            switch (from)
            {
                case GameFlowState.Boot:
                    return to == GameFlowState.Transition;
                case GameFlowState.Transition:
                    return to == GameFlowState.ArenaCombat || to == GameFlowState.GameOver;
                case GameFlowState.ArenaCombat:
                    return to == GameFlowState.ArenaCleared || to == GameFlowState.GameOver;
                case GameFlowState.ArenaCleared:
                    return to == GameFlowState.ChoiceScreen || to == GameFlowState.Finale || to == GameFlowState.GameOver;
                case GameFlowState.ChoiceScreen:
                    return to == GameFlowState.Transition || to == GameFlowState.GameOver;
                default:
                    return false;
            }
        }
    }
}

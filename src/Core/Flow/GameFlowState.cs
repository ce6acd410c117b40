namespace EvsaRia.Core.Flow
{
    /// <summary>
    /// The run's states. Boot comes first, so a RunManager that has never run stands in Boot.
    /// </summary>
    public enum GameFlowState
    {
        Boot,
        Transition,
        ArenaCombat,
        ArenaCleared,
        ChoiceScreen,
        Finale,
        GameOver
    }
}

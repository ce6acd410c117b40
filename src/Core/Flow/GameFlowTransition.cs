namespace EvsaRia.Core.Flow
{
    /// <summary>
    /// One step of the run's state machine, as RunManager reports it to its listeners and its log.
    /// </summary>
    public readonly struct GameFlowTransition
    {
        public GameFlowTransition(GameFlowState previousState, GameFlowState nextState, string reason, int stageNumber)
        {
            PreviousState = previousState;
            NextState = nextState;
            Reason = reason;
            StageNumber = stageNumber;
        }

        public GameFlowState PreviousState { get; }
        public GameFlowState NextState { get; }
        public string Reason { get; }
        public int StageNumber { get; }

        public override string ToString()
        {
            return $"{PreviousState} -> {NextState} (stage {StageNumber}): {Reason}";
        }
    }
}

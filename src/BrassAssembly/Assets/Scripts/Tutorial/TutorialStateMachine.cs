using Stateless;

namespace BrassUnity
{
    public enum TutorialState
    {
        Idle,
        C01S01,
        C01S02,
        C01S03,
        C01S04,
        C01S05,
        C01S06,
        C02S01,
        C02S02,
        C02S03,
        C02S04,
        C02S05,
        C02S06,
        C02S07,
        C02S08,
        C02S09,
        C02S10,
        C02S11,
        C02S12,
        C02S13,
        C02S14,
        C02S15,
        C02S15a,
        C02S15b,
        C02S16,
        C02S17,
        C02S18,
        C02S19,
        C02S20,
        C02S21,
        C02S22,
        C02S23,
        C02S24,
        C02S25,
        C02S26,
        C02S27,
        C02S28,
        C02S29,
        C02S30,
        C02S31,
        C02S32,
        C03S01,
        C03S02,
        C03S03,
        C03S04,
        C03S05,
        C03S06,
        C03S07,
        C03S08,
        C03S09,
        C03S10,
        C03S11,
        C03S12,
        C03S13,
        C03S14,
        C03S15,
        C03S16,
        C03S17,
        C03S18,
        C03S19,
        C03S20,
        C03S21,
        C03S22,
        C03S23,
        C03S24,
        C04S01,
        C04S02,
        C04S03,
        C04S04,
        C04S05,
        C04S06,
        C04S07,
        C04S08,
        C04S09,
        C04S10,
        C04S11,
        C04S12,
        C04S13,
        C04S14,
        C04S15,
        C04S16,
        C04S17,
        C04S18,
        C04S19,
        C04S20,
        C04S21,
        C05S01,
        C05S02,
        C05S03,
        C05S04,
        C05S05,
        C05S06,
        C05S07,
        C05S08,
        C06S01,
        C06S02,
        C06S03,
        C06S04,
        C06S05,
        C06S06,
        C06S07,
        C06S08,
        C06S09,
        C06S10,
        C06S11,
        C07S01,
        C07S02,
        C07S03,
        C07S04,
        C07S05,
        C07S06,
        C07S07,
        C07S08,
        C07S09,
        C07S10,
        C07S11,
        C07S12
    }

    public enum TutorialTrigger
    {
        ActionConfirmed,
        BuildMenuOpened,
        BuildingLocationSelected,
        BuildingSpotSelected,
        CardDiscarded,
        CardMenuOpened,
        CoalPopoversOpened,
        CoalTransported,
        ComplexActionPopupAnimationCompleted,
        ConnectionLocationSelected,
        ConnectionMenuOpened,
        ConnectionSpotSelected,
        DevelopmentActionStarted,
        DevelopmentCompleted,
        DevelopmentDetailsClosed,
        DevelopmentDetailsOpened,
        DevelopmentMenuOpened,
        EndOfEraCompleted,
        EndOfEraRetireConnectionsCompleted,
        EndOfEraScoreForBuildingsCompleted,
        EndOfEraStarted,
        EndOfEraSummaryClosed,
        FlippingDetected,
        IronPopoversOpened,
        IronTransported,
        LoanAmountSelected,
        NewTurnDetected,
        NewTurnPopupClosed,
        PostActionAnimationEnded,
        ReportClosed,
        ReportOpened,
        SellCottonActionStarted,
        SellCottonDestinationLocationSelected,
        SellCottonDestinationSelected,
        SellCottonSourceLocationSelected,
        SellCottonSourceSelected,
        TakeLoanActionStarted,
        TutorialAdvanced,
        TutorialStarted
    }

    /// <summary>
    /// The state machine of each tutorial chapter. PENDING (issue H): only as far as GameplayPresenter needs to compile;
    /// each chapter's machine waits in Idle until issue H wires its steps to TutorialPresenter's handlers.
    /// </summary>
    public static class TutorialStateMachine
    {
        public static StateMachine<TutorialState, TutorialTrigger> CreateChapter01TutorialStateMachine(TutorialPresenter presenter)
        {
            return new StateMachine<TutorialState, TutorialTrigger>(TutorialState.Idle);
        }

        public static StateMachine<TutorialState, TutorialTrigger> CreateChapter02TutorialStateMachine(TutorialPresenter presenter)
        {
            return new StateMachine<TutorialState, TutorialTrigger>(TutorialState.Idle);
        }

        public static StateMachine<TutorialState, TutorialTrigger> CreateChapter03TutorialStateMachine(TutorialPresenter presenter)
        {
            return new StateMachine<TutorialState, TutorialTrigger>(TutorialState.Idle);
        }

        public static StateMachine<TutorialState, TutorialTrigger> CreateChapter04TutorialStateMachine(TutorialPresenter presenter)
        {
            return new StateMachine<TutorialState, TutorialTrigger>(TutorialState.Idle);
        }

        public static StateMachine<TutorialState, TutorialTrigger> CreateChapter05TutorialStateMachine(TutorialPresenter presenter)
        {
            return new StateMachine<TutorialState, TutorialTrigger>(TutorialState.Idle);
        }

        public static StateMachine<TutorialState, TutorialTrigger> CreateChapter06TutorialStateMachine(TutorialPresenter presenter)
        {
            return new StateMachine<TutorialState, TutorialTrigger>(TutorialState.Idle);
        }

        public static StateMachine<TutorialState, TutorialTrigger> CreateChapter07TutorialStateMachine(TutorialPresenter presenter)
        {
            return new StateMachine<TutorialState, TutorialTrigger>(TutorialState.Idle);
        }
    }
}

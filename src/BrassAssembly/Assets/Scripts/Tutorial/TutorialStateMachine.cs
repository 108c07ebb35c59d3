/*
 * Builds one Stateless state machine for each tutorial chapter, all starting in Idle, with every
 * step bound to a TutorialPresenter method that runs on entry and, for a few steps, another that
 * runs on exit. Each configured step permits at most one trigger, so a chapter only moves forward.
 * When a permitted trigger fires, Stateless runs the old step's exit handler and then the new
 * step's entry handler. A chapter's last step permits nothing, so the chapter stays there. All
 * seven chapters share the two enums, and each machine configures only Idle and its own steps.
 */
using Stateless;

namespace BrassUnity
{
    /// <summary>
    /// One value per step, named C plus the chapter number and S plus the step number. The
    /// declaration order matches the order in which each chapter's machine walks its steps.
    /// </summary>
    public enum TutorialState
    {
        /// <summary>
        /// Every machine is created in this state. Stateless does not run entry actions for the
        /// state it starts in, and no transition here leads back to Idle, so IdleEntering is bound
        /// but never reached by a configured transition.
        /// </summary>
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
        /// <summary>
        /// C02S15a and C02S15b sit between S15 and S16, so chapter two has 34 steps even though its
        /// numbers stop at 32; 34 is also the popup count the GameScene setup gives that chapter.
        /// </summary>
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
        /// <summary>
        /// Chapter six's steps are the only ones not reached through TutorialStarted; its machine
        /// leaves Idle on EndOfEraStarted.
        /// </summary>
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

    /// <summary>
    /// Events the machines wait for. Each step permits just one of them, so any other trigger fired
    /// in that step is refused (by default Stateless throws InvalidOperationException) and cannot
    /// skip ahead.
    /// </summary>
    public enum TutorialTrigger
    {
        /// <summary>
        /// Closes the confirm step in chapters two to five; chapters one, six and seven never
        /// permit it.
        /// </summary>
        ActionConfirmed,
        BuildMenuOpened,
        BuildingLocationSelected,
        BuildingSpotSelected,
        /// <summary>
        /// In a build, the card comes after the spot (C02S11, C07S07). In a connection (C02S21), a
        /// sale (C04S08) and a loan (C05S04), it comes right after the menu or the start of the
        /// action.
        /// </summary>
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
        /// <summary>
        /// Permitted only in chapter two, from C02S13 and from C02S15.
        /// </summary>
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
        /// <summary>
        /// The most common trigger; after leaving Idle, chapter one waits for nothing else.
        /// </summary>
        TutorialAdvanced,
        /// <summary>
        /// Leaves Idle in every chapter except six, and chapter four also permits it once more,
        /// from C04S06.
        /// </summary>
        TutorialStarted
    }

    /// <summary>
    /// The state machine of each tutorial chapter: the chapter's steps in the order of TutorialPresenter's handlers, each
    /// entered with its C##S##Entering handler and left on the trigger its popup waits for (TutorialAdvanced for a Next button,
    /// else the game event the unblocked control gives). A step entered on a redirected gameplay trigger (NewTurnDetected,
    /// FlippingDetected, EndOfEra*) releases it through its Exiting handler.
    /// </summary>
    public static class TutorialStateMachine
    {
        /// <summary>
        /// Introduction: six popups, each left with the Next button of its popup.
        /// </summary>
        public static StateMachine<TutorialState, TutorialTrigger> CreateChapter01TutorialStateMachine(TutorialPresenter presenter)
        {
            // A new machine is built on every call, so a chapter always restarts from Idle. The
            // presenter's methods are bound as delegates at this point.
            var machine = new StateMachine<TutorialState, TutorialTrigger>(TutorialState.Idle);

            // Only TutorialStarted leaves Idle; the transition runs C01S01Entering.
            machine.Configure(TutorialState.Idle).OnEntry(presenter.IdleEntering).Permit(TutorialTrigger.TutorialStarted, TutorialState.C01S01);
            // Six steps, matching the six popups the GameScene setup gives chapter one. Five
            // TutorialAdvanced fires take the machine from C01S01 to C01S06.
            machine.Configure(TutorialState.C01S01).OnEntry(presenter.C01S01Entering)
                .Permit(TutorialTrigger.TutorialAdvanced, TutorialState.C01S02);
            machine.Configure(TutorialState.C01S02).OnEntry(presenter.C01S02Entering)
                .Permit(TutorialTrigger.TutorialAdvanced, TutorialState.C01S03);
            machine.Configure(TutorialState.C01S03).OnEntry(presenter.C01S03Entering)
                .Permit(TutorialTrigger.TutorialAdvanced, TutorialState.C01S04);
            machine.Configure(TutorialState.C01S04).OnEntry(presenter.C01S04Entering)
                .Permit(TutorialTrigger.TutorialAdvanced, TutorialState.C01S05);
            machine.Configure(TutorialState.C01S05).OnEntry(presenter.C01S05Entering)
                .Permit(TutorialTrigger.TutorialAdvanced, TutorialState.C01S06);
            // Last step: it permits no trigger, so any further fire is refused as described on
            // TutorialTrigger.
            machine.Configure(TutorialState.C01S06).OnEntry(presenter.C01S06Entering);

            return machine;
        }

        /// <summary>
        /// Building: a cotton mill in Preston (build, slot, mill, card, confirm); the end of Red's turn and Yellow's are held
        /// (NewTurnDetected) while their popups explain them; Red's newspaper; a Preston-Wigan canal (connect, card, link, confirm);
        /// a coal mine in Wigan.
        /// </summary>
        public static StateMachine<TutorialState, TutorialTrigger> CreateChapter02TutorialStateMachine(TutorialPresenter presenter)
        {
            var machine = new StateMachine<TutorialState, TutorialTrigger>(TutorialState.Idle);

            // Same Idle setup as every chapter except six: TutorialStarted leads into the first
            // step.
            machine.Configure(TutorialState.Idle).OnEntry(presenter.IdleEntering).Permit(TutorialTrigger.TutorialStarted, TutorialState.C02S01);
            // Seven steps in a row, C02S01 to C02S07, wait only for Next before any game control
            // is needed.
            machine.Configure(TutorialState.C02S01).OnEntry(presenter.C02S01Entering)
                .Permit(TutorialTrigger.TutorialAdvanced, TutorialState.C02S02);
            machine.Configure(TutorialState.C02S02).OnEntry(presenter.C02S02Entering)
                .Permit(TutorialTrigger.TutorialAdvanced, TutorialState.C02S03);
            machine.Configure(TutorialState.C02S03).OnEntry(presenter.C02S03Entering)
                .Permit(TutorialTrigger.TutorialAdvanced, TutorialState.C02S04);
            machine.Configure(TutorialState.C02S04).OnEntry(presenter.C02S04Entering)
                .Permit(TutorialTrigger.TutorialAdvanced, TutorialState.C02S05);
            machine.Configure(TutorialState.C02S05).OnEntry(presenter.C02S05Entering)
                .Permit(TutorialTrigger.TutorialAdvanced, TutorialState.C02S06);
            machine.Configure(TutorialState.C02S06).OnEntry(presenter.C02S06Entering)
                .Permit(TutorialTrigger.TutorialAdvanced, TutorialState.C02S07);
            machine.Configure(TutorialState.C02S07).OnEntry(presenter.C02S07Entering)
                .Permit(TutorialTrigger.TutorialAdvanced, TutorialState.C02S08);
            // The build runs menu, location, spot, card, then confirm (C02S08 to C02S12). A
            // trigger fired out of that order is refused rather than skipping steps.
            machine.Configure(TutorialState.C02S08).OnEntry(presenter.C02S08Entering)
                .Permit(TutorialTrigger.BuildMenuOpened, TutorialState.C02S09);
            machine.Configure(TutorialState.C02S09).OnEntry(presenter.C02S09Entering)
                .Permit(TutorialTrigger.BuildingLocationSelected, TutorialState.C02S10);
            machine.Configure(TutorialState.C02S10).OnEntry(presenter.C02S10Entering)
                .Permit(TutorialTrigger.BuildingSpotSelected, TutorialState.C02S11);
            machine.Configure(TutorialState.C02S11).OnEntry(presenter.C02S11Entering)
                .Permit(TutorialTrigger.CardDiscarded, TutorialState.C02S12);
            machine.Configure(TutorialState.C02S12).OnEntry(presenter.C02S12Entering)
                .Permit(TutorialTrigger.ActionConfirmed, TutorialState.C02S13);
            // Waits for the new turn that follows the confirmed build.
            machine.Configure(TutorialState.C02S13).OnEntry(presenter.C02S13Entering)
                .Permit(TutorialTrigger.NewTurnDetected, TutorialState.C02S14);
            // C02S14Exiting runs when Next is pressed here, before C02S15Entering.
            machine.Configure(TutorialState.C02S14).OnEntry(presenter.C02S14Entering).OnExit(presenter.C02S14Exiting)
                .Permit(TutorialTrigger.TutorialAdvanced, TutorialState.C02S15);
            // A second NewTurnDetected leads to C02S15a, which has no exit handler; the next exit
            // handler belongs to C02S15b, two Next presses later.
            machine.Configure(TutorialState.C02S15).OnEntry(presenter.C02S15Entering)
                .Permit(TutorialTrigger.NewTurnDetected, TutorialState.C02S15a);
            machine.Configure(TutorialState.C02S15a).OnEntry(presenter.C02S15aEntering)
                .Permit(TutorialTrigger.TutorialAdvanced, TutorialState.C02S15b);
            // C02S15bExiting runs on Next, before C02S16Entering.
            machine.Configure(TutorialState.C02S15b).OnEntry(presenter.C02S15bEntering).OnExit(presenter.C02S15bExiting)
                .Permit(TutorialTrigger.TutorialAdvanced, TutorialState.C02S16);
            // Waits for the new-turn popup to close, not for a Next button.
            machine.Configure(TutorialState.C02S16).OnEntry(presenter.C02S16Entering)
                .Permit(TutorialTrigger.NewTurnPopupClosed, TutorialState.C02S17);
            machine.Configure(TutorialState.C02S17).OnEntry(presenter.C02S17Entering)
                .Permit(TutorialTrigger.TutorialAdvanced, TutorialState.C02S18);
            machine.Configure(TutorialState.C02S18).OnEntry(presenter.C02S18Entering)
                .Permit(TutorialTrigger.TutorialAdvanced, TutorialState.C02S19);
            machine.Configure(TutorialState.C02S19).OnEntry(presenter.C02S19Entering)
                .Permit(TutorialTrigger.TutorialAdvanced, TutorialState.C02S20);
            // The connection asks for the card right after its menu (C02S21) and only then for the
            // location and the spot, the reverse of the build, where the card comes last.
            machine.Configure(TutorialState.C02S20).OnEntry(presenter.C02S20Entering)
                .Permit(TutorialTrigger.ConnectionMenuOpened, TutorialState.C02S21);
            machine.Configure(TutorialState.C02S21).OnEntry(presenter.C02S21Entering)
                .Permit(TutorialTrigger.CardDiscarded, TutorialState.C02S22);
            machine.Configure(TutorialState.C02S22).OnEntry(presenter.C02S22Entering)
                .Permit(TutorialTrigger.ConnectionLocationSelected, TutorialState.C02S23);
            machine.Configure(TutorialState.C02S23).OnEntry(presenter.C02S23Entering)
                .Permit(TutorialTrigger.ConnectionSpotSelected, TutorialState.C02S24);
            machine.Configure(TutorialState.C02S24).OnEntry(presenter.C02S24Entering)
                .Permit(TutorialTrigger.ActionConfirmed, TutorialState.C02S25);
            // After the confirm, the next popup waits for PostActionAnimationEnded, so it appears
            // only once the action's animation has finished.
            machine.Configure(TutorialState.C02S25).OnEntry(presenter.C02S25Entering)
                .Permit(TutorialTrigger.PostActionAnimationEnded, TutorialState.C02S26);
            machine.Configure(TutorialState.C02S26).OnEntry(presenter.C02S26Entering)
                .Permit(TutorialTrigger.TutorialAdvanced, TutorialState.C02S27);
            // The second build, C02S27 to C02S31, repeats the trigger order of C02S08 to C02S12.
            machine.Configure(TutorialState.C02S27).OnEntry(presenter.C02S27Entering)
                .Permit(TutorialTrigger.BuildMenuOpened, TutorialState.C02S28);
            machine.Configure(TutorialState.C02S28).OnEntry(presenter.C02S28Entering)
                .Permit(TutorialTrigger.BuildingLocationSelected, TutorialState.C02S29);
            machine.Configure(TutorialState.C02S29).OnEntry(presenter.C02S29Entering)
                .Permit(TutorialTrigger.BuildingSpotSelected, TutorialState.C02S30);
            machine.Configure(TutorialState.C02S30).OnEntry(presenter.C02S30Entering)
                .Permit(TutorialTrigger.CardDiscarded, TutorialState.C02S31);
            machine.Configure(TutorialState.C02S31).OnEntry(presenter.C02S31Entering)
                .Permit(TutorialTrigger.ActionConfirmed, TutorialState.C02S32);
            // Chapter two ends here once the second build is confirmed.
            machine.Configure(TutorialState.C02S32).OnEntry(presenter.C02S32Entering);

            return machine;
        }

        /// <summary>
        /// Advanced building and development: iron works in Blackburn with coal from Wigan (popovers), then two developments
        /// of cotton mills with iron from those works (summary, details, iron popovers, develop again).
        /// </summary>
        public static StateMachine<TutorialState, TutorialTrigger> CreateChapter03TutorialStateMachine(TutorialPresenter presenter)
        {
            var machine = new StateMachine<TutorialState, TutorialTrigger>(TutorialState.Idle);

            // Same Idle setup as chapters one and two.
            machine.Configure(TutorialState.Idle).OnEntry(presenter.IdleEntering).Permit(TutorialTrigger.TutorialStarted, TutorialState.C03S01);
            // Three Next steps before the build starts at C03S04.
            machine.Configure(TutorialState.C03S01).OnEntry(presenter.C03S01Entering)
                .Permit(TutorialTrigger.TutorialAdvanced, TutorialState.C03S02);
            machine.Configure(TutorialState.C03S02).OnEntry(presenter.C03S02Entering)
                .Permit(TutorialTrigger.TutorialAdvanced, TutorialState.C03S03);
            machine.Configure(TutorialState.C03S03).OnEntry(presenter.C03S03Entering)
                .Permit(TutorialTrigger.TutorialAdvanced, TutorialState.C03S04);
            // The build goes menu, location, spot. No CardDiscarded step appears anywhere in this
            // chapter.
            machine.Configure(TutorialState.C03S04).OnEntry(presenter.C03S04Entering)
                .Permit(TutorialTrigger.BuildMenuOpened, TutorialState.C03S05);
            machine.Configure(TutorialState.C03S05).OnEntry(presenter.C03S05Entering)
                .Permit(TutorialTrigger.BuildingLocationSelected, TutorialState.C03S06);
            machine.Configure(TutorialState.C03S06).OnEntry(presenter.C03S06Entering)
                .Permit(TutorialTrigger.BuildingSpotSelected, TutorialState.C03S07);
            // Coal is taken in two steps, popovers opened then coal transported, before the action
            // is confirmed at C03S09.
            machine.Configure(TutorialState.C03S07).OnEntry(presenter.C03S07Entering)
                .Permit(TutorialTrigger.CoalPopoversOpened, TutorialState.C03S08);
            machine.Configure(TutorialState.C03S08).OnEntry(presenter.C03S08Entering)
                .Permit(TutorialTrigger.CoalTransported, TutorialState.C03S09);
            machine.Configure(TutorialState.C03S09).OnEntry(presenter.C03S09Entering)
                .Permit(TutorialTrigger.ActionConfirmed, TutorialState.C03S10);
            // As in chapter two, the popup after the confirm waits for the post-action animation
            // to end.
            machine.Configure(TutorialState.C03S10).OnEntry(presenter.C03S10Entering)
                .Permit(TutorialTrigger.PostActionAnimationEnded, TutorialState.C03S11);
            // Four Next steps, C03S11 to C03S14, separate the build from the development.
            machine.Configure(TutorialState.C03S11).OnEntry(presenter.C03S11Entering)
                .Permit(TutorialTrigger.TutorialAdvanced, TutorialState.C03S12);
            machine.Configure(TutorialState.C03S12).OnEntry(presenter.C03S12Entering)
                .Permit(TutorialTrigger.TutorialAdvanced, TutorialState.C03S13);
            machine.Configure(TutorialState.C03S13).OnEntry(presenter.C03S13Entering)
                .Permit(TutorialTrigger.TutorialAdvanced, TutorialState.C03S14);
            machine.Configure(TutorialState.C03S14).OnEntry(presenter.C03S14Entering)
                .Permit(TutorialTrigger.TutorialAdvanced, TutorialState.C03S15);
            // The first development goes through five steps: action started, menu, details, iron
            // popovers, iron transported (C03S15 to C03S19).
            machine.Configure(TutorialState.C03S15).OnEntry(presenter.C03S15Entering)
                .Permit(TutorialTrigger.DevelopmentActionStarted, TutorialState.C03S16);
            machine.Configure(TutorialState.C03S16).OnEntry(presenter.C03S16Entering)
                .Permit(TutorialTrigger.DevelopmentMenuOpened, TutorialState.C03S17);
            machine.Configure(TutorialState.C03S17).OnEntry(presenter.C03S17Entering)
                .Permit(TutorialTrigger.DevelopmentDetailsOpened, TutorialState.C03S18);
            machine.Configure(TutorialState.C03S18).OnEntry(presenter.C03S18Entering)
                .Permit(TutorialTrigger.IronPopoversOpened, TutorialState.C03S19);
            machine.Configure(TutorialState.C03S19).OnEntry(presenter.C03S19Entering)
                .Permit(TutorialTrigger.IronTransported, TutorialState.C03S20);
            // The second development has no DevelopmentActionStarted step: C03S20 waits straight
            // for the menu and then follows the same three triggers.
            machine.Configure(TutorialState.C03S20).OnEntry(presenter.C03S20Entering)
                .Permit(TutorialTrigger.DevelopmentMenuOpened, TutorialState.C03S21);
            machine.Configure(TutorialState.C03S21).OnEntry(presenter.C03S21Entering)
                .Permit(TutorialTrigger.DevelopmentDetailsOpened, TutorialState.C03S22);
            machine.Configure(TutorialState.C03S22).OnEntry(presenter.C03S22Entering)
                .Permit(TutorialTrigger.IronPopoversOpened, TutorialState.C03S23);
            machine.Configure(TutorialState.C03S23).OnEntry(presenter.C03S23Entering)
                .Permit(TutorialTrigger.IronTransported, TutorialState.C03S24);
            // The chapter ends right after the second iron transport; no confirm step is permitted
            // after it.
            machine.Configure(TutorialState.C03S24).OnEntry(presenter.C03S24Entering);

            return machine;
        }

        /// <summary>
        /// Cotton: the sell action started and cancelled (back to ReadyToStartAction fires TutorialStarted), then a sale to
        /// the distant market (source, destination, lottery) and, offered again, a sale to a port.
        /// </summary>
        public static StateMachine<TutorialState, TutorialTrigger> CreateChapter04TutorialStateMachine(TutorialPresenter presenter)
        {
            var machine = new StateMachine<TutorialState, TutorialTrigger>(TutorialState.Idle);

            // Same Idle setup as the other chapters except six.
            machine.Configure(TutorialState.Idle).OnEntry(presenter.IdleEntering).Permit(TutorialTrigger.TutorialStarted, TutorialState.C04S01);
            // Four Next steps before the sale.
            machine.Configure(TutorialState.C04S01).OnEntry(presenter.C04S01Entering)
                .Permit(TutorialTrigger.TutorialAdvanced, TutorialState.C04S02);
            machine.Configure(TutorialState.C04S02).OnEntry(presenter.C04S02Entering)
                .Permit(TutorialTrigger.TutorialAdvanced, TutorialState.C04S03);
            machine.Configure(TutorialState.C04S03).OnEntry(presenter.C04S03Entering)
                .Permit(TutorialTrigger.TutorialAdvanced, TutorialState.C04S04);
            machine.Configure(TutorialState.C04S04).OnEntry(presenter.C04S04Entering)
                .Permit(TutorialTrigger.TutorialAdvanced, TutorialState.C04S05);
            // C04S05 and C04S07 both wait for SellCottonActionStarted, with C04S06 waiting for
            // TutorialStarted in between, so the sell action is started twice before the card step
            // at C04S08.
            machine.Configure(TutorialState.C04S05).OnEntry(presenter.C04S05Entering)
                .Permit(TutorialTrigger.SellCottonActionStarted, TutorialState.C04S06);
            machine.Configure(TutorialState.C04S06).OnEntry(presenter.C04S06Entering)
                .Permit(TutorialTrigger.TutorialStarted, TutorialState.C04S07);
            machine.Configure(TutorialState.C04S07).OnEntry(presenter.C04S07Entering)
                .Permit(TutorialTrigger.SellCottonActionStarted, TutorialState.C04S08);
            machine.Configure(TutorialState.C04S08).OnEntry(presenter.C04S08Entering)
                .Permit(TutorialTrigger.CardDiscarded, TutorialState.C04S09);
            // The first sale picks its source, first the location then the source itself, then its
            // destination the same way (C04S09 to C04S12).
            machine.Configure(TutorialState.C04S09).OnEntry(presenter.C04S09Entering)
                .Permit(TutorialTrigger.SellCottonSourceLocationSelected, TutorialState.C04S10);
            machine.Configure(TutorialState.C04S10).OnEntry(presenter.C04S10Entering)
                .Permit(TutorialTrigger.SellCottonSourceSelected, TutorialState.C04S11);
            machine.Configure(TutorialState.C04S11).OnEntry(presenter.C04S11Entering)
                .Permit(TutorialTrigger.SellCottonDestinationLocationSelected, TutorialState.C04S12);
            machine.Configure(TutorialState.C04S12).OnEntry(presenter.C04S12Entering)
                .Permit(TutorialTrigger.SellCottonDestinationSelected, TutorialState.C04S13);
            // The first sale ends on ComplexActionPopupAnimationCompleted rather than a confirm.
            machine.Configure(TutorialState.C04S13).OnEntry(presenter.C04S13Entering)
                .Permit(TutorialTrigger.ComplexActionPopupAnimationCompleted, TutorialState.C04S14);
            // The second sale starts at C04S14 and has no card step: the same four source and
            // destination triggers, then ActionConfirmed and PostActionAnimationEnded.
            machine.Configure(TutorialState.C04S14).OnEntry(presenter.C04S14Entering)
                .Permit(TutorialTrigger.SellCottonActionStarted, TutorialState.C04S15);
            machine.Configure(TutorialState.C04S15).OnEntry(presenter.C04S15Entering)
                .Permit(TutorialTrigger.SellCottonSourceLocationSelected, TutorialState.C04S16);
            machine.Configure(TutorialState.C04S16).OnEntry(presenter.C04S16Entering)
                .Permit(TutorialTrigger.SellCottonSourceSelected, TutorialState.C04S17);
            machine.Configure(TutorialState.C04S17).OnEntry(presenter.C04S17Entering)
                .Permit(TutorialTrigger.SellCottonDestinationLocationSelected, TutorialState.C04S18);
            machine.Configure(TutorialState.C04S18).OnEntry(presenter.C04S18Entering)
                .Permit(TutorialTrigger.SellCottonDestinationSelected, TutorialState.C04S19);
            machine.Configure(TutorialState.C04S19).OnEntry(presenter.C04S19Entering)
                .Permit(TutorialTrigger.ActionConfirmed, TutorialState.C04S20);
            machine.Configure(TutorialState.C04S20).OnEntry(presenter.C04S20Entering)
                .Permit(TutorialTrigger.PostActionAnimationEnded, TutorialState.C04S21);
            // Chapter four ends here, after the second sale's animation.
            machine.Configure(TutorialState.C04S21).OnEntry(presenter.C04S21Entering).OnExit(presenter.C04S21Exiting);

            return machine;
        }

        /// <summary>
        /// Loans: the loan action, a card, a loan of 30 confirmed.
        /// </summary>
        public static StateMachine<TutorialState, TutorialTrigger> CreateChapter05TutorialStateMachine(TutorialPresenter presenter)
        {
            var machine = new StateMachine<TutorialState, TutorialTrigger>(TutorialState.Idle);

            // Same Idle setup as the other chapters except six.
            machine.Configure(TutorialState.Idle).OnEntry(presenter.IdleEntering).Permit(TutorialTrigger.TutorialStarted, TutorialState.C05S01);
            // Two Next steps come before the loan.
            machine.Configure(TutorialState.C05S01).OnEntry(presenter.C05S01Entering)
                .Permit(TutorialTrigger.TutorialAdvanced, TutorialState.C05S02);
            machine.Configure(TutorialState.C05S02).OnEntry(presenter.C05S02Entering)
                .Permit(TutorialTrigger.TutorialAdvanced, TutorialState.C05S03);
            // The loan goes action started, card, amount, confirm, animation end (C05S03 to
            // C05S07), with the same confirm-then-animation ending as chapters two and four.
            machine.Configure(TutorialState.C05S03).OnEntry(presenter.C05S03Entering)
                .Permit(TutorialTrigger.TakeLoanActionStarted, TutorialState.C05S04);
            machine.Configure(TutorialState.C05S04).OnEntry(presenter.C05S04Entering)
                .Permit(TutorialTrigger.CardDiscarded, TutorialState.C05S05);
            machine.Configure(TutorialState.C05S05).OnEntry(presenter.C05S05Entering)
                .Permit(TutorialTrigger.LoanAmountSelected, TutorialState.C05S06);
            machine.Configure(TutorialState.C05S06).OnEntry(presenter.C05S06Entering)
                .Permit(TutorialTrigger.ActionConfirmed, TutorialState.C05S07);
            machine.Configure(TutorialState.C05S07).OnEntry(presenter.C05S07Entering)
                .Permit(TutorialTrigger.PostActionAnimationEnded, TutorialState.C05S08);
            // Chapter five ends here.
            machine.Configure(TutorialState.C05S08).OnEntry(presenter.C05S08Entering);

            return machine;
        }

        /// <summary>
        /// End of the Canal era: each end-of-era step of the game is held (EndOfEra* redirected) while its popup explains it,
        /// and released when the popup is left.
        /// </summary>
        public static StateMachine<TutorialState, TutorialTrigger> CreateChapter06TutorialStateMachine(TutorialPresenter presenter)
        {
            var machine = new StateMachine<TutorialState, TutorialTrigger>(TutorialState.Idle);

            // Leaves Idle on EndOfEraStarted, not TutorialStarted, so this machine stays in Idle
            // through ordinary play until the era ends.
            machine.Configure(TutorialState.Idle).OnEntry(presenter.IdleEntering).Permit(TutorialTrigger.EndOfEraStarted, TutorialState.C06S01);
            // Two Next steps open the end of the era.
            machine.Configure(TutorialState.C06S01).OnEntry(presenter.C06S01Entering)
                .Permit(TutorialTrigger.TutorialAdvanced, TutorialState.C06S02);
            machine.Configure(TutorialState.C06S02).OnEntry(presenter.C06S02Entering)
                .Permit(TutorialTrigger.TutorialAdvanced, TutorialState.C06S03);
            // Trace: Next in C06S03 runs C06S03Exiting and then C06S04Entering. C06S04 waits for
            // EndOfEraSummaryClosed, which leads into C06S05.
            machine.Configure(TutorialState.C06S03).OnEntry(presenter.C06S03Entering).OnExit(presenter.C06S03Exiting)
                .Permit(TutorialTrigger.TutorialAdvanced, TutorialState.C06S04);
            machine.Configure(TutorialState.C06S04).OnEntry(presenter.C06S04Entering)
                .Permit(TutorialTrigger.EndOfEraSummaryClosed, TutorialState.C06S05);
            // The pattern repeats: a Next step with an exit handler (C06S05, C06S07, C06S09),
            // followed by a step that waits for the next end-of-era event (connections retired,
            // then buildings scored).
            machine.Configure(TutorialState.C06S05).OnEntry(presenter.C06S05Entering).OnExit(presenter.C06S05Exiting)
                .Permit(TutorialTrigger.TutorialAdvanced, TutorialState.C06S06);
            machine.Configure(TutorialState.C06S06).OnEntry(presenter.C06S06Entering)
                .Permit(TutorialTrigger.EndOfEraRetireConnectionsCompleted, TutorialState.C06S07);
            machine.Configure(TutorialState.C06S07).OnEntry(presenter.C06S07Entering).OnExit(presenter.C06S07Exiting)
                .Permit(TutorialTrigger.TutorialAdvanced, TutorialState.C06S08);
            machine.Configure(TutorialState.C06S08).OnEntry(presenter.C06S08Entering)
                .Permit(TutorialTrigger.EndOfEraScoreForBuildingsCompleted, TutorialState.C06S09);
            machine.Configure(TutorialState.C06S09).OnEntry(presenter.C06S09Entering).OnExit(presenter.C06S09Exiting)
                .Permit(TutorialTrigger.TutorialAdvanced, TutorialState.C06S10);
            // C06S10 waits for EndOfEraCompleted.
            machine.Configure(TutorialState.C06S10).OnEntry(presenter.C06S10Entering)
                .Permit(TutorialTrigger.EndOfEraCompleted, TutorialState.C06S11);
            // Reached on EndOfEraCompleted but, unlike C06S05, C06S07 and C06S09, it has no exit
            // handler; the chapter ends here.
            machine.Configure(TutorialState.C06S11).OnEntry(presenter.C06S11Entering);

            return machine;
        }

        /// <summary>
        /// Markets: iron works in Bolton with coal bought from the market; the flip after the iron is sold to the market is held
        /// while the iron market is shown.
        /// </summary>
        public static StateMachine<TutorialState, TutorialTrigger> CreateChapter07TutorialStateMachine(TutorialPresenter presenter)
        {
            var machine = new StateMachine<TutorialState, TutorialTrigger>(TutorialState.Idle);

            // Same Idle setup as the other chapters except six.
            machine.Configure(TutorialState.Idle).OnEntry(presenter.IdleEntering).Permit(TutorialTrigger.TutorialStarted, TutorialState.C07S01);
            // Three Next steps come before the build.
            machine.Configure(TutorialState.C07S01).OnEntry(presenter.C07S01Entering)
                .Permit(TutorialTrigger.TutorialAdvanced, TutorialState.C07S02);
            machine.Configure(TutorialState.C07S02).OnEntry(presenter.C07S02Entering)
                .Permit(TutorialTrigger.TutorialAdvanced, TutorialState.C07S03);
            machine.Configure(TutorialState.C07S03).OnEntry(presenter.C07S03Entering)
                .Permit(TutorialTrigger.TutorialAdvanced, TutorialState.C07S04);
            // The build has the chapter two order, card last (C07S04 to C07S07).
            machine.Configure(TutorialState.C07S04).OnEntry(presenter.C07S04Entering)
                .Permit(TutorialTrigger.BuildMenuOpened, TutorialState.C07S05);
            machine.Configure(TutorialState.C07S05).OnEntry(presenter.C07S05Entering)
                .Permit(TutorialTrigger.BuildingLocationSelected, TutorialState.C07S06);
            machine.Configure(TutorialState.C07S06).OnEntry(presenter.C07S06Entering)
                .Permit(TutorialTrigger.BuildingSpotSelected, TutorialState.C07S07);
            machine.Configure(TutorialState.C07S07).OnEntry(presenter.C07S07Entering)
                .Permit(TutorialTrigger.CardDiscarded, TutorialState.C07S08);
            // After the card, coal is taken with CoalTransported alone; there is no popover step
            // as in chapter three.
            machine.Configure(TutorialState.C07S08).OnEntry(presenter.C07S08Entering)
                .Permit(TutorialTrigger.CoalTransported, TutorialState.C07S09);
            // Waits for FlippingDetected.
            machine.Configure(TutorialState.C07S09).OnEntry(presenter.C07S09Entering)
                .Permit(TutorialTrigger.FlippingDetected, TutorialState.C07S10);
            // C07S10Exiting runs on Next, before C07S11Entering.
            machine.Configure(TutorialState.C07S10).OnEntry(presenter.C07S10Entering).OnExit(presenter.C07S10Exiting)
                .Permit(TutorialTrigger.TutorialAdvanced, TutorialState.C07S11);
            // Ends on the post-action animation. No step in this chapter permits ActionConfirmed.
            machine.Configure(TutorialState.C07S11).OnEntry(presenter.C07S11Entering)
                .Permit(TutorialTrigger.PostActionAnimationEnded, TutorialState.C07S12);
            // Chapter seven ends here.
            machine.Configure(TutorialState.C07S12).OnEntry(presenter.C07S12Entering);

            return machine;
        }
    }
}

/*
 * Builds one Stateless state machine that drives the gameplay screen's flow, from loading through
 * turns, actions, end-of-era scoring and bankruptcy. Each Add* method configures one group of
 * states on the same machine object. Calling Configure again on a state adds to its earlier setup,
 * so several groups extend Checklist, ChecklistStep and CardsVisible with extra triggers. Entry
 * and exit actions call into the GameplayPresenter, and guards ask it about the game when a
 * trigger fires, so the presenter's answers choose each branch. Some states fire a trigger from
 * their own entry action so that the machine passes straight through them, and every transition is
 * logged.
 */
using Stateless;

namespace BrassUnity
{
    /// <summary>
    /// Holds only static builders. The machine's current state lives in the StateMachine object
    /// returned by CreateGameplayStateMachine, not in an instance of this class.
    /// </summary>
    public class GameplayStateMachine
    {
        /// <summary>
        /// Has an empty body; all setup is done by the static CreateGameplayStateMachine.
        /// </summary>
        public GameplayStateMachine()
        {
        }
        /// <summary>
        /// Returns a fully configured machine whose current state is TopLevelStart; the caller
        /// fires triggers on it. Every entry, exit and guard lambda captures the presenter passed
        /// in, so that presenter is called for as long as the machine is used.
        /// </summary>
        public static StateMachine<GameplayState, GameplayTrigger> CreateGameplayStateMachine(GameplayPresenter presenter)
        {
            // Stateless does not run entry actions for the initial state given here.
            // TopLevelStart's automatic GameLoaded only happens when the state is re-entered
            // through CommitCompleted, so on first load the caller must fire GameLoaded itself.
            var gameplayStateMachine = new StateMachine<GameplayState, GameplayTrigger>(GameplayState.TopLevelStart);

            // Each call below adds configuration to the same machine, and repeated Configure calls
            // on one state accumulate. That is how the later groups attach step triggers to
            // ChecklistStep and Checklist. All groups are in place before the machine is returned,
            // so any trigger fired afterwards sees the full graph.
            AddTopLevelStateMachine(gameplayStateMachine, presenter);
            AddActionStateMachine(gameplayStateMachine, presenter);
            AddConfirmActionStepStateMachine(gameplayStateMachine, presenter);
            AddDiscardCardStepStateMachine(gameplayStateMachine, presenter);
            AddDiscardTwoCardsStepStateMachine(gameplayStateMachine, presenter);
            AddLoanStepStateMachine(gameplayStateMachine, presenter);
            AddDevelopStepStateMachine(gameplayStateMachine, presenter);
            AddTakeIronStepStateMachine(gameplayStateMachine, presenter);
            AddDeliverCoalStepStateMachine(gameplayStateMachine, presenter);
            AddSelectBuildLocationStepStateMachine(gameplayStateMachine, presenter);
            AddSelectConnectLocationStepStateMachine(gameplayStateMachine, presenter);
            AddSelectSellCottonSourceStepStateMachine(gameplayStateMachine, presenter);
            AddSelectSellCottonDestinationStepStateMachine(gameplayStateMachine, presenter);
            AddEndOfEraStateMachine(gameplayStateMachine, presenter);
            AddBankruptcyStateMachine(gameplayStateMachine, presenter);

            // Registers a handler that runs for each transition, including reentries and the
            // pass-through hops fired from entry actions, so the log shows every step the machine
            // takes.
            gameplayStateMachine.OnTransitioned((transition) =>
            {
                GameplayStateMachineTransitionHandler(transition);
            });

            return gameplayStateMachine;
        }

        #region TopLevelStateMachine
        /// <summary>
        /// Configures the outer turn loop: load, an optional rules summary, the new-turn popup and
        /// the action cycle. The action cycle covers the checklist, confirm or cancel, post-action
        /// animations and an optional follow-up action. It ends in a branch that leads to the next
        /// action, new cards, a network commit or the end of era.
        /// </summary>
        private static void AddTopLevelStateMachine(StateMachine<GameplayState, GameplayTrigger> gameplayStateMachine, GameplayPresenter presenter)
        {
            // The two GameLoaded guards are exact opposites, so exactly one passes. The rules
            // summary is shown first only when the presenter says it is needed; otherwise the
            // new-turn popup opens directly.
            gameplayStateMachine.Configure(GameplayState.TopLevelStart)
                .OnEntryFrom(GameplayTrigger.CommitCompleted, (t) =>
                {
                    // Runs only when the state was entered through CommitCompleted. After a
                    // network commit returns here, GameLoaded is fired at once, so the flow
                    // continues as if the game had just been loaded.
                    gameplayStateMachine.Fire(GameplayTrigger.GameLoaded);
                })
                .PermitIf(GameplayTrigger.GameLoaded, GameplayState.NewTurnPopupVisible, () => !presenter.IsGameRulesSummaryDisplayNeeded())
                .PermitIf(GameplayTrigger.GameLoaded, GameplayState.DisplayGameRulesSummary, () => presenter.IsGameRulesSummaryDisplayNeeded())
                .Permit(GameplayTrigger.CommitNetworkGameTopLevel, GameplayState.CommitNetworkGameTopLevel);

            // Three states wrap the network commit: this one, CommitNetworkGameActionEnd and
            // CommitNetworkGameEndOfEra. They call the same presenter entry and exit methods and
            // differ only in where CommitCompleted leads. This one returns to TopLevelStart, whose
            // entry then fires GameLoaded.
            gameplayStateMachine.Configure(GameplayState.CommitNetworkGameTopLevel)
                .OnEntry((t) =>
                {
                    presenter.CommitNetworkGameEntering();
                })
                .OnExit((t) =>
                {
                    presenter.CommitNetworkGameExiting();
                })
                .Permit(GameplayTrigger.CommitCompleted, GameplayState.TopLevelStart);

            // The only way into this state is the GameLoaded guard that asks whether the summary
            // is needed. Hiding the summary continues to the new-turn popup.
            gameplayStateMachine.Configure(GameplayState.DisplayGameRulesSummary)
                .OnEntry((t) =>
                {
                    presenter.DisplayGameRulesSummaryEntering();
                })
                .OnExit((t) =>
                {
                    presenter.DisplayGameRulesSummaryExiting();
                })
                .Permit(GameplayTrigger.HideGameRulesSummary, GameplayState.NewTurnPopupVisible);

            // Hub between turns, reached after loading, after the rules summary, after new cards
            // are dealt and after a completed rail-era summary. Depending on which trigger
            // arrives, it leads into the action loop, a skipped replay or the end-of-era flow, and
            // its exit action runs in each case.
            gameplayStateMachine.Configure(GameplayState.NewTurnPopupVisible)
                .OnEntry((t) =>
                {
                    presenter.NewTurnPopupVisibleEntering();
                })
                .OnExit((t) =>
                {
                    presenter.NewTurnPopupVisibleExiting();
                })
                .Permit(GameplayTrigger.NewTurnPopupHideAnimationCompleted, GameplayState.ReadyToStartAction)
                .Permit(GameplayTrigger.NewTurnPopupSkipTurnReplay, GameplayState.SkipTurnReplay)
                .Permit(GameplayTrigger.EndOfEraStarted, GameplayState.EndOfEra);

            // Has no exit action. Once SkipTurnReplayEnded arrives, control joins the normal
            // end-of-action branch in ActionEnd, so the same guards decide what comes next.
            gameplayStateMachine.Configure(GameplayState.SkipTurnReplay)
                .OnEntry((t) =>
                {
                    presenter.SkipTurnReplayEntering();
                })
                .Permit(GameplayTrigger.SkipTurnReplayEnded, GameplayState.ActionEnd);

            // Each action begins here. Besides starting a local action, this state can divert into
            // bankruptcy handling, wait for a remote player, or go to the follow-up action offer
            // when PostActionAnimationsEnded arrives.
            gameplayStateMachine.Configure(GameplayState.ReadyToStartAction)
                .OnEntry((t) =>
                {
                    presenter.ReadyToStartActionEntering();
                })
                .Permit(GameplayTrigger.ActionStarted, GameplayState.ActionStart)
                .Permit(GameplayTrigger.BankruptcyStarted, GameplayState.Bankruptcy)
                .Permit(GameplayTrigger.WaitForNetworkPlayerAction, GameplayState.WaitForNetworkPlayerAction)
                .Permit(GameplayTrigger.PostActionAnimationsEnded, GameplayState.ComplexActionOffer);

            // When the remote action arrives, the machine returns to ReadyToStartAction, so
            // ReadyToStartActionEntering runs again for the next decision.
            gameplayStateMachine.Configure(GameplayState.WaitForNetworkPlayerAction)
                .OnEntry((t) =>
                {
                    presenter.WaitForNetworkPlayerActionEntering();
                })
                .OnExit((t) =>
                {
                    presenter.WaitForNetworkPlayerActionExiting();
                })
                .Permit(GameplayTrigger.NetworkPlayerActionArrived, GameplayState.ReadyToStartAction);

            // Pass-through state: its entry fires ActionChecklistShow immediately, so the machine
            // moves on to Checklist and ActionStartExiting runs during that hop. No other trigger
            // is configured to leave this state.
            gameplayStateMachine.Configure(GameplayState.ActionStart)
                .OnEntry((t) =>
                {
                    gameplayStateMachine.Fire(GameplayTrigger.ActionChecklistShow);
                })
                .OnExit((t) =>
                {
                    presenter.ActionStartExiting();
                })
                .Permit(GameplayTrigger.ActionChecklistShow, GameplayState.Checklist);

            // Superstate of all the checklist and step states configured below. Its ActionCanceled
            // and ActionConfirmed transitions are inherited by every substate, so cancel or
            // confirm can be fired from any step. Leaving through them runs the active substates'
            // exit actions, then ChecklistExiting. Moves between substates do not rerun
            // ChecklistEntering or ChecklistExiting.
            gameplayStateMachine.Configure(GameplayState.Checklist)
                .OnEntry((t) =>
                {
                    presenter.ChecklistEntering();
                })
                .OnExit((t) =>
                {
                    presenter.ChecklistExiting();
                })
                .Permit(GameplayTrigger.ActionCanceled, GameplayState.ActionCancel)
                .Permit(GameplayTrigger.ActionConfirmed, GameplayState.ActionConfirm);

            // Besides returning to ReadyToStartAction on ActionCancelCompleted, this state also
            // accepts ActionConfirmCompleted and goes on to the post-action animations.
            gameplayStateMachine.Configure(GameplayState.ActionCancel)
                .OnEntry((t) =>
                {
                    presenter.ActionCancelEntering();
                })
                .Permit(GameplayTrigger.ActionCancelCompleted, GameplayState.ReadyToStartAction)
                .Permit(GameplayTrigger.ActionConfirmCompleted, GameplayState.PostActionAnimationsStart);

            gameplayStateMachine.Configure(GameplayState.ActionConfirm)
                .OnEntry((t) =>
                {
                    presenter.ActionConfirmEntering();
                })
                .Permit(GameplayTrigger.ActionConfirmCompleted, GameplayState.PostActionAnimationsStart);

            // When ActionAnimationCompleted arrives, these guards pick the first follow-up: iron
            // resupply if DidResupplyIron, coal resupply if DidResupplyCoal, otherwise a building
            // flip if one is waiting, otherwise PostActionAnimationsEnd. The last two guards
            // require both resupply flags to be false, so they exclude the first two.
            gameplayStateMachine.Configure(GameplayState.PostActionAnimationsStart)
                .OnEntry((t) =>
                {
                    presenter.PostActionAnimationsStartEntering();
                })
                .PermitIf(GameplayTrigger.ActionAnimationCompleted, GameplayState.ResupplyIronToMarket, () => presenter.DidResupplyIron())
                .PermitIf(GameplayTrigger.ActionAnimationCompleted, GameplayState.ResupplyCoalToMarket, () => presenter.DidResupplyCoal())
                .PermitIf(GameplayTrigger.ActionAnimationCompleted, GameplayState.FlipIndustry, () => presenter.IsAnotherBuildingToFlip() && !presenter.DidResupplyCoal() && !presenter.DidResupplyIron())
                .PermitIf(GameplayTrigger.ActionAnimationCompleted, GameplayState.PostActionAnimationsEnd, () => !presenter.IsAnotherBuildingToFlip() && !presenter.DidResupplyIron() && !presenter.DidResupplyCoal());

            // After the iron resupply animation only the flip check remains; coal resupply is not
            // asked from here. Example: with DidResupplyIron true and one building to flip, the
            // path is PostActionAnimationsStart, ResupplyIronToMarket, FlipIndustry,
            // PostActionAnimationsEnd.
            gameplayStateMachine.Configure(GameplayState.ResupplyIronToMarket)
                .OnEntry((t) =>
                {
                    presenter.ResupplyIronToMarketEntering();
                })
                .PermitIf(GameplayTrigger.ResupplyAnimationCompleted, GameplayState.FlipIndustry, () => presenter.IsAnotherBuildingToFlip())
                .PermitIf(GameplayTrigger.ResupplyAnimationCompleted, GameplayState.PostActionAnimationsEnd, () => !presenter.IsAnotherBuildingToFlip());

            // Matches the iron resupply state: the next state depends only on whether another
            // building still has to flip.
            gameplayStateMachine.Configure(GameplayState.ResupplyCoalToMarket)
                .OnEntry((t) =>
                {
                    presenter.ResupplyCoalToMarketEntering();
                })
                .PermitIf(GameplayTrigger.ResupplyAnimationCompleted, GameplayState.FlipIndustry, () => presenter.IsAnotherBuildingToFlip())
                .PermitIf(GameplayTrigger.ResupplyAnimationCompleted, GameplayState.PostActionAnimationsEnd, () => !presenter.IsAnotherBuildingToFlip());

            // Reentry runs this state's entry action again, so FlipIndustryEntering runs once per
            // building. Example with two buildings: the state is entered and flips the first. On
            // FlipIndustryAnimationCompleted the guard still sees another, so the state re-enters
            // and flips the second. On the next completion the guard is false and the machine
            // moves to PostActionAnimationsEnd.
            gameplayStateMachine.Configure(GameplayState.FlipIndustry)
                .OnEntry((t) =>
                {
                    presenter.FlipIndustryEntering();
                })
                .PermitReentryIf(GameplayTrigger.FlipIndustryAnimationCompleted, () => presenter.IsAnotherBuildingToFlip())
                .PermitIf(GameplayTrigger.FlipIndustryAnimationCompleted, GameplayState.PostActionAnimationsEnd, () => !presenter.IsAnotherBuildingToFlip());

            // A complex action in progress leads to the follow-up offer; otherwise the action
            // ends. The two guards are opposites, so exactly one transition is taken.
            gameplayStateMachine.Configure(GameplayState.PostActionAnimationsEnd)
                .OnEntry((t) =>
                {
                    presenter.PostActionAnimationsEndEntering();
                })
                .PermitIf(GameplayTrigger.PostActionAnimationsEnded, GameplayState.ActionEnd, () => !presenter.IsComplexActionInProgress())
                .PermitIf(GameplayTrigger.PostActionAnimationsEnded, GameplayState.ComplexActionOffer, () => presenter.IsComplexActionInProgress());

            // Starting the follow-up action enters Checklist from outside, so ChecklistEntering
            // runs again for the second part. ComplexActionSkippedOrNotPossible goes to ActionEnd
            // instead.
            gameplayStateMachine.Configure(GameplayState.ComplexActionOffer)
                .OnEntry((t) =>
                {
                    presenter.ComplexActionOfferEntering();
                })
                .OnExit((t) =>
                {
                    presenter.ComplexActionOfferExiting();
                })
                .Permit(GameplayTrigger.ComplexActionStarted, GameplayState.Checklist)
                .Permit(GameplayTrigger.ComplexActionSkippedOrNotPossible, GameplayState.ActionEnd);

            // Three presenter answers, read when ActionEnded fires, decide what follows each
            // action. With actions left and no end of era, the machine returns to
            // ReadyToStartAction. With none left and no end of era, a local game goes to
            // AddNewCards, while a network game goes to CommitNetworkGameActionEnd, which also
            // reaches AddNewCards after the commit. With none left and end of era, it goes to
            // EndOfEra in either kind of game.
            gameplayStateMachine.Configure(GameplayState.ActionEnd)
                .OnEntry((t) =>
                {
                    presenter.ActionEndEntering();
                })
                .PermitIf(GameplayTrigger.ActionEnded, GameplayState.ReadyToStartAction, () =>
                {
                    return presenter.IsAnotherActionAvailable() && !presenter.IsEndOfEra();
                })
                .PermitIf(GameplayTrigger.ActionEnded, GameplayState.AddNewCards, () =>
                {
                    return !presenter.IsAnotherActionAvailable() && !presenter.IsEndOfEra() && !presenter.IsNetworkGame();
                })
                .PermitIf(GameplayTrigger.ActionEnded, GameplayState.CommitNetworkGameActionEnd, () =>
                {
                    return !presenter.IsAnotherActionAvailable() && !presenter.IsEndOfEra() && presenter.IsNetworkGame();
                })
                .PermitIf(GameplayTrigger.ActionEnded, GameplayState.EndOfEra, () => !presenter.IsAnotherActionAvailable() && presenter.IsEndOfEra());

            // Once the new-card animation completes, the next turn starts at the new-turn popup,
            // so AddNewCardsExiting runs before NewTurnPopupVisibleEntering.
            gameplayStateMachine.Configure(GameplayState.AddNewCards)
                .OnEntry((t) =>
                {
                    presenter.AddNewCardsEntering();
                })
                .OnExit((t) =>
                {
                    presenter.AddNewCardsExiting();
                })
                .Permit(GameplayTrigger.AddNewCardsAnimationCompleted, GameplayState.NewTurnPopupVisible);

            // Superstate of the end-of-era states. Its entry immediately fires EndOfEraStarted,
            // which moves into the EndOfEraStart substate without leaving EndOfEra, so this entry
            // runs once per era end. When NewTurnPopupVisible sends EndOfEraStarted here, the same
            // trigger is fired a second time from this entry to reach EndOfEraStart.
            gameplayStateMachine.Configure(GameplayState.EndOfEra)
                .OnEntry((t) =>
                {
                    gameplayStateMachine.Fire(GameplayTrigger.EndOfEraStarted);
                })
                .Permit(GameplayTrigger.EndOfEraStarted, GameplayState.EndOfEraStart);

            // Only registers the state here; its entry action, popup transition and substates are
            // set up in AddBankruptcyStateMachine.
            gameplayStateMachine.Configure(GameplayState.Bankruptcy);

            // Commit used when a network game runs out of actions. After it completes, the same
            // new-card step as in a local game follows.
            gameplayStateMachine.Configure(GameplayState.CommitNetworkGameActionEnd)
                .OnEntry((t) =>
                {
                    presenter.CommitNetworkGameEntering();
                })
                .OnExit((t) =>
                {
                    presenter.CommitNetworkGameExiting();
                })
                .Permit(GameplayTrigger.CommitCompleted, GameplayState.AddNewCards);

            // No transitions are configured out of this state, so the flow stops here after
            // TopLevelEndEntering.
            gameplayStateMachine.Configure(GameplayState.TopLevelEnd)
                .OnEntry((t) =>
                {
                    presenter.TopLevelEndEntering();
                });
        }

        #endregion

        #region ActionStateMachine
        /// <summary>
        /// Adds the checklist setup. Each Start*Checklist trigger selects a checklist kind, whose
        /// entry lets the presenter prepare it. Each kind reaches ChecklistReady on
        /// ChecklistSetupCompleted, and ChecklistStarted begins the loop between ChecklistStep and
        /// ChecklistStepEnd.
        /// </summary>
        private static void AddActionStateMachine(StateMachine<GameplayState, GameplayTrigger> gameplayStateMachine, GameplayPresenter presenter)
        {
            gameplayStateMachine.Configure(GameplayState.Checklist)
                .Permit(GameplayTrigger.StartPassChecklist, GameplayState.PassChecklist)
                .Permit(GameplayTrigger.StartLoanChecklist, GameplayState.LoanChecklist)
                .Permit(GameplayTrigger.StartDevelopChecklist, GameplayState.DevelopChecklist)
                .Permit(GameplayTrigger.StartBuildChecklist, GameplayState.BuildChecklist)
                .Permit(GameplayTrigger.StartDoubleActionBuildChecklist, GameplayState.DoubleActionBuildChecklist)
                .Permit(GameplayTrigger.StartConnectChecklist, GameplayState.ConnectChecklist)
                .Permit(GameplayTrigger.StartSellCottonChecklist, GameplayState.SellCottonChecklist);

            // All seven checklist kinds share this shape. Because they are substates of Checklist,
            // cancel and confirm already apply during setup, and Checklist's own Start*Checklist
            // transitions are inherited as well.
            gameplayStateMachine.Configure(GameplayState.PassChecklist)
                .SubstateOf(GameplayState.Checklist)
                .OnEntry((t) =>
                {
                    presenter.PassChecklistEntering();
                })
                .Permit(GameplayTrigger.ChecklistSetupCompleted, GameplayState.ChecklistReady);

            gameplayStateMachine.Configure(GameplayState.LoanChecklist)
                .SubstateOf(GameplayState.Checklist)
                .OnEntry((t) =>
                {
                    presenter.LoanChecklistEntering();
                })
                .Permit(GameplayTrigger.ChecklistSetupCompleted, GameplayState.ChecklistReady);

            gameplayStateMachine.Configure(GameplayState.DevelopChecklist)
                .SubstateOf(GameplayState.Checklist)
                .OnEntry((t) =>
                {
                    presenter.DevelopChecklistEntering();
                })
                .Permit(GameplayTrigger.ChecklistSetupCompleted, GameplayState.ChecklistReady);

            gameplayStateMachine.Configure(GameplayState.BuildChecklist)
                .SubstateOf(GameplayState.Checklist)
                .OnEntry((t) =>
                {
                    presenter.BuildChecklistEntering();
                })
                .Permit(GameplayTrigger.ChecklistSetupCompleted, GameplayState.ChecklistReady);

            gameplayStateMachine.Configure(GameplayState.DoubleActionBuildChecklist)
                .SubstateOf(GameplayState.Checklist)
                .OnEntry((t) =>
                {
                    presenter.DoubleActionChecklistEntering();
                })
                .Permit(GameplayTrigger.ChecklistSetupCompleted, GameplayState.ChecklistReady);

            gameplayStateMachine.Configure(GameplayState.ConnectChecklist)
                .SubstateOf(GameplayState.Checklist)
                .OnEntry((t) =>
                {
                    presenter.ConnectChecklistEntering();
                })
                .Permit(GameplayTrigger.ChecklistSetupCompleted, GameplayState.ChecklistReady);

            gameplayStateMachine.Configure(GameplayState.SellCottonChecklist)
                .SubstateOf(GameplayState.Checklist)
                .OnEntry((t) =>
                {
                    presenter.SellCottonChecklistEntering();
                })
                .Permit(GameplayTrigger.ChecklistSetupCompleted, GameplayState.ChecklistReady);

            gameplayStateMachine.Configure(GameplayState.ChecklistReady)
                .SubstateOf(GameplayState.Checklist)
                .OnEntry((t) =>
                {
                    presenter.ChecklistReadyEntering();
                })
                .Permit(GameplayTrigger.ChecklistStarted, GameplayState.ChecklistStep);

            // The step groups below add Start*Step triggers to this state, each leading to a
            // step-specific substate of ChecklistStep. ChecklistStepEntering runs each time the
            // loop comes back here.
            gameplayStateMachine.Configure(GameplayState.ChecklistStep)
                .SubstateOf(GameplayState.Checklist)
                .OnEntry((t) =>
                {
                    presenter.ChecklistStepEntering();
                })
                .Permit(GameplayTrigger.ChecklistStepCompleted, GameplayState.ChecklistStepEnd);

            // Pass-through that sends the machine back to ChecklistStep: its entry fires
            // ChecklistStepCompleted, and the move enters ChecklistStep from outside, so
            // ChecklistStepEntering runs again for the next step. Every transition defined on the
            // checklist substates stays inside Checklist, so the loop ends only through the
            // inherited ActionCanceled or ActionConfirmed.
            gameplayStateMachine.Configure(GameplayState.ChecklistStepEnd)
                .SubstateOf(GameplayState.Checklist)
                .Permit(GameplayTrigger.ChecklistStepCompleted, GameplayState.ChecklistStep)
                .OnEntry((t) =>
                {
                    gameplayStateMachine.Fire(GameplayTrigger.ChecklistStepCompleted);
                });
        }
        #endregion

        #region ConfirmActionStepStateMachine
        /// <summary>
        /// The confirm step adds one trigger to ChecklistStep and one state that enables the
        /// confirm button.
        /// </summary>
        private static void AddConfirmActionStepStateMachine(StateMachine<GameplayState, GameplayTrigger> gameplayStateMachine, GameplayPresenter presenter)
        {
            gameplayStateMachine.Configure(GameplayState.ChecklistStep)
                .SubstateOf(GameplayState.Checklist)
                .Permit(GameplayTrigger.StartConfirmActionStep, GameplayState.EnableConfirmActionButton);

            // No transition is configured on this state itself; it relies on transitions inherited
            // from its superstates, such as Checklist's ActionConfirmed and ActionCanceled.
            gameplayStateMachine.Configure(GameplayState.EnableConfirmActionButton)
                .SubstateOf(GameplayState.Checklist)
                .SubstateOf(GameplayState.ChecklistStep)
                .OnEntry((t) =>
                {
                    presenter.EnableConfirmActionButtonEntering();
                });
        }
        #endregion

        #region DiscardCardStepStateMachine
        /// <summary>
        /// Single-card discard: CardsVisible shows the cards, a selection starts the discard
        /// animation, and the animation's completion ends the step.
        /// </summary>
        private static void AddDiscardCardStepStateMachine(StateMachine<GameplayState, GameplayTrigger> gameplayStateMachine, GameplayPresenter presenter)
        {
            gameplayStateMachine.Configure(GameplayState.ChecklistStep)
                .SubstateOf(GameplayState.Checklist)
                .Permit(GameplayTrigger.StartDiscardCardStep, GameplayState.CardsVisible);

            // CardsVisible is shared with the two-card discard group, which adds triggers to it
            // but no second entry action. CardsVisibleEntering therefore runs for both kinds of
            // discard.
            gameplayStateMachine.Configure(GameplayState.CardsVisible)
                .SubstateOf(GameplayState.Checklist)
                .SubstateOf(GameplayState.ChecklistStep)
                .OnEntry((t) =>
                {
                    presenter.CardsVisibleEntering();
                })
                .Permit(GameplayTrigger.DiscardCardSelected, GameplayState.DiscardCardAnimation);

            // Ignoring DiscardCardSelected makes a repeated selection during the animation do
            // nothing instead of being an unhandled trigger. Moving to ChecklistStepEnd runs
            // DiscardCardAnimationExiting and then the next pass of the step loop.
            gameplayStateMachine.Configure(GameplayState.DiscardCardAnimation)
                .SubstateOf(GameplayState.Checklist)
                .SubstateOf(GameplayState.ChecklistStep)
                .OnEntry((t) =>
                {
                    presenter.DiscardCardAnimationEntering();
                })
                .OnExit((t) =>
                {
                    presenter.DiscardCardAnimationExiting();
                })
                .Permit(GameplayTrigger.DiscardCardAnimationCompleted, GameplayState.ChecklistStepEnd)
                .Ignore(GameplayTrigger.DiscardCardSelected);
        }
        #endregion

        #region DiscardTwoCardsStepStateMachine
        /// <summary>
        /// Two-card discard: the first selection animates and returns to CardsVisible, rerunning
        /// CardsVisibleEntering for the second pick, and only the second card's animation ends the
        /// step. Example: picking card A goes to DiscardCard1Animation and back to CardsVisible;
        /// picking card B goes to DiscardCard2Animation and then ChecklistStepEnd.
        /// </summary>
        private static void AddDiscardTwoCardsStepStateMachine(StateMachine<GameplayState, GameplayTrigger> gameplayStateMachine, GameplayPresenter presenter)
        {
            gameplayStateMachine.Configure(GameplayState.ChecklistStep)
                .SubstateOf(GameplayState.Checklist)
                .Permit(GameplayTrigger.StartDiscardTwoCardsStep, GameplayState.CardsVisible);

            gameplayStateMachine.Configure(GameplayState.CardsVisible)
                .SubstateOf(GameplayState.Checklist)
                .SubstateOf(GameplayState.ChecklistStep)
                .Permit(GameplayTrigger.DiscardCard1Selected, GameplayState.DiscardCard1Animation)
                .Permit(GameplayTrigger.DiscardCard2Selected, GameplayState.DiscardCard2Animation);

            // While the first card animates, a second-card selection is dropped by Ignore. Apart
            // from inherited triggers, DiscardCard1AnimationCompleted is the only way out of this
            // state.
            gameplayStateMachine.Configure(GameplayState.DiscardCard1Animation)
                .SubstateOf(GameplayState.Checklist)
                .SubstateOf(GameplayState.ChecklistStep)
                .OnEntry((t) =>
                {
                    presenter.DiscardCard1AnimationEntering();
                })
                .Permit(GameplayTrigger.DiscardCard1AnimationCompleted, GameplayState.CardsVisible)
                .Ignore(GameplayTrigger.DiscardCard2Selected);

            // Ignores a repeated second-card selection while its animation runs. Completion ends
            // the step in the same way as the single-card discard.
            gameplayStateMachine.Configure(GameplayState.DiscardCard2Animation)
                .SubstateOf(GameplayState.Checklist)
                .SubstateOf(GameplayState.ChecklistStep)
                .OnEntry((t) =>
                {
                    presenter.DiscardCard2AnimationEntering();
                })
                .OnExit((t) =>
                {
                    presenter.DiscardCard2AnimationExiting();
                })
                .Permit(GameplayTrigger.DiscardCard2AnimationCompleted, GameplayState.ChecklistStepEnd)
                .Ignore(GameplayTrigger.DiscardCard2Selected);
        }
        #endregion

        #region LoanStepStateMachine
        /// <summary>
        /// Loan step: the popup is shown and hidden by the presenter's entry and exit actions, and
        /// HideLoanPopup ends the step.
        /// </summary>
        private static void AddLoanStepStateMachine(StateMachine<GameplayState, GameplayTrigger> gameplayStateMachine, GameplayPresenter presenter)
        {
            gameplayStateMachine.Configure(GameplayState.ChecklistStep)
                .SubstateOf(GameplayState.Checklist)
                .Permit(GameplayTrigger.StartLoanStep, GameplayState.LoanPopupVisible);

            gameplayStateMachine.Configure(GameplayState.LoanPopupVisible)
                .SubstateOf(GameplayState.Checklist)
                .SubstateOf(GameplayState.ChecklistStep)
                .OnEntry((t) =>
                {
                    presenter.LoanPopupVisibleEntering();
                })
                .OnExit((t) =>
                {
                    presenter.LoanPopupVisibleExiting();
                })
                .Permit(GameplayTrigger.HideLoanPopup, GameplayState.ChecklistStepEnd);
        }
        #endregion

        #region DevelopStepStateMachine
        /// <summary>
        /// The develop step has the same popup shape; DevelopCompleted ends the step and returns to
        /// the step loop.
        /// </summary>
        private static void AddDevelopStepStateMachine(StateMachine<GameplayState, GameplayTrigger> gameplayStateMachine, GameplayPresenter presenter)
        {
            gameplayStateMachine.Configure(GameplayState.ChecklistStep)
                .SubstateOf(GameplayState.Checklist)
                .Permit(GameplayTrigger.StartDevelopStep, GameplayState.DevelopPopupVisible);

            gameplayStateMachine.Configure(GameplayState.DevelopPopupVisible)
                .SubstateOf(GameplayState.Checklist)
                .SubstateOf(GameplayState.ChecklistStep)
                .OnEntry((t) =>
                {
                    presenter.DevelopPopupVisibleEntering();
                })
                .OnExit((t) =>
                {
                    presenter.DevelopPopupVisibleExiting();
                })
                .Permit(GameplayTrigger.DevelopCompleted, GameplayState.ChecklistStepEnd);
        }
        #endregion

        #region TakeIronStepStateMachine
        /// <summary>
        /// Iron source selection: IronSourcesVisibleExiting runs on TakeIronStepCompleted, and also
        /// when the action is cancelled or confirmed from inside this step, because those
        /// transitions exit this substate too.
        /// </summary>
        private static void AddTakeIronStepStateMachine(StateMachine<GameplayState, GameplayTrigger> gameplayStateMachine, GameplayPresenter presenter)
        {
            gameplayStateMachine.Configure(GameplayState.ChecklistStep)
                .SubstateOf(GameplayState.Checklist)
                .Permit(GameplayTrigger.StartTakeIronStep, GameplayState.IronSourcesVisible);

            gameplayStateMachine.Configure(GameplayState.IronSourcesVisible)
                .SubstateOf(GameplayState.Checklist)
                .SubstateOf(GameplayState.ChecklistStep)
                .OnEntry((t) =>
                {
                    presenter.IronSourcesVisibleEntering();
                })
                .OnExit((t) =>
                {
                    presenter.IronSourcesVisibleExiting();
                })
                .Permit(GameplayTrigger.TakeIronStepCompleted, GameplayState.ChecklistStepEnd);
        }
        #endregion

        #region DeliverCoalStepStateMachine
        /// <summary>
        /// Coal delivery follows the same pattern as the iron step and ends on
        /// DeliverCoalStepCompleted.
        /// </summary>
        private static void AddDeliverCoalStepStateMachine(StateMachine<GameplayState, GameplayTrigger> gameplayStateMachine, GameplayPresenter presenter)
        {
            gameplayStateMachine.Configure(GameplayState.ChecklistStep)
                .SubstateOf(GameplayState.Checklist)
                .Permit(GameplayTrigger.StartDeliverCoalStep, GameplayState.CoalSourcesVisible);

            gameplayStateMachine.Configure(GameplayState.CoalSourcesVisible)
                .SubstateOf(GameplayState.Checklist)
                .SubstateOf(GameplayState.ChecklistStep)
                .OnEntry((t) =>
                {
                    presenter.CoalSourcesVisibleEntering();
                })
                .OnExit((t) =>
                {
                    presenter.CoalSourcesVisibleExiting();
                })
                .Permit(GameplayTrigger.DeliverCoalStepCompleted, GameplayState.ChecklistStepEnd);
        }
        #endregion

        #region SelectBuildLocationStepStateMachine
        /// <summary>
        /// Each location-selection step shows the valid choices on entry and hides them on exit,
        /// and it ends the step as soon as a choice is made.
        /// </summary>
        private static void AddSelectBuildLocationStepStateMachine(StateMachine<GameplayState, GameplayTrigger> gameplayStateMachine, GameplayPresenter presenter)
        {
            gameplayStateMachine.Configure(GameplayState.ChecklistStep)
                .SubstateOf(GameplayState.Checklist)
                .Permit(GameplayTrigger.StartSelectBuildLocationStep, GameplayState.ValidBuildLocaitonsVisible);

            gameplayStateMachine.Configure(GameplayState.ValidBuildLocaitonsVisible)
                .SubstateOf(GameplayState.Checklist)
                .SubstateOf(GameplayState.ChecklistStep)
                .OnEntry((t) =>
                {
                    presenter.ValidBuildLocaitonsVisibleEntering();
                })
                .OnExit((t) =>
                {
                    presenter.ValidBuildLocaitonsVisibleExiting();
                })
                .Permit(GameplayTrigger.BuildLocationSelected, GameplayState.ChecklistStepEnd);
        }
        #endregion

        #region SelectConnectLocationStepStateMachine
        /// <summary>
        /// Connect locations follow the same pattern as build locations; ConnectLocationSelected
        /// ends the step.
        /// </summary>
        private static void AddSelectConnectLocationStepStateMachine(StateMachine<GameplayState, GameplayTrigger> gameplayStateMachine, GameplayPresenter presenter)
        {
            gameplayStateMachine.Configure(GameplayState.ChecklistStep)
                .SubstateOf(GameplayState.Checklist)
                .Permit(GameplayTrigger.StartSelectConnectLocationStep, GameplayState.ValidConnectLocaitonsVisible);

            gameplayStateMachine.Configure(GameplayState.ValidConnectLocaitonsVisible)
                .SubstateOf(GameplayState.Checklist)
                .SubstateOf(GameplayState.ChecklistStep)
                .OnEntry((t) =>
                {
                    presenter.ValidConnectLocaitonsVisibleEntering();
                })
                .OnExit((t) =>
                {
                    presenter.ValidConnectLocaitonsVisibleExiting();
                })
                .Permit(GameplayTrigger.ConnectLocationSelected, GameplayState.ChecklistStepEnd);
        }
        #endregion

        #region SelectSellCottonSourceStepStateMachine
        /// <summary>
        /// Selecting where cotton is sold from ends the step on SellCottonSourceSelected; a
        /// destination step is configured separately below.
        /// </summary>
        private static void AddSelectSellCottonSourceStepStateMachine(StateMachine<GameplayState, GameplayTrigger> gameplayStateMachine, GameplayPresenter presenter)
        {
            gameplayStateMachine.Configure(GameplayState.ChecklistStep)
                .SubstateOf(GameplayState.Checklist)
                .Permit(GameplayTrigger.StartSelectSellCottonSourceStep, GameplayState.ValidSellCottonSourcesVisible);

            gameplayStateMachine.Configure(GameplayState.ValidSellCottonSourcesVisible)
                .SubstateOf(GameplayState.Checklist)
                .SubstateOf(GameplayState.ChecklistStep)
                .OnEntry((t) =>
                {
                    presenter.ValidSellCottonSourcesVisibleEntering();
                })
                .OnExit((t) =>
                {
                    presenter.ValidSellCottonSourcesVisibleExiting();
                })
                .Permit(GameplayTrigger.SellCottonSourceSelected, GameplayState.ChecklistStepEnd);
        }
        #endregion

        #region SelectSellCottonDestinationStepStateMachine
        /// <summary>
        /// Destination selection has the same shape as source selection and ends the step on
        /// SellCottonDestinationSelected.
        /// </summary>
        private static void AddSelectSellCottonDestinationStepStateMachine(StateMachine<GameplayState, GameplayTrigger> gameplayStateMachine, GameplayPresenter presenter)
        {
            gameplayStateMachine.Configure(GameplayState.ChecklistStep)
                .SubstateOf(GameplayState.Checklist)
                .Permit(GameplayTrigger.StartSelectSellCottonDestinationStep, GameplayState.ValidSellCottonDestinationsVisible);

            gameplayStateMachine.Configure(GameplayState.ValidSellCottonDestinationsVisible)
                .SubstateOf(GameplayState.Checklist)
                .SubstateOf(GameplayState.ChecklistStep)
                .OnEntry((t) =>
                {
                    presenter.ValidSellCottonDestinationsVisibleEntering();
                })
                .OnExit((t) =>
                {
                    presenter.ValidSellCottonDestinationsVisibleExiting();
                })
                .Permit(GameplayTrigger.SellCottonDestinationSelected, GameplayState.ChecklistStepEnd);
        }
        #endregion

        #region EndOfEraStateMachine
        /// <summary>
        /// Configures the substates of EndOfEra. Closing the first summary leads to a second pass,
        /// with a network commit before it in network games. The second pass chooses between the
        /// scoring sequence and the final newspaper.
        /// </summary>
        private static void AddEndOfEraStateMachine(StateMachine<GameplayState, GameplayTrigger> gameplayStateMachine, GameplayPresenter presenter)
        {
            // Wait for the "End of Era" popup to be cleared
            gameplayStateMachine.Configure(GameplayState.EndOfEraStart)
                .SubstateOf(GameplayState.EndOfEra)
                .OnEntry((t) =>
                {
                    presenter.EndOfEraStartEntering();
                })
                .OnExit((t) =>
                {
                    presenter.EndOfEraStartExiting();
                })
                .PermitIf(GameplayTrigger.EndOfEraSummaryClosed, GameplayState.EndOfEraStart2ndPass, () => !presenter.IsNetworkGame())
                .PermitIf(GameplayTrigger.EndOfEraSummaryClosed, GameplayState.CommitNetworkGameEndOfEra, () => presenter.IsNetworkGame());

            // Network games commit between the first summary and the second pass. The commit's
            // completion lands in EndOfEraStart2ndPass without leaving EndOfEra.
            gameplayStateMachine.Configure(GameplayState.CommitNetworkGameEndOfEra)
                .SubstateOf(GameplayState.EndOfEra)
                .OnEntry((t) =>
                {
                    presenter.CommitNetworkGameEntering();
                })
                .OnExit((t) =>
                {
                    presenter.CommitNetworkGameExiting();
                })
                .Permit(GameplayTrigger.CommitCompleted, GameplayState.EndOfEraStart2ndPass);

            // Pass-through: its entry fires EndOfEraSummaryClosed again, and this time the trigger
            // is checked against this state's guards. IsRailEra leads into the scoring sequence
            // and IsEndOfGame leads to the newspaper. This entry uses the parameterless OnEntry
            // overload because it needs no transition data.
            gameplayStateMachine.Configure(GameplayState.EndOfEraStart2ndPass)
                .SubstateOf(GameplayState.EndOfEra)
                .OnEntry(() =>
                {
                    gameplayStateMachine.Fire(GameplayTrigger.EndOfEraSummaryClosed);
                })
                .PermitIf(GameplayTrigger.EndOfEraSummaryClosed, GameplayState.EndOfEraRetireBuildings, () => presenter.IsRailEra())
                .PermitIf(GameplayTrigger.EndOfEraSummaryClosed, GameplayState.EndOfEraGameSummaryNewspaper, () => presenter.IsEndOfGame());

            // Each scoring state runs its presenter entry and waits for a matching Completed
            // trigger before the next one begins. The order is therefore fixed: retire buildings,
            // retire connections, score buildings, refill markets, second summary.
            gameplayStateMachine.Configure(GameplayState.EndOfEraRetireBuildings)
                .SubstateOf(GameplayState.EndOfEra)
                .OnEntry((t) =>
                {
                    presenter.EndOfEraRetireBuildingsEntering();
                })
                .Permit(GameplayTrigger.EndOfEraRetireBuildingsCompleted, GameplayState.EndOfEraRetireConnections);

            gameplayStateMachine.Configure(GameplayState.EndOfEraRetireConnections)
                .SubstateOf(GameplayState.EndOfEra)
                .OnEntry((t) =>
                {
                    presenter.EndOfEraRetireConnectionsEntering();
                })
                .OnExit((t) =>
                {
                    presenter.EndOfEraRetireConnectionsExiting();
                })
                .Permit(GameplayTrigger.EndOfEraRetireConnectionsCompleted, GameplayState.EndOfEraScoreForBuildings);

            gameplayStateMachine.Configure(GameplayState.EndOfEraScoreForBuildings)
                .SubstateOf(GameplayState.EndOfEra)
                .OnEntry((t) =>
                {
                    presenter.EndOfEraScoreForBuildingsEntering();
                })
                .Permit(GameplayTrigger.EndOfEraScoreForBuildingsCompleted, GameplayState.EndOfEraRefillMarkets);

            gameplayStateMachine.Configure(GameplayState.EndOfEraRefillMarkets)
                .SubstateOf(GameplayState.EndOfEra)
                .OnEntry((t) =>
                {
                    presenter.EndOfEraRefillMarketsEntering();
                })
                .Permit(GameplayTrigger.EndOfEraRefillMarketsCompleted, GameplayState.EndOfEraSecondSummary);

            // EndOfEraCompleted leaves the whole EndOfEra superstate for the new-turn popup only
            // while IsRailEra holds.
            gameplayStateMachine.Configure(GameplayState.EndOfEraSecondSummary)
                .SubstateOf(GameplayState.EndOfEra)
                .OnEntry((t) =>
                {
                    presenter.EndOfEraSecondSummaryEntering();
                })
                .PermitIf(GameplayTrigger.EndOfEraCompleted, GameplayState.NewTurnPopupVisible, () => presenter.IsRailEra());

            // On EndOfEraCompleted, the newspaper leads to TopLevelEnd, the last state of the
            // flow.
            gameplayStateMachine.Configure(GameplayState.EndOfEraGameSummaryNewspaper)
                .SubstateOf(GameplayState.EndOfEra)
                .OnEntry((t) =>
                {
                    presenter.EndOfEraGameSummaryNewspaperEntering();
                })
                .Permit(GameplayTrigger.EndOfEraCompleted, GameplayState.TopLevelEnd);
        }
        #endregion

        #region BankruptcyStateMachine
        /// <summary>
        /// Bankruptcy handling, entered from ReadyToStartAction. Closing the popup leads to
        /// building sales, and after each sale's animations IsCurrentPlayerBankrupt decides whether
        /// another sale is needed. Cleanup then returns to ReadyToStartAction. Moves between these
        /// substates do not rerun BankruptcyEntering.
        /// </summary>
        public static void AddBankruptcyStateMachine(StateMachine<GameplayState, GameplayTrigger> gameplayStateMachine, GameplayPresenter presenter)
        {
            gameplayStateMachine.Configure(GameplayState.Bankruptcy)
                .OnEntry((t) =>
                {
                    presenter.BankruptcyEntering();
                })
                .Permit(GameplayTrigger.BankruptcyPopupClosed, GameplayState.BankruptcySellBuilding);

            gameplayStateMachine.Configure(GameplayState.BankruptcySellBuilding)
                .SubstateOf(GameplayState.Bankruptcy)
                .OnEntry((t) =>
                {
                    presenter.BankruptcySellBuildingEntering();
                })
                .OnExit((t) =>
                {
                    presenter.BankruptcySellBuildingExiting();
                })
                .Permit(GameplayTrigger.BankruptcyBuildingSold, GameplayState.BankruptcyAnimations);

            gameplayStateMachine.Configure(GameplayState.BankruptcyAnimations)
                .SubstateOf(GameplayState.Bankruptcy)
                .OnEntry((t) =>
                {
                    // Example: a player who needs two sales goes SellBuilding, Animations,
                    // SellBuilding, Animations, then Cleanup once the presenter no longer reports
                    // bankruptcy.
                    presenter.BankruptcyAnimationsEntering();
                })
                .PermitIf(GameplayTrigger.BankruptcyAnimationsCompleted, GameplayState.BankruptcyCleanup, () => !presenter.IsCurrentPlayerBankrupt())
                .PermitIf(GameplayTrigger.BankruptcyAnimationsCompleted, GameplayState.BankruptcySellBuilding, () => presenter.IsCurrentPlayerBankrupt());

            gameplayStateMachine.Configure(GameplayState.BankruptcyCleanup)
                .SubstateOf(GameplayState.Bankruptcy)
                .OnEntry((t) =>
                {
                    presenter.BankruptcyCleanupEntering();
                })
                .Permit(GameplayTrigger.BankruptcyCleanupCompleted, GameplayState.ReadyToStartAction);
        }
        #endregion

        #region StateMachine LOG
        /// <summary>
        /// Writes each transition's source and destination through Log.Debug, prefixed with the
        /// machine's name so these lines can be filtered.
        /// </summary>
        private static void GameplayStateMachineTransitionHandler(StateMachine<GameplayState, GameplayTrigger>.Transition transition)
        {
            Log.Debug($"[GameplayStateMachine] Transitioned from '{transition.Source}' to '{transition.Destination}'...");
        }
        #endregion
    }
}

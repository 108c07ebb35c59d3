/*
 * Runs the gameplay screen by linking an IGameplayView, a Stateless state machine built by
 * GameplayStateMachine, and the game logic and game state singletons. View events, such as an
 * animation or popup finishing or the player tapping something, become triggers fired on the
 * machine. The machine then calls back the public Entering and Exiting methods, which read the
 * GameStateEventCatcher's record of the last executed action and start the next animation or
 * prompt. A local player's move is built up in an ActionChecklist whose steps are filled by taps,
 * then turned into an Action and executed. AI moves and moves already logged on the server are
 * executed first and then walked through the same checklist states with IsTurnReplay set. In
 * network games, executed actions are sent through a PlayerTurnTransactionScript, and the backend
 * is polled every 20 seconds while another player is moving.
 */
using System.Collections.Generic;
using System.Linq;
using BrassInternals;
using Frankfort.Threading;
using Stateless;
using UnityEngine;
using Action = BrassInternals.Action;
using System.Net;
using System;
using System.Threading;

namespace BrassUnity
{
    public class GameplayPresenter
    {
        #region Private Variables

        /// <summary>
        /// The action being assembled, or null when none is in progress. IsActionInProgress and
        /// every step check test this field. Each Start method replaces it with a new checklist and
        /// hooks its step events. It is cleared on action end, on cancel and by ExecuteEndAction.
        /// </summary>
        public ActionChecklist ActionChecklist;
        /// <summary>
        /// Built with this presenter, so the machine's state entries and exits call back into the
        /// public Entering and Exiting methods below.
        /// </summary>
        private StateMachine<GameplayState, GameplayTrigger> gameplayStateMachine;
        /// <summary>
        /// Watches every transition. While a tutorial runs, some triggers are passed to its
        /// RedirectTrigger instead of being fired directly.
        /// </summary>
        private TutorialPresenter TutorialPresenter;
        /// <summary>
        /// Records the effects of the last executed action: the finished action, queues of flipped,
        /// retired and discarded items, resupply details and cards dealt. The Entering methods read
        /// it to choose and fill animations. It is reset at the start of each action.
        /// </summary>
        public GameStateEventCatcher GameStateEventCatcher;
        private GameStateLoggingObserver GameStateLoggingObserver;
        /// <summary>
        /// Registered in the constructor and unregistered in Destroy, alongside the two event
        /// observers.
        /// </summary>
        private AchievementController achievementController;
        /// <summary>
        /// Holds the slot chosen in the build popup while the build with two actions question is
        /// open. The question's OK and Close handlers consume it and set it back to null.
        /// </summary>
        private string industrySlotUnityID;
        /// <summary>
        /// Holds the building paired with industrySlotUnityID for the pending build with two
        /// actions question.
        /// </summary>
        private string industryUnityID;
        /// <summary>
        /// Collects serialized actions for the online game. Commit sends them, and Reset runs only
        /// after a successful commit.
        /// </summary>
        private PlayerTurnTransactionScript playerTurnTransaction;

        /// <summary>
        /// Backend singleton used to refresh the online game, fetch its action log and record the
        /// last seen action id.
        /// </summary>
        private readonly BrassBackend Backend = BrassBackend.Instance;

        #endregion

        /// <summary>
        /// The view must already exist, because its events are subscribed here. Destroy must be
        /// called before the presenter is dropped.
        /// </summary>
        public GameplayPresenter(IGameplayView view)
        {
            View = view;

            ActionChecklist = null;
            // Created before the tutorial presenter, so the tutorial handler can be attached to
            // its transitions on the next line.
            gameplayStateMachine = GameplayStateMachine.CreateGameplayStateMachine(this);

            TutorialPresenter = new TutorialPresenter(view);
            gameplayStateMachine.OnTransitioned(TutorialPresenter.GameplayStateMachineTransitionHandler);

            // Logs a start event for every known game type. Tutorial types also start their
            // chapter; local and network games log the player count instead. Any other value does
            // neither.
            switch (GameLogic.TypeOfGame)
            {
                case GameLogic.GameType.TUTORIAL_CHAPTER_01:
                    Analytics.LogEvent("GameStarted", "Tutorial/Introduction");
                    TutorialPresenter.StartTutorial(TutorialPresenter.TutorialChapter.TUTORIAL_01_INTRODUCTION);
                    break;
                    
                case GameLogic.GameType.TUTORIAL_CHAPTER_02:
                    Analytics.LogEvent("GameStarted", "Tutorial/Building");
                    TutorialPresenter.StartTutorial(TutorialPresenter.TutorialChapter.TUTORIAL_02_BUILDING);
                    break;
                    
                case GameLogic.GameType.TUTORIAL_CHAPTER_03:
                    Analytics.LogEvent("GameStarted", "Tutorial/AdvancedBuilding");
                    TutorialPresenter.StartTutorial(TutorialPresenter.TutorialChapter.TUTORIAL_03_ADVANCED_BUILDING_AND_DEVELOPMENT);
                    break;
                    
                case GameLogic.GameType.TUTORIAL_CHAPTER_04:
                    Analytics.LogEvent("GameStarted", "Tutorial/Cotton");
                    TutorialPresenter.StartTutorial(TutorialPresenter.TutorialChapter.TUTORIAL_04_COTTON);
                    break;

                case GameLogic.GameType.TUTORIAL_CHAPTER_05:
                    Analytics.LogEvent("GameStarted", "Tutorial/Loans");
                    TutorialPresenter.StartTutorial(TutorialPresenter.TutorialChapter.TUTORIAL_05);
                    break;
                    
                case GameLogic.GameType.TUTORIAL_CHAPTER_06:
                    Analytics.LogEvent("GameStarted", "Tutorial/Markets");
                    TutorialPresenter.StartTutorial(TutorialPresenter.TutorialChapter.TUTORIAL_06);
                    break;
                    
                case GameLogic.GameType.TUTORIAL_CHAPTER_07:
                    Analytics.LogEvent("GameStarted", "Tutorial/EndOfEra");
                    TutorialPresenter.StartTutorial(TutorialPresenter.TutorialChapter.TUTORIAL_07);
                    break;
                    
                case GameLogic.GameType.LOCAL_GAME:
                    // Prefixing string.Empty turns the player count into a string label. For
                    // example, 4 players gives "4".
                    Analytics.LogEvent("GameStarted", "LocalGame", string.Empty + GameState.Instance.Players.Length, 0);
                    break;

                case GameLogic.GameType.NETWORK_GAME:
                    Analytics.LogEvent("GameStarted", "NetworkGame", string.Empty + GameState.Instance.Players.Length, 0);
                    break;
            }

            // The three observers are created and registered before the game state and view
            // delegates are hooked, so they see every event this presenter reacts to.
            GameStateEventCatcher = new GameStateEventCatcher();
            GameStateLoggingObserver = new GameStateLoggingObserver();
            achievementController = new AchievementController();
            GameStateEventCatcher.Register();
            GameStateLoggingObserver.Register();
            achievementController.Register();

            // Subscribes to the static GameStateEvents. DisableGameStateEventDelegates in Destroy
            // is the only unsubscription, so without Destroy the handlers keep saving the game.
            EnableGameStateEventDelegates();
            EnableGameplayViewEventDelegates();

            // No polling thread exists until the wait for network player state is entered.
            PollingNetworkGameActionsThread = null;

            playerTurnTransaction = new PlayerTurnTransactionScript();
        }

        #region Private Properties

        private IGameplayView View { get; set; }
        /// <summary>
        /// Thread returned by Loom for polling. It stays null until polling first starts, and
        /// StopPollingNetworkGameActions checks it for null.
        /// </summary>
        private Thread PollingNetworkGameActionsThread { get; set; }

        #endregion

        #region Public Properties

        /// <summary>
        /// True while the presenter is replaying an action decided elsewhere (by an AI or taken
        /// from the server's action log) rather than built from local taps. It is recomputed when
        /// the new turn popup opens and when each action starts. Most handlers branch on it to skip
        /// user input and to avoid executing or sending an action twice.
        /// </summary>
        public bool IsTurnReplay { get; set; }

        #endregion

        #region Event Delegates

        /// <summary>
        /// The first view event after loading. It either resumes the normal flow or, for a network
        /// game whose local state lags the server, finishes the turn on the server side first.
        /// </summary>
        private void GameLoadedHandler()
        {
            Analytics.LogScreen("Gameplay");
            View.UpdateGame();

            // Matches only a network game with no recorded actions in which the locally computed
            // current player's color differs, ignoring case, from the server's current player's
            // color.
            if (IsNetworkGame()
                && GameState.Instance.Actions == 0
                && !GameLogic.CurrentPlayer().Color.Equals(GameLogic.OnlineGame.CurrentPlayer.Color, StringComparison.InvariantCultureIgnoreCase))
            {
                // When the local current player is first in turn order, a whole round is advanced
                // on the server; otherwise only this player's move is ended.
                if (GameLogic.CurrentPlayer().Equals(GameState.Instance.Players[0]))
                {
                    SendNextRound();
                }
                else
                {
                    SendEndMove();
                }
                // Goes straight to the commit state, so the queued next round or end move is sent
                // before anything else happens.
                gameplayStateMachine.Fire(GameplayTrigger.CommitNetworkGameTopLevel);
            }
            else
            {
                gameplayStateMachine.Fire(GameplayTrigger.GameLoaded);
            }
        }

        /// <summary>
        /// Runs once the checklist panel has appeared and fires the setup trigger for the
        /// checklist's type. If ActionChecklist is null or of another type, nothing is fired.
        /// </summary>
        private void ActionChecklistShowAnimationCompleteHandler()
        {
            if (IsPassActionInProgress())
            {
                gameplayStateMachine.Fire(GameplayTrigger.StartPassChecklist);
            }
            else if (IsLoanActionInProgress())
            {
                gameplayStateMachine.Fire(GameplayTrigger.StartLoanChecklist);
            }
            else if (IsDevelopActionInProgress())
            {
                gameplayStateMachine.Fire(GameplayTrigger.StartDevelopChecklist);
            }
            else if (IsBuildActionInProgress())
            {
                gameplayStateMachine.Fire(GameplayTrigger.StartBuildChecklist);
            }
            else if (IsDoubleActionBuildActionInProgress())
            {
                gameplayStateMachine.Fire(GameplayTrigger.StartDoubleActionBuildChecklist);
            }
            else if (IsConnectActionInProgress())
            {
                gameplayStateMachine.Fire(GameplayTrigger.StartConnectChecklist);
            }
            else if (IsSellCottonActionInProgress())
            {
                gameplayStateMachine.Fire(GameplayTrigger.StartSellCottonChecklist);
            }
        }

        /// <summary>
        /// During a tutorial, while more building flips are still queued, the trigger is routed
        /// through the tutorial so it can show its steps between flips.
        /// </summary>
        private void ConfirmActionStepAnimationCompleteHandler()
        {
            if (TutorialPresenter.IsTutorialInProgress && IsAnotherBuildingToFlip())
            {
                TutorialPresenter.RedirectTrigger(GameplayTrigger.ActionAnimationCompleted, gameplayStateMachine);
            }
            else
            {
                gameplayStateMachine.Fire(GameplayTrigger.ActionAnimationCompleted);
            }
        }

        /// <summary>
        /// In replay there is no player to tap a card. Each call therefore dequeues the next
        /// recorded discarded card and applies it through CardClicked, exactly as a tap would.
        /// </summary>
        private void CardsShowAnimationCompleteHandler()
        {
            if (IsCardDiscardStepActive() || IsTwoCardsDiscardStepActive())
            {
                if (IsTurnReplay)
                {
                    // Consumes one card per call. A two-card discard needs two calls, and the
                    // second one comes from CardsVisibleEntering.
                    Card card = GameStateEventCatcher.DiscardedCards.Dequeue();
                    string cardName = card.UnityID;
                    CardClicked(cardName);
                }
            }

            // When cards were shown to add newly dealt ones, the add animation starts only after
            // the show animation has finished.
            if (gameplayStateMachine.IsInState(GameplayState.AddNewCards))
            {
                List<Card> newCards = GetNewCards();
                View.ShowAddNewCardsAnimation(newCards);
            }
        }

        /// <summary>
        /// The hide animation finishes either the new cards phase or a discard step. The discard
        /// triggers fire only once IsDiscardFinished confirms a card id has been stored.
        /// </summary>
        private void CardsHideAnimationCompleteHandler()
        {
            if (gameplayStateMachine.IsInState(GameplayState.AddNewCards))
            {
                gameplayStateMachine.Fire(GameplayTrigger.AddNewCardsAnimationCompleted);
            }
            else if (IsDiscardFinished())
            {
                if (IsCardDiscardStepActive())
                {
                    gameplayStateMachine.Fire(GameplayTrigger.DiscardCardAnimationCompleted);
                }
                else if (IsTwoCardsDiscardStepActive())
                {
                    gameplayStateMachine.Fire(GameplayTrigger.DiscardCard2AnimationCompleted);
                }
            }
        }

        /// <summary>
        /// A single discard hides the cards at once. A two-card discard hides them only after the
        /// second card; after the first card it fires DiscardCard1AnimationCompleted so the machine
        /// waits for the second choice.
        /// </summary>
        private void CardDiscardAnimationCompleteHandler()
        {
            if (IsCardDiscardStepActive())
            {
                // The true argument makes the hide end in CardsHideAnimationCompleteHandler, which
                // then fires the matching discard completed trigger.
                View.HideCards(true);
            }
            else if (IsTwoCardsDiscardStepActive())
            {
                if (IsSecondCardAlreadyDiscarded())
                {
                    View.HideCards(true);
                }
                else
                {
                    gameplayStateMachine.Fire(GameplayTrigger.DiscardCard1AnimationCompleted);
                }
            }
        }

        private void CardsAddAnimationCompleteHandler()
        {
            // Hides the cards after the new cards animation. The hide completion then fires
            // AddNewCardsAnimationCompleted while still in the AddNewCards state.
            View.HideCards(false);
        }

        private void MarketsHideCompleteHandler()
        {
            // Coal and iron steps keep their map popovers visible after the markets panel closes,
            // because the player still has to pick a source on the map.
            if (!IsDeliverCoalStepActive() && !IsTakeIronStepActive())
            {
                View.HideAvailableCoalPopovers();
                View.HideAvailableIronPopovers();
                View.HideAvailableCottonPopovers();
            }
        }

        private void ResupplyAnimationCompleteHandler()
        {
            gameplayStateMachine.Fire(GameplayTrigger.ResupplyAnimationCompleted);
        }

        private void IndustryFlippedAnimationCompleteHandler()
        {
            gameplayStateMachine.Fire(GameplayTrigger.FlipIndustryAnimationCompleted);
        }

        /// <summary>
        /// A canceled popup leaves the current step waiting for another selection. A confirmed one
        /// fires the trigger for whichever selection step is active.
        /// </summary>
        private void SelectionPopupCloseCompleteHandler(bool wasCanceled)
        {
            if (!wasCanceled)
            {
                if (IsSelectBuildLocationStepActive())
                {
                    gameplayStateMachine.Fire(GameplayTrigger.BuildLocationSelected);
                }
                else if (IsSelectConnectLocationStepActive())
                {
                    gameplayStateMachine.Fire(GameplayTrigger.ConnectLocationSelected);
                }
                else if (IsSelectSellCottonSourceStepActive())
                {
                    gameplayStateMachine.Fire(GameplayTrigger.SellCottonSourceSelected);
                }
                else if (IsSelectSellCottonDestinationStepActive())
                {
                    // A sale to the distant market first shows the lottery popup. The destination
                    // trigger fires only from that popup's callback.
                    if (IsSellCottonDestinationLocationToDistantMarket())
                    {
                        View.ShowSellCottonToDistantMarketLoteryPopup(() =>
                        {
                            gameplayStateMachine.Fire(GameplayTrigger.SellCottonDestinationSelected);
                        });
                    }
                    else
                    {
                        gameplayStateMachine.Fire(GameplayTrigger.SellCottonDestinationSelected);
                    }
                }
            }
        }

        /// <summary>
        /// Reacts only when the sell cotton destination step is active and the distant market was
        /// chosen. In every other case closing the info popup does nothing here.
        /// </summary>
        private void InfoPopupCloseCompleteHandler()
        {
            if (!(IsSelectSellCottonDestinationStepActive() && IsSellCottonDestinationLocationToDistantMarket()))
            {
                return;
            }
            gameplayStateMachine.Fire(GameplayTrigger.SellCottonSourceSelected);
        }

        private void IndustryDetailsCloseCompleteHandler()
        {
        }

        private void DeliverCoalAnimationCompleteHandler()
        {
            gameplayStateMachine.Fire(GameplayTrigger.DeliverCoalStepCompleted);
        }

        private void TakeIronAnimationCompleteHandler()
        {
            gameplayStateMachine.Fire(GameplayTrigger.TakeIronStepCompleted);
        }

        /// <summary>
        /// In replay nobody closes the lottery popup, so it is hidden by code before the delivery
        /// animation starts.
        /// </summary>
        private void SellCottonLoteryAnimationCompleteHandler()
        {
            if (IsTurnReplay)
            {
                View.HideSellCottonToDistantMarketLotteryPopup();
            }
            ShowDeliverCottonAnimation();
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Undoes every registration made in the constructor and stops any polling thread. Without
        /// it, static game state events and observers keep calling into a presenter whose screen is
        /// gone.
        /// </summary>
        public void Destroy()
        {
            GameStateEventCatcher.Unregister();
            GameStateLoggingObserver.Unregister();
            achievementController.Unregister();
            DisableGameStateEventDelegates();
            DisableGameplayViewEventDelegates();
            StopPollingNetworkGameActions();
        }

        /// <summary>
        /// PlayerPrefs.GetInt returns 0 for a missing key, so the summary is shown in every
        /// non-tutorial game until DisableGameRulesSummary stores 1.
        /// </summary>
        public bool IsGameRulesSummaryDisplayNeeded()
        {
            if (!IsTutorial() && PlayerPrefs.GetInt("EndOfEraReached") == 0)
            {
                return true;
            }
            return false;
        }

        public void DisableGameRulesSummary()
        {
            PlayerPrefs.SetInt("EndOfEraReached", 1);
            PlayerPrefs.Save();
        }

        /// <summary>
        /// The turn continues until the event catcher records that the player's turn has ended.
        /// </summary>
        public bool IsAnotherActionAvailable()
        {
            return !GameStateEventCatcher.DidPlayerTurnEnded;
        }

        public bool IsEndOfEra()
        {
            return GameState.Instance.IsEndOfPeriod;
        }

        public bool IsChannelEra()
        {
            return GameState.Instance.Period == Periods.Channel;
        }

        public bool IsRailEra()
        {
            return GameState.Instance.Period == Periods.Rail;
        }

        public bool IsEndOfGame()
        {
            return GameState.Instance.Period == Periods.Endgame;
        }

        public bool IsNetworkGame()
        {
            return GameLogic.TypeOfGame.Equals(GameLogic.GameType.NETWORK_GAME);
        }

        public bool DidResupplyCoal()
        {
            return GameStateEventCatcher.DidResupplyCoal;
        }

        public bool DidResupplyIron()
        {
            return GameStateEventCatcher.DidResupplyIron;
        }

        public bool IsAnotherBuildingToFlip()
        {
            return GameStateEventCatcher.IsAnotherBuildingFlipQueued();
        }

        /// <summary>
        /// Tells whether a follow-up to the current action can be offered: a connect in the rail
        /// era with no blocking reasons and railroad building under way, a develop with no blocking
        /// reasons and development under way, or a cotton sale with operations left. A cotton sale
        /// whose last attempt failed gives false, but only when the checklist is not a connect or
        /// develop checklist. The result is negated and passed to HideActionChecklist.
        /// </summary>
        public bool CanOfferComplexAction()
        {
            // Stays false for every other checklist type, including a null ActionChecklist.
            bool result = false;

            if (IsConnectActionInProgress())
            {
                if (GameState.Instance.Period.Equals(Periods.Rail))
                {
                    List<GameLogic.BuildNotPossibleReasons> notPossibleReasons = GameLogic.GetLinkNotPossibleReasons();
                    if (notPossibleReasons.Count == 0)
                    {
                        if (GameLogic.IsRaliroadBuildingInProgress())
                        {
                            result = true;
                        }
                    }
                }
            }
            else if (IsDevelopActionInProgress())
            {
                List<GameLogic.DevelopNotPossibleReasons> notPossibleReasons = GameLogic.GetDevelopNotPossibleReasons();
                if (notPossibleReasons.Count == 0)
                {
                    if (GameLogic.IsDevelopmentInProgress())
                    {
                        result = true;
                    }
                }
            }
            else if (GameStateEventCatcher.FinishedAction is SellCottonAction && !((SellCottonAction)GameStateEventCatcher.FinishedAction).WasSaleSuccessful())
            {
                result = false;
            }
            else if (IsSellCottonActionInProgress())
            {
                int sellCottonOperationsLeft = GameLogic.GetSellCottonOperationsLeft();
                if (sellCottonOperationsLeft > 0)
                {
                    result = true;
                }
            }
            return result;
        }

        /// <summary>
        /// Non-null while the game state is in the middle of a multi-part action whose follow-up
        /// has not been ended yet.
        /// </summary>
        public bool IsComplexActionInProgress()
        {
            return GameState.Instance.ComplexActionInProgress != null;
        }

        #endregion

        #region Top Level State Handlers

        public void DisplayGameRulesSummaryEntering()
        {
            View.ShowGameRulesSummary();
        }

        /// <summary>
        /// Leaving the summary also stores the flag, so it is not shown again in later games.
        /// </summary>
        public void DisplayGameRulesSummaryExiting()
        {
            DisableGameRulesSummary();
            View.HideGameRulesSummary();
        }

        /// <summary>
        /// Executes the queued replay actions with no animation until the turn ends, the era ends
        /// or no action is left, then refreshes the view once and resumes the machine.
        /// </summary>
        public void SkipTurnReplayEntering()
        {
            // A do-while, so at least one action is fetched even if the turn-ended flag is already
            // set from before.
            do
            {
                Action action = GetNextReplayAction();
                if (action == null)
                {
                    // Stops when GetNextReplayAction finds nothing: no AI move and no legal logged
                    // action.
                    break;
                }
                action.Execute();
            } while (IsAnotherActionAvailable() && !IsEndOfEra());

            View.UpdateGame();
            gameplayStateMachine.Fire(GameplayTrigger.SkipTurnReplayEnded);
        }

        /// <summary>
        /// Entry point of each turn. At the end of an era it starts the end-of-era sequence instead
        /// of showing the popup. In a tutorial, turn 0 skips the popup and moves on as if it had
        /// been closed.
        /// </summary>
        public void NewTurnPopupVisibleEntering()
        {
            if (!IsEndOfEra())
            {
                if (!IsTutorial() || GameState.Instance.GameTurn != 0)
                {
                    NewTurnPopupLayout newsPopupLayoutType = DecideWhichNewTurnPopupToShow();
                    // Replay mode is decided here so the popup can show the replay layout and skip
                    // option.
                    IsTurnReplay = ShouldReplayTurn();
                    // Wait mode is on only in a network game, outside replay, when the logged-in
                    // player is not the current player.
                    var enableWaitMode = ShouldEnableWaitForNetworkPlayerMode(IsTurnReplay);

                    if (enableWaitMode)
                    {
                        // For network game, update current player
                        Backend.GetGame(GameLogic.OnlineGame.Id, (statusCode, game) =>
                        {
                            if (statusCode.Equals(HttpStatusCode.OK))
                            {
                                GameLogic.OnlineGame.CurrentPlayer = game.CurrentPlayer;
                                GameLogic.OnlineGame.RoundsTillEraOver = game.RoundsTillEraOver;
                                GameLogic.OnlineGame.Era = game.Era;
                            }
                            else
                            {
                                View.ShowNetworkProblemPopup(
                                    Language.Get("NETWORK_PROBLEM_TITLE", "MainMenu"),
                                    new List<string>{Language.Get("NETWORK_PROBLEM_MESSAGE", "MainMenu")},
                                    () =>
                                    {
                                        View.GoBackToMenu();
                                    });
                            }
                        });
                    }

                    // Both branches show the same popup; replay first puts up the overlay that
                    // blocks normal interaction.
                    if (IsTurnReplay)
                    {
                        View.ShowTurnReplayOverlay();
                        View.ShowNewTurnPopup(newsPopupLayoutType, IsTurnReplay, enableWaitMode);
                    }
                    else
                    {
                        View.ShowNewTurnPopup(newsPopupLayoutType, IsTurnReplay, enableWaitMode);
                    }
                }
                else
                {
                    gameplayStateMachine.Fire(GameplayTrigger.NewTurnPopupHideAnimationCompleted);
                }
            }
            else
            {
                if (TutorialPresenter.IsTutorialInProgress)
                {
                    TutorialPresenter.RedirectTrigger(GameplayTrigger.EndOfEraStarted, gameplayStateMachine);
                }
                else
                {
                    gameplayStateMachine.Fire(GameplayTrigger.EndOfEraStarted);
                }
            }
        }

        /// <summary>
        /// The last-loan-turn warning is meant for a human deciding, so it is skipped during
        /// replay.
        /// </summary>
        public void NewTurnPopupVisibleExiting()
        {
            if (!IsTurnReplay)
            {
                if (GameLogic.IsThisTheLastTurnToTakeALoan())
                {
                    View.ShowLastTurnToTakeALoan();
                }
            }
        }

        /// <summary>
        /// The new cards animation is skipped during replay or when no cards were dealt. Otherwise
        /// the cards are shown, and the show completion handler starts the add animation.
        /// </summary>
        public void AddNewCardsEntering()
        {
            if (IsTurnReplay)
            {
                gameplayStateMachine.Fire(GameplayTrigger.AddNewCardsAnimationCompleted);
            }
            else if (GameStateEventCatcher.NumberOfCardsDealt == 0)
            {
                gameplayStateMachine.Fire(GameplayTrigger.AddNewCardsAnimationCompleted);
            }
            else
            {
                View.ShowCards(false, false);
            }
        }

        public void AddNewCardsExiting()
        {
            View.StopReplayAnimationsSkip();
        }

        /// <summary>
        /// Replayed actions came from the server's log, so only locally played turns are committed.
        /// Replay fires CommitCompleted at once.
        /// </summary>
        public void CommitNetworkGameEntering()
        {
            // The sending popup stays up until CommitSending succeeds or the player leaves after a
            // failure.
            if (!IsTurnReplay) {
                View.ShowSendingActionsPopup();
                CommitSending();
            } else {
                Log.Debug("Skip commit as we are in turn replay");
                
                gameplayStateMachine.Fire(GameplayTrigger.CommitCompleted);
            }
        }

        public void CommitNetworkGameExiting()
        {
            if (!IsTurnReplay) {
                View.HideSendingActionsPopup();
            }
        }

        /// <summary>
        /// Prepares each new action. It refreshes the view, clears the catcher so it records only
        /// this action, and decides on replay, waiting for another network player, bankruptcy, or
        /// resuming a multi-part action left open from an earlier session.
        /// </summary>
        public void ReadyToStartActionEntering()
        {
            View.UpdateGame();
            // Must run before any replay action executes. Otherwise FinishedAction and the queues
            // would still describe the previous action.
            GameStateEventCatcher.ResetEvents();
            IsTurnReplay = ShouldReplayTurn();
            View.EnableActionTouch(TutorialPresenter.IsTutorialInProgress);
            if (IsTurnReplay)
            {
                // In replay the next action executes now, and the checklist for its kind is
                // started from the catcher's record.
                DispatchNextReplayAction(false);
            }
            // Always false during replay, because IsTurnReplay is passed in.
            if (ShouldEnableWaitForNetworkPlayerMode(IsTurnReplay))
            {
                gameplayStateMachine.Fire(GameplayTrigger.WaitForNetworkPlayerAction);
            } 
            else if (!IsTurnReplay && IsCurrentPlayerBankrupt())
            {
                View.DisableActionTouch();
                gameplayStateMachine.Fire(GameplayTrigger.BankruptcyStarted);
            }
            // A network player resuming with a multi-part action still open gets a checklist set
            // up for the second part, rebuilt from the last executed action, and the machine jumps
            // straight to the follow-up offer.
            if (!IsTurnReplay && IsNetworkGame() && IsComplexActionInProgress() && !IsCurrentPlayerBankrupt())
            {
                // Fast forward to offer complex action
                Action lastAction = GameState.Instance.ActionsExecuted[GameState.Instance.ActionsExecuted.Count - 1];
                if (lastAction is DevelopAction)
                {
                    ActionChecklist = new DevelopActionChecklist();
                    ActionChecklist.SetupFor2ndAction();
                    RegisterActionChecklistDelegates();
                }
                else if (lastAction is BuildLinkAction)
                {
                    ActionChecklist = new ConnectActionChecklist(false);
                    ActionChecklist.SetupFor2ndAction();
                    RegisterActionChecklistDelegates();
                }
                else if (lastAction is SellCottonAction)
                {
                    ActionChecklist = new SellCottonActionChecklist(false);
                    ActionChecklist.SetupFor2ndAction();
                    RegisterActionChecklistDelegates();
                }
                // Fires even when the last action is none of the three kinds. In that case
                // ActionChecklist keeps whatever value it already had.
                gameplayStateMachine.Fire(GameplayTrigger.PostActionAnimationsEnded);
            }
        }

        /// <summary>
        /// If no replay action is available, nothing happens and the machine stays where it is.
        /// </summary>
        private void DispatchNextReplayAction(bool isComplexAction)
        {
            Action replayAction = GetNextReplayAction();
            if (replayAction != null)
            {
                replayAction.Execute();
                // Runs after Execute, so the catcher's FinishedAction already holds the action
                // that decides which checklist to start.
                StartTurnReplay(isComplexAction);
            }
        }

        /// <summary>
        /// Finds the next action to replay. An AI player computes one; a network game walks the
        /// server log from CurrentActionIndex and returns the first entry that is legal now. In a
        /// network game a legal logged action replaces the AI's choice.
        /// </summary>
        private Action GetNextReplayAction()
        {
            Action action = null;
            if (GameLogic.CurrentPlayer().ControllingAI != null)
            {
                // AI player, needs to calculate what to play
                action = GameLogic.CurrentPlayer().ControllingAI.PerformAction();
            }

            if (GameLogic.TypeOfGame == GameLogic.GameType.NETWORK_GAME)
            {
                while (GameLogic.OnlineGame.CurrentActionIndex < GameLogic.OnlineGame.Actions.Count)
                {
                    // Post-increment, so the index moves past each entry, including illegal ones.
                    // For example, with index 3 and five entries, where entry 3 is illegal and
                    // entry 4 is legal, entry 4 is returned and the index ends at 5.
                    KeyValuePair<int, string> nextAction = GameLogic.OnlineGame.Actions[GameLogic.OnlineGame.CurrentActionIndex++];
                    // A fresh queue per entry is used only to turn the stored string back into an
                    // Action.
                    ActionQueue actionQueue = new ActionQueue();
                    actionQueue.Enqueue(nextAction.Value);
                    Action decodedAction = actionQueue.Dequeue();
                    // Marks the entry as seen both locally and on the server, even when it is
                    // skipped as illegal. GetActions compares against this id to detect new moves.
                    GameLogic.OnlineGame.LoggedPlayer.LastSeenActionId = nextAction.Key;
                    Backend.SetLastSeenActionId(
                        GameLogic.OnlineGame.Id,
                        Backend.GetSavedPlayerId(),
                        nextAction.Key,
                        (statusCode2) => {
                            if (!statusCode2.Equals(HttpStatusCode.OK))
                            {
                                View.ShowNetworkProblemPopup(
                                    Language.Get("NETWORK_PROBLEM_TITLE", "MainMenu"),
                                    new List<string>{Language.Get("NETWORK_PROBLEM_MESSAGE", "MainMenu")},
                                    () =>
                                    {
                                        View.GoBackToMenu();
                                    });
                            }
                        });
                    
                    if (decodedAction.IsLegal())
                    {
                        action = decodedAction;
                        break;
                    }
                }
            }
            return action;
        }

        /// <summary>
        /// Polling starts with wait mode, and WaitForNetworkPlayerActionExiting stops it, so
        /// polling only runs while this state is active.
        /// </summary>
        public void WaitForNetworkPlayerActionEntering()
        {
            StartPollingNetworkGameActions();
            View.EnableWaitForNetworkPlayerMode();
        }

        public void WaitForNetworkPlayerActionExiting()
        {
            StopPollingNetworkGameActions();
            View.DisableWaitForNetworkPlayerMode();
        }

        public void ActionStartExiting()
        {
            // Leaving the action start state blocks map and menu taps until the next
            // ReadyToStartActionEntering enables them again.
            View.DisableActionTouch();
        }

        #endregion

        #region Action Start Handlers

        /// <summary>
        /// Each Start method follows the same pattern: a new checklist of the action's kind, hooked
        /// step events, then ActionStarted. Hooking before firing ensures step changes made while
        /// the machine advances reach the view.
        /// </summary>
        private void StartPassAction()
        {
            ActionChecklist = new PassActionChecklist();
            RegisterActionChecklistDelegates();
            gameplayStateMachine.Fire(GameplayTrigger.ActionStarted);
        }

        private void StartLoanAction()
        {
            ActionChecklist = new LoanActionChecklist();
            RegisterActionChecklistDelegates();
            gameplayStateMachine.Fire(GameplayTrigger.ActionStarted);
        }

        private void StartDevelopAction()
        {
            ActionChecklist = new DevelopActionChecklist();
            RegisterActionChecklistDelegates();
            gameplayStateMachine.Fire(GameplayTrigger.ActionStarted);
        }

        /// <summary>
        /// The flag is true when the sale began by tapping a mill on the map instead of the action
        /// menu.
        /// </summary>
        private void StartSellCottonAction(bool isActionStartedFromBoard)
        {
            ActionChecklist = new SellCottonActionChecklist(isActionStartedFromBoard);
            RegisterActionChecklistDelegates();
            gameplayStateMachine.Fire(GameplayTrigger.ActionStarted);
        }

        private void StartConnectAction(bool isActionStartedFromBoard)
        {
            ActionChecklist = new ConnectActionChecklist(isActionStartedFromBoard);
            RegisterActionChecklistDelegates();
            gameplayStateMachine.Fire(GameplayTrigger.ActionStarted);
        }

        private void StartBuildAction()
        {
            ActionChecklist = new BuildActionChecklist();
            RegisterActionChecklistDelegates();
            gameplayStateMachine.Fire(GameplayTrigger.ActionStarted);
        }

        private void StartDoubleActionBuildAction()
        {
            ActionChecklist = new DoubleActionBuildActionChecklist();
            RegisterActionChecklistDelegates();
            gameplayStateMachine.Fire(GameplayTrigger.ActionStarted);
        }

        /// <summary>
        /// Turns a build in progress into a double-action build while keeping the chosen location.
        /// Init runs before SetBuildLocation so the new checklist is ready when its coal and iron
        /// steps are marked. The trigger then moves on past the location step that is already
        /// filled.
        /// </summary>
        private void SwitchToDoubleActionBuildAction(string industrySlotUnityID, string industryUnityID)
        {
            ActionChecklist = new DoubleActionBuildActionChecklist();
            StartChecklistProcessing();
            // Works because ActionChecklist is already the double-action checklist, which
            // SetBuildLocation requires.
            SetBuildLocation(industrySlotUnityID, industryUnityID);
            RegisterActionChecklistDelegates();
            View.UpdateActionChecklist(ActionChecklist.Steps);
            gameplayStateMachine.Fire(GameplayTrigger.ChecklistStepCompleted);
        }

        private bool IsActionInProgress()
        {
            return ActionChecklist != null;
        }

        #endregion

        #region Not-Top-Level State Handlers

        /// <summary>
        /// Replay shows the checklist for the recorded finished action. A local turn shows the
        /// action's name with its empty steps.
        /// </summary>
        public void ChecklistEntering()
        {
            if (IsTurnReplay)
            {
                View.ShowActionChecklistForTurnReplay(GameStateEventCatcher.FinishedAction, ActionChecklist.Steps);
            }
            else
            {
                View.ShowActionChecklistForHuman(ActionChecklist.ActionName, ActionChecklist.Steps);
            }
        }

        public void ChecklistExiting()
        {
        }

        /// <summary>
        /// Cancelling the second part of a multi-part action ends it by executing its end action
        /// and then continues as if confirmed, because the first part already counts. Any other
        /// cancel only drops the checklist. During replay no local state is changed.
        /// </summary>
        public void ActionCancelEntering()
        {
            bool afterComplexActionCancel = false;
            if (!IsTurnReplay)
            {
                if (GameState.Instance.ComplexActionInProgress != null)
                {
                    ExecuteEndAction();
                    afterComplexActionCancel = true;
                }
                else if (ActionChecklist != null)
                {
                    ActionChecklist = null;
                }
            }

            // The argument is false when a follow-up can still be offered.
            View.HideActionChecklist(!CanOfferComplexAction());
            View.HideAll();
            View.DisableHighlightForAllBuildLocations();
            View.DisableHighlightForAllConnectLocations();
            View.DisableOutlineForAllIndustrySlots();

            if (afterComplexActionCancel)
            {
                gameplayStateMachine.Fire(GameplayTrigger.ActionConfirmCompleted);
            }
            else
            {
                gameplayStateMachine.Fire(GameplayTrigger.ActionCancelCompleted);
            }
        }

        /// <summary>
        /// Only a locally built action is executed here. A replayed one was already executed when
        /// it was dispatched.
        /// </summary>
        public void ActionConfirmEntering()
        {
            if (!IsTurnReplay)
            {
                ExecuteAction();
            }
            View.HideActionChecklist(!CanOfferComplexAction());
            gameplayStateMachine.Fire(GameplayTrigger.ActionConfirmCompleted);
        }

        /// <summary>
        /// Chooses the confirmation animation from the kind of action that just finished. A sale to
        /// the distant market first runs the lottery. Kinds not listed get a placeholder animation
        /// that still completes the flow.
        /// </summary>
        public void PostActionAnimationsStartEntering()
        {
            if (GameStateEventCatcher.FinishedAction is SellCottonAction)
            {
                if (GameStateEventCatcher.DidShipToDistantMarket)
                {
                    View.StartSellCottonToDistantMarketLotery(GameStateEventCatcher.CottonDemandChangeAmount, IsTurnReplay);
                }
                else
                {
                    ShowDeliverCottonAnimation();
                }
            }
            else if (GameStateEventCatcher.FinishedAction is BuildAction)
            {
                View.ShowConfirmBuildActionAnimation(((BuildAction)GameStateEventCatcher.FinishedAction).GetTotalCost(), GameStateEventCatcher.BuildingSlot);
            }
            else if (GameStateEventCatcher.FinishedAction is DoubleActionBuildAction)
            {
                View.ShowConfirmBuildActionAnimation(((DoubleActionBuildAction)GameStateEventCatcher.FinishedAction).GetTotalCost(), GameStateEventCatcher.BuildingSlot);
            }
            else if (GameStateEventCatcher.FinishedAction is BuildLinkAction)
            {
                var buildLinkAction = (BuildLinkAction)GameStateEventCatcher.FinishedAction;
                int buildCost = ((BuildLinkAction)GameStateEventCatcher.FinishedAction).GetTotalCost();
                // The connection's points depend on both end regions and on the player who built
                // it.
                int victoryPoints = GameLogic.GetVPForConnection(buildLinkAction.GetRegion1(), buildLinkAction.GetRegion2(), buildLinkAction.GetPlayer());
                View.ShowConfirmConnectActionAnimation(buildCost, victoryPoints, buildLinkAction.GetRegion1(), buildLinkAction.GetRegion2(), buildLinkAction.GetPlayer());
            }
            else if (GameStateEventCatcher.FinishedAction is TakeLoanAction)
            {
                View.ShowConfirmLoanActionAnimation(((TakeLoanAction) GameStateEventCatcher.FinishedAction).GetLoanAmount());
            }
            else
            {
                View.ShowDummyConfirmActionAnimation();
            }
        }

        /// <summary>
        /// Reads the resupply that the catcher recorded during the action: how much moved, the cash
        /// earned, and the source and destination slots and their regions.
        /// </summary>
        public void ResupplyIronToMarketEntering()
        {
            int amount = GameStateEventCatcher.ResupplyAmount;
            int cashEarned = GameStateEventCatcher.ResupplyCashEarned;

            BuildingSlot source = GameStateEventCatcher.ResupplySource;
            Region sourceRegion = source.GetRegion();

            BuildingSlot destination = GameStateEventCatcher.ResupplyDestination;
            Region destinationRegion = destination.GetRegion();

            View.ResupplyIronToMarket(source, sourceRegion, destination, destinationRegion, amount, cashEarned);
        }

        /// <summary>
        /// The coal counterpart of ResupplyIronToMarketEntering, reading the same catcher fields.
        /// </summary>
        public void ResupplyCoalToMarketEntering()
        {
            int amount = GameStateEventCatcher.ResupplyAmount;
            int cashEarned = GameStateEventCatcher.ResupplyCashEarned;

            BuildingSlot source = GameStateEventCatcher.ResupplySource;
            Region sourceRegion = source.GetRegion();

            BuildingSlot destination = GameStateEventCatcher.ResupplyDestination;
            Region destinationRegion = destination.GetRegion();

            View.ResupplyCoalToMarket(source, sourceRegion, destination, destinationRegion, amount, cashEarned);
        }

        /// <summary>
        /// Handles one flip per entry by dequeuing from the catcher; the machine re-enters while
        /// more flips are queued. Income and VP gains are shown only when the acting player owns
        /// the flipped building.
        /// </summary>
        public void FlipIndustryEntering()
        {
            Building flippedBuilding = GameStateEventCatcher.FlippedBuildings.Dequeue();

            Player actionPlayer = GameStateEventCatcher.FinishedAction.GetPlayer();
            
            int incomeFromFlip = 0;
            int victoryPointsFromFlip = 0;
            if (actionPlayer.Equals(flippedBuilding.owner))
            {
                incomeFromFlip = flippedBuilding.income;
                victoryPointsFromFlip = flippedBuilding.VP;
            }

            var connectionsIncomeChanges = new List<KeyValuePair<Connection, int>>();
            // Every connection the acting player has into the flipped building's region is paired
            // with a change of 1. For example, two such connections give two entries, each with 1.
            List<Connection> connections = GameLogic.GetPlayerConnectionsToRegion(actionPlayer, flippedBuilding.GetRegion());
            foreach (Connection connection in connections)
            {
                int change = 1;
                var connectionIncomeChange = new KeyValuePair<Connection, int>(connection, change);
                connectionsIncomeChanges.Add(connectionIncomeChange);
            }

            View.FlipIndustry(flippedBuilding, connectionsIncomeChanges, incomeFromFlip, victoryPointsFromFlip);
        }

        /// <summary>
        /// Shows the player's final income position and VP, where the VP value adds the predicted
        /// VPs to the current total. For example, 12 VP with 5 predicted shows 17. The animation
        /// callback ends the post-action phase.
        /// </summary>
        public void PostActionAnimationsEndEntering()
        {
            Player player = GameStateEventCatcher.FinishedAction.GetPlayer();
            int incomePosition = player.IncomeTrackPosition;
            int victoryPoints = player.VP + GameLogic.CalculatePredictedVPs(player, true, true, false);
            View.ShowIncomeAndVPAnimation(incomePosition, victoryPoints, () => gameplayStateMachine.Fire(GameplayTrigger.PostActionAnimationsEnded));
        }

        /// <summary>
        /// After a confirmed action, offers its follow-up or explains why none is possible. Sell
        /// cotton with no operations left and bankruptcy skip ahead. A connect or develop with no
        /// blocking reasons but nothing under way shows nothing and fires nothing. In replay, the
        /// next logged action decides instead.
        /// </summary>
        public void ComplexActionOfferEntering()
        {
            View.UpdateGame();
            if (!IsTurnReplay)
            {
                if (IsConnectActionInProgress())
                {
                    List<GameLogic.BuildNotPossibleReasons> notPossibleReasons = GameLogic.GetLinkNotPossibleReasons();
                    if (notPossibleReasons.Count == 0)
                    {
                        if (GameLogic.IsRaliroadBuildingInProgress())
                        {
                            View.ShowDoYouWantToBuildAnotherConnectionPopup();
                        }
                    }
                    else
                    {
                        View.ShowCantBuildAnotherConnectionPopup(notPossibleReasons);
                    }
                }
                else if (IsDevelopActionInProgress())
                {
                    List<GameLogic.DevelopNotPossibleReasons> doDevelopReasons = GameLogic.GetDevelopNotPossibleReasons();
                    if (doDevelopReasons.Count == 0)
                    {
                        if (GameLogic.IsDevelopmentInProgress())
                        {
                            View.ShowDoYouWantToDevelopAgainPopup();
                        }
                    }
                    else
                    {
                        View.ShowCantDevelopAgainPopup(doDevelopReasons);
                    }
                }
                else if (IsSellCottonActionInProgress())
                {
                    int sellCottonOperationsLeft = GameLogic.GetSellCottonOperationsLeft();
                    if (sellCottonOperationsLeft > 0)
                    {
                        View.ShowDoYouWantToSellCottonAgainPopup(sellCottonOperationsLeft);
                    }
                    else
                    {
                        // Nothing to ask, so the offer is skipped and the action ends.
                        gameplayStateMachine.Fire(GameplayTrigger.ComplexActionSkippedOrNotPossible);
                    }
                }
                else if (IsBankruptActionInProgress())
                {
                    gameplayStateMachine.Fire(GameplayTrigger.ComplexActionSkippedOrNotPossible);
                }
            }
            else
            {
                // The next replayed action is either the recorded end of the multi-part action or
                // its next part; StartTurnReplay handles both.
                DispatchNextReplayAction(true);
            }
        }

        public void ComplexActionOfferExiting()
        {
            View.HideSelectionPopup();
            View.HideQuestionPopup();
        }

        /// <summary>
        /// Closes the action. It executes any pending end action, drops the checklist, clears the
        /// replay visuals and, for a network turn that is over and not at an era's end, queues the
        /// next round or end move. The end action must run before any sending so it is included in
        /// the commit.
        /// </summary>
        public void ActionEndEntering()
        {
            if (!IsTurnReplay)
            {
               ExecuteEndAction();
            }
            if (ActionChecklist != null)
            {
                ActionChecklist = null;
            }
            if (IsTurnReplay)
            {
                View.StopReplayAnimationsSkip();
                View.HideTurnReplayBanner();
            }
            View.HideTurnReplayOverlay();
            // Only a locally played network turn that has no further action left sends a turn
            // change.
            if (GameLogic.TypeOfGame.Equals(GameLogic.GameType.NETWORK_GAME)
                && !IsTurnReplay
                && !IsAnotherActionAvailable())
            {
                // At an era's end, the turn change is sent from EndOfEraStartExiting instead.
                if (!GameState.Instance.IsEndOfPeriod)
                {
                    if (GameLogic.CurrentPlayer().Equals(GameState.Instance.Players[0]))
                    {
                        SendNextRound();
                    }
                    else
                    {
                        SendEndMove();
                    }
                }
            }

            // A tutorial routes the end of the last action through its own steps, except at an
            // era's end.
            if (TutorialPresenter.IsTutorialInProgress && !IsAnotherActionAvailable() && !IsEndOfEra())
            {
                TutorialPresenter.RedirectTrigger(GameplayTrigger.ActionEnded, gameplayStateMachine);
            }
            else
            {
                gameplayStateMachine.Fire(GameplayTrigger.ActionEnded);
            }
        }

        public void TopLevelEndEntering()
        {
            View.EndGameAndGoBackToMenu();
        }

        /// <summary>
        /// Pass, loan, develop and sell cotton need no setup before their steps start.
        /// </summary>
        public void PassChecklistEntering()
        {
            gameplayStateMachine.Fire(GameplayTrigger.ChecklistSetupCompleted);
        }

        public void LoanChecklistEntering()
        {
            gameplayStateMachine.Fire(GameplayTrigger.ChecklistSetupCompleted);
        }

        public void DevelopChecklistEntering()
        {
            gameplayStateMachine.Fire(GameplayTrigger.ChecklistSetupCompleted);
        }

        /// <summary>
        /// In replay, the built slot is restored from the catcher, the building animation plays and
        /// the map scrolls to it. Setup completes only in the scroll callback.
        /// </summary>
        public void BuildChecklistEntering()
        {
            if (IsTurnReplay)
            {
                BuildingSlot buildingSlot = GameStateEventCatcher.BuildingSlot;
                SetBuildLocation(buildingSlot.UnityID, buildingSlot.Building.UnityID);
                View.ShowBuildActionAnimation(buildingSlot);
                View.ScrollMapToRegion(buildingSlot.GetRegion(), () => gameplayStateMachine.Fire(GameplayTrigger.ChecklistSetupCompleted));
            }
            else
            {
                gameplayStateMachine.Fire(GameplayTrigger.ChecklistSetupCompleted);
            }
        }

        /// <summary>
        /// Same replay setup as BuildChecklistEntering, for a double-action build.
        /// </summary>
        public void DoubleActionChecklistEntering()
        {
            if (IsTurnReplay)
            {
                BuildingSlot buildingSlot = GameStateEventCatcher.BuildingSlot;
                SetBuildLocation(buildingSlot.UnityID, buildingSlot.Building.UnityID);
                View.ShowBuildActionAnimation(buildingSlot);
                View.ScrollMapToRegion(buildingSlot.GetRegion(), () => gameplayStateMachine.Fire(GameplayTrigger.ChecklistSetupCompleted));
            }
            else
            {
                gameplayStateMachine.Fire(GameplayTrigger.ChecklistSetupCompleted);
            }
        }

        /// <summary>
        /// In replay, the built connection's two regions fill the location step, then the map
        /// scrolls to the connection before setup completes.
        /// </summary>
        public void ConnectChecklistEntering()
        {
            if (IsTurnReplay)
            {
                Region region1 = ((BuildLinkAction)GameStateEventCatcher.FinishedAction).GetRegion1();
                Region region2 = ((BuildLinkAction)GameStateEventCatcher.FinishedAction).GetRegion2();
                SetConnectLocation(region1.Name, region2.Name);
                View.ShowConnectActionAnimation(region1.Name, region2.Name);
                View.ScrollMapToConnection(region1, region2, () => gameplayStateMachine.Fire(GameplayTrigger.ChecklistSetupCompleted));
            }
            else
            {
                gameplayStateMachine.Fire(GameplayTrigger.ChecklistSetupCompleted);
            }
        }

        public void SellCottonChecklistEntering()
        {
            gameplayStateMachine.Fire(GameplayTrigger.ChecklistSetupCompleted);
        }

        /// <summary>
        /// Moves straight from the ready state into the first step.
        /// </summary>
        public void ChecklistReadyEntering()
        {
            gameplayStateMachine.Fire(GameplayTrigger.ChecklistStarted);
        }

        /// <summary>
        /// Initializes the checklist and then fires the trigger for the current step's type. The
        /// type checks use exact types, so a step of any other class fires nothing.
        /// </summary>
        public void ChecklistStepEntering()
        {
            StartChecklistProcessing();
            if (IsCardDiscardStepActive())
            {
                gameplayStateMachine.Fire(GameplayTrigger.StartDiscardCardStep);
            }
            else if (IsTwoCardsDiscardStepActive())
            {
                gameplayStateMachine.Fire(GameplayTrigger.StartDiscardTwoCardsStep);
            }
            else if (IsConfirmActionStepActive())
            {
                gameplayStateMachine.Fire(GameplayTrigger.StartConfirmActionStep);
            }
            else if (IsLoanStepActive())
            {
                gameplayStateMachine.Fire(GameplayTrigger.StartLoanStep);
            }
            else if (IsDevelopStepActive())
            {
                gameplayStateMachine.Fire(GameplayTrigger.StartDevelopStep);
            }
            else if (IsTakeIronStepActive())
            {
                gameplayStateMachine.Fire(GameplayTrigger.StartTakeIronStep);
            }
            else if (IsDeliverCoalStepActive())
            {
                gameplayStateMachine.Fire(GameplayTrigger.StartDeliverCoalStep);
            }
            else if (IsSelectBuildLocationStepActive())
            {
                gameplayStateMachine.Fire(GameplayTrigger.StartSelectBuildLocationStep);
            }
            else if (IsSelectConnectLocationStepActive())
            {
                gameplayStateMachine.Fire(GameplayTrigger.StartSelectConnectLocationStep);
            }

            else if (IsSelectSellCottonSourceStepActive())
            {
                gameplayStateMachine.Fire(GameplayTrigger.StartSelectSellCottonSourceStep);
            }
            else if (IsSelectSellCottonDestinationStepActive())
            {
                gameplayStateMachine.Fire(GameplayTrigger.StartSelectSellCottonDestinationStep);
            }
        }

        public void ActionStepExiting()
        {
        }

        /// <summary>
        /// A local player sees the cards, and during a build only those valid for the chosen
        /// building and slot are highlighted. Replay shows them read-only.
        /// </summary>
        public void CardsVisibleEntering()
        {
            if (!IsTurnReplay)
            {
                View.ShowCards(true, false);
                if (IsBuildActionInProgress())
                {
                    // Relies on the build location having been set by an earlier step.
                    Building building = GameLogic.GetBuilding(GetBuildLocationBuilding());
                    BuildingSlot buildingSlot = GameLogic.GetBuildingSlot(GetBuildLocationSlot());
                    List<Card> validCardsForDiscard = GameLogic.GetValidCardsForBuildAction(building, buildingSlot);
                    View.EnableHighlightForValidCardsForDiscard(validCardsForDiscard);
                }
            }
            else
            {
                View.ShowCards(true, true);
                // Calls the show completion handler directly so the second recorded card is
                // dequeued and applied, continuing the replayed two-card discard.
                if (IsTwoCardsDiscardStepActive() && IsFirstCardAlreadyDiscarded())
                {
                    CardsShowAnimationCompleteHandler();
                }
            }
        }

        /// <summary>
        /// Animates the card whose id CardClicked stored in the step.
        /// </summary>
        public void DiscardCardAnimationEntering()
        {
            string cardUnityId = ActionChecklist.GetStep<DiscardCardStep>().CardUnityID;
            View.ShowDiscardCardStepAnimation(cardUnityId, IsTurnReplay);
        }

        /// <summary>
        /// The step counts as complete only when a card id is present.
        /// </summary>
        public void DiscardCardAnimationExiting()
        {
            View.EnableHighlightForAllCards();
            if (IsDiscardFinished())
            {
                ActionChecklist.MarkDiscardCardStepAsComplete();
            }
        }

        /// <summary>
        /// The first card of a two-card discard. CardDiscardAnimationCompleteHandler then waits for
        /// the second.
        /// </summary>
        public void DiscardCard1AnimationEntering()
        {
            string cardUnityId = ActionChecklist.GetStep<DiscardTwoCardsStep>().Card1UnityID;
            View.ShowDiscardCardStepAnimation(cardUnityId, IsTurnReplay);
        }

        public void DiscardCard2AnimationEntering()
        {
            string cardUnityId = ActionChecklist.GetStep<DiscardTwoCardsStep>().Card2UnityID;
            View.ShowDiscardCardStepAnimation(cardUnityId, IsTurnReplay);
        }

        /// <summary>
        /// Marks the two-card step complete only after the second card id is present.
        /// </summary>
        public void DiscardCard2AnimationExiting()
        {
            if (IsDiscardFinished())
            {
                ActionChecklist.MarkDiscardTwoCardsStepAsComplete();
            }
        }

        /// <summary>
        /// In replay the action is confirmed at once, since nobody presses the button.
        /// </summary>
        public void EnableConfirmActionButtonEntering()
        {
            View.EnableChecklistConfirmButton();
            if (IsTurnReplay)
            {
                ConfirmAction();
            }
        }

        /// <summary>
        /// Replay uses the amount recorded in the finished loan action and closes the popup state
        /// straight away.
        /// </summary>
        public void LoanPopupVisibleEntering()
        {
            if (!IsTurnReplay)
            {
                View.ShowLoanPopup();
            }
            else
            {
                int loanAmount = ((TakeLoanAction)GameStateEventCatcher.FinishedAction).GetLoanAmount();
                SetLoanAmount(loanAmount);
                gameplayStateMachine.Fire(GameplayTrigger.HideLoanPopup);
            }
        }

        /// <summary>
        /// IsLoanAmountSet treats 0 as unset, so closing the popup without choosing leaves the loan
        /// step incomplete.
        /// </summary>
        public void LoanPopupVisibleExiting()
        {
            if (IsLoanAmountSet())
            {
                ActionChecklist.MarkLoanStepAsComplete();
            }
            if (!IsTurnReplay)
            {
                View.HideLoanPopup();
            }
        }

        /// <summary>
        /// Replay fills the develop step from the catcher's developed building, shows that
        /// building's details and then the develop animation. DevelopCompleted fires only after
        /// both.
        /// </summary>
        public void DevelopPopupVisibleEntering()
        {
            if (!IsTurnReplay)
            {
                View.ShowIndustriesSummary(true);
            }
            else
            {
                string developBuildingID = GameStateEventCatcher.DevelopedBuilding.UnityID;
                SetDevelopBuilding(developBuildingID);
                ActionChecklist.MarkDevelopStepAsComplete();
                View.ShowIndustryDetailsForReplay(developBuildingID, () =>
                {
                    View.ShowDevelopAnimation(() => gameplayStateMachine.Fire(GameplayTrigger.DevelopCompleted));
                });
            }
        }

        public void DevelopPopupVisibleExiting()
        {
            View.HideIndustriesDetailsPopup(true);
            if (!IsTurnReplay)
            {
                View.HideIndustriesSummary(true);
            }
        }
        
        /// <summary>
        /// A local player sees the active iron works outlined with popovers, or the iron market tab
        /// when none are active. Replay rebuilds the delivery from the finished action's iron
        /// source.
        /// </summary>
        public void IronSourcesVisibleEntering()        
        {
            if (!IsTurnReplay)
            {
                List<IronWorks> availableIronSources = GameLogic.GetAllActiveIronWorks();
                if (availableIronSources.Count == 0)
                {
                    View.ShowIronMarketTab(true);
                }
                else
                {
                    var sourceBuildingSlots = new List<BuildingSlot>();
                    foreach (IronWorks ironWorks in availableIronSources)
                    {
                        sourceBuildingSlots.Add(ironWorks.GetBuildingSlot());
                    }
                    View.EnableOutlineForIndustrySlots(sourceBuildingSlots);

                    View.ShowAvailableIronPopovers(availableIronSources, true);
                }
            }
            else
            {
                Action action = GameStateEventCatcher.FinishedAction;
                Building source = null;

                if (action is BuildAction)
                {
                    source = (Building)((BuildAction)action).GetIronSource();
                }
                else if (action is DoubleActionBuildAction)
                {
                    source = (Building)((DoubleActionBuildAction)action).GetIronSource();
                }
                else if (action is DevelopAction)
                {
                    source = (Building)((DevelopAction)action).GetIronSource();
                }

                // Relies on the finished action being a build, double-action build or develop
                // action; for other kinds source stays null.
                SetTakeIronSource(source.UnityID);

                BuildingSlot sourceBuildingSlot = source.GetBuildingSlot();
                Region sourceRegion = sourceBuildingSlot.GetRegion();

                BuildingSlot destinationBuildingSlot = null;
                Region destinationRegion = null;

                // Only builds have a destination slot. A develop passes a null region, which the
                // last argument marks.
                if (action is BuildAction || action is DoubleActionBuildAction)
                {
                    destinationBuildingSlot = GetIronDestination();
                    destinationRegion = destinationBuildingSlot.GetRegion();
                }

                View.ShowDeliverIronAnimation(sourceBuildingSlot, sourceRegion, destinationBuildingSlot, destinationRegion, 
                    sourceBuildingSlot.Building is Port, destinationRegion == null);
            }
        }

        public void IronSourcesVisibleExiting()
        {
            View.DisableOutlineForAllIndustrySlots();
            View.HideAvailableIronPopovers();

            if (IsTakeIronSourceSet())
            {
                ActionChecklist.MarkTakeIronStepAsComplete();
            }
        }

        /// <summary>
        /// A local player sees the nearest active coal mines for the chosen build slot's region or
        /// for both regions of the chosen connection, or the coal market tab when none are
        /// reachable. Replay rebuilds the delivery from the finished action's coal source.
        /// </summary>
        public void CoalSourcesVisibleEntering()
        {
            if (!IsTurnReplay)
            {
                // Stays null for action kinds other than build or connect when calling
                // GetClosestActiveCoalMinesOnMap.
                Region[] regionsToCheck = null;

                if (IsBuildActionInProgress() || IsDoubleActionBuildActionInProgress())
                {
                    regionsToCheck = new Region[]
                    {
                        GameLogic.GetBuildingSlot(GetBuildLocationSlot()).GetRegion()
                    };
                }
                else if (IsConnectActionInProgress())
                {
                    regionsToCheck = new Region[]
                    {
                        GameState.Instance.GetRegion(GetConnectLocationRegion1()),
                        GameState.Instance.GetRegion(GetConnectLocationRegion2())
                    };
                }

                List<CoalMine> availableCoalSources = GameLogic.GetClosestActiveCoalMinesOnMap(regionsToCheck);
                if (availableCoalSources.Count == 0)
                {
                    View.ShowCoalMarketTab(true);
                }
                else
                {
                    var sourceBuildingSlots = new List<BuildingSlot>();
                    foreach (CoalMine coalMind in availableCoalSources)
                    {
                        sourceBuildingSlots.Add(coalMind.GetBuildingSlot());
                    }
                    View.EnableOutlineForIndustrySlots(sourceBuildingSlots);

                    View.ShowAvailableCoalPopovers(availableCoalSources, true);
                }
            }
            else
            {
                Action action = GameStateEventCatcher.FinishedAction;
                Building source = null;

                if (action is BuildAction)
                {
                    source = (Building)((BuildAction)action).GetCoalSource();
                }
                else if (action is DoubleActionBuildAction)
                {
                    source = (Building)((DoubleActionBuildAction)action).GetCoalSource();
                }
                else if (action is BuildLinkAction)
                {
                    source = (Building)((BuildLinkAction)action).GetCoalSource();
                }

                SetDeliverCoalSource(source.UnityID);

                BuildingSlot sourceBuildingSlot = source.GetBuildingSlot();
                Region sourceRegion = sourceBuildingSlot.GetRegion();

                BuildingSlot destinationBuildingSlot = null;
                Region destinationRegion = null;

                if (action is BuildAction || action is DoubleActionBuildAction)
                {
                    destinationBuildingSlot = GetCoalDestination();
                    destinationRegion = destinationBuildingSlot.GetRegion();
                }
                else
                {
                    // A connection's coal goes to whichever end region is nearer the source,
                    // chosen by GetCoalDestinationForConnections.
                    destinationRegion = GetCoalDestinationForConnections();
                }

                View.ShowDeliverCoalAnimation(sourceBuildingSlot, sourceRegion, destinationBuildingSlot, destinationRegion, sourceBuildingSlot.Building is Port);
            }
        }

        /// <summary>
        /// Cleanup runs on every exit, but the step is marked complete only when a source has been
        /// stored.
        /// </summary>
        public void CoalSourcesVisibleExiting()
        {
            View.DisableOutlineForAllIndustrySlots();
            View.HideAvailableCoalPopovers();

            if (IsDeliverCoalSourceSet())
            {
                ActionChecklist.MarkDeliverCoalStepAsComplete();
            }
        }

        /// <summary>
        /// Valid slots are highlighted. If the location was already set, for example when the
        /// action began by tapping a slot, the step passes immediately. Replay passes at once
        /// because BuildChecklistEntering restored the location.
        /// </summary>
        public void ValidBuildLocaitonsVisibleEntering()
        {
            if (!IsTurnReplay)
            {
                List<BuildingSlot> validBuildingSlots = GameLogic.GetValidBuildingSlotsForBuildAction();
                View.EnableHighlightForValidBuildLocations(validBuildingSlots);
                if (IsBuildLocationSet())
                {
                    gameplayStateMachine.Fire(GameplayTrigger.BuildLocationSelected);
                }
            }
            else
            {
                gameplayStateMachine.Fire(GameplayTrigger.BuildLocationSelected);
            }
        }

        /// <summary>
        /// Clears the highlight and marks the step complete only once both slot and building are
        /// set.
        /// </summary>
        public void ValidBuildLocaitonsVisibleExiting()
        {
            View.DisableHighlightForAllBuildLocations();
            if (IsBuildLocationSet())
            {
                ActionChecklist.MarkSelectBuildLocationStepAsComplete();
            }
        }

        /// <summary>
        /// Mirrors the build location step for connections; a location set before the action
        /// started passes immediately.
        /// </summary>
        public void ValidConnectLocaitonsVisibleEntering()
        {
            if (!IsTurnReplay)
            {
                List<Connection> validConnectionSlots = GameLogic.GetValidConnectionSlots();
                View.EnableHighlightForValidConnectLocations(validConnectionSlots);
                if (IsConnectLocationSet())
                {
                    gameplayStateMachine.Fire(GameplayTrigger.ConnectLocationSelected);
                }
            }
            else
            {
                gameplayStateMachine.Fire(GameplayTrigger.ConnectLocationSelected);
            }
        }

        public void ValidConnectLocaitonsVisibleExiting()
        {
            if (IsConnectLocationSet())
            {
                ActionChecklist.MarkSelectConnectLocationStepAsComplete();
            }
        }

        /// <summary>
        /// Highlights the mills the current player may sell from and lists them as popovers. A
        /// source already chosen from the map passes at once. Replay restores the recorded mill and
        /// scrolls to it before continuing.
        /// </summary>
        public void ValidSellCottonSourcesVisibleEntering()
        {
            if (!IsTurnReplay)
            {
                List<BuildingSlot> validBuildingSlots = GameLogic.GetValidBuildingSlotsForSellCottonSource();
                View.EnableHighlightForValidSellCottonSourceLocations(validBuildingSlots);

                var validCottonMills = new List<CottonMill>();
                foreach (BuildingSlot buildingSlot in validBuildingSlots)
                {
                    // Relies on every valid source slot holding a CottonMill.
                    validCottonMills.Add((CottonMill) buildingSlot.Building);
                }
                View.ShowAvailableCottonPopovers(validCottonMills, IsSelectSellCottonSourceStepActive());

                if (IsSellCottonSourceSet())
                {
                    gameplayStateMachine.Fire(GameplayTrigger.SellCottonSourceSelected);
                }
            }
            else
            {
                CottonMill sourceCottonMill = ((SellCottonAction) GameStateEventCatcher.FinishedAction).GetSourceCottonMill();
                SetSellCottonSourceLocation(sourceCottonMill.UnityID);
                View.ScrollMapToRegion(sourceCottonMill.GetRegion(), () => gameplayStateMachine.Fire(GameplayTrigger.SellCottonSourceSelected));
            }
        }
        public void ValidSellCottonSourcesVisibleExiting()
        {
            View.DisableHighlightForValidSellCottonSourceLocations();
            if (IsSellCottonSourceSet())
            {
                ActionChecklist.MarkSelectSellCottonSourceStepAsComplete();
            }
        }

        /// <summary>
        /// All valid destination slots are highlighted, but only ports that are not yet flipped get
        /// a popover.
        /// </summary>
        public void ValidSellCottonDestinationsVisibleEntering()
        {
            if (!IsTurnReplay)
            {
                CottonMill cottonMill = (GameLogic.GetBuilding(GetSellCottonSourceLocation()) as CottonMill);
                List<BuildingSlot> validBuildingSlots = GameLogic.GetValidBuildingSlotsForSellCottonDestination(cottonMill);
                View.EnableHighlightForValidSellCottonDestinationLocations(validBuildingSlots);

                var validPorts = new List<Port>();
                foreach (BuildingSlot buildingSlot in validBuildingSlots)
                {
                    if (!buildingSlot.Building.Flipped)
                    {
                        validPorts.Add((Port)buildingSlot.Building);
                    }
                }
                View.ShowAvailablePortPopovers(validPorts, IsSelectSellCottonDestinationStepActive());
            }
            else
            {
                // Replay takes the recorded port and distant market flag, scrolls there and shows
                // the lottery popup first when the cotton went to the distant market.
                Port targetPort = ((SellCottonAction) GameStateEventCatcher.FinishedAction).GetTargetPort();
                bool isToDistantMarket = ((SellCottonAction) GameStateEventCatcher.FinishedAction).WasCottonShippedToDistantMarket();
                SetSellCottonDestinationLocation(targetPort.UnityID, isToDistantMarket);
                View.ScrollMapToRegion(targetPort.GetRegion(), () =>
                {
                    if (isToDistantMarket)
                    {
                        View.ShowSellCottonToDistantMarketLoteryPopup(() =>
                        {
                            gameplayStateMachine.Fire(GameplayTrigger.SellCottonDestinationSelected);
                        });
                    }
                    else
                    {
                        gameplayStateMachine.Fire(GameplayTrigger.SellCottonDestinationSelected);
                    }
                });
            }
        }

        public void ValidSellCottonDestinationsVisibleExiting()
        {
            View.DisableHighlightForValidSellCottonDestinationLocations();
            if (IsSellCottonDestinationSet())
            {
                ActionChecklist.MarkSelectSellCottonDestinationStepAsComplete();
            }
        }

        /// <summary>
        /// Shows the cotton moving from mill to port, with the cotton price added as income when it
        /// was shipped to the distant market. A failed distant sale instead shows a popup; closing
        /// it through InfoPopupCloseClicked fires ActionAnimationCompleted.
        /// </summary>
        public void ShowDeliverCottonAnimation()
        {
            var action = (SellCottonAction) GameStateEventCatcher.FinishedAction;
            if (action.WasSaleSuccessful())
            {
                BuildingSlot sourceBuildingSlot = action.GetSourceCottonMill().GetBuildingSlot();
                Region sourceRegion = sourceBuildingSlot.GetRegion();
                BuildingSlot destinationBuildingSlot = action.GetTargetPort().GetBuildingSlot();
                Region destinationRegion = destinationBuildingSlot.GetRegion();
                int incomeFromDistantMarket = 0;
                if (action.WasCottonShippedToDistantMarket())
                {
                    incomeFromDistantMarket = GameState.Instance.CottonPrice;
                }
                View.ShowDeliverCottonAnimation(sourceBuildingSlot, sourceRegion, destinationBuildingSlot, destinationRegion, incomeFromDistantMarket, 
                    () => gameplayStateMachine.Fire(GameplayTrigger.ActionAnimationCompleted));
            }
            else
            {
                View.ShowUnsuccessfulShipmentToDistantMarket();
            }
        }

        #endregion

        #region Player Action Handlers

        public void ActionPassClicked()
        {
            Analytics.LogEvent("Gameplay", "StartAction", "Pass");
            StartPassAction();
        }

        /// <summary>
        /// Each action button checks the game's blocking reasons first. Any reason shows the
        /// matching popup, and none starts the action.
        /// </summary>
        public void ActionLoanClicked()
        {
            List<GameLogic.LoanNotPossibleReasons> loanNotPossibleReasons = GameLogic.GetLoanNotPossibleReasons();
            if (loanNotPossibleReasons.Count > 0)
            {
                View.ShowCantUseLoanActionPopup(loanNotPossibleReasons);
            }
            else
            {
                Analytics.LogEvent("Gameplay", "StartAction", "Loan");
                StartLoanAction();
            }
        }

        public void ActionDevelopClicked()
        {
            List<GameLogic.DevelopNotPossibleReasons> doDevelopNotPossibleReasons = GameLogic.GetDevelopNotPossibleReasons();
            if (doDevelopNotPossibleReasons.Count > 0)
            {
                View.ShowCantUseDevelopActionPopup(doDevelopNotPossibleReasons);
            }
            else
            {
                Analytics.LogEvent("Gameplay", "StartAction", "Development");
                StartDevelopAction();
            }
        }

        public void ActionSellCottonClicked()
        {
            List<GameLogic.SellCottonNotPossibleReasons> sellCottonNotPossibleReasons = GameLogic.GetSellCottonNotPossibleReasons();
            if (sellCottonNotPossibleReasons.Count > 0)
            {
                View.ShowCantUseSellCottonActionPopup(sellCottonNotPossibleReasons);
            }
            else
            {
                Analytics.LogEvent("Gameplay", "StartAction", "SellCotton");
                StartSellCottonAction(false);
            }
        }

        public void ActionBuildClicked()
        {
            List<GameLogic.BuildNotPossibleReasons> buildNotPossibleReasons = GameLogic.GetBuildNotPossibleReasons();
            if (buildNotPossibleReasons.Count > 0)
            {
                View.ShowCantUseBuildActionPopup(buildNotPossibleReasons);
            }
            else
            {
                Analytics.LogEvent("Gameplay", "StartAction", "Build");
                StartBuildAction();
            }
        }

        public void ActionConnectClicked()
        {
            List<GameLogic.BuildNotPossibleReasons> linkNotPossibleReasons = GameLogic.GetLinkNotPossibleReasons();
            if (linkNotPossibleReasons.Count > 0)
            {
                View.ShowCantUseConnectActionPopup(linkNotPossibleReasons);
            }
            else
            {
                Analytics.LogEvent("Gameplay", "StartAction", "Connect");
                StartConnectAction(false);
            }
        }

        /// <summary>
        /// Used both by the checklist button and by replay, which confirms automatically.
        /// </summary>
        public void ConfirmAction()
        {
            Analytics.LogEvent("Gameplay", "ConfirmAction");
            gameplayStateMachine.Fire(GameplayTrigger.ActionConfirmed);
        }

        /// <summary>
        /// A cancel during the second part of a multi-part action is logged separately;
        /// ActionCancelEntering decides what is undone.
        /// </summary>
        public void CancelAction()
        {
            if (GameState.Instance.ComplexActionInProgress != null)
            {
                Analytics.LogEvent("Gameplay", "Cancel2nStepOfComplexAction");
            }
            else
            {
                Analytics.LogEvent("Gameplay", "CancelAction");
            }
            gameplayStateMachine.Fire(GameplayTrigger.ActionCanceled);
        }

        public void GameReportClicked()
        {
            View.ShowGameReport();
        }

        public void GameLogClicked()
        {
            View.ShowGameLog();
        }

        /// <summary>
        /// The same report is closed at two points of the end-of-era flow. Whichever trigger the
        /// current state accepts is fired, checking the summary trigger first. If neither is
        /// accepted, closing does nothing.
        /// </summary>
        public void GameReportClosed()
        {
            if (gameplayStateMachine.CanFire(GameplayTrigger.EndOfEraSummaryClosed))
            {
                if (TutorialPresenter.IsTutorialInProgress)
                {
                    TutorialPresenter.RedirectTrigger(GameplayTrigger.EndOfEraSummaryClosed, gameplayStateMachine);
                }
                else
                {
                    gameplayStateMachine.Fire(GameplayTrigger.EndOfEraSummaryClosed);
                }
            }
            else if (gameplayStateMachine.CanFire(GameplayTrigger.EndOfEraCompleted))
            {
                if (TutorialPresenter.IsTutorialInProgress)
                {
                    TutorialPresenter.RedirectTrigger(GameplayTrigger.EndOfEraCompleted, gameplayStateMachine);
                }
                else
                {
                    gameplayStateMachine.Fire(GameplayTrigger.EndOfEraCompleted);
                }
            }
        }

        public void ShowStatisticsButtonClicked(tk2dUIItem clickedButton)
        {
            View.ShowStatistics(GameStatistics.Instance.SnapshotLogs, clickedButton.transform.position);
        }

        /// <summary>
        /// During a coal delivery step the tab shows the selectable sources again. Otherwise it
        /// lists every active mine for information only, because the step-active flag passed is
        /// false.
        /// </summary>
        public void CoalTabCliked()
        {
            View.ShowCoalMarketTab(false);
            View.HideAvailableIronPopovers();
            View.HideAvailableCottonPopovers();
            if (IsDeliverCoalStepActive())
            {
                CoalSourcesVisibleEntering();
            }
            else
            {
                List<CoalMine> allCoalMines = GameLogic.GetAllActiveCoalMines();
                View.ShowAvailableCoalPopovers(allCoalMines, IsDeliverCoalStepActive());
            }
        }

        /// <summary>
        /// The iron counterpart of CoalTabCliked: selectable sources during a take iron step, and
        /// every active iron works otherwise.
        /// </summary>
        public void IronTabClicked()
        {
            View.ShowIronMarketTab(false);
            View.HideAvailableCoalPopovers();
            View.HideAvailableCottonPopovers();
            if (IsTakeIronStepActive())
            {
                IronSourcesVisibleEntering();
            }
            else
            {
                List<IronWorks> allIronWorks = GameLogic.GetAllActiveIronWorks();
                View.ShowAvailableIronPopovers(allIronWorks, IsTakeIronStepActive());
            }

        }

        /// <summary>
        /// Cotton mills become selectable only during the source selection step. Otherwise the
        /// current player's active mills are listed.
        /// </summary>
        public void CottonTabClicked()
        {
            View.ShowCottonMarketTab();
            View.HideAvailableCoalPopovers();
            View.HideAvailableIronPopovers();
            if (IsSelectSellCottonSourceStepActive())
            {
                ValidSellCottonSourcesVisibleEntering();
            }
            else
            {
                List<CottonMill> allCottonMills = GameLogic.GetActiveCottonMillsOwnByCurrentPlayer();
                View.ShowAvailableCottonPopovers(allCottonMills, IsSelectSellCottonSourceStepActive());
            }
        }

        public void CardsClicked()
        {
            View.ShowCards(false, false);
        }

        public void IndustriesClicked()
        {
            // The details offer a develop button only while the develop step is active.
            bool withDevelopButton = IsDevelopStepActive() ? true : false;
            View.ShowIndustriesSummary(withDevelopButton);
        }

        /// <summary>
        /// During a discard step the tap stores the chosen card and fires its trigger. Outside
        /// discard steps it scrolls the map to the place printed on the card.
        /// </summary>
        public void CardClicked(string cardName)
        {
            if (IsCardDiscardStepActive())
            {
                ActionChecklist.GetStep<DiscardCardStep>().CardUnityID = cardName;
                gameplayStateMachine.Fire(GameplayTrigger.DiscardCardSelected);
            }
            else if (IsTwoCardsDiscardStepActive())
            {
                if (IsFirstCardAlreadyDiscarded())
                {
                    // The second card is taken only after the first card's animation has left its
                    // state; taps during it are ignored.
                    if (!gameplayStateMachine.IsInState(GameplayState.DiscardCard1Animation))
                    {
                        ActionChecklist.GetStep<DiscardTwoCardsStep>().Card2UnityID = cardName;
                        gameplayStateMachine.Fire(GameplayTrigger.DiscardCard2Selected);
                    }
                }
                else
                {
                    ActionChecklist.GetStep<DiscardTwoCardsStep>().Card1UnityID = cardName;
                    gameplayStateMachine.Fire(GameplayTrigger.DiscardCard1Selected);
                }
            }
            else
            {
                View.ScrollMapToPlaceOnCard(cardName);
            }
        }

        /// <summary>
        /// Tutorials keep the cards open. While new cards are being added, tapping outside speeds
        /// that animation up instead of closing the cards.
        /// </summary>
        public void CardsFadeClicked()
        {
            if (!IsTutorial())
            {
                if (!gameplayStateMachine.IsInState(GameplayState.AddNewCards))
                {
                    View.HideCards(false);
                }
                else
                {
                    View.SpeedupAddNewCardsAnimation();
                }
            }
        }

        public void IndustrySummaryClicked(string industryUnityID)
        {
            bool withDevelopButton = IsDevelopStepActive() ? true : false;
            View.ShowIndustryDetailsAndHideIndustrySummary(industryUnityID, withDevelopButton);
        }

        public void IndustryDetailsCloseClicked()
        {
            View.HideIndustryDetailsAndShowIndustrySummary();
        }

        /// <summary>
        /// Ignored unless the develop step is active. The develop trigger fires from the animation
        /// callback.
        /// </summary>
        public void IndustryDetailsDevelopClicked(string industryUnityID)
        {
            if (IsDevelopStepActive())
            {
                SetDevelopBuilding(industryUnityID);
                ActionChecklist.MarkDevelopStepAsComplete();
                View.ShowDevelopAnimation(() => gameplayStateMachine.Fire(GameplayTrigger.DevelopCompleted));
            }
        }

        /// <summary>
        /// The amount is stored before the popup state exits, so the exit marks the loan step
        /// complete. The action is then confirmed in the same tap.
        /// </summary>
        public void LoanPopupLoanConfirmClicked(int loanAmount)
        {
            SetLoanAmount(loanAmount);
            gameplayStateMachine.Fire(GameplayTrigger.HideLoanPopup);
            ConfirmAction();
        }

        /// <summary>
        /// Decides what a tap on an industry slot means, with earlier checks taking precedence. A
        /// bankrupt player can only sell one of their own buildings. Active steps take their own
        /// input. With no action in progress, taps open build, upgrade, sell or details popups. For
        /// example, an idle tap on the player's own mill that can be upgraded opens the combined
        /// sell-or-upgrade popup, and one that cannot be upgraded opens the sell popup.
        /// </summary>
        public void IndustrySlotClicked(string industrySlotUnityID)
        {
            BuildingSlot buildingSlot = GameLogic.GetBuildingSlot(industrySlotUnityID);
            if (IsCurrentPlayerBankrupt() && buildingSlot.Building == null)
            {
            }
            else if (IsCurrentPlayerBankrupt() && buildingSlot.Building != null && buildingSlot.Building.owner.Color.Equals(GameLogic.CurrentPlayer().Color))
            {
                View.ShowSellBuildingPopup(industrySlotUnityID);
            }
            else if (IsSelectConnectLocationStepActive())
            {
                // Don't handle, it opens popup which causes overlapping of Build dialog and Connect dialog
            }
            else if (IsDeliverCoalStepActive())
            {
                Region[] regionsToCheck = null;

                if (IsBuildActionInProgress() || IsDoubleActionBuildActionInProgress())
                {
                    regionsToCheck = new Region[]
                    {
                        GameLogic.GetBuildingSlot(GetBuildLocationSlot()).GetRegion()
                    };
                }
                else if (IsConnectActionInProgress())
                {
                    regionsToCheck = new Region[]
                    {
                        GameState.Instance.GetRegion(GetConnectLocationRegion1()),
                        GameState.Instance.GetRegion(GetConnectLocationRegion2())
                    };
                }

                List<CoalMine> availableCoalSources = GameLogic.GetClosestActiveCoalMinesOnMap(regionsToCheck);
                // Only a mine among the closest active mines for the chosen location is accepted,
                // and the tap is then handled exactly as a tap on its popover.
                if (buildingSlot.Building is CoalMine && availableCoalSources.Contains((CoalMine)buildingSlot.Building))
                {
                    ResourcePopoverController popover = FindPopoverForBuildingSlot(buildingSlot);
                    ResourcePopoverClicked(popover, buildingSlot.Building, null, null, null);
                }
            }
            else if (IsTakeIronStepActive())
            {
                // Any active iron works is accepted as a source, unlike coal, which is limited to
                // the closest mines.
                List<IronWorks> availableIronSources= GameLogic.GetAllActiveIronWorks();
                if (buildingSlot.Building is IronWorks && availableIronSources.Contains((IronWorks)buildingSlot.Building))
                {
                    ResourcePopoverController popover = FindPopoverForBuildingSlot(buildingSlot);
                    ResourcePopoverClicked(popover, null, buildingSlot.Building, null, null);
                }
            }
            else if (IsCardDiscardStepActive() || IsConfirmActionStepActive())
            {
            }
            else if (IsSelectBuildLocationStepActive())
            {
                if (buildingSlot.Building == null)
                {
                    View.ShowBuildIndustryPopup(industrySlotUnityID);
                }
                else if (GameLogic.CanUpgradeBuilding(buildingSlot))
                {
                    View.ShowUdateIndustryPopup(industrySlotUnityID);
                }
            }
            else if (IsSelectSellCottonSourceStepActive())
            {
                List<BuildingSlot> validBuildingSlots = GameLogic.GetValidBuildingSlotsForSellCottonSource();
                if (validBuildingSlots.Contains(buildingSlot))
                {
                    View.ShowSellCottonSourcePopup(industrySlotUnityID);
                }
            }
            else if (IsSelectSellCottonDestinationStepActive())
            {
                CottonMill cottonMill = (GameLogic.GetBuilding(GetSellCottonSourceLocation()) as CottonMill);
                List<BuildingSlot> validBuildingSlots = GameLogic.GetValidBuildingSlotsForSellCottonDestination(cottonMill);
                if (validBuildingSlots.Contains(buildingSlot))
                {
                    View.ShowSellCottonDestinationPopup(GetSellCottonSourceLocation(), industrySlotUnityID);
                }
            }
            else if (IsActionInProgress())
            {
                // Due to complex actions Action In Progress is not necessarily problem
            }
            else if (buildingSlot.GetRegion() is BorderRegion && buildingSlot.Building is BorderPort)
            {
                View.ShowBorderRegionInfoPopup();
            }
            else if (buildingSlot.Building == null)
            {
                View.ShowBuildIndustryPopup(industrySlotUnityID);
            }
            else if (buildingSlot.Building is CottonMill && GameLogic.CanUpgradeBuilding(buildingSlot))
            {
                View.ShowSellCottonSourceOrUpdateIndustryPopup(industrySlotUnityID);
            }
            else if (GameLogic.CanUpgradeBuilding(buildingSlot))
            {
                View.ShowUdateIndustryPopup(industrySlotUnityID);
            }
            else if (buildingSlot.Building.owner != GameLogic.CurrentPlayer())
            {
                View.ShowIndustryDetailsPopup(industrySlotUnityID);
            }
            else if (buildingSlot.Building is CottonMill)
            {
                View.ShowSellCottonSourcePopup(industrySlotUnityID);
            }
            else
            {
                View.ShowIndustryDetailsPopup(industrySlotUnityID);
            }
        }

        /// <summary>
        /// City info is shown only while no action is being built.
        /// </summary>
        public void SmallCityClicked(GameObject smallCity)
        {
            if (IsActionInProgress())
            {
                return;
            }
            View.ShowSmallCityInfoPopup();
        }

        /// <summary>
        /// Handles the choice made in the build popup. A bankrupt player's choice sells the
        /// building instead. Otherwise the build is validated; a build blocked only by a missing
        /// card can be offered as a two-action build, and the choice is kept in the pending fields
        /// while the question is open.
        /// </summary>
        public void BuildingPopupSelectionClicked(string industrySlotUnityID, string industryUnityID)
        {
            if (!IsCurrentPlayerBankrupt())
            {
                bool needToConfirmInProgress = false;

                BuildingSlot buildingSlot = GameLogic.GetBuildingSlot(industrySlotUnityID);
                Building building = GameLogic.GetBuilding(industryUnityID);
                List<GameLogic.BuildNotPossibleReasons> buildNotPossibleReasons = GameLogic.GetBuildNotPossibleReasons(buildingSlot, building);
                if (buildNotPossibleReasons.Count == 0)
                {
                    // SetBuildLocation is ignored when no build checklist exists yet, which is why
                    // it is called again after StartBuildAction below.
                    SetBuildLocation(industrySlotUnityID, industryUnityID);
                    View.HideSelectionPopup();
                    needToConfirmInProgress = true;
                }
                else if (buildNotPossibleReasons.Contains(GameLogic.BuildNotPossibleReasons.NO_CARD_BUT_CAN_BUILD_WITH_TWO_ACTIONS))
                {
                    View.ShowDoYouWantToBuildWithTwoActionsPopup();
                    View.SlideSelectionPopupToLeft();
                    this.industrySlotUnityID = industrySlotUnityID;
                    this.industryUnityID = industryUnityID;
                }
                else
                {
                    View.ShowCantBuildWithTwoActionsPopup(industrySlotUnityID, buildNotPossibleReasons);
                    View.SlideSelectionPopupToLeft();
                }

                if (needToConfirmInProgress)
                {
                    View.ShowBuildActionAnimation(buildingSlot);
                    // A build chosen by tapping the map starts its action here, after validation,
                    // and then stores the location in the new checklist.
                    if (!IsBuildActionInProgress())
                    {
                        Analytics.LogEvent("Gameplay", "StartAction", "Build");
                        StartBuildAction();
                        SetBuildLocation(industrySlotUnityID, industryUnityID);
                    }
                }
            }
            else
            {
                View.HideSelectionPopup();
                SellBuilding(industryUnityID);
            }
        }

        public void ConnectionSlotClicked(string connectionUnityID)
        {
            Connection connection = GameLogic.GetConnection(connectionUnityID);
            // Only a connection with no owner can be picked during the connect step. Every other
            // tap shows the connection's current and maximum VP.
            if (IsSelectConnectLocationStepActive() && connection.Owner == null)
            {
                View.ShowConnectionPopup(connectionUnityID);
            }
            else
            {
                int victoryPoints = GameLogic.CalculateVPsForConnection(connection);
                int maxVictoryPoints = GameLogic.CalculateMaxVPsForConnection(connection);
                View.ShowConnectionVPs(connection, victoryPoints, maxVictoryPoints);
            }
        }

        /// <summary>
        /// Validates the chosen connection. When the connect action is not running yet, it starts
        /// one from the board and stores the location again in the new checklist.
        /// </summary>
        public void ConnectionSelectionClicked(string connectionUnityID, string region1, string region2)
        {
            bool needToConfirmInProgress = false;

            Connection connection = GameLogic.GetConnection(connectionUnityID);
            List<GameLogic.BuildNotPossibleReasons> buildNotPossibleReasons = GameLogic.GetLinkNotPossibleReasons(connection);

            if (buildNotPossibleReasons.Count == 0)
            {
                SetConnectLocation(region1, region2);
                View.DisableHighlightForAllConnectLocations();
                View.ShowConnectActionAnimation(region1, region2);
                View.HideSelectionPopup();
                needToConfirmInProgress = true;
            }
            else
            {
                View.ShowCantBuildConnectionPopup(connectionUnityID, buildNotPossibleReasons);
                View.SlideSelectionPopupToLeft();
            }

            if (!IsConnectActionInProgress() && needToConfirmInProgress)
            {
                Analytics.LogEvent("Gameplay", "StartAction", "Connect");
                StartConnectAction(true);
                SetConnectLocation(region1, region2);
            }
        }

        /// <summary>
        /// Validates the chosen mill. When no sale is running yet, it starts one from the board and
        /// stores the source again, because SetSellCottonSourceLocation is ignored without a sell
        /// cotton checklist.
        /// </summary>
        public void SellCottonSourceSelectionClicked(string cottonMillUnityID)
        {
            bool needToConfirmInProgress = false;

            CottonMill cottonMill = GameLogic.GetBuilding(cottonMillUnityID) as CottonMill;
            List<GameLogic.SellCottonNotPossibleReasons> sourceNotPossibleReasons = GameLogic.GetSellCottonSourceNotPossibleReasons(cottonMill);

            if (sourceNotPossibleReasons.Count == 0)
            {
                View.HideAvailableCottonPopovers();
                SetSellCottonSourceLocation(cottonMillUnityID);
                View.HideSelectionPopup();
                needToConfirmInProgress = true;
            }
            else
            {
                View.ShowCantSellCottonFromHerePopup(cottonMillUnityID, sourceNotPossibleReasons);
                View.SlideSelectionPopupToLeft();
            }

            if (!IsSellCottonActionInProgress() && needToConfirmInProgress)
            {
                Analytics.LogEvent("Gameplay", "StartAction", "SellCotton");
                StartSellCottonAction(true);
                SetSellCottonSourceLocation(cottonMillUnityID);
            }
        }

        /// <summary>
        /// Stores a valid destination port. Markets stay open for a distant market sale, where the
        /// lottery follows. No trigger is fired here; the selection popup's close handler moves the
        /// step on.
        /// </summary>
        public void SellCottonDestinationSelectionClicked(string cottonMillUnityID, string portUnityID, bool isToDistantMarket)
        {
            Debug.Log(portUnityID);
            CottonMill cottonMill = GameLogic.GetBuilding(cottonMillUnityID) as CottonMill;
            Port port = GameLogic.GetBuilding(portUnityID) as Port;

            List<GameLogic.SellCottonNotPossibleReasons> destinationNotPossibleReasons = GameLogic.GetSellCottonDestinationNotPossibleReasons(cottonMill, port, isToDistantMarket);

            if (destinationNotPossibleReasons.Count == 0)
            {
                View.HideAvailablePortPopovers();
                SetSellCottonDestinationLocation(portUnityID, isToDistantMarket);
                View.HideSelectionPopup();

                if (!isToDistantMarket)
                {
                    View.HideMarkets();
                }
            }
            else
            {
                View.ShowCantSellCottonToHerePopup(portUnityID, destinationNotPossibleReasons);
                View.SlideSelectionPopupToLeft();
            }
        }

        /// <summary>
        /// Buying coal from the market uses as source the first of the nearest reachable ports,
        /// taken from the build slot's region, or for a connection from its first region and then
        /// its second. The final true argument tells the animation that the source is the market.
        /// </summary>
        public void CoalPriceClicked(int coalPrice, string coalIconOnMarketsTabName)
        {
            if (IsDeliverCoalStepActive())
            {
                Building coalSource = GetCoalSourcePort();

                SetDeliverCoalSource(coalSource.UnityID);

                BuildingSlot sourceBuildingSlot = coalSource.GetBuildingSlot();
                Region sourceRegion = sourceBuildingSlot.GetRegion();

                BuildingSlot destinationBuildingSlot = null;
                Region destinationRegion = null;

                // A connection has no destination slot, only the nearer end region.
                if (IsBuildActionInProgress() || IsDoubleActionBuildActionInProgress())
                {
                    destinationBuildingSlot = GetCoalDestination();
                    destinationRegion = destinationBuildingSlot.GetRegion();
                }
                else
                {
                    destinationRegion = GetCoalDestinationForConnections();
                }

                View.HideMarkets();
                View.ShowDeliverCoalAnimation(sourceBuildingSlot, sourceRegion, destinationBuildingSlot, destinationRegion, true);
            }
        }

        /// <summary>
        /// Buying iron from the market stores a fixed building id as the iron source and animates
        /// with no source slot or region. Only builds have a destination; otherwise the region
        /// stays null, which the last argument reports.
        /// </summary>
        public void IronPriceClicked(int ironPrice, string ironIconOnMarketsTabName)
        {
            if (IsTakeIronStepActive())
            {
                SetTakeIronSource("BorderPort_Scotland_Tech4_null_Instance0");

                BuildingSlot sourceBuildingSlot = null;
                Region sourceRegion = null;

                BuildingSlot destinationBuildingSlot = null;
                Region destinationRegion = null;

                if (IsBuildActionInProgress() || IsDoubleActionBuildActionInProgress())
                {
                    destinationBuildingSlot = GetIronDestination();
                    destinationRegion = destinationBuildingSlot.GetRegion();
                }

                View.HideMarkets();
                View.ShowDeliverIronAnimation(sourceBuildingSlot, sourceRegion, destinationBuildingSlot, destinationRegion, true, destinationRegion == null);
            }
        }

        /// <summary>
        /// Reacts to a tap on a resource popover, or to a map tap forwarded as one. The argument
        /// that matches the active step is used and the others are ignored. Coal and iron are taken
        /// at once; cotton opens the source or destination popup.
        /// </summary>
        public void ResourcePopoverClicked(ResourcePopoverController popover, Building coalSource, Building ironSource, Building cottonSource, Building cottonDestination)
        {
            if (IsDeliverCoalStepActive() && coalSource != null)
            {
                SetDeliverCoalSource(coalSource.UnityID);

                BuildingSlot sourceBuildingSlot = coalSource.GetBuildingSlot();
                Region sourceRegion = sourceBuildingSlot.GetRegion();

                BuildingSlot destinationBuildingSlot = null;
                Region destinationRegion = null;

                if (IsBuildActionInProgress() || IsDoubleActionBuildActionInProgress())
                {
                    destinationBuildingSlot = GetCoalDestination();
                    destinationRegion = destinationBuildingSlot.GetRegion();
                }
                else
                {
                    destinationRegion = GetCoalDestinationForConnections();
                }
                // The popover may be null when called from a map tap whose popover was not found;
                // the counter animation is then skipped.
                if (popover != null)
                {
                    popover.AnimateResourceCounterChange();
                }
                View.ShowDeliverCoalAnimation(sourceBuildingSlot, sourceRegion, destinationBuildingSlot, destinationRegion, false);
            }
            else if (IsTakeIronStepActive() && ironSource != null)
            {
                SetTakeIronSource(ironSource.UnityID);

                BuildingSlot sourceBuildingSlot = ironSource.GetBuildingSlot();
                Region sourceRegion = sourceBuildingSlot.GetRegion();

                BuildingSlot destinationBuildingSlot = null;
                Region destinationRegion = null;

                if (IsBuildActionInProgress() || IsDoubleActionBuildActionInProgress())
                {
                    destinationBuildingSlot = GetIronDestination();
                    destinationRegion = destinationBuildingSlot.GetRegion();
                }

                if (popover != null)
                {
                    popover.AnimateResourceCounterChange();
                }
                View.ShowDeliverIronAnimation(sourceBuildingSlot, sourceRegion, destinationBuildingSlot, destinationRegion, 
                    sourceBuildingSlot.Building is Port, destinationRegion == null);
            }
            else if (IsSelectSellCottonSourceStepActive() && cottonSource != null)
            {
                View.ShowSellCottonSourcePopup(cottonSource.GetBuildingSlot().UnityID);
            }
            else if (IsSelectSellCottonDestinationStepActive() && cottonDestination != null)
            {
                View.ShowSellCottonDestinationPopup(GetSellCottonSourceLocation(), cottonDestination.GetBuildingSlot().UnityID);
            }
        }
        
        /// <summary>
        /// While picking a cotton source or destination the popup closes with no other effect.
        /// After a failed distant market sale, closing it ends the action animation. When a
        /// multi-part action still needs its end, closing a reason popup declines the follow-up.
        /// </summary>
        public void InfoPopupCloseClicked()
        {
            if (IsActionInProgress() && (IsSelectSellCottonSourceStepActive() || IsSelectSellCottonDestinationStepActive()))
            {
                // Don't do anything
            }
            else if (GameStateEventCatcher.FinishedAction is SellCottonAction && !((SellCottonAction) GameStateEventCatcher.FinishedAction).WasSaleSuccessful())
            {
                gameplayStateMachine.Fire(GameplayTrigger.ActionAnimationCompleted);
            }
            else if (IsActionInProgress() && ActionChecklist.IsEndActionNeeded() && !IsTurnReplay)
            {
                ExecuteEndAction();
                View.HideActionChecklist(!CanOfferComplexAction());
                gameplayStateMachine.Fire(GameplayTrigger.ComplexActionSkippedOrNotPossible);
            }
            View.HideInfoPopup();
        }

        /// <summary>
        /// Declining a follow-up executes the multi-part action's end for a local turn and then
        /// skips the offer.
        /// </summary>
        public void QuestionPopupCloseClicked()
        {
            if (IsActionInProgress() && ActionChecklist.IsEndActionNeeded() && !IsTurnReplay)
            {
                ExecuteEndAction();
                View.HideActionChecklist(!CanOfferComplexAction());
            }
            gameplayStateMachine.Fire(GameplayTrigger.ComplexActionSkippedOrNotPossible);
        }

        /// <summary>
        /// Accepting a follow-up resets the checklist for its second part before the machine
        /// re-enters the steps.
        /// </summary>
        public void QuestionPopupOkClicked()
        {
            if (IsActionInProgress() && ActionChecklist.IsEndActionNeeded())
            {
                ActionChecklist.SetupFor2ndAction();
            }
            gameplayStateMachine.Fire(GameplayTrigger.ComplexActionStarted);
        }

        /// <summary>
        /// Declining clears the pending choice stored by BuildingPopupSelectionClicked.
        /// </summary>
        public void QuestionPopupBuildWithTwoActionsCloseClicked()
        {
            View.HideQuestionPopup();
            industrySlotUnityID = null;
            industryUnityID = null;
        }

        /// <summary>
        /// A two-action build either starts fresh when no action is running, or converts the
        /// running build checklist while keeping the chosen location. The pending choice is used
        /// and then cleared.
        /// </summary>
        public void QuestionPopupBuildWithTwoActionsOkClicked()
        {
            if (!IsActionInProgress())
            {
                Analytics.LogEvent("Gameplay", "StartAction", "DoubleBuild");
                StartDoubleActionBuildAction();
                SetBuildLocation(industrySlotUnityID, industryUnityID);
            }
            else
            {
                Analytics.LogEvent("Gameplay", "StartAction", "DoubleBuild");
                SwitchToDoubleActionBuildAction(industrySlotUnityID, industryUnityID);
            }
            View.ShowBuildActionAnimation(GameLogic.GetBuildingSlot(industrySlotUnityID));
            industrySlotUnityID = null;
            industryUnityID = null;

            View.HideQuestionPopup();
            View.HideSelectionPopup();
        }

        public void SkipReplayAnimations()
        {
            if (IsTurnReplay)
            {
                View.StartReplayAnimationsSkip();
            }
        }

        public void CloseGameRulesSummary()
        {
            gameplayStateMachine.Fire(GameplayTrigger.HideGameRulesSummary);
        }

        public void NewTurnPopupCloseAnimationComplete()
        {
            gameplayStateMachine.Fire(GameplayTrigger.NewTurnPopupHideAnimationCompleted);
        }

        /// <summary>
        /// Lets the player skip the animated replay of other players' moves, handled by
        /// SkipTurnReplayEntering.
        /// </summary>
        public void NewTurnPopupSkipTurnReplay()
        {
            gameplayStateMachine.Fire(GameplayTrigger.NewTurnPopupSkipTurnReplay);
        }

        /// <summary>
        /// Exiting to the menu from the new turn popup reuses the end-of-era completion trigger.
        /// </summary>
        public void NewTurnPopupExitToMenu()
        {
            gameplayStateMachine.Fire(GameplayTrigger.EndOfEraCompleted);
        }

        #endregion

        #region Checklist Delegates

        /// <summary>
        /// Indexes outside the checklist's step array, such as -1 before the first step, are
        /// ignored so the view is never asked to focus a missing step.
        /// </summary>
        private void StepStartedHandler(int stepIndex)
        {
            if (stepIndex >= 0 && stepIndex < ActionChecklist.Steps.Length)
            {
                View.MarkChecklistStepAsFocused(stepIndex);
            }
        }

        private void StepEndedHandler(int stepIndex)
        {
            if (stepIndex >= 0 && stepIndex < ActionChecklist.Steps.Length)
            {
                View.MarkChecklistStepAsDefocused(stepIndex);
            }
        }

        private void StepNotNeededHandler(int stepIndex)
        {
            View.MarkChecklistStepAsNotNeeded(stepIndex);
        }

        private void StepMarkedAsCompletedHandler(int stepCompletedIndex, int nextStepIndex)
        {
            View.MarkChecklistStepAsCompleted(stepCompletedIndex, nextStepIndex);
        }

        private void StepMarkedAsIncompletedHandler(int stepIncompletedIndex, int nextStepIndex)
        {
            View.MarkChecklistStepAsIncompleted(stepIncompletedIndex, nextStepIndex);
        }

        /// <summary>
        /// Every new checklist is given the same five handlers, which forward step changes to the
        /// view by index.
        /// </summary>
        private void RegisterActionChecklistDelegates()
        {
            ActionChecklist.StepStarted += StepStartedHandler;
            ActionChecklist.StepEnded += StepEndedHandler;
            ActionChecklist.StepMarkedAsNotNeeded += StepNotNeededHandler;
            ActionChecklist.StepMarkedAsCompleted += StepMarkedAsCompletedHandler;
            ActionChecklist.StepMarkedAsIncompleted += StepMarkedAsIncompletedHandler;
        }

        #endregion

        #region BrassInternals.GameState Events Handlers

        private void EnableGameStateEventDelegates()
        {
            GameStateEvents.ActionFinished += ActionFinishedHandler;
            GameStateEvents.PlayerTurnStart += PlayerTurnStartHandler;
        }

        private void DisableGameStateEventDelegates()
        {
            GameStateEvents.ActionFinished -= ActionFinishedHandler;
            GameStateEvents.PlayerTurnStart -= PlayerTurnStartHandler;
        }

        /// <summary>
        /// Saves after every finished action, except while the game state's action count is 0.
        /// </summary>
        private void ActionFinishedHandler(Action action)
        {
            if (GameState.Instance.Actions != 0)
            {
                GameSaveManager.SaveGame(); 
            }
        }

        /// <summary>
        /// Also saves at each turn start.
        /// </summary>
        private void PlayerTurnStartHandler(Player p)
        {
            GameSaveManager.SaveGame();
        }

        #endregion

        #region GameplayView Events Handlers

        /// <summary>
        /// Each subscription here has a matching removal in DisableGameplayViewEventDelegates,
        /// which only Destroy calls.
        /// </summary>
        private void EnableGameplayViewEventDelegates()
        {
            View.GameLoaded += GameLoadedHandler;
            View.ActionChecklistShowAnimationComplete += ActionChecklistShowAnimationCompleteHandler;
            View.ConfirmActionStepAnimationComplete += ConfirmActionStepAnimationCompleteHandler;
            View.CardsShowAnimationComplete += CardsShowAnimationCompleteHandler;
            View.CardsHideAnimationComplete += CardsHideAnimationCompleteHandler;
            View.CardDiscardAnimationComplete += CardDiscardAnimationCompleteHandler;
            View.CardsAddAnimationComplete += CardsAddAnimationCompleteHandler;
            View.MarketsHideComplete += MarketsHideCompleteHandler;
            View.ResupplyAnimationComplete += ResupplyAnimationCompleteHandler;
            View.IndustryFlippedAnimationComplete += IndustryFlippedAnimationCompleteHandler;
            View.SelectionPopupCloseComplete += SelectionPopupCloseCompleteHandler;
            View.InfoPopupCloseComplete += InfoPopupCloseCompleteHandler;
            View.IndustryDetailsCloseComplete += IndustryDetailsCloseCompleteHandler;
            View.DeliverCoalAnimationComplete += DeliverCoalAnimationCompleteHandler;
            View.TakeIronAnimationComplete += TakeIronAnimationCompleteHandler;
            View.SellCottonLoteryAnimationComplete += SellCottonLoteryAnimationCompleteHandler;
            View.EraSummaryClosed += EraSummaryClosedHandler;
        }

        private void DisableGameplayViewEventDelegates()
        {
            View.GameLoaded -= GameLoadedHandler;
            View.ActionChecklistShowAnimationComplete -= ActionChecklistShowAnimationCompleteHandler;
            View.ConfirmActionStepAnimationComplete -= ConfirmActionStepAnimationCompleteHandler;
            View.CardsShowAnimationComplete -= CardsShowAnimationCompleteHandler;
            View.CardsHideAnimationComplete -= CardsHideAnimationCompleteHandler;
            View.CardDiscardAnimationComplete -= CardDiscardAnimationCompleteHandler;
            View.CardsAddAnimationComplete -= CardsAddAnimationCompleteHandler;
            View.MarketsHideComplete -= MarketsHideCompleteHandler;
            View.ResupplyAnimationComplete -= ResupplyAnimationCompleteHandler;
            View.IndustryFlippedAnimationComplete -= IndustryFlippedAnimationCompleteHandler;
            View.SelectionPopupCloseComplete -= SelectionPopupCloseCompleteHandler;
            View.InfoPopupCloseComplete -= InfoPopupCloseCompleteHandler;
            View.IndustryDetailsCloseComplete -= IndustryDetailsCloseCompleteHandler;
            View.DeliverCoalAnimationComplete -= DeliverCoalAnimationCompleteHandler;
            View.TakeIronAnimationComplete -= TakeIronAnimationCompleteHandler;
            View.SellCottonLoteryAnimationComplete -= SellCottonLoteryAnimationCompleteHandler;
            View.EraSummaryClosed -= EraSummaryClosedHandler;
        }

        #endregion

        #region End Of Era State Machine

        /// <summary>
        /// The era summary popup. Its close event fires EndOfEraSummaryClosed, through the tutorial
        /// when one is running.
        /// </summary>
        public void EndOfEraStartEntering()
        {
            View.ShowEraSummaryPopup();
        }

        /// <summary>
        /// Ends the period in game logic when the summary closes. A locally played network game
        /// then sends either the next round or, at the end of the game, the end-game result with
        /// the winner.
        /// </summary>
        public void EndOfEraStartExiting()
        {
            GameLogic.EndPeriod();
            if (GameLogic.TypeOfGame.Equals(GameLogic.GameType.NETWORK_GAME) && !IsTurnReplay)
            {
                if (!GameLogic.IsEndOfGame())
                {
                    SendNextRound();
                }
                else
                {
                    SendEndGame();
                }
            }
        }

        public void EraSummaryClosedHandler()
        {
            if (TutorialPresenter.IsTutorialInProgress)
            {
                TutorialPresenter.RedirectTrigger(GameplayTrigger.EndOfEraSummaryClosed, gameplayStateMachine);
            }
            else
            {
                gameplayStateMachine.Fire(GameplayTrigger.EndOfEraSummaryClosed);
            }
        }

        /// <summary>
        /// Drains every retired building recorded by the catcher, so the queue is empty afterwards.
        /// With none, it skips the animation and ends the step at once.
        /// </summary>
        public void EndOfEraRetireBuildingsEntering()
        {
            var retiredBuildings = new List<BuildingSlot>();
            while (GameStateEventCatcher.RetiredBuildings.Count > 0)
            {
                retiredBuildings.Add(GameStateEventCatcher.RetiredBuildings.Dequeue());
            }

            if (retiredBuildings.Count > 0)
            {
                View.RetireBuildings(retiredBuildings);
            }
            else
            {
                EndOfEraRetireBuildingsEnd();
            }
        }

        /// <summary>
        /// Called directly when nothing retired; otherwise presumably after the view's retire
        /// animation.
        /// </summary>
        public void EndOfEraRetireBuildingsEnd()
        {
            gameplayStateMachine.Fire(GameplayTrigger.EndOfEraRetireBuildingsCompleted);
        }

        /// <summary>
        /// Same drain and skip as for buildings, applied to retired connections.
        /// </summary>
        public void EndOfEraRetireConnectionsEntering()
        {
            var retiredConnections = new List<Connection>();
            while (GameStateEventCatcher.RetiredConnections.Count > 0)
            {
                retiredConnections.Add(GameStateEventCatcher.RetiredConnections.Dequeue());
            }

            if (retiredConnections.Count > 0)
            {
                View.RetireConnections(retiredConnections);
            }
            else
            {
                EndOfEraRetireConnectionsEnd();
            }
        }

        /// <summary>
        /// The UI switches to rail era visuals only after connections have been retired.
        /// </summary>
        public void EndOfEraRetireConnectionsExiting()
        {
            View.SwitchUIToRailEra();
        }

        public void EndOfEraRetireConnectionsEnd()
        {
            if (TutorialPresenter.IsTutorialInProgress)
            {
                TutorialPresenter.RedirectTrigger(GameplayTrigger.EndOfEraRetireConnectionsCompleted, gameplayStateMachine);
            }
            else
            {
                gameplayStateMachine.Fire(GameplayTrigger.EndOfEraRetireConnectionsCompleted);
            }
        }

        /// <summary>
        /// Collects every flipped building in every region for end-of-era scoring. With none, the
        /// step ends at once.
        /// </summary>
        public void EndOfEraScoreForBuildingsEntering()
        {
            var flippedBuildingSlots = new List<BuildingSlot>();
            foreach (Region region in GameState.Instance.Regions)
            {
                foreach (BuildingSlot buildingSlot in region.Slots)
                {
                    if (buildingSlot.Building != null && buildingSlot.Building.Flipped)
                    {
                        flippedBuildingSlots.Add(buildingSlot);
                    }
                }
            }

            if (flippedBuildingSlots.Count > 0)
            {
                View.ScoreForBuildings(flippedBuildingSlots);
            }
            else
            {
                EndOfEraScoreForBuildingsEnd();
            }
        }

        public void EndOfEraScoreForBuildingsEnd()
        {
            if (TutorialPresenter.IsTutorialInProgress)
            {
                TutorialPresenter.RedirectTrigger(GameplayTrigger.EndOfEraScoreForBuildingsCompleted, gameplayStateMachine);
            }
            else
            {
                gameplayStateMachine.Fire(GameplayTrigger.EndOfEraScoreForBuildingsCompleted);
            }
        }

        /// <summary>
        /// The refill animation is started here; EndOfEraRefillMarketsEnd fires its completion
        /// trigger.
        /// </summary>
        public void EndOfEraRefillMarketsEntering()
        {
            View.RefillMarkets();
        }

        public void EndOfEraRefillMarketsEnd()
        {
            gameplayStateMachine.Fire(GameplayTrigger.EndOfEraRefillMarketsCompleted);
        }

        public void EndOfEraSecondSummaryEntering()
        {
            View.ShowEraSummaryPopup();
        }

        /// <summary>
        /// Shows the final ranking. Local and network games also log scores by place: four entries
        /// when there are more than three players, otherwise three.
        /// </summary>
        public void EndOfEraGameSummaryNewspaperEntering()
        {
            List<Player> playersInWinningOrder = GameLogic.GetPlayersInWinningOrder();
            View.ShowGameSummaryNewspaper(playersInWinningOrder);

            if (GameLogic.TypeOfGame == GameLogic.GameType.LOCAL_GAME)
            {
                Analytics.LogEvent("GameEnded", "CompleteOfflineGame");
                // In a local game, the winner having no controlling AI is logged as a human win.
                if (playersInWinningOrder[0].ControllingAI == null)
                {
                    Analytics.LogEvent("OfflineGameScore", "HumanPlayerWon", string.Empty, playersInWinningOrder[0].VP);
                }
                else
                {
                    Analytics.LogEvent("OfflineGameScore", "HumanPlayerLost", string.Empty, playersInWinningOrder[0].VP);
                }

                if (GameState.Instance.Players.Length > 3)
                {
                    Analytics.LogEvent("OfflineGameScore", "Points4Players", "1st", playersInWinningOrder[0].VP);
                    Analytics.LogEvent("OfflineGameScore", "Points4Players", "2nd", playersInWinningOrder[1].VP);
                    Analytics.LogEvent("OfflineGameScore", "Points4Players", "3rd", playersInWinningOrder[2].VP);
                    Analytics.LogEvent("OfflineGameScore", "Points4Players", "4th", playersInWinningOrder[3].VP);
                }
                else
                {
                    Analytics.LogEvent("OfflineGameScore", "Points3Players", "1st", playersInWinningOrder[0].VP);
                    Analytics.LogEvent("OfflineGameScore", "Points3Players", "2nd", playersInWinningOrder[1].VP);
                    Analytics.LogEvent("OfflineGameScore", "Points3Players", "3rd", playersInWinningOrder[2].VP);
                }
            }
            else if (GameLogic.TypeOfGame == GameLogic.GameType.NETWORK_GAME)
            {
                Analytics.LogEvent("GameEnded", "CompleteOnlineGame");
                if (GameState.Instance.Players.Length > 3)
                {
                    Analytics.LogEvent("OnlineGameScore", "Points4Players", "1st", playersInWinningOrder[0].VP);
                    Analytics.LogEvent("OnlineGameScore", "Points4Players", "2nd", playersInWinningOrder[1].VP);
                    Analytics.LogEvent("OnlineGameScore", "Points4Players", "3rd", playersInWinningOrder[2].VP);
                    Analytics.LogEvent("OnlineGameScore", "Points4Players", "4th", playersInWinningOrder[3].VP);
                }
                else
                {
                    Analytics.LogEvent("OnlineGameScore", "Points3Players", "1st", playersInWinningOrder[0].VP);
                    Analytics.LogEvent("OnlineGameScore", "Points3Players", "2nd", playersInWinningOrder[1].VP);
                    Analytics.LogEvent("OnlineGameScore", "Points3Players", "3rd", playersInWinningOrder[2].VP);
                }
            }
        }

        #endregion

        #region Start Line State Machine

        /// <summary>
        /// Bankrupt means negative cash.
        /// </summary>
        public bool IsCurrentPlayerBankrupt()
        {
            return GameLogic.CurrentPlayer().Cash < 0;
        }

        /// <summary>
        /// Shows the debt as a positive amount; for example, cash of -7 gives a debt of 7. If the
        /// debt can be repaid, closing the popup continues to selling buildings; otherwise the
        /// popup ends the game. Replay skips the popup.
        /// </summary>
        public void BankruptcyEntering()
        {
            if (!IsTurnReplay)
            {
                int debt = -GameLogic.CurrentPlayer().Cash;
                bool canRepayDebt = GameLogic.CanPlayerRepayDebt(GameLogic.CurrentPlayer());

                if (canRepayDebt)
                {
                    View.ShowBankruptcyPopup(debt, canRepayDebt, () =>
                    {
                        gameplayStateMachine.Fire(GameplayTrigger.BankruptcyPopupClosed);
                    });
                }
                else
                {
                    View.ShowBankruptcyPopup(debt, canRepayDebt, () => View.EndGameAndGoBackToMenu());
                }
            }
            else
            {
                gameplayStateMachine.Fire(GameplayTrigger.BankruptcyPopupClosed);
            }

            // When another network player is bankrupt, waiting begins right after.
            if (ShouldEnableWaitForNetworkPlayerMode(IsTurnReplay))
            {
                gameplayStateMachine.Fire(GameplayTrigger.WaitForNetworkPlayerAction);
            }
        }

        /// <summary>
        /// A local player sees their own buildings highlighted and picks one to sell. Replay
        /// executes the next logged action (the recorded sale) and scrolls to that building before
        /// continuing.
        /// </summary>
        public void BankruptcySellBuildingEntering()
        {
            if (!IsTurnReplay)
            {
                List<Building> playerBuildings = GameLogic.GetBuildingsOwnedBy(GameLogic.CurrentPlayer());
                var playerBuildingsSlots = new List<BuildingSlot>();
                foreach (Building building in playerBuildings)
                {
                    playerBuildingsSlots.Add(building.GetBuildingSlot());
                }
                View.EnableHighlightForPlayerBuildings(playerBuildingsSlots);
                View.ShowBankruptcyBanner("BANKRUPTCY_BANNER_TEXT", "Game");
            }
            else
            {
                DispatchNextReplayAction(false);
                Building building = ((BankrupcySellBuildingAction) GameStateEventCatcher.FinishedAction).GetBuilding();
                View.ScrollMapToRegion(building.GetRegion(), () => gameplayStateMachine.Fire(GameplayTrigger.BankruptcyBuildingSold));
            }
        }

        public void BankruptcySellBuildingExiting()
        {
            if (!IsTurnReplay)
            {
                View.DisableOutlineForAllIndustrySlots();
            }
        }

        /// <summary>
        /// Executes the sale through ExecuteAction, so a network game also sends it, then moves on
        /// to the sale animations.
        /// </summary>
        public void SellBuilding(string industryUnityID)
        {
            Action sellBuildingAction = new BankrupcySellBuildingAction(GameLogic.CurrentPlayer(), GameLogic.GetBuilding(industryUnityID));
            ExecuteAction(sellBuildingAction);
            gameplayStateMachine.Fire(GameplayTrigger.BankruptcyBuildingSold);
        }

        /// <summary>
        /// Animates the sold building and the debt it paid off, read from the finished sell action.
        /// </summary>
        public void BankruptcyAnimationsEntering()
        {
            Building sellingBuilding = ((BankrupcySellBuildingAction) GameStateEventCatcher.FinishedAction).GetBuilding();
            BuildingSlot buildingSlot = sellingBuilding.GetBuildingSlot();
            View.ShowSellBuildingAnimation(buildingSlot, sellingBuilding.GetDebtPayoffValue(), () => gameplayStateMachine.Fire(GameplayTrigger.BankruptcyAnimationsCompleted));
        }

        public void BankruptcyCleanupEntering()
        {
            View.HideBankruptcyBanner();
            View.StopReplayAnimationsSkip();
            gameplayStateMachine.Fire(GameplayTrigger.BankruptcyCleanupCompleted);
        }

        #endregion

        #region Region Private Methods

        /// <summary>
        /// Null or illegal actions are only logged and have no effect. In a network game, every
        /// legal action is serialized and queued in the turn transaction after Execute is called;
        /// the commit sends it later.
        /// </summary>
        private void ExecuteAction(Action action)
        {
            if (action != null && action.IsLegal())
            {
                bool actionExecuted = action.Execute();
                if (GameLogic.TypeOfGame.Equals(GameLogic.GameType.NETWORK_GAME))
                {
                    string serializedAction = ActionSerializer.SerializeToString(action);
                    playerTurnTransaction.SendActions(GameLogic.OnlineGame.Id, serializedAction);
                }
            }
            else
            {
                Log.Debug("Action null or illegal!!!");
            }
        }

        /// <summary>
        /// Turns the completed checklist into an Action.
        /// </summary>
        private void ExecuteAction()
        {
            Action action = ActionChecklist.CreateAction();
            ExecuteAction(action);
        }

        /// <summary>
        /// The end action is created only when the game state reports a multi-part action in
        /// progress. The checklist is dropped in both cases.
        /// </summary>
        private void ExecuteEndAction()
        {
            if (ActionChecklist != null)
            {
                if (GameState.Instance.ComplexActionInProgress != null)
                {
                    Action endAction = ActionChecklist.CreateEndAction();
                    ExecuteAction(endAction);
                }
                ActionChecklist = null;
            }
        }

        /// <summary>
        /// Matches the exact runtime type of the current step, not subclasses. The bounds check
        /// makes it false before the first step starts or after the last one.
        /// </summary>
        private bool IsCurrentStepOfType(Type stepType)
        {
            if (ActionChecklist != null
                && ActionChecklist.CurrentStep >= 0
                && ActionChecklist.CurrentStep < ActionChecklist.Steps.Length
                && stepType.Equals(ActionChecklist.Steps[ActionChecklist.CurrentStep].GetType()))
            {
                return true;
            }
            return false;
        }

        private bool IsConfirmActionStepActive()
        {
            return IsActionInProgress() && IsCurrentStepOfType(typeof(ConfirmActionStep));
        }

        private bool IsCardDiscardStepActive()
        {
            return IsActionInProgress() && IsCurrentStepOfType(typeof(DiscardCardStep));
        }

        private bool IsTwoCardsDiscardStepActive()
        {
            return IsActionInProgress() && IsCurrentStepOfType(typeof(DiscardTwoCardsStep));
        }
        private bool IsDevelopStepActive()
        {
            return IsActionInProgress() && IsCurrentStepOfType(typeof(DevelopStep));
        }

        private bool IsLoanStepActive()
        {
            return IsActionInProgress() && IsCurrentStepOfType(typeof(LoanStep));
        }

        private bool IsSelectBuildLocationStepActive()
        {
            return IsActionInProgress() && IsCurrentStepOfType(typeof(SelectBuildLocationStep));
        }

        public bool IsSelectConnectLocationStepActive()
        {
            return IsActionInProgress() && IsCurrentStepOfType(typeof(SelectConnectLocationStep));
        }

        private bool IsDeliverCoalStepActive()
        {
            return IsActionInProgress() && IsCurrentStepOfType(typeof(DeliverCoalStep));
        }

        private bool IsTakeIronStepActive()
        {
            return IsActionInProgress() && IsCurrentStepOfType(typeof(TakeIronStep));
        }

        private bool IsSelectSellCottonSourceStepActive()
        {
            return IsActionInProgress() && IsCurrentStepOfType(typeof(SelectSellCottonSourceStep));
        }

        private bool IsSelectSellCottonDestinationStepActive()
        {
            return IsActionInProgress() && IsCurrentStepOfType(typeof(SelectSellCottonDestinationStep));
        }

        private bool IsPassActionInProgress()
        {
            return ActionChecklist is PassActionChecklist;
        }

        private bool IsLoanActionInProgress()
        {
            return ActionChecklist is LoanActionChecklist;
        }

        private bool IsDevelopActionInProgress()
        {
            return ActionChecklist is DevelopActionChecklist;
        }

        private bool IsBuildActionInProgress()
        {
            return ActionChecklist is BuildActionChecklist;
        }

        private bool IsDoubleActionBuildActionInProgress()
        {
            return ActionChecklist is DoubleActionBuildActionChecklist;
        }

        private bool IsConnectActionInProgress()
        {
            return ActionChecklist is ConnectActionChecklist;
        }

        private bool IsSellCottonActionInProgress()
        {
            return ActionChecklist is SellCottonActionChecklist;
        }

        /// <summary>
        /// ComplexActionInProgress is compared with the bankruptcy sell action's type here, so this
        /// is true only while that kind of multi-part action is open.
        /// </summary>
        private bool IsBankruptActionInProgress()
        {
            return GameState.Instance.ComplexActionInProgress == typeof(BankrupcySellBuildingAction);
        }

        /// <summary>
        /// A single discard is finished once its card id is set, and a two-card discard once its
        /// second card id is set. Outside discard steps the answer is false.
        /// </summary>
        private bool IsDiscardFinished()
        {
            if (IsCardDiscardStepActive())
            {
                if (ActionChecklist.GetStep<DiscardCardStep>().CardUnityID != null)
                {
                    return true;
                }
                return false;
            }
            else if (IsTwoCardsDiscardStepActive())
            {
                if (ActionChecklist.GetStep<DiscardTwoCardsStep>().Card2UnityID != null)
                {
                    return true;
                }
                return false;
            }
            return false;
        }

        /// <summary>
        /// Assumes the checklist has a two-card step; callers check for that step first.
        /// </summary>
        private bool IsFirstCardAlreadyDiscarded()
        {
            if (ActionChecklist.GetStep<DiscardTwoCardsStep>().Card1UnityID != null)
            {
                return true;
            }
            return false;
        }

        private bool IsSecondCardAlreadyDiscarded()
        {
            if (ActionChecklist.GetStep<DiscardTwoCardsStep>().Card2UnityID != null)
            {
                return true;
            }
            return false;
        }

        private void SetDevelopBuilding(string developBuildingID)
        {
            ActionChecklist.GetStep<DevelopStep>().BuildingUnityID = developBuildingID;
        }

        private string GetDevelopBuilding()
        {
            return ActionChecklist.GetStep<DevelopStep>().BuildingUnityID;
        }

        private void SetLoanAmount(int loanAmount)
        {
            ActionChecklist.GetStep<LoanStep>().LoanAmount = loanAmount;
        }

        private bool IsLoanAmountSet()
        {
            return ActionChecklist.GetStep<LoanStep>().LoanAmount != 0;
        }

        /// <summary>
        /// Stores the slot and building only in a build or double-action build checklist, and
        /// ignores the call otherwise. The chosen building also decides the later steps. For
        /// example, a building that needs coal but no iron gets its take iron step marked as not
        /// needed.
        /// </summary>
        private void SetBuildLocation(string industrySlotUnityID, string industryUnityID)
        {
            if (IsBuildActionInProgress() || IsDoubleActionBuildActionInProgress())
            {
                ActionChecklist.GetStep<SelectBuildLocationStep>().BuildingSlotUnityID = industrySlotUnityID;
                ActionChecklist.GetStep<SelectBuildLocationStep>().BuildingUnityID = industryUnityID;

                Building building = GameLogic.GetBuilding(industryUnityID);
                if (!building.needsCoal)
                {
                    ActionChecklist.MarkDeliverCoalSteopAsNotNeeded();
                }
                if (!building.needsIron)
                {
                    ActionChecklist.MarkTakeIronSteopAsNotNeeded();
                }
            }
        }

        private string GetBuildLocationSlot()
        {
            return ActionChecklist.GetStep<SelectBuildLocationStep>().BuildingSlotUnityID;
        }

        private string GetBuildLocationBuilding()
        {
            return ActionChecklist.GetStep<SelectBuildLocationStep>().BuildingUnityID;
        }

        private bool IsBuildLocationSet()
        {
            if (ActionChecklist.GetStep<SelectBuildLocationStep>().BuildingSlotUnityID != null && ActionChecklist.GetStep<SelectBuildLocationStep>().BuildingUnityID != null)
            {
                return true;
            }
            return false;
        }

        private void SetConnectLocation(string region1UnityID, string region2UnityID)
        {
            if (IsConnectActionInProgress())
            {
                ActionChecklist.GetStep<SelectConnectLocationStep>().Region1UnityID = region1UnityID;
                ActionChecklist.GetStep<SelectConnectLocationStep>().Region2UnityID = region2UnityID;
            }
        }

        private string GetConnectLocationRegion1()
        {
            return ActionChecklist.GetStep<SelectConnectLocationStep>().Region1UnityID;
        }

        private string GetConnectLocationRegion2()
        {
            return ActionChecklist.GetStep<SelectConnectLocationStep>().Region2UnityID;
        }

        /// <summary>
        /// A region id that is null or empty counts as unset, so both ends must be filled.
        /// </summary>
        private bool IsConnectLocationSet()
        {
            if (ActionChecklist.GetStep<SelectConnectLocationStep>().Region1UnityID != null && !ActionChecklist.GetStep<SelectConnectLocationStep>().Region1UnityID.Equals(string.Empty) &&
                ActionChecklist.GetStep<SelectConnectLocationStep>().Region2UnityID != null && !ActionChecklist.GetStep<SelectConnectLocationStep>().Region2UnityID.Equals(string.Empty))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Ignored unless a sell cotton checklist is active; callers that start the action re-store
        /// the source afterwards.
        /// </summary>
        private void SetSellCottonSourceLocation(string cottonMillUnityID)
        {
            if (IsSellCottonActionInProgress())
            {
                ActionChecklist.GetStep<SelectSellCottonSourceStep>().CottonMillUnityID = cottonMillUnityID;
            }
        }

        private string GetSellCottonSourceLocation()
        {
            return ActionChecklist.GetStep<SelectSellCottonSourceStep>().CottonMillUnityID;
        }

        private bool IsSellCottonSourceSet()
        {
            if (ActionChecklist.GetStep<SelectSellCottonSourceStep>().CottonMillUnityID != null)
            {
                return true;
            }
            return false;
        }

        private void SetSellCottonDestinationLocation(string portUnityID, bool isToDistantMarket)
        {
            ActionChecklist.GetStep<SelectSellCottonDestinationStep>().PortUnityID = portUnityID;
            ActionChecklist.GetStep<SelectSellCottonDestinationStep>().IsToDistantMarket = isToDistantMarket;
        }

        /// <summary>
        /// Read by the popup close handlers to decide whether the lottery popup comes first.
        /// </summary>
        private bool IsSellCottonDestinationLocationToDistantMarket()
        {
            return ActionChecklist.GetStep<SelectSellCottonDestinationStep>().IsToDistantMarket;
        }

        private bool IsSellCottonDestinationSet()
        {
            if (ActionChecklist.GetStep<SelectSellCottonDestinationStep>().PortUnityID != null)
            {
                return true;
            }
            return false;
        }

        private void SetDeliverCoalSource(string coalSourceUnityID)
        {
            ActionChecklist.GetStep<DeliverCoalStep>().CoalSourceUnityID = coalSourceUnityID;
        }

        private bool IsDeliverCoalSourceSet()
        {
            return ActionChecklist.GetStep<DeliverCoalStep>().CoalSourceUnityID != null;
        }

        private void SetTakeIronSource(string ironSourceUnityID)
        {
            ActionChecklist.GetStep<TakeIronStep>().IronSourceUnityID = ironSourceUnityID;
        }

        private bool IsTakeIronSourceSet()
        {
            return ActionChecklist.GetStep<TakeIronStep>().IronSourceUnityID != null;
        }

        /// <summary>
        /// Safe to call with no action; Init then does not run.
        /// </summary>
        private void StartChecklistProcessing()
        {
            if (ActionChecklist != null)
            {
                ActionChecklist.Init();
            }
        }

        /// <summary>
        /// For a first part, shows the replay overlay and starts the checklist matching the
        /// replayed action's kind; a bankruptcy sale starts none. For a follow-up, a recorded end
        /// of the multi-part action means the follow-up was declined; anything else replays the
        /// second part.
        /// </summary>
        private void StartTurnReplay(bool isComplexAction)
        {
            if (!isComplexAction)
            {
                View.ShowTurnReplayOverlay();
                if (GameStateEventCatcher.FinishedAction is PassAction)
                {
                    StartPassAction();
                }
                else if (GameStateEventCatcher.FinishedAction is DevelopAction)
                {
                    StartDevelopAction();
                }
                else if (GameStateEventCatcher.FinishedAction is TakeLoanAction)
                {
                    StartLoanAction();
                }
                else if (GameStateEventCatcher.FinishedAction is BuildLinkAction)
                {
                    StartConnectAction(false);
                }
                else if (GameStateEventCatcher.FinishedAction is BuildAction)
                {
                    StartBuildAction();
                }
                else if (GameStateEventCatcher.FinishedAction is DoubleActionBuildAction)
                {
                    StartDoubleActionBuildAction();
                }
                else if (GameStateEventCatcher.FinishedAction is SellCottonAction)
                {
                    StartSellCottonAction(false);
                }
                else if (GameStateEventCatcher.FinishedAction is BankrupcySellBuildingAction)
                {
                    
                }
            }
            else
            {
                if (GameStateEventCatcher.FinishedAction is EndComplexAction)
                {
                    View.HideActionChecklist(!CanOfferComplexAction());
                    gameplayStateMachine.Fire(GameplayTrigger.ComplexActionSkippedOrNotPossible);
                }
                else
                {
                    // The trigger fires before SetupFor2ndAction, so the checklist is reset after
                    // the machine has already moved.
                    gameplayStateMachine.Fire(GameplayTrigger.ComplexActionStarted);
                    ActionChecklist.SetupFor2ndAction();
                }
            }
        }

        /// <summary>
        /// Returns null when no port is reachable from the relevant regions.
        /// </summary>
        private Building GetCoalSourcePort()
        {
            Building source = null;
            if (IsBuildActionInProgress() || IsDoubleActionBuildActionInProgress())
            {
                Region region = GameLogic.GetBuildingSlot(GetBuildLocationSlot()).GetRegion();
                List<Port> reachablePorts = region.GetNearestReachablePorts();
                if (reachablePorts.Count > 0)
                {
                    source = reachablePorts[0];
                }
            }
            else if (IsConnectActionInProgress())
            {
                Region region1 = GameState.Instance.GetRegion(GetConnectLocationRegion1());
                Region region2 = GameState.Instance.GetRegion(GetConnectLocationRegion2());
                List<Port> reachablePorts1 = region1.GetNearestReachablePorts();
                List<Port> reachablePorts2 = region2.GetNearestReachablePorts();
                if (reachablePorts1.Count > 0)
                {
                    source = reachablePorts1[0];
                }
                else if (reachablePorts2.Count > 0)
                {
                    source = reachablePorts2[0];
                }
            }
            return source;
        }

        private BuildingSlot GetCoalDestination()
        {
            return GameLogic.GetBuildingSlot(GetBuildLocationSlot());
        }

        /// <summary>
        /// Picks the end of the connection that is nearer the coal source, by route length. If a
        /// route is missing, the other end is used, and the first region is used when both are
        /// missing. For example, routes of 3 and 2 regions pick the second region; a tie also picks
        /// the second.
        /// </summary>
        private Region GetCoalDestinationForConnections()
        {
            Region coalSourceRegion = GameLogic.GetBuilding(ActionChecklist.GetStep<DeliverCoalStep>().CoalSourceUnityID).GetRegion();
            Region connectLocationReg1 = GameState.Instance.GetRegion(GetConnectLocationRegion1());
            Region connectLocationReg2 = GameState.Instance.GetRegion(GetConnectLocationRegion2());
            List<Region> route1 = connectLocationReg1.GetRouteTo(coalSourceRegion);
            List<Region> route2 = connectLocationReg2.GetRouteTo(coalSourceRegion);
            if (route1 == null || route2 == null)
            {
                return route2 == null ? connectLocationReg1 : connectLocationReg2;
            }
            return (route1.Count < route2.Count) ? connectLocationReg1 : connectLocationReg2;
        }

        private BuildingSlot GetIronDestination()
        {
            return GameLogic.GetBuildingSlot(GetBuildLocationSlot());
        }

        /// <summary>
        /// Chooses the news shown with the new turn popup, in this order: first turn of the canal
        /// or rail era, last turn of the era, last turn to take a loan, otherwise nothing. The
        /// layout is always Normal.
        /// </summary>
        private NewTurnPopupLayout DecideWhichNewTurnPopupToShow()
        {
            var newTurnPopupLayout = new NewTurnPopupLayout();
            newTurnPopupLayout.Layout = Layout.Normal;

            if (GameLogic.GetCurrentTurnNumber() == 1 && GameState.Instance.Period == Periods.Channel)
            {
                newTurnPopupLayout.GameNewsType = GameNewsType.FIRST_ROUND_CHANNEL_ERA_INFO;
            }
            else if (GameLogic.GetCurrentTurnNumber() == 1 && GameState.Instance.Period == Periods.Rail)
            {
                newTurnPopupLayout.GameNewsType = GameNewsType.FIRST_ROUND_RAIL_ERA_INFO;
            }
            else if (GameLogic.GetCurrentTurnNumber() == GameLogic.GetTotalNumberOfTurns(GameState.Instance.Players.Length))
            {
                if (GameState.Instance.Period == Periods.Channel)
                {
                    newTurnPopupLayout.GameNewsType = GameNewsType.LAST_TURN_IN_CHANNEL_PERIOD_INFO;
                }
                else
                {
                    newTurnPopupLayout.GameNewsType = GameNewsType.LAST_TURN_IN_RAIL_PERIOD_INFO;
                }
            }
            else if (GameLogic.IsThisTheLastTurnToTakeALoan())
            {
                newTurnPopupLayout.GameNewsType = GameNewsType.LAST_TURN_TO_TAKE_A_LOAN_INFO;
            }
            else
            {
                newTurnPopupLayout.GameNewsType = GameNewsType.NO_INFO;
            }

            return newTurnPopupLayout;
        }

        /// <summary>
        /// A turn is replayed when the current player is an AI or when logged network actions have
        /// not yet been applied locally.
        /// </summary>
        private bool ShouldReplayTurn()
        {
            var replayTurn = false;
            if (GameLogic.CurrentPlayer().ControllingAI != null)
            {
                replayTurn = true;
            }
            if (GameLogic.TypeOfGame == GameLogic.GameType.NETWORK_GAME
                && GameLogic.OnlineGame.CurrentActionIndex < GameLogic.OnlineGame.Actions.Count)
            {
                replayTurn = true;
            }

            return replayTurn;
        }

        /// <summary>
        /// Waiting is needed only in a network game, outside replay, when the logged-in player is
        /// not the current player, comparing colors without regard to case.
        /// </summary>
        private bool ShouldEnableWaitForNetworkPlayerMode(bool isTurnReplay)
        {
            var enableWaitMode = false;
            if (GameLogic.TypeOfGame == GameLogic.GameType.NETWORK_GAME
                && !isTurnReplay
                && !GameLogic.OnlineGame.LoggedPlayer.Color.Equals(
                        GameLogic.CurrentPlayer().Color, StringComparison.InvariantCultureIgnoreCase))
            {
                enableWaitMode = true;
            }
            return enableWaitMode;
        }

        private void SendEndMove()
        {
            playerTurnTransaction.EndMove(GameLogic.OnlineGame.Id);
        }

        private void SendNextRound()
        {
            // For example, 10 turns in the era with turn 7 current gives 3 remaining.
            int turnsRemaining = GameLogic.GetTotalNumberOfTurns(GameState.Instance.Players.Length) - GameLogic.GetCurrentTurnNumber();
            OnlineGameEraType eraType;
            if (GameState.Instance.Period == Periods.Channel)
            {
                eraType = OnlineGameEraType.ERA_CHANNEL;
            }
            else
            {
                eraType = OnlineGameEraType.ERA_RAIL;
            }

            // Puts the online players in the local game state's player order before sending the
            // new round.
            BrassNetworkPlayer[] networkPlayerOrder = GameLogic.ReorderNetworkPlayers(GameLogic.OnlineGame.Players, GameState.Instance.Players);
            playerTurnTransaction.NextRound(GameLogic.OnlineGame.Id, networkPlayerOrder, eraType, turnsRemaining);
        }

        private void SendEndGame()
        {
            BrassNetworkPlayer winningPlayerId = GameLogic.GetBrassNetworkPlayer(GameLogic.OnlineGame.Players, GameLogic.GetPlayersInWinningOrder()[0]);
            playerTurnTransaction.EndGame(GameLogic.OnlineGame.Id, winningPlayerId);
        }

        /// <summary>
        /// After a successful send the transaction is reset and the machine moves on. A failure
        /// asks whether to retry, which calls this method again and resends the same queued
        /// actions, or to exit to the menu.
        /// </summary>
        private void CommitSending()
        {
            playerTurnTransaction.Commit(delegate()
            {
                playerTurnTransaction.Reset();
                gameplayStateMachine.Fire(GameplayTrigger.CommitCompleted);
            },
            delegate ()
            {
                View.ShowNetworkProblemQuestionPopup(delegate()
                {
                    // Retry
                    View.HideNetworkProblemQuestionPopup();
                    CommitSending();
                },
                delegate()
                {
                    // Exit
                    View.GoBackToMenu();
                });
            });
        }

        /// <summary>
        /// Returns the newly dealt cards, which are the last NumberOfCardsDealt cards in hand
        /// order, but only when the hand is at its maximum size; otherwise the list is empty. For
        /// example, with a maximum of 8 and 2 dealt, it returns hand[6] and hand[7].
        /// </summary>
        private List<Card> GetNewCards()
        {
            var newCards = new List<Card>();
            Player player = GameStateEventCatcher.FinishedAction.GetPlayer();
            if (player.hand.Count == GameLogic.GetMaxNumberOfCards())
            {
                for (int i = GameStateEventCatcher.NumberOfCardsDealt; i > 0; --i)
                {
                    Card newCard = player.hand[player.hand.Count - i];
                    newCards.Add(newCard);
                }
            }
            return newCards;
        }

        /// <summary>
        /// Any game type that is neither local nor network counts as a tutorial.
        /// </summary>
        private bool IsTutorial()
        {
            return GameLogic.TypeOfGame != GameLogic.GameType.LOCAL_GAME && GameLogic.TypeOfGame != GameLogic.GameType.NETWORK_GAME;
        }

        /// <summary>
        /// Looks for the popover under the scene object named by the slot's id. Failing that, it
        /// searches the Popovers object's children for one whose mill, mine or iron works is this
        /// slot's building. It can return null.
        /// </summary>
        private ResourcePopoverController FindPopoverForBuildingSlot(BuildingSlot buildingSlot)
        {
            var buildingSlotArea = GameObject.Find(buildingSlot.UnityID);
            var popover = buildingSlotArea.GetComponentInChildren<ResourcePopoverController>();
            if (popover == null)
            {
                var popovers = GameObject.Find("Popovers");
                foreach (var p in popovers.GetComponentsInChildren<ResourcePopoverController>())
                {
                    if (buildingSlot.Building == p.CottonMill ||
                        buildingSlot.Building == p.CoalMine ||
                        buildingSlot.Building == p.IronWorks)
                    {
                        popover = p;
                        break;
                    }
                }
            }
            return popover;
        }

        /// <summary>
        /// Fetches the server's action log. When it is longer than the local copy and its last
        /// entry is not the last seen id, it stops polling, runs onSuccess, stores the new log and
        /// fires the arrival trigger. A failed request or an unchanged log does nothing, and the
        /// next poll tries again.
        /// </summary>
        private void GetActions(System.Action onSuccess)
        {
            Backend.GetActions(GameLogic.OnlineGame.Id, (statusCode, actions) =>
            {
                if (HttpStatusCode.OK.Equals(statusCode))
                {
                    if (actions.Count > GameLogic.OnlineGame.Actions.Count)
                    {
                        if (actions[actions.Count - 1].Key != GameLogic.OnlineGame.LoggedPlayer.LastSeenActionId)
                        {
                            Log.Debug("New actions");
                            // Polling stops before the log is replaced, so the machine leaves the
                            // wait state with one consistent log.
                            StopPollingNetworkGameActions();
                            onSuccess();
                            // Update game state with new actions
                            GameLogic.OnlineGame.Actions = actions;
                            gameplayStateMachine.Fire(GameplayTrigger.NetworkPlayerActionArrived);
                        }
                        else
                        {
                            Log.Debug("No new actions");
                        }
                    }
                    else
                    {
                        Log.Debug("No new actions");
                    }
                }
            });
        }

        /// <summary>
        /// Treats the game as changed when the server's current player differs, or when the player
        /// is the same but the rounds left in the era changed. Only then are the actions fetched,
        /// and the new player and era values are copied in once the actions arrive.
        /// </summary>
        private void GetGame()
        {
            Backend.GetGame(GameLogic.OnlineGame.Id, (statusCode, game) =>
            {
                if (statusCode.Equals(HttpStatusCode.OK))
                {
                    if (!GameLogic.OnlineGame.CurrentPlayer.PlayerId.Equals(game.CurrentPlayer.PlayerId) ||
                        (GameLogic.OnlineGame.CurrentPlayer.PlayerId.Equals(game.CurrentPlayer.PlayerId) &&
                         GameLogic.OnlineGame.RoundsTillEraOver != game.RoundsTillEraOver))
                    {
                        GetActions(() =>
                        {
                            // Update current player and era info
                            GameLogic.OnlineGame.CurrentPlayer = game.CurrentPlayer;
                            GameLogic.OnlineGame.RoundsTillEraOver = game.RoundsTillEraOver;
                            GameLogic.OnlineGame.Era = game.Era;
                        });
                    }
                    else
                    {
                        Log.Debug("Game not changed, waiting...");
                    }
                }
            });
        }

        /// <summary>
        /// Starts a background loop that schedules GetGame on the main thread and then waits 20
        /// seconds, repeating until the thread is interrupted. All backend calls and state machine
        /// triggers therefore run on the main thread.
        /// </summary>
        private void StartPollingNetworkGameActions()
        {
            PollingNetworkGameActionsThread = Loom.StartSingleThread(
                delegate
                {
                    while (true)
                    {
                        Loom.DispatchToMainThread(
                            delegate
                            {
                                GetGame();
                            }, false, true);
                        Loom.WaitForSeconds(20);
                    }
                },
                System.Threading.ThreadPriority.Normal, true);
        }

        /// <summary>
        /// Thread.Interrupt takes effect only once the polling thread blocks in a wait, sleep or
        /// join; a thread that is not alive is left alone.
        /// </summary>
        private void StopPollingNetworkGameActions()
        {
            if (PollingNetworkGameActionsThread != null && PollingNetworkGameActionsThread.IsAlive)
            {
                PollingNetworkGameActionsThread.Interrupt();
            }
        }

        #endregion
    }
}

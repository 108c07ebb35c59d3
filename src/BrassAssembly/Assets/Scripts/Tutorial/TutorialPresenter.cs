/*
 * Runs scripted tutorial chapters alongside gameplay, using a Stateless state machine for each
 * chapter next to the gameplay machine. StartTutorial subscribes to view events, finds the scene's
 * TutorialView and builds the chapter's machine. From then on, view events and gameplay
 * transitions become tutorial triggers, and each fires only when the current tutorial state
 * permits it. Each step's Entering callback shows the next popup, which first disables almost
 * every collider in the scene, then re-enables only the colliders the step wants the player to
 * touch. RedirectTrigger can hold back certain gameplay triggers, and FireRedirectedTrigger
 * replays them, called from the Exiting callbacks of certain steps.
 */
using System;
using Stateless;
using BrassInternals;
using UnityEngine;
using Action = System.Action;

namespace BrassUnity
{
    /// <summary>
    /// Holds the gameplay view given at construction and, once a chapter starts, that chapter's
    /// state machine and tutorial view. Every handler below dereferences the state machine, so
    /// StartTutorial must have run with one of the seven listed chapters before any event or
    /// transition reaches this class.
    /// </summary>
    public class TutorialPresenter
    {
        /// <summary>
        /// In StartTutorial, each value selects one TutorialStateMachine factory and the matching
        /// TutorialView start method. A value outside these seven leaves no state machine at all.
        /// </summary>
        public enum TutorialChapter
        {
            TUTORIAL_01_INTRODUCTION,
            TUTORIAL_02_BUILDING,
            TUTORIAL_03_ADVANCED_BUILDING_AND_DEVELOPMENT,
            TUTORIAL_04_COTTON,
            TUTORIAL_05,
            TUTORIAL_06,
            TUTORIAL_07
        }

        /// <summary>
        /// A parameterless callback holding one deferred gameplay trigger. RedirectTrigger builds
        /// it as a closure over the trigger and the gameplay state machine it was given.
        /// </summary>
        private delegate void RedirectedTrigger();

        /// <summary>
        /// Source of every UI event this class listens to, and of map scrolling and popup control.
        /// It is set once in the constructor and never replaced.
        /// </summary>
        private IGameplayView gameplayView;
        /// <summary>
        /// The running chapter's machine. It is null before StartTutorial and after a chapter value
        /// the switch does not list.
        /// </summary>
        private StateMachine<TutorialState, TutorialTrigger> tutorialStateMachine;
        /// <summary>
        /// Looked up by object name in StartTutorial, so it is null until a chapter starts;
        /// ShowNextPopup relies on it.
        /// </summary>
        private TutorialView tutorialView;
        /// <summary>
        /// The last gameplay trigger held back by RedirectTrigger. A newer redirect overwrites it,
        /// and running it through FireRedirectedTrigger does not clear it.
        /// </summary>
        private RedirectedTrigger redirectedTrigger;

        public TutorialPresenter(IGameplayView view)
        {
            gameplayView = view;
            // A new presenter reports no tutorial running, so transitions are ignored until
            // StartTutorial sets the flag.
            IsTutorialInProgress = false;
        }

        /// <summary>
        /// Gates GameplayStateMachineTransitionHandler: while false, gameplay transitions are
        /// ignored entirely. The setter is public, so code outside this class can switch it too.
        /// </summary>
        public bool IsTutorialInProgress { get; set; }

        /// <summary>
        /// Sets up one chapter in a fixed order: subscribe to view events, find the TutorialView,
        /// mark the tutorial as running, then build the chapter's machine and start the chapter in
        /// the view.
        /// </summary>
        public void StartTutorial(TutorialChapter chapter)
        {
            RegisterTriggerHandlers();
            // GameObject.Find returns only an active object with exactly this name, and the
            // chained GetComponent call assumes such an object exists.
            tutorialView = GameObject.Find("TutorialView").GetComponent<TutorialView>();

            IsTutorialInProgress = true;

            switch (chapter)
            {
                case TutorialChapter.TUTORIAL_01_INTRODUCTION:
                    // The machine is assigned before tutorialView.StartChapterOne runs, so it is
                    // already in place for any callback that starting the chapter causes. The same
                    // order holds for every case below.
                    tutorialStateMachine = TutorialStateMachine.CreateChapter01TutorialStateMachine(this);
                    tutorialView.StartChapterOne();
                    break;

                case TutorialChapter.TUTORIAL_02_BUILDING:
                    tutorialStateMachine = TutorialStateMachine.CreateChapter02TutorialStateMachine(this);
                    tutorialView.StartChapterTwo();
                    break;

                case TutorialChapter.TUTORIAL_03_ADVANCED_BUILDING_AND_DEVELOPMENT:
                    tutorialStateMachine = TutorialStateMachine.CreateChapter03TutorialStateMachine(this);
                    tutorialView.StartChapterThree();
                    break;

                case TutorialChapter.TUTORIAL_04_COTTON:
                    tutorialStateMachine = TutorialStateMachine.CreateChapter04TutorialStateMachine(this);
                    tutorialView.StartChapterFour();
                    break;

                case TutorialChapter.TUTORIAL_05:
                    tutorialStateMachine = TutorialStateMachine.CreateChapter05TutorialStateMachine(this);
                    tutorialView.StartChapterFive();
                    break;

                case TutorialChapter.TUTORIAL_06:
                    tutorialStateMachine = TutorialStateMachine.CreateChapter06TutorialStateMachine(this);
                    tutorialView.StartChapterSix();
                    break;

                case TutorialChapter.TUTORIAL_07:
                    tutorialStateMachine = TutorialStateMachine.CreateChapter07TutorialStateMachine(this);
                    tutorialView.StartChapterSeven();
                    break;
                
                // An unlisted chapter value leaves the machine null while IsTutorialInProgress
                // stays true.
                default:
                    tutorialStateMachine = null;
                    break;
            }
        }

        /// <summary>
        /// Turns a gameplay state machine transition into tutorial triggers, and only while a
        /// tutorial is running. Reaching ReadyToStartAction fires TutorialStarted first; then the
        /// transition's trigger is compared against a fixed list, and a match calls the handler
        /// that fires the corresponding tutorial trigger. Both parts can act on the same
        /// transition, in that order.
        /// </summary>
        public void GameplayStateMachineTransitionHandler(StateMachine<GameplayState, GameplayTrigger>.Transition transition)
        {
            if (IsTutorialInProgress)
            {
                // Any transition whose destination is ReadyToStartAction counts, whatever trigger
                // caused it. CanFire keeps TutorialStarted from firing in a state that does not
                // accept it.
                if (transition.Destination.Equals(GameplayState.ReadyToStartAction))
                {
                    if (tutorialStateMachine.CanFire(TutorialTrigger.TutorialStarted))
                    {
                        tutorialStateMachine.Fire(TutorialTrigger.TutorialStarted);
                    }
                }

                // Each handler called below checks CanFire itself, so a gameplay trigger the
                // current step does not expect is silently ignored.
                GameplayTrigger trigger = transition.Trigger;

                if (trigger.Equals(GameplayTrigger.StartBuildChecklist))
                {
                    // Starting the build checklist in gameplay is reported to the tutorial as the
                    // build menu opening.
                    BuildMenuOpenedHandler();
                }

                if (trigger.Equals(GameplayTrigger.BuildLocationSelected))
                {
                    // The gameplay trigger BuildLocationSelected maps to BuildingSpotSelected. The
                    // view's BuildingLocationSelected event reaches the tutorial trigger of that
                    // name separately, through RegisterTriggerHandlers.
                    BuildingSpotSelectedHandler();
                }

                if (trigger.Equals(GameplayTrigger.DiscardCardAnimationCompleted))
                {
                    // The tutorial learns of a discard only after the discard animation completes,
                    // not when the card is chosen.
                    CardDiscardedHandler();
                }

                if (trigger.Equals(GameplayTrigger.ActionConfirmCompleted))
                {
                    ActionConfirmedHandler();
                }

                if (trigger.Equals(GameplayTrigger.NewTurnPopupHideAnimationCompleted))
                {
                    NewTurnPopupClosedHandler();
                }

                if (trigger.Equals(GameplayTrigger.StartConnectChecklist))
                {
                    ConnectionMenuOpenedHandler();
                }

                if (trigger.Equals(GameplayTrigger.ConnectLocationSelected))
                {
                    ConnectionSpotSelectedHandler();
                }

                if (trigger.Equals(GameplayTrigger.DeliverCoalStepCompleted))
                {
                    // Completing the coal delivery step counts as coal transported; the iron step
                    // below follows the same pattern.
                    CoalTransportedHandler();
                }

                if (trigger.Equals(GameplayTrigger.StartDevelopChecklist))
                {
                    DevelopmentActionStartedHandler();
                }

                if (trigger.Equals(GameplayTrigger.DevelopCompleted))
                {
                    DevelopmentCompletedHandler();
                }

                if (trigger.Equals(GameplayTrigger.TakeIronStepCompleted))
                {
                    IronTransportedHandler();
                }

                if (trigger.Equals(GameplayTrigger.StartSellCottonChecklist))
                {
                    SellCottonActionStartedHandler();
                }

                if (trigger.Equals(GameplayTrigger.SellCottonSourceSelected))
                {
                    // The gameplay trigger SellCottonSourceSelected is distinct from the view
                    // event SellCottonSourceLocationSelected, and each drives its own tutorial
                    // trigger. The destination pair below is split the same way.
                    SellCottonSourceSelectedHandler();
                }

                if (trigger.Equals(GameplayTrigger.SellCottonDestinationSelected))
                {
                    SellCottonDestinationSelectedHandler();
                }

                if (trigger.Equals(GameplayTrigger.StartLoanChecklist))
                {
                    TakeLoanActionStartedHandler();
                }

                if (trigger.Equals(GameplayTrigger.PostActionAnimationsEnded))
                {
                    PostActionAnimationEndedHandler();
                }
            }
        }

        /// <summary>
        /// Lets the tutorial hold the gameplay machine on seven specific triggers. For each one, if
        /// the tutorial accepts its matching trigger, that trigger fires now and the gameplay
        /// trigger is stored for FireRedirectedTrigger; otherwise the gameplay trigger fires at
        /// once. Any other trigger passed in is neither fired nor stored by this method.
        /// </summary>
        public void RedirectTrigger(GameplayTrigger trigger, StateMachine<GameplayState, GameplayTrigger> gameplayStateMachine)
        {
            // Example: ActionEnded arrives while the tutorial can take NewTurnDetected.
            // NewTurnDetected fires, and gameplay stays where it is until an Exiting callback
            // calls FireRedirectedTrigger, which then fires ActionEnded on the captured gameplay
            // machine.
            if (trigger == GameplayTrigger.ActionEnded)
            {
                if (tutorialStateMachine.CanFire(TutorialTrigger.NewTurnDetected))
                {
                    // The tutorial trigger fires before the closure is stored. An exit callback
                    // that runs during this Fire therefore still sees the previously stored
                    // trigger, not this one.
                    tutorialStateMachine.Fire(TutorialTrigger.NewTurnDetected);
                    // The lambda captures the method's parameters, so the same gameplay machine
                    // and trigger are used whenever it runs later.
                    redirectedTrigger = () =>
                    {
                        gameplayStateMachine.Fire(trigger);
                    };
                }
                else
                {
                    gameplayStateMachine.Fire(trigger);
                }
            }

            if (trigger == GameplayTrigger.ActionAnimationCompleted)
            {
                // ActionAnimationCompleted is held back whenever the tutorial accepts
                // FlippingDetected.
                if (tutorialStateMachine.CanFire(TutorialTrigger.FlippingDetected))
                {
                    tutorialStateMachine.Fire(TutorialTrigger.FlippingDetected);
                    redirectedTrigger = () =>
                    {
                        gameplayStateMachine.Fire(trigger);
                    };
                }
                else
                {
                    gameplayStateMachine.Fire(trigger);
                }
            }

            // Each of the five end-of-era triggers from here on maps to a tutorial trigger of the
            // same name and follows the same hold-or-pass rule.
            if (trigger == GameplayTrigger.EndOfEraStarted)
            {
                if (tutorialStateMachine.CanFire(TutorialTrigger.EndOfEraStarted))
                {
                    tutorialStateMachine.Fire(TutorialTrigger.EndOfEraStarted);
                    redirectedTrigger = () =>
                    {
                        gameplayStateMachine.Fire(trigger);
                    };
                }
                else
                {
                    gameplayStateMachine.Fire(trigger);
                }
            }

            if (trigger == GameplayTrigger.EndOfEraSummaryClosed)
            {
                if (tutorialStateMachine.CanFire(TutorialTrigger.EndOfEraSummaryClosed))
                {
                    tutorialStateMachine.Fire(TutorialTrigger.EndOfEraSummaryClosed);
                    redirectedTrigger = () =>
                    {
                        gameplayStateMachine.Fire(trigger);
                    };
                }
                else
                {
                    gameplayStateMachine.Fire(trigger);
                }
            }

            if (trigger == GameplayTrigger.EndOfEraRetireConnectionsCompleted)
            {
                if (tutorialStateMachine.CanFire(TutorialTrigger.EndOfEraRetireConnectionsCompleted))
                {
                    tutorialStateMachine.Fire(TutorialTrigger.EndOfEraRetireConnectionsCompleted);
                    redirectedTrigger = () =>
                    {
                        gameplayStateMachine.Fire(trigger);
                    };
                }
                else
                {
                    gameplayStateMachine.Fire(trigger);
                }
            }

            if (trigger == GameplayTrigger.EndOfEraScoreForBuildingsCompleted)
            {
                if (tutorialStateMachine.CanFire(TutorialTrigger.EndOfEraScoreForBuildingsCompleted))
                {
                    tutorialStateMachine.Fire(TutorialTrigger.EndOfEraScoreForBuildingsCompleted);
                    redirectedTrigger = () =>
                    {
                        gameplayStateMachine.Fire(trigger);
                    };
                }
                else
                {
                    gameplayStateMachine.Fire(trigger);
                }
            }

            if (trigger == GameplayTrigger.EndOfEraCompleted)
            {
                if (tutorialStateMachine.CanFire(TutorialTrigger.EndOfEraCompleted))
                {
                    tutorialStateMachine.Fire(TutorialTrigger.EndOfEraCompleted);
                    redirectedTrigger = () =>
                    {
                        gameplayStateMachine.Fire(trigger);
                    };
                }
                else
                {
                    gameplayStateMachine.Fire(trigger);
                }
            }           
        }

        /// <summary>
        /// Runs the last held gameplay trigger, and does nothing when none has been stored. The
        /// delegate stays set afterwards, so a second call fires the same gameplay trigger again.
        /// </summary>
        public void FireRedirectedTrigger()
        {
            if (redirectedTrigger != null)
            {
                redirectedTrigger();
            }
        }

        public void IdleEntering()
        {

        }

        /// <summary>
        /// Wires the view events this presenter listens to onto its handlers. Most names match, but
        /// CardsShowAnimationComplete feeds CardMenuOpenedHandler. Triggers that come from gameplay
        /// are not wired here; they arrive through GameplayStateMachineTransitionHandler.
        /// </summary>
        private void RegisterTriggerHandlers()
        {
            gameplayView.TutorialAdvanced += new TutorialAdvancedHandler(TutorialAdvancedHandler);
            gameplayView.ReportOpened += new ReportOpenedHandler(ReportOpenedHandler);
            gameplayView.ReportClosed += new ReportClosedHandler(ReportClosedHandler);
            gameplayView.CardsShowAnimationComplete += new CardsShowAnimationCompleteHandler(CardMenuOpenedHandler);
            gameplayView.BuildingLocationSelected += new BuildingLocationSelectedHandler(BuildingLocationSelectedHandler);
            gameplayView.ConnectionLocationSelected += new ConnectionLocationSelectedHandler(ConnectionLocationSelectedHandler);
            gameplayView.CoalPopoversOpened += new CoalPopoversOpenedHandler(CoalPopoversOpenedHandler);
            gameplayView.DevelopmentMenuOpened += new DevelopmentMenuOpenedHandler(DevelopmentMenuOpenedHandler);
            gameplayView.DevelopmentDetailsOpened += new DevelopmentDetailsOpenedHandler(DevelopmentDetailsOpenedHandler);
            gameplayView.DevelopmentDetailsClosed += new DevelopmentDetailsClosedHandler(DevelopmentDetailsClosedHandler);
            gameplayView.IronPopoversOpened += new IronPopoversOpenedHandler(IronPopoversOpenedHandler);
            gameplayView.SellCottonSourceLocationSelected += new SellCottonSourceLocationSelectedHandler(SellCottonSourceLocationSelectedHandler);
            gameplayView.SellCottonDestinationLocationSelected += new SellCottonDestinationLocationSelectedHandler(SellCottonDestinationLocationSelectedHandler);
            // The last two events are plain Action delegates rather than named handler types, so
            // they are wrapped in Action.
            gameplayView.LoanAmountSelected += new Action(LoanAmountSelectedHandler);
            gameplayView.ComplexActionPopupAnimationCompleted += new Action(ComplexActionPopupAnimationCompletedHandler);
        }

        /// <summary>
        /// Every trigger handler in this class has this shape. Stateless rejects a trigger the
        /// current state does not permit, so CanFire is checked first and an unexpected event is
        /// simply dropped.
        /// </summary>
        public void TutorialAdvancedHandler()
        {
            if (tutorialStateMachine.CanFire(TutorialTrigger.TutorialAdvanced))
            {
                tutorialStateMachine.Fire(TutorialTrigger.TutorialAdvanced);
            }
        }

        /// <summary>
        /// State callbacks, one per tutorial step. Each entering callback blocks the scene and
        /// advances the tutorial view by one popup; steps that need a player action then re-enable
        /// the relevant colliders.
        /// </summary>
        public void C01S01Entering()
        {
            ShowNextPopup();
        }

        public void C01S02Entering()
        {
            ShowNextPopup();
        }

        public void C01S03Entering()
        {
            ShowNextPopup();
        }

        public void C01S04Entering()
        {
            ShowNextPopup();
        }

        public void C01S05Entering()
        {
            ShowNextPopup();
        }

        public void C01S06Entering()
        {
            ShowNextPopup();
        }

        public void C02S01Entering()
        {
            ShowNextPopup();
        }

        public void C02S02Entering()
        {
            ShowNextPopup();
        }

        public void C02S03Entering()
        {
            ShowNextPopup();
        }

        public void C02S04Entering()
        {
            ShowNextPopup();
        }

        public void C02S05Entering()
        {
            ShowNextPopup();
        }

        public void C02S06Entering()
        {
            ShowNextPopup();
        }

        public void C02S07Entering()
        {
            ShowNextPopup();
        }

        public void C02S08Entering()
        {
            ShowNextPopup();
            // Unblocking must follow ShowNextPopup, because ShowNextPopup disables nearly every
            // collider first. In the reverse order, the button enabled here would be disabled
            // again.
            UnblockUI("01. ActionBuildIndustry");
        }

        public void C02S09Entering()
        {
            ShowNextPopup();
            // The slot is enabled right away, while the map scroll runs with an empty completion
            // callback, so nothing waits for the scroll to finish.
            UnblockUI("BuildingSlot_Preston_CottonMill_Port_Instance0");
            gameplayView.ScrollMapToRegion(GameLogic.GetRegion("Preston"), () => { }); 
        }

        public void C02S10Entering()
        {
            ShowNextPopup();
            // A slash-separated name makes GameObject.Find walk the hierarchy by path, so this
            // matches only an active item under SelectionPopup/Popup/ItemList.
            UnblockUI("SelectionPopup/Popup/ItemList/CottonMill_Tech1_Red_Instance0");
        }

        public void C02S11Entering()
        {
            ShowNextPopup();
            // Enables the container's own collider, if it has one, and those of its active
            // children, so any card in the hand can be picked.
            UnblockAllInsideUI("CardsContainer");
        }

        public void C02S12Entering()
        {
            ShowNextPopup();
        }

        public void C02S13Entering()
        {
            ShowNextPopup();
        }

        public void C02S14Entering()
        {
            ShowNextPopup();
        }

        /// <summary>
        /// Leaving this step releases the gameplay trigger that RedirectTrigger held back, letting
        /// the gameplay machine move on.
        /// </summary>
        public void C02S14Exiting()
        {
            FireRedirectedTrigger();
        }

        public void C02S15Entering()
        {
            ShowNextPopup();
        }

        public void C02S15aEntering()
        {
            ShowNextPopup();
        }

        public void C02S15bEntering()
        {
            ShowNextPopup();
        }

        public void C02S15bExiting()
        {
            FireRedirectedTrigger();
        }

        public void C02S16Entering()
        {
            ShowNextPopup();
            UnblockUI("NewTurnPopup/Popup/NormalLayout/PlayButton");
        }

        public void C02S17Entering()
        {
            ShowNextPopup();
        }

        public void C02S18Entering()
        {
            ShowNextPopup();
        }

        public void C02S19Entering()
        {
            ShowNextPopup();
        }

        public void C02S20Entering()
        {
            ShowNextPopup();
            UnblockUI("02. ActionBuildConnection");
        }

        public void C02S21Entering()
        {
            ShowNextPopup();
            UnblockAllInsideUI("CardsContainer");
        }

        public void C02S22Entering()
        {
            ShowNextPopup();
            // Unlike the region scrolls, this step does its unblocking in the completion callback.
            // When the scroll ends, it blocks every collider again and enables only the
            // Preston_Wigan highlight, so the final collider state is set after the scroll has
            // finished.
            gameplayView.ScrollMapToConnection(GameLogic.GetRegion("Preston"), GameLogic.GetRegion("Wigan"), () => 
            {
                BlockUI();
                UnblockUI("Preston_Wigan/Highlight");
            });
        }

        public void C02S23Entering()
        {
            ShowNextPopup();
            UnblockUI("SelectionPopup/Popup/ItemList/BrassInternals.Region_BrassInternals.Region");
        }

        public void C02S24Entering()
        {
            ShowNextPopup();
        }

        public void C02S25Entering()
        {
            ShowNextPopup();
        }

        public void C02S26Entering()
        {
            ShowNextPopup();
        }

        public void C02S27Entering()
        {
            ShowNextPopup();
            UnblockUI("01. ActionBuildIndustry");
        }

        public void C02S28Entering()
        {
            ShowNextPopup();
            UnblockUI("BuildingSlot_Wigan_CoalMine_Instance0");
            gameplayView.ScrollMapToRegion(GameLogic.GetRegion("Wigan"), () => { }); 
        }

        public void C02S29Entering()
        {
            ShowNextPopup();
            UnblockUI("SelectionPopup/Popup/ItemList/CoalMine_Tech1_Red_Instance0");
        }

        public void C02S30Entering()
        {
            ShowNextPopup();
            UnblockAllInsideUI("CardsContainer");
        }

        public void C02S31Entering()
        {
            ShowNextPopup();
        }

        public void C02S32Entering()
        {
            ShowNextPopup();
        }

        //** C03 **//
        public void C03S01Entering()
        {
            ShowNextPopup();
        }

        public void C03S02Entering()
        {
            ShowNextPopup();
        }

        public void C03S03Entering()
        {
            ShowNextPopup();
        }

        public void C03S04Entering()
        {
            ShowNextPopup();
            UnblockUI("01. ActionBuildIndustry");
        }

        public void C03S05Entering()
        {
            ShowNextPopup();
            UnblockUI("BuildingSlot_Blackburn_IronWorks_Instance0");
            gameplayView.ScrollMapToRegion(GameLogic.GetRegion("Blackburn"), () => { }); 
        }

        public void C03S06Entering()
        {
            ShowNextPopup();
            UnblockUI("SelectionPopup/Popup/ItemList/IronWorks_Tech1_Red_Instance0");
        }

        public void C03S07Entering()
        {
            ShowNextPopup();
            UnblockAllInsideUI("CardsContainer");
        }

        public void C03S08Entering()
        {
            ShowNextPopup();
            // Three separate lookups enable the popover container, the mine's popover and the mine
            // slot itself. Each is found independently, and any that is missing is skipped without
            // error.
            UnblockAllInsideUI("Popovers");
            UnblockAllInsideUI("BuildingSlot_Wigan_CoalMine_Instance1/ResourcePopover(Clone)");
            UnblockAllInsideUI("BuildingSlot_Wigan_CoalMine_Instance1");
            gameplayView.ScrollMapToConnection(GameLogic.GetRegion("Blackburn"), GameLogic.GetRegion("Wigan"), () => { }); 
        }

        public void C03S09Entering()
        {
            ShowNextPopup();
        }

        public void C03S10Entering()
        {
            ShowNextPopup();
        }

        public void C03S11Entering()
        {
            ShowNextPopup();
        }

        public void C03S12Entering()
        {
            ShowNextPopup();
        }

        public void C03S13Entering()
        {
            ShowNextPopup();
        }

        public void C03S14Entering()
        {
            ShowNextPopup();
        }

        public void C03S15Entering()
        {
            ShowNextPopup();
            UnblockUI("04. ActionDevelop");
        }

        public void C03S16Entering()
        {
            ShowNextPopup();
            UnblockAllInsideUI("CardsContainer");
        }

        public void C03S17Entering()
        {
            ShowNextPopup();
            // The instance suffix picks one specific mill in the industries summary; C03S21 later
            // enables the next instance.
            UnblockUI("IndustriesSummary/CottonMill_Tech1_Red_Instance1");
        }

        public void C03S18Entering()
        {
            ShowNextPopup();
            UnblockUI("DevelopButton");
        }

        public void C03S19Entering()
        {
            ShowNextPopup();
            UnblockAllInsideUI("Popovers");
            UnblockAllInsideUI("BuildingSlot_Blackburn_IronWorks_Instance0/ResourcePopover(Clone)");
            UnblockAllInsideUI("BuildingSlot_Blackburn_IronWorks_Instance0");
            gameplayView.ScrollMapToRegion(GameLogic.GetRegion("Blackburn"), () => { }); 
        }

        public void C03S20Entering()
        {
            ShowNextPopup();
            // Only the OK button of the question popup is enabled in this step.
            UnblockUI("QuestionPopup/Popup/OkButton");
        }

        public void C03S21Entering()
        {
            ShowNextPopup();
            UnblockUI("IndustriesSummary/CottonMill_Tech1_Red_Instance2");
        }

        public void C03S22Entering()
        {
            ShowNextPopup();
            UnblockUI("DevelopButton");
        }

        public void C03S23Entering()
        {
            ShowNextPopup();
            UnblockAllInsideUI("Popovers");
            UnblockAllInsideUI("BuildingSlot_Blackburn_IronWorks_Instance0/ResourcePopover(Clone)");
            UnblockAllInsideUI("BuildingSlot_Blackburn_IronWorks_Instance0");
        }

        public void C03S24Entering()
        {
            ShowNextPopup();
        }

        //** C04 **//
        public void C04S01Entering()
        {
            ShowNextPopup();
        }

        public void C04S02Entering()
        {
            ShowNextPopup();
        }

        public void C04S03Entering()
        {
            ShowNextPopup();
        }

        public void C04S04Entering()
        {
            ShowNextPopup();
        }

        public void C04S05Entering()
        {
            ShowNextPopup();
            // C04S05 and C04S07 both enable the same ship action button.
            UnblockUI("03. ActionShip");
        }

        public void C04S06Entering()
        {
            ShowNextPopup();
        }

        public void C04S07Entering()
        {
            ShowNextPopup();
            UnblockUI("03. ActionShip");
        }

        public void C04S08Entering()
        {
            ShowNextPopup();
            UnblockAllInsideUI("CardsContainer");
        }

        public void C04S09Entering()
        {
            ShowNextPopup();
            UnblockUI("BuildingSlot_Preston_CottonMill_Port_Instance0");
            // Two slots are enabled, so either building can be chosen, but the map scrolls only to
            // Preston.
            UnblockUI("BuildingSlot_Warrington & Runcorn_CottonMill_CoalMine_Instance0");
            gameplayView.ScrollMapToRegion(GameLogic.GetRegion("Preston"), () => { }); 
        }

        public void C04S10Entering()
        {
            ShowNextPopup();
            UnblockUI("SelectionPopup/Popup/ItemList/CottonMill_Tech1_Red_Instance1");
            UnblockUI("SelectionPopup/Popup/ItemList/CottonMill_Tech1_Red_Instance0");
        }

        public void C04S11Entering()
        {
            ShowNextPopup();
            UnblockUI("BuildingSlot_Warrington & Runcorn_Port_Instance0");
            UnblockUI("BuildingSlot_Liverpool_Port_Instance0");
            gameplayView.ScrollMapToRegion(GameLogic.GetRegion("Warrington & Runcorn"), () => { });
        }

        public void C04S12Entering()
        {
            ShowNextPopup();
            UnblockUI("SelectionPopup/Popup/ItemList/DistantMarket");
        }

        public void C04S13Entering()
        {
            ShowNextPopup();
            // This uses the full path to the lottery buttons. C04S19 later looks up LotteryButtons
            // by its bare name, which matches the first active object with that name anywhere in
            // the scene.
            UnblockAllInsideUI("SellCottonToDistantMarketLoteryPopup/Popup/LotteryButtons");
        }

        public void C04S14Entering()
        {
            ShowNextPopup();
            UnblockUI("QuestionPopup/Popup/OkButton");
        }

        public void C04S15Entering()
        {
            ShowNextPopup();
            UnblockUI("BuildingSlot_Warrington & Runcorn_CottonMill_CoalMine_Instance0");
            UnblockUI("BuildingSlot_Preston_CottonMill_Port_Instance0");
            gameplayView.ScrollMapToRegion(GameLogic.GetRegion("Warrington & Runcorn"), () => { });
        }

        public void C04S16Entering()
        {
            ShowNextPopup();
            UnblockUI("SelectionPopup/Popup/ItemList/CottonMill_Tech1_Red_Instance0");
            UnblockUI("SelectionPopup/Popup/ItemList/CottonMill_Tech1_Red_Instance1");
        }

        public void C04S17Entering()
        {
            ShowNextPopup();
            UnblockUI("BuildingSlot_Liverpool_Port_Instance0");
            UnblockUI("BuildingSlot_Warrington & Runcorn_Port_Instance0");
            gameplayView.ScrollMapToRegion(GameLogic.GetRegion("Liverpool"), () => { });
        }

        public void C04S18Entering()
        {
            ShowNextPopup();
            UnblockUI("SelectionPopup/Popup/ItemList/Port_Tech1_Red_Instance0");
            UnblockUI("SelectionPopup/Popup/ItemList/Port_Tech1_Yellow_Instance0");
        }

        public void C04S19Entering()
        {
            ShowNextPopup();
            UnblockAllInsideUI("LotteryButtons");
        }

        public void C04S20Entering()
        {
            ShowNextPopup();
        }

        public void C04S21Entering()
        {
            ShowNextPopup();
        }

        public void C04S21Exiting()
        {
            // Leaving the last cotton step hides the distant-market lottery popup through the
            // view.
            gameplayView.HideSellCottonToDistantMarketLotteryPopup();
        }

        public void C05S01Entering()
        {
            ShowNextPopup();
        }

        public void C05S02Entering()
        {
            ShowNextPopup();
        }

        public void C05S03Entering()
        {
            ShowNextPopup();
            UnblockUI("05. ActionTakeLoan");
        }

        public void C05S04Entering()
        {
            ShowNextPopup();
            UnblockAllInsideUI("CardsContainer");
        }

        public void C05S05Entering()
        {
            ShowNextPopup();
            // Only the Loan30 button and the money track are enabled, so that is the only loan
            // control the player can use here.
            UnblockUI("LoanPopup/Popup/LoanButtons/Loan30");
            UnblockUI("LoanPopup/Popup/Track/MoneyTrack(Clone)");
        }

        public void C05S06Entering()
        {
            ShowNextPopup();
            UnblockUI("LoanPopup/Popup/ConfirmButton");
            UnblockUI("LoanPopup/Popup/Track/MoneyTrack(Clone)");
        }

        public void C05S07Entering()
        {
            ShowNextPopup();
        }

        public void C05S08Entering()
        {
            ShowNextPopup();
        }

        public void C06S01Entering()
        {
            // The view updates the game before this chapter's first popup appears.
            gameplayView.UpdateGame();
            ShowNextPopup();
        }

        public void C06S02Entering()
        {
            ShowNextPopup();
        }

        public void C06S03Entering()
        {
            ShowNextPopup();
        }

        public void C06S03Exiting()
        {
            // Chapter six releases held gameplay triggers when leaving steps 3, 5, 7 and 9.
            FireRedirectedTrigger();
        }

        public void C06S04Entering()
        {
            ShowNextPopup();
            // The report popup's close button is the only popup control enabled in this step.
            UnblockUI("GameReportPopup/Popup/CloseButton");
        }

        public void C06S05Entering()
        {
            ShowNextPopup();
        }

        public void C06S05Exiting()
        {
            FireRedirectedTrigger();
        }

        public void C06S06Entering()
        {
            ShowNextPopup();
        }

        public void C06S07Entering()
        {
            ShowNextPopup();
        }

        public void C06S07Exiting()
        {
            FireRedirectedTrigger();
        }

        public void C06S08Entering()
        {
            ShowNextPopup();
        }

        public void C06S09Entering()
        {
            ShowNextPopup();
        }

        public void C06S09Exiting()
        {
            FireRedirectedTrigger();
        }

        public void C06S10Entering()
        {
            ShowNextPopup();
            UnblockUI("GameReportPopup/Popup/CloseButton");
        }

        public void C06S11Entering()
        {
            ShowNextPopup();
        }

        public void C07S01Entering()
        {
            ShowNextPopup();
        }

        public void C07S02Entering()
        {
            ShowNextPopup();
        }

        public void C07S03Entering()
        {
            ShowNextPopup();
        }

        public void C07S04Entering()
        {
            ShowNextPopup();
            UnblockUI("01. ActionBuildIndustry");
        }

        public void C07S05Entering()
        {
            ShowNextPopup();
            UnblockUI("BuildingSlot_Bolton_IronWorks_Instance0");
            gameplayView.ScrollMapToRegion(GameLogic.GetRegion("Bolton"), () => { }); 
        }

        public void C07S06Entering()
        {
            ShowNextPopup();
            UnblockUI("SelectionPopup/Popup/ItemList/IronWorks_Tech1_Red_Instance0");
        }

        public void C07S07Entering()
        {
            ShowNextPopup();
            UnblockAllInsideUI("CardsContainer");
        }

        public void C07S08Entering()
        {
            ShowNextPopup();
            // Only this one coal price cell under Markets is enabled.
            UnblockUI("Markets/02. Details/01. CoalTab/CoalPrice05");
        }

        public void C07S09Entering()
        {
            ShowNextPopup();
        }

        public void C07S10Entering()
        {
            ShowNextPopup();
            gameplayView.ShowIronMarketTab(false);
        }

        public void C07S10Exiting()
        {
            FireRedirectedTrigger();
        }

        public void C07S11Entering()
        {
            ShowNextPopup();
        }

        public void C07S12Entering()
        {
            ShowNextPopup();
        }

        /// <summary>
        /// Reached through the view's ReportOpened event, subscribed in RegisterTriggerHandlers.
        /// </summary>
        public void ReportOpenedHandler()
        {
            if (tutorialStateMachine.CanFire(TutorialTrigger.ReportOpened))
            {
                tutorialStateMachine.Fire(TutorialTrigger.ReportOpened);
            }
        }

        public void ReportClosedHandler()
        {
            if (tutorialStateMachine.CanFire(TutorialTrigger.ReportClosed))
            {
                tutorialStateMachine.Fire(TutorialTrigger.ReportClosed);
            }
        }
        
        /// <summary>
        /// Fires CardMenuOpened once the view's card show animation completes.
        /// </summary>
        public void CardMenuOpenedHandler()
        {
            if (tutorialStateMachine.CanFire(TutorialTrigger.CardMenuOpened))
            {
                tutorialStateMachine.Fire(TutorialTrigger.CardMenuOpened);
            }
        }

        /// <summary>
        /// Called from GameplayStateMachineTransitionHandler on StartBuildChecklist, not from a
        /// view event.
        /// </summary>
        public void BuildMenuOpenedHandler()
        {
            if (tutorialStateMachine.CanFire(TutorialTrigger.BuildMenuOpened))
            {
                tutorialStateMachine.Fire(TutorialTrigger.BuildMenuOpened);
            }
        }

        public void BuildingLocationSelectedHandler()
        {
            if (tutorialStateMachine.CanFire(TutorialTrigger.BuildingLocationSelected))
            {
                tutorialStateMachine.Fire(TutorialTrigger.BuildingLocationSelected);
            }
        }

        /// <summary>
        /// The gameplay path for selecting a spot; BuildingLocationSelectedHandler above is the
        /// path for the view event.
        /// </summary>
        public void BuildingSpotSelectedHandler()
        {
            if (tutorialStateMachine.CanFire(TutorialTrigger.BuildingSpotSelected))
            {
                tutorialStateMachine.Fire(TutorialTrigger.BuildingSpotSelected);
            }
        }

        public void CardDiscardedHandler()
        {
            if (tutorialStateMachine.CanFire(TutorialTrigger.CardDiscarded))
            {
                tutorialStateMachine.Fire(TutorialTrigger.CardDiscarded);
            }
        }

        public void ActionConfirmedHandler()
        {
            if (tutorialStateMachine.CanFire(TutorialTrigger.ActionConfirmed))
            {
                tutorialStateMachine.Fire(TutorialTrigger.ActionConfirmed);
            }
        }

        public void NewTurnPopupClosedHandler()
        {
            if (tutorialStateMachine.CanFire(TutorialTrigger.NewTurnPopupClosed))
            {
                tutorialStateMachine.Fire(TutorialTrigger.NewTurnPopupClosed);
            }
        }

        public void ConnectionMenuOpenedHandler()
        {
            if (tutorialStateMachine.CanFire(TutorialTrigger.ConnectionMenuOpened))
            {
                tutorialStateMachine.Fire(TutorialTrigger.ConnectionMenuOpened);
            }
        }

        public void ConnectionLocationSelectedHandler()
        {
            if (tutorialStateMachine.CanFire(TutorialTrigger.ConnectionLocationSelected))
            {
                tutorialStateMachine.Fire(TutorialTrigger.ConnectionLocationSelected);
            }
        }

        public void ConnectionSpotSelectedHandler()
        {
            if (tutorialStateMachine.CanFire(TutorialTrigger.ConnectionSpotSelected))
            {
                tutorialStateMachine.Fire(TutorialTrigger.ConnectionSpotSelected);
            }
        }

        public void CoalPopoversOpenedHandler()
        {
            if (tutorialStateMachine.CanFire(TutorialTrigger.CoalPopoversOpened))
            {
                tutorialStateMachine.Fire(TutorialTrigger.CoalPopoversOpened);
            }
        }

        public void CoalTransportedHandler()
        {
            if (tutorialStateMachine.CanFire(TutorialTrigger.CoalTransported))
            {
                tutorialStateMachine.Fire(TutorialTrigger.CoalTransported);
            }
        }

        public void DevelopmentMenuOpenedHandler()
        {
            if (tutorialStateMachine.CanFire(TutorialTrigger.DevelopmentMenuOpened))
            {
                tutorialStateMachine.Fire(TutorialTrigger.DevelopmentMenuOpened);
            }
        }

        public void DevelopmentDetailsOpenedHandler()
        {
            if (tutorialStateMachine.CanFire(TutorialTrigger.DevelopmentDetailsOpened))
            {
                tutorialStateMachine.Fire(TutorialTrigger.DevelopmentDetailsOpened);
            }
        }

        public void DevelopmentDetailsClosedHandler()
        {
            if (tutorialStateMachine.CanFire(TutorialTrigger.DevelopmentDetailsClosed))
            {
                tutorialStateMachine.Fire(TutorialTrigger.DevelopmentDetailsClosed);
            }
        }

        public void DevelopmentActionStartedHandler()
        {
            if (tutorialStateMachine.CanFire(TutorialTrigger.DevelopmentActionStarted))
            {
                tutorialStateMachine.Fire(TutorialTrigger.DevelopmentActionStarted);
            }
        }

        public void IronPopoversOpenedHandler()
        {
            if (tutorialStateMachine.CanFire(TutorialTrigger.IronPopoversOpened))
            {
                tutorialStateMachine.Fire(TutorialTrigger.IronPopoversOpened);
            }
        }

        public void IronTransportedHandler()
        {
            if (tutorialStateMachine.CanFire(TutorialTrigger.IronTransported))
            {
                tutorialStateMachine.Fire(TutorialTrigger.IronTransported);
            }
        }

        public void DevelopmentCompletedHandler()
        {
            if (tutorialStateMachine.CanFire(TutorialTrigger.DevelopmentCompleted))
            {
                tutorialStateMachine.Fire(TutorialTrigger.DevelopmentCompleted);
            }
        }

        public void SellCottonActionStartedHandler()
        {
            if (tutorialStateMachine.CanFire(TutorialTrigger.SellCottonActionStarted))
            {
                tutorialStateMachine.Fire(TutorialTrigger.SellCottonActionStarted);
            }
        }

        public void SellCottonSourceLocationSelectedHandler()
        {
            if (tutorialStateMachine.CanFire(TutorialTrigger.SellCottonSourceLocationSelected))
            {
                tutorialStateMachine.Fire(TutorialTrigger.SellCottonSourceLocationSelected);
            }
        }

        public void SellCottonSourceSelectedHandler()
        {
            if (tutorialStateMachine.CanFire(TutorialTrigger.SellCottonSourceSelected))
            {
                tutorialStateMachine.Fire(TutorialTrigger.SellCottonSourceSelected);
            }
        }

        public void SellCottonDestinationLocationSelectedHandler()
        {
            if (tutorialStateMachine.CanFire(TutorialTrigger.SellCottonDestinationLocationSelected))
            {
                tutorialStateMachine.Fire(TutorialTrigger.SellCottonDestinationLocationSelected);
            }
        }

        public void SellCottonDestinationSelectedHandler()
        {
            if (tutorialStateMachine.CanFire(TutorialTrigger.SellCottonDestinationSelected))
            {
                tutorialStateMachine.Fire(TutorialTrigger.SellCottonDestinationSelected);
            }
        }

        /// <summary>
        /// The only route to ComplexActionPopupAnimationCompleted is the view event of the same
        /// name.
        /// </summary>
        public void ComplexActionPopupAnimationCompletedHandler()
        {
            if (tutorialStateMachine.CanFire(TutorialTrigger.ComplexActionPopupAnimationCompleted))
            {
                tutorialStateMachine.Fire(TutorialTrigger.ComplexActionPopupAnimationCompleted);
            }
        }

        public void TakeLoanActionStartedHandler()
        {
            if (tutorialStateMachine.CanFire(TutorialTrigger.TakeLoanActionStarted))
            {
                tutorialStateMachine.Fire(TutorialTrigger.TakeLoanActionStarted);
            }
        }

        /// <summary>
        /// Fired by the view's LoanAmountSelected event; TakeLoanActionStarted comes from gameplay
        /// instead.
        /// </summary>
        public void LoanAmountSelectedHandler()
        {
            if (tutorialStateMachine.CanFire(TutorialTrigger.LoanAmountSelected))
            {
                tutorialStateMachine.Fire(TutorialTrigger.LoanAmountSelected);
            }
        }

        /// <summary>
        /// Called on PostActionAnimationsEnded, the last gameplay trigger in the transition
        /// handler's list.
        /// </summary>
        public void PostActionAnimationEndedHandler()
        {
            if (tutorialStateMachine.CanFire(TutorialTrigger.PostActionAnimationEnded))
            {
                tutorialStateMachine.Fire(TutorialTrigger.PostActionAnimationEnded);
            }
        }

        //*** UI METHODS ***//
        private void ShowNextPopup()
        {
            // Blocking happens before the view shows the popup, so callers must re-enable
            // colliders only after this returns.
            BlockUI();
            tutorialView.ShowNextPopup();
        }

        /// <summary>
        /// Disables the collider of every active object in the scene except five controls named
        /// here, which stay clickable through every step. Matching is by object name only, so any
        /// object with one of these names is spared. A collider disabled here stays off until
        /// UnblockUI or UnblockAllInsideUI turns it back on.
        /// </summary>
        private void BlockUI()
        {
            // FindObjectsOfType returns components on active objects only, so a collider on an
            // object that becomes active later is not disabled by this pass.
            Collider[] colliders = (Collider[])UnityEngine.Object.FindObjectsOfType(typeof(Collider));
            foreach (Collider col in colliders)
            {
                if (col.gameObject.name != "MenuButton" &&
                    col.gameObject.name != "GameWindow" &&
                    col.gameObject.name != "BackButton" &&
                    col.gameObject.name != "BackToMenuButton" &&
                    col.gameObject.name != "CheckboxButton")
                {
                    col.enabled = false;
                }
            }
        }

        /// <summary>
        /// Re-enables the collider on one object found by name or path; if no active object
        /// matches, nothing changes. A found object must carry a Collider, because the result of
        /// GetComponent is used directly.
        /// </summary>
        private void UnblockUI(string id)
        {
            GameObject go = GameObject.Find(id);
            if (go != null)
            {
                Collider col = go.GetComponent<Collider>();
                col.enabled = true;
            }
        }

        /// <summary>
        /// Re-enables the colliders on the named object and on all its active descendants; a
        /// missing object is ignored.
        /// </summary>
        private void UnblockAllInsideUI(string id)
        {
            GameObject go = GameObject.Find(id);
            if (go != null)
            {
                Collider[] colliders = go.GetComponentsInChildren<Collider>();
                foreach (Collider col in colliders)
                {
                    col.enabled = true;
                }
            }
        }
    }
}

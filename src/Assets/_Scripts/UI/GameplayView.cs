/*
 * Acts as the Unity-side view of the gameplay screen. At Awake it finds every UI controller in the
 * scene, builds a GameplayPresenter around itself, and wires controller events to its handler
 * methods. User clicks flow from the controllers through those handlers into Presenter calls, and
 * the presenter drives the screen back through the public Show, Hide, Enable and animation
 * methods. Animation completions return through controller events or nested callbacks and are
 * re-raised as this view's events. Start hides the panels and raises GameLoaded, and OnDestroy
 * unsubscribes the handlers and destroys the presenter.
 */
using Holoville.HOTween;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using BrassInternals;
using Action = System.Action;

namespace BrassUnity
{	
	/// <summary>
	/// Decisions about what to show are passed to Presenter. The class keeps the controller
	/// references, the board transform and the last camera bounds, and it changes the global
	/// HOTween and Time scales.
	/// </summary>
	public class GameplayView : MonoBehaviour, IGameplayView
	{				
		#region View Delegates

		/// <summary>
		/// Each event in this region starts with an empty delegate, so raising it with no
		/// subscribers does not throw a NullReferenceException. The animation-complete events let
		/// subscribers carry on once a visual sequence has finished.
		/// </summary>
		public event GameLoadedHandler GameLoaded = delegate() {};
		public event ActionChecklistShowAnimationCompleteHandler ActionChecklistShowAnimationComplete = delegate() {};
		public event ConfirmActionStepAnimationCompleteHandler ConfirmActionStepAnimationComplete = delegate() {};
		public event CardsShowAnimationCompleteHandler CardsShowAnimationComplete = delegate() {};
		public event CardsHideAnimationCompleteHandler CardsHideAnimationComplete = delegate() {};
		public event CardDiscardAnimationCompleteHandler CardDiscardAnimationComplete = delegate() {};
		public event CardsAddAnimationCompleteHandler CardsAddAnimationComplete = delegate() {};
		public event MarketsHideCompleteHandler MarketsHideComplete = delegate() {};
		public event ResupplyAnimationEndedCompleteHandler ResupplyAnimationComplete = delegate() {};
		public event IndustryFlippedAnimationCompleteHandler IndustryFlippedAnimationComplete = delegate() {};
		/// <summary>
		/// This is the only completion event here that carries an argument: the selection popup's
		/// wasCanceled flag, passed through unchanged by SelectionPopupCloseCompleteHandler.
		/// </summary>
		public event SelectionPopupCloseCompleteHandler SelectionPopupCloseComplete = delegate(bool a) {};
		public event InfoPopupCloseCompleteHandler InfoPopupCloseComplete = delegate() {};
		public event IndustryDetailsCloseCompleteHandler IndustryDetailsCloseComplete = delegate() {};
		public event DeliverCoalAnimationCompleteHandler DeliverCoalAnimationComplete = delegate() {};
		public event TakeIronAnimationCompleteHandler TakeIronAnimationComplete = delegate() {};
		public event Action EraSummaryClosed = delegate() {};
		public event SellCottonLoteryAnimationCompleteHandler SellCottonLoteryAnimationComplete = delegate() {};

		/// <summary>
		/// These events report moments the user can see, such as a menu or popover opening.
		/// TutorialAdvanced is raised only through AdvanceTutorial, and LoanAmountSelected only
		/// through LoanAmountSelectedHandler.
		/// </summary>
		public event ReportOpenedHandler ReportOpened = delegate() {};
		public event ReportClosedHandler ReportClosed = delegate() {};
		public event TutorialAdvancedHandler TutorialAdvanced = delegate() {};
		public event BuildingLocationSelectedHandler BuildingLocationSelected = delegate() {};
		public event ConnectionLocationSelectedHandler ConnectionLocationSelected = delegate() {};
		public event CoalPopoversOpenedHandler CoalPopoversOpened = delegate() {};
		public event DevelopmentMenuOpenedHandler DevelopmentMenuOpened = delegate() {};
		public event DevelopmentDetailsOpenedHandler DevelopmentDetailsOpened = delegate() {};
		public event DevelopmentDetailsClosedHandler DevelopmentDetailsClosed = delegate() {};
		public event IronPopoversOpenedHandler IronPopoversOpened = delegate() {};
		public event SellCottonSourceLocationSelectedHandler SellCottonSourceLocationSelected = delegate() {};
		public event SellCottonDestinationLocationSelectedHandler SellCottonDestinationLocationSelected = delegate() {};
		public event Action LoanAmountSelected = delegate() {};
		public event Action ComplexActionPopupAnimationCompleted = delegate() {};

		#endregion

		#region View References

		/// <summary>
		/// These references are assigned only in PrepareReferences, by scene name or path, and are
		/// not reassigned afterwards. Every public method uses them without null checks, so none of
		/// them can run before Awake has completed.
		/// </summary>
		private GameSceneController GameSceneController;
		private MarketsController MarketsController;
		private CardsController CardsController;
		private IndustriesSummaryController IndustriesSummaryController;
		private IndustriesDetailsController IndustriesDetailsController;
		private GameReportPopupController GameReportPopupController;
		private MoneySummaryController MoneySummaryController;
		private ActionsCounterController ActionsCounterController;
		private ActionsController ActionsController;
		private ChecklistController ChecklistController;
		private InfoPopupController InfoPopupController;
		private QuestionPopupController QuestionPopupController;
		private SelectionPopupController SelectionPopupController;
		private LoanPopupController LoanPopupController;
		private SellCottonToDistantMarketLoteryPopup SellCottonToDistantMarketLoteryPopup;
		private IndustrySlotsController IndustrySlotsController;
		private ConnectionsController ConnectionsController;
		private ResourcePopoversController PopoversController;
		private NewTurnPopupController NewTurnPopupController;
		private AnimationController AnimationController;
		private TurnOrderController TurnOrderController;
		private TurnReplayOverlayController TurnReplayOverlayController;
		private TextBannerController TextBannerController;
		private BoardScrollController BoardScrollController;
		private FullBoardPreviewIndustrySlotsController FullBoardPreviewIndustrySlotsController;
		private EndOfEraSummaryPopup EndOfEraSummaryPopup;
		private ConnectingView ConnectingView;
		private SettingsView settingsView;
		private IndustriesOverviewController industriesOverviewController;
		private StatisticsPopupController statisticsPopupController;
		private GameRulesSummaryController GameRulesSummaryController;
		private GameLogPopupController GameLogPopupController;

		/// <summary>
		/// Created at the end of PrepareReferences with this view as its argument and destroyed in
		/// OnDestroy.
		/// </summary>
		public GameplayPresenter Presenter;
		/// <summary>
		/// Root transform of the board scene object, passed as the parent context to the coal, iron
		/// and cotton delivery animations.
		/// </summary>
		private Transform board;
		/// <summary>
		/// Camera bounds recorded at the last orientation switch. Update compares them against the
		/// current bounds every frame to detect a rotation or resize.
		/// </summary>
		private Bounds LastCameraBounds;
		private KeyboardInputManager KeyboardInputManager;
		
		#endregion

		#region Unity		
		
		/// <summary>
		/// The references must exist before EnableUIDelegates subscribes to them. Awake runs before
		/// Start, so the controllers are wired before GameLoaded is raised.
		/// </summary>
		private void Awake()
		{
			PrepareReferences();
			EnableUIDelegates();
			UIHelper.EnableScreenAutoRotation();

			// An Escape press that nothing else handles opens the settings popup anchored at
			// Vector3.zero, whereas the menu button anchors it at the button's own position.
			KeyboardInputManager.RegisterUnhandledEscapeKeyAction(() => {
				this.settingsView.ShowPopup(Vector3.zero);		
			});
		}

		private void OnDestroy()
		{
			// Controller subscriptions are removed before the presenter is destroyed, so a late
			// controller event does not reach a handler that calls into a destroyed presenter.
			DisableUIDelegates();
			if (Presenter != null)
				Presenter.Destroy();
		}
		
		private void Start() 
		{						
			// HideAll runs before GameLoaded, so subscribers start from a screen with every panel
			// closed. Storing the bounds here means Update does not start a second orientation
			// switch on the next frame.
			SwitchOrientation();
			LastCameraBounds = UIHelper.GetCameraBounds();
			HideAll();
			GameLoaded();
		}

		private void Update()
		{
			// The bounds differ whenever the camera's view changes, for example after the device
			// rotates. They are stored before switching, so the following frames see no difference
			// until the next change.
			if (LastCameraBounds != UIHelper.GetCameraBounds())
			{
				Log.Debug("new Input.deviceOrientation = " + Input.deviceOrientation);
				LastCameraBounds = UIHelper.GetCameraBounds();
				SwitchOrientation();
			}		
		}

		#endregion

		#region View Handlers

		// System buttons
		
		public void MenuClickHandler(tk2dUIItem item)
		{
			Vector3 newAnchorPosition = item.transform.position;
			// The settings popup opens at the clicked button's world position. The game is paused
			// only later, in SettingsShowCompleteHandler, once the popup has finished showing.
			this.settingsView.ShowPopup(newAnchorPosition);
		}

		public void MenuCloseClickHandler()
		{
			// Closing settings undoes the pause that SettingsShowCompleteHandler set, returning
			// Time.timeScale to 1.
			this.settingsView.HidePopup();
			Unpause();
		}

		public void MenuBackToMainMenuClickHandler()
		{
			// HOTween.defTimeScale and Time.timeScale are global settings, so both the replay skip
			// speed and the settings pause are reset here before leaving the game scene.
			GameSceneController.GoBackToMenu();
			StopReplayAnimationsSkip();
			Unpause();
		}

		public void GameReportClickHandler()
		{
			Presenter.GameReportClicked();
		}

		public void GameLogClickHandler()
		{
			Presenter.GameLogClicked();
		}

		public void RotateClickHandler()
		{
			// Forces the same layout refresh that Update otherwise triggers only when the camera
			// bounds change.
			SwitchOrientation();
		}
		
		public void ShowStatisticsButtonClicked(tk2dUIItem clickedButton)
		{
			Presenter.ShowStatisticsButtonClicked(clickedButton);
		}
		
		// Bottom right tabs
		
		public void CoalClickHandler()
		{
			Presenter.CoalTabCliked();
		}
		
		public void IronClickHandler()
		{
			Presenter.IronTabClicked();
		}
		
		public void CottonClickHandler()
		{
			Presenter.CottonTabClicked();
		}
		
		public void CardsClickHandler()
		{
			Presenter.CardsClicked();
		}
		
		public void IndustriesClickHandler()
		{
			Presenter.IndustriesClicked();
		}
		
		// Action buttons
		
		public void ActionPassClickHandler()
		{
			Presenter.ActionPassClicked();
		}
		
		public void ActionLoanClickHandler()
		{
			Presenter.ActionLoanClicked();
		}
		
		public void ActionDevelopClickHandler()
		{
			Presenter.ActionDevelopClicked();
		}
		
		public void ActionShipCottonClickHandler()
		{
			Presenter.ActionSellCottonClicked();
		}
		
		public void ActionBuildClickHandler()
		{
			Presenter.ActionBuildClicked();
		}
		
		public void ActionConnectClickHandler()
		{
			Presenter.ActionConnectClicked();
		}
		
		// Checklist confirm, cancel, skip
		
		public void ConfirmActionHandler()
		{
			Presenter.ConfirmAction();
		}
		
		public void CancelActionHandler()
		{
			Presenter.CancelAction();
		}
		
		public void SkipActionHandler()
		{
			// The checklist's skip button is forwarded as a request to skip replay animations, not
			// as a cancel of the current action.
			Presenter.SkipReplayAnimations();
		}
		
		// Cards
		
		public void CardClickedHandler(GameObject card)
		{
			// Cards, industries, slots and connections reach the presenter as GameObject names, so
			// renaming objects in the scene changes the identifiers the presenter receives.
			Presenter.CardClicked(card.name);
		}

		public void CardsFadeClicked()
		{
			Presenter.CardsFadeClicked();
		}

		// Industries

		public void IndustrySummaryClickedHandler(GameObject industry)
		{
			Presenter.IndustrySummaryClicked(industry.name);
		}

		public void IndustryDetailsCloseClickedHandler()
		{
			Presenter.IndustryDetailsCloseClicked();
		}
		
		public void IndustryDetailsCloseCompleteHandler()
		{
			// Restores the summary tiles that MakeIndustryInvisible hid when the details popup
			// opened, and only then reports the close as complete.
			IndustriesSummaryController.MakeAllIndustriesVisible();
			IndustryDetailsCloseComplete();
		}

		public void IndustryDetailsDevelopClickedHandler(GameObject industry)
		{
			Presenter.IndustryDetailsDevelopClicked(industry.name);
		}

		// Board
		
		public void IndustrySlotClickedHandler(GameObject industrySlot)
		{
			Presenter.IndustrySlotClicked(industrySlot.name);
		}

		public void SmallCityClickedHandler(GameObject smallCity)
		{
			// This is the only board handler that passes the GameObject itself rather than its
			// name.
			Presenter.SmallCityClicked(smallCity);
		}

		public void ConnectionSlotClickedHandler(GameObject connection)
		{
			Presenter.ConnectionSlotClicked(connection.name);
		}

		// Coal/Iron Markets

		public void CoalPriceClickedHandler(int coalPrice, GameObject coalIcon)
		{
			// The price comes from the market controller's event arguments; of the clicked icon,
			// only its name is passed along.
			Presenter.CoalPriceClicked(coalPrice, coalIcon.name);
		}

		public void IronPriceClickedHandler(int ironPrice, GameObject ironIcon)
		{
			Presenter.IronPriceClicked(ironPrice, ironIcon.name);
		}

		public void HideMarketsCompletedHandler()
		{
			MarketsHideComplete();
		}

		// Popovers

		public void ResourcePopoverClickedHandler(ResourcePopoverController popover)
		{
			// A visible popover forwards its four building references to the presenter as they
			// are. A hidden one triggers no presenter call and only scrolls the map to the
			// popover's industry slot.
			if (popover.IsVisible)
			{
				Building buildingCoalMine = popover.CoalMine;
				Building buildingIronWorks = popover.IronWorks;
				Building buildingCottonMill = popover.CottonMill;
				Building buildingPort = popover.Port;
				Presenter.ResourcePopoverClicked(popover, buildingCoalMine, buildingIronWorks, buildingCottonMill, buildingPort);
			}
			else
			{
				BoardScrollController.ScrollMapToLocation(popover.IndustrySlot);
			}
		}

		// Popups

		public void BuildingSelectionClickedHandler(SelectionPopupController.BuildIndustrySelectionPopupControllerEventArgs selectionArgs)
		{
			// Only the unity IDs carried by the event arguments are passed on, not the arguments
			// object itself.
			Presenter.BuildingPopupSelectionClicked(selectionArgs.IndustrySlotUnityID, selectionArgs.IndustryUnityID);
		}

		public void ConnectionSelectionClickedHandler(SelectionPopupController.BuildConnectionSelectionPopupControllerEventArgs selectionArgs)
		{
			Presenter.ConnectionSelectionClicked(selectionArgs.ConnectionUnityID, selectionArgs.Region1, selectionArgs.Region2);
		}

		public void SellCottonSourceSelectionClickedHandler(SelectionPopupController.SellCottonSelectionPopupControllerEventArgs selectionArgs)
		{
			Presenter.SellCottonSourceSelectionClicked(selectionArgs.CottonMillUnityID);
		}

		public void SellCottonDestinationSelectionClickedHandler(SelectionPopupController.SellCottonSelectionPopupControllerEventArgs selectionArgs)
		{
			Presenter.SellCottonDestinationSelectionClicked(selectionArgs.CottonMillUnityID, selectionArgs.PortUnityID, selectionArgs.IsToDistantMarket);
		}

		// Loan popup
		
		public void LoanPopupCancelClickedHandler()
		{
			// Cancelling the loan popup goes through the same Presenter.CancelAction call as the
			// checklist's cancel button.
			Presenter.CancelAction();
		}
		
		public void LoanPopupLoanConfirmClickedHandler(int loanAmount)
		{
			Presenter.LoanPopupLoanConfirmClicked(loanAmount);
		}

		// Selection popup

		public void SelectionPopupCloseClickedHandler()
		{
			// Close only starts hiding the popup. The presenter learns about it later through
			// SelectionPopupCloseComplete, together with the controller's wasCanceled flag.
			SelectionPopupController.HidePopup();
		}

		public void SelectionPopupCloseCompleteHandler(bool wasCanceled)
		{
			SelectionPopupCloseComplete(wasCanceled);
		}
		
		// Info popup
		
		public void InfoPopupCloseClickedHandler()
		{
			Presenter.InfoPopupCloseClicked();
		}
		
		public void InfoPopupCloseCompleteHandler(bool wasCanceled)
		{
			// The wasCanceled flag is not forwarded, because InfoPopupCloseComplete takes no
			// parameters.
			InfoPopupCloseComplete();
		}

		// Question popup
		
		public void QuestionPopupGenericOkClickedHandler()
		{
			Presenter.QuestionPopupOkClicked();
		}
		
		public void QuestionPopupBuildWithTwoActionsOkClickedHandler()
		{
			Presenter.QuestionPopupBuildWithTwoActionsOkClicked();
		}
		
		public void QuestionPopupBuildWithTwoActionsCloseClickedHandler()
		{
			Presenter.QuestionPopupBuildWithTwoActionsCloseClicked();
		}
		
		public void QuestionPopupBuildAnotherConnectionOkClickedHandler()
		{
			// The three follow-up prompts for connecting, developing and selling again all share
			// the generic OK path, Presenter.QuestionPopupOkClicked. The popup setups further down
			// bind to them by name.
			QuestionPopupGenericOkClickedHandler();
		}
		
		public void QuestionPopupDevelopAnotherIndustryOkClickedHandler()
		{
			QuestionPopupGenericOkClickedHandler();
		}
		
		public void QuestionPopupSellAnotherCottonOkClickedHandler()
		{
			QuestionPopupGenericOkClickedHandler();
		}

		// Sell cotton to distant market lotery ppup

		public void SellCottonToDistantMarketLoteryPopupCloseCompleteHandler(bool wasCanceled)
		{
			// The lottery event fires only when the popup closed without being cancelled, but the
			// markets are hidden in both cases.
			if (!wasCanceled)
				SellCottonLoteryAnimationComplete();

			HideMarkets();
		}

		// New Turn popup
		
		public void NewTurnPopupCloseCompleteHandler()
		{
			Presenter.NewTurnPopupCloseAnimationComplete();
		}
		
		public void NewTurnPopupSkipTurnReplayHandler()
		{
			Presenter.NewTurnPopupSkipTurnReplay();
		}
		
		public void NewTurnPopupExitToMenuHandler()
		{
			Presenter.NewTurnPopupExitToMenu();
		}

		/// <summary>
		/// Subscribed to BoardScrollController.ScrollingMapCompleted, which fires after any map
		/// scroll, and it takes no action.
		/// </summary>
		public void ScrollMapToPlaceOnCardCompleteHandler()
		{
			// nothing needed so far
		}

		// Turn replay overlay

		public void TurnReplayOverlayClickedHandler()
		{
			// nothing needed so far
		}

		/// <summary>
		/// Relays the loan popup's amount selection as this view's LoanAmountSelected event.
		/// </summary>
		public void LoanAmountSelectedHandler()
		{
			LoanAmountSelected();
		}

		public void SettingsShowCompleteHandler()
		{
			// The pause starts only after the settings popup has finished showing. From then on
			// Time.timeScale stays at 0 until MenuCloseClickHandler or
			// MenuBackToMainMenuClickHandler restores it.
			Pause();
		}

		public void GameReportPlayerIconClickedHandler(Player player, tk2dUIItem button)
		{
			// A player icon in the game report opens that player's industries overview, positioned
			// at the icon.
			industriesOverviewController.Show(player, button.transform.position);
		}

		public void GameRulesSummaryCloseClickedHandler()
		{
			Presenter.CloseGameRulesSummary();
		}

		#endregion

		#region Interface Handlers

		// Action checklist

		public void ChecklistShowCompleteHandler ()
		{
			// The handlers in this region relay controller completion callbacks unchanged as view
			// events, so subscribers can wait for a visual step to finish before moving on.
			ActionChecklistShowAnimationComplete();
		}

		// Cards
		
		public void CardsShowCompleteHandler()
		{
			CardsShowAnimationComplete();
		}
		
		public void CardsHideCompleteHandler()
		{
			CardsHideAnimationComplete();
		}
		
		public void CardDiscardCompleteHandler()
		{
			CardDiscardAnimationComplete();
		}

		public void CardsAddCompleteHandler()
		{
			CardsAddAnimationComplete();
		}

		// Deliver cost animation complete

		public void DeliverCoalAnimationCompleteHandler()
		{
			DeliverCoalAnimationComplete();
		}

		public void TakeIronAnimationCompleteHandler()
		{
			TakeIronAnimationComplete();
		}

		// Resupply

		public void ResupplyCoalToMarketAnimationCompleteHandler()
		{
			// The tracks are refreshed and the markets closed before the event is raised, so
			// subscribers see the final market state. Coal and iron resupply both raise the same
			// ResupplyAnimationComplete event.
			this.MarketsController.UpdateTracks();
			this.MarketsController.HideMarkets();
			ResupplyAnimationComplete();
		}

		public void ResupplyIronToMarketAnimationCompleteHandler()
		{
			this.MarketsController.UpdateTracks();
			this.MarketsController.HideMarkets();
			ResupplyAnimationComplete();
		}

		#endregion

		// View implementation

		#region Helpers

		// Updates

		public void UpdateGame()
		{
			Log.Debug("UpdateGame()");

			// Refreshes every persistent panel for GameLogic.CurrentPlayer() without opening or
			// closing any of them. IndustrySlots gets true here, while the confirm-build animation
			// passes false before its flip.
			this.CardsController.UpdateCards(GameLogic.CurrentPlayer());
			this.IndustriesSummaryController.UpdateIndustries(GameLogic.CurrentPlayer());
			this.MarketsController.UpdateTracks();
			this.IndustrySlotsController.UpdateIndustries(true);
			this.ConnectionsController.UpdateConnections();
			this.MoneySummaryController.UpdateMoneySummary(GameLogic.CurrentPlayer());
			this.ActionsCounterController.UpdateActionsCounter(false);
			this.TurnOrderController.UpdateTurnOrder();
		}

		// Showing and hiding

		public void HideAll()
		{
			// Closes the cards, spotlights, industries summary, markets, game report, loan popup,
			// popovers and lottery popup, and clears the coal and iron blink flags. The checklist,
			// selection, info and question popups are left as they are.
			this.CardsController.HideCards();
			this.BoardScrollController.HideAllSpotlights();
			this.IndustriesSummaryController.HideIndustriesSummary();
			this.MarketsController.HideMarkets();
			this.MarketsController.ShouldCoalButtonBlinkWhenClosed = false;
			this.MarketsController.ShouldIronButtonBlinkWhenClosed = false;
			this.GameReportPopupController.HideGameReportPopup();
			this.LoanPopupController.HideLoanPopup();
			this.PopoversController.HideAllPopovers();
			this.SellCottonToDistantMarketLoteryPopup.HidePopup();
		}

		public void ShowGameReport()
		{
			// Acts as a toggle: a visible report is closed and an absent one is opened, and every
			// other panel is cleared first in both cases.
			if (this.GameReportPopupController.IsGameReportPopupVisible)
			{
				HideAll();
				// HideAll has already called HideGameReportPopup without a callback; this second
				// call supplies Presenter.GameReportClosed. ReportClosed is raised straight away,
				// without waiting for the hide to finish.
				this.GameReportPopupController.HideGameReportPopup(()=>{ Presenter.GameReportClosed(); });
				ReportClosed();
			}
			else
			{
				HideAll();
				// false here, where ShowEraSummaryPopup passes true to the same controller.
				this.GameReportPopupController.ShowGameReportPopup (false);
				ReportOpened();
			}
		}

		public void ShowGameLog()
		{
			this.GameLogPopupController.ShowPopup();
		}

		public void HideGameLog()
		{
			this.GameLogPopupController.HidePopup();
		}
		
		public void ShowStatistics(Dictionary<Player, List<PlayerSnapshot>> snapshotLogs, Vector3 originPosition)
		{
			statisticsPopupController.Show(snapshotLogs, originPosition);
		}

		public void ShowCards(bool isForDiscardCardStep, bool isBackFaceOfCardVisible)
		{
			// For a discard step the panel is opened only if it is closed, after HideAll and a
			// choice of card face. The blink flag is set in every case, so the cards button blinks
			// if the player closes the panel before discarding.
			if (isForDiscardCardStep)
			{
				if (!this.CardsController.IsCardsVisible)
				{
					HideAll();
					if (isBackFaceOfCardVisible)
						this.CardsController.ShowCardsBack();
					else
						this.CardsController.ShowCardsFront();
					this.CardsController.ShowCards();
				}
				
				this.CardsController.ShouldCardsButtonBlinkWhenClosed = true;
			}
			else
			{
				// Outside a discard step the call is a plain toggle: visible cards are hidden
				// along with their spotlights, and hidden cards open after every other panel has
				// been closed.
				if (this.CardsController.IsCardsVisible)
				{
					this.CardsController.HideCards();
					this.BoardScrollController.HideAllSpotlights();
				}
				else
				{
					HideAll();
					this.CardsController.ShowCards();
				}
			}			
		}		

		public void HideCards(bool isForDiscardCardStep)
		{
			this.CardsController.HideCards();
			this.BoardScrollController.HideAllSpotlights();

			// Only a discard-step hide clears the blink flag that ShowCards set for that step.
			// Other hides leave the flag as it is.
			if (isForDiscardCardStep)
				this.CardsController.ShouldCardsButtonBlinkWhenClosed = false;
		}

		public void ShowIndustriesSummary(bool isForDevelopAction)
		{
			// When the summary is open, the call closes it, and during a develop action it also
			// marks the industries button to blink. When the summary is closed, the call opens it
			// after closing every other panel.
			if (this.IndustriesSummaryController.IsIndustriesSummaryVisible)
			{
				this.IndustriesSummaryController.HideIndustriesSummary();

				if (isForDevelopAction)
					this.IndustriesSummaryController.ShouldIndustriesButtonBlinkWhenClosed = true;
			}
			else
			{
				HideAll();
				// DevelopmentMenuOpened is raised from the callback given to
				// ShowIndustriesSummary, not at the moment of the click.
				this.IndustriesSummaryController.ShowIndustriesSummary (0.0f, () => { DevelopmentMenuOpened(); });
			}
		}

		public void HideIndustriesSummary(bool isForDevelopAction)
		{
			this.IndustriesSummaryController.HideIndustriesSummary();

			if (isForDevelopAction)
				this.IndustriesSummaryController.ShouldIndustriesButtonBlinkWhenClosed = false;
		}

		public void ShowIndustryDetailsAndHideIndustrySummary(string industryUnityID, bool isForDevelopAction)
		{
			// Details open only from a settled summary: the summary must be visible and not
			// animating, and no details popup may already be open. In any other state the click is
			// ignored.
			if (this.IndustriesSummaryController.IsIndustriesSummaryVisible && !this.IndustriesSummaryController.IsIndustriesSummaryAnimating && !this.IndustriesDetailsController.IsIndustriesDetailsPopupVisible)
			{
				DevelopmentDetailsOpened();

				GameObject industryGameObject = GameObject.Find(industryUnityID);
				// The chosen tile is hidden in the summary before the summary closes.
				// IndustryDetailsCloseCompleteHandler later makes all tiles visible again.
				this.IndustriesSummaryController.MakeIndustryInvisible(industryGameObject);
				
				if (isForDevelopAction)
					this.IndustriesSummaryController.ShouldIndustriesButtonBlinkWhenClosed = false;

				this.IndustriesSummaryController.HideIndustriesSummary();
				this.IndustriesDetailsController.ShowIndustriesDetailsPopup(industryGameObject, isForDevelopAction, null);
			}
		}

		public void ShowIndustryDetailsForReplay(string industryUnityID, Action onComplete)
		{
			// The replay path skips the visibility guards of the click path, always passes true
			// for the develop flag, and hands onComplete to the details popup.
			DevelopmentDetailsOpened();

			GameObject industryGameObject = GameObject.Find(industryUnityID);
			this.IndustriesSummaryController.MakeIndustryInvisible(industryGameObject);
			this.IndustriesSummaryController.ShouldIndustriesButtonBlinkWhenClosed = false;			
			this.IndustriesDetailsController.ShowIndustriesDetailsPopup(industryGameObject, true, onComplete);
		}

		public void ShowDevelopAnimation(Action onComplete)
		{
			this.IndustriesDetailsController.ShowDevelopAnimation(onComplete);
		}

		public void HideIndustryDetailsAndShowIndustrySummary()
		{
			// Reverses the opening path only when the details popup is open and the summary is
			// closed. The summary receives IndustriesDetailsPopupShowTime as its first argument,
			// where the click path passes 0.
			if (this.IndustriesDetailsController.IsIndustriesDetailsPopupVisible && !this.IndustriesSummaryController.IsIndustriesSummaryVisible)
			{
				DevelopmentDetailsClosed();
				this.IndustriesDetailsController.HideIndustriesDetailsPopup(false);
				this.IndustriesSummaryController.ShowIndustriesSummary(GameUIProperties.IndustriesDetailsPopupShowTime);
			}
		}

		public void HideIndustriesDetailsPopup(bool isForDevelopAction)
		{
			this.IndustriesDetailsController.HideIndustriesDetailsPopup(isForDevelopAction);
		}

		public void ShowCoalMarketTab(bool isForDeliverCoalStep)
		{
			// During a deliver-coal step the coal tab opens without HideAll, so other panels stay
			// open, and the current price is highlighted. Otherwise the call cycles: with coal
			// showing it closes the markets, with another tab showing it switches to coal, and
			// with the markets closed it clears every other panel and opens coal.
			if (isForDeliverCoalStep)
			{
				this.MarketsController.ShowCoalTab();

				this.MarketsController.ShouldCoalButtonBlinkWhenClosed = true;
				this.MarketsController.HighlightCurrentCoalPrice();
			}
			else if (this.MarketsController.IsMarketsVisible && this.MarketsController.IsCoalTabVisible())
			{
				this.MarketsController.HideMarkets();
			}
			else if (this.MarketsController.IsMarketsVisible)
			{
				this.MarketsController.ShowCoalTab();
			}
			else
			{
				HideAll();
				this.MarketsController.ShowCoalTab();
			}
		}
		
		public void ShowIronMarketTab(bool isForTakeIronStep)
		{
			// Follows the same four-way choice as ShowCoalMarketTab, applied to the iron tab and
			// the take-iron step.
			if (isForTakeIronStep)
			{
				this.MarketsController.ShowIronTab();
				
				this.MarketsController.ShouldIronButtonBlinkWhenClosed = true;
				this.MarketsController.HighlightCurrentIronPrice();
			}
			else if (this.MarketsController.IsMarketsVisible && this.MarketsController.IsIronTabVisible())
			{
				this.MarketsController.HideMarkets();
			}
			else if (this.MarketsController.IsMarketsVisible)
			{
				this.MarketsController.ShowIronTab();
			}
			else
			{
				HideAll();
				this.MarketsController.ShowIronTab();
			}
		}
		
		public void ShowCottonMarketTab()
		{
			// Cotton has no step mode. Its three cases only close the markets, switch tab, or open
			// the markets after HideAll.
			if (this.MarketsController.IsMarketsVisible && this.MarketsController.IsCottonTabVisible())
			{
				this.MarketsController.HideMarkets();
			}
			else if (this.MarketsController.IsMarketsVisible)
			{				
				this.MarketsController.ShowCottonTab();
			}
			else
			{
				HideAll();
				this.MarketsController.ShowCottonTab();
			}
		}

		public void HideMarkets()
		{
			this.MarketsController.HideMarkets();
		}

		public void ShowLoanPopup()
		{
			LoanPopupController.ShowLoanPopup();
		}

		public void HideLoanPopup()
		{
			LoanPopupController.HideLoanPopup();
		}

		// Action checklist

		public void ShowActionChecklistForHuman(string actionName, ActionChecklistStep[] actionChecklistSteps)
		{
			// The action buttons slide out first. The checklist call receives 1.5 times
			// GameUIProperties.ActionsSlideTime, so a slide time of 0.4 gives 0.6.
			this.ActionsController.HideActions();
			this.ChecklistController.CreateForHuman(actionName, actionChecklistSteps);
			this.ChecklistController.ShowChecklist(GameUIProperties.ActionsSlideTime * 1.5f);
		}

		public void ShowActionChecklistForTurnReplay(BrassInternals.Action action, ActionChecklistStep[] actionChecklistSteps)
		{
			this.ActionsController.HideActions();
			// Identical to the human version, except that the checklist is built from the replayed
			// action rather than an action name.
			this.ChecklistController.CreateForTurnReplay(action, actionChecklistSteps);
			this.ChecklistController.ShowChecklist(GameUIProperties.ActionsSlideTime * 1.5f);
		}

		public void UpdateActionChecklist(ActionChecklistStep[] actionChecklistSteps)
		{
			this.ChecklistController.UpdateStepNames(actionChecklistSteps);
		}
		
		public void HideActionChecklist(bool showActionButtons)
		{
			// Blinking stops before the checklist hides. All four blink flags are cleared whether
			// or not the action buttons come back, so no panel button keeps blinking after the
			// action ends.
			this.ChecklistController.StopBlinkingConfirmButton();
			this.ChecklistController.HideChecklist();
			this.TextBannerController.HideTextBanner();

			if (showActionButtons)
				this.ActionsController.ShowActions(GameUIProperties.ChecklisSlideTime);
			
			this.CardsController.ShouldCardsButtonBlinkWhenClosed = false;
			this.IndustriesSummaryController.ShouldIndustriesButtonBlinkWhenClosed = false;
			this.MarketsController.ShouldCoalButtonBlinkWhenClosed = false;
			this.MarketsController.ShouldIronButtonBlinkWhenClosed = false;
		}

		public void EnableChecklistConfirmButton()
		{
			// Enabling and starting the blink happen together. HideActionChecklist is the method
			// that stops the blink.
			this.ChecklistController.EnableConfirmButton();
			this.ChecklistController.StartBlinkingConfirmButton();
		}

		// User input

		public void EnableActionTouch(bool isTutorialInProgress)
		{
			this.ActionsController.EnableTouch(isTutorialInProgress);
		}

		public void DisableActionTouch()
		{
			this.ActionsController.DisableTouch();
		}

		public void AdvanceTutorial()
		{
			TutorialAdvanced ();
		}

		// Waiting for the network player (when using radio button to switch to the other player)

		public void EnableWaitForNetworkPlayerMode()
		{
			// Touch is disabled and the waiting banner is shown. The panels then show the
			// logged-in player's cards, industries and money, not GameLogic.CurrentPlayer(), which
			// UpdateGame uses.
			this.ActionsController.DisableTouch();
			this.TextBannerController.SetText(Language.Get("WAITING_FOR_OTHER_NETWORK_PLAYER", "Game"));
			this.TextBannerController.IsTextBannerVisible = false;
			this.TextBannerController.ShowTextBanner();

			// Finds this device's player among GameState.Instance.Players by the colour of the
			// online game's logged player.
			Player loggedPlayer = GameLogic.GetPlayerByColor(GameState.Instance.Players, GameLogic.OnlineGame.LoggedPlayer.Color);

			this.CardsController.UpdateCards(loggedPlayer);
			this.IndustriesSummaryController.UpdateIndustries(loggedPlayer);
			this.MoneySummaryController.UpdateMoneySummary(loggedPlayer);

			HideTurnReplayOverlay();
		}

		public void DisableWaitForNetworkPlayerMode()
		{
			// Touch is restored with the tutorial flag false, then every panel and the waiting
			// banner are cleared.
			this.ActionsController.EnableTouch(false);

			HideAll();
			this.TextBannerController.HideTextBanner();
		}

		// New Turn Popup

		public void SwitchUIToRailEra()
		{
			// Updates the connection icon and the border-region graphics for the rail era.
			this.ActionsController.SetupProperConnectionIcon();
			this.IndustrySlotsController.UpdateBorderRegionGraphics ();

			// remove mine from game report
			this.GameReportPopupController.UpdateGameReportButton ();
		}

		public void ShowGameRulesSummary()
		{
			GameRulesSummaryController.ShowPopup();
		}

		public void HideGameRulesSummary()
		{
			GameRulesSummaryController.HidePopup();
		}

		#endregion
		
		// Animation helpers

		#region Checklist

		public void MarkChecklistStepAsCompleted(int stepCompletedIndex, int nextStepIndex)
		{
			// Only the completed step's index is used. nextStepIndex is not read here, and the
			// same applies in MarkChecklistStepAsIncompleted.
			this.ChecklistController.ShowCheckmark(stepCompletedIndex);
		}
		
		public void MarkChecklistStepAsIncompleted(int stepIncompletedIndex, int nextStepIndex)
		{	
			this.ChecklistController.HideCheckmark(stepIncompletedIndex);
		}
		
		public void MarkChecklistStepAsNotNeeded(int stepIndex)
		{
			this.ChecklistController.ShowDisabled(stepIndex);
		}

		public void MarkChecklistStepAsFocused(int stepIndex)
		{
			this.ChecklistController.ShowHighlight(stepIndex);
		}

		public void MarkChecklistStepAsDefocused(int stepIndex)
		{			
			this.ChecklistController.HideHighlight(stepIndex);
		}

		#endregion

		#region Cards

		public void EnableHighlightForValidCardsForDiscard(List<Card> validCards)
		{
			// Only the cards in validCards are highlighted; EnableHighlightForAllCards marks the
			// whole hand.
			this.CardsController.HighlightCards(validCards);
		}
		
		public void EnableHighlightForAllCards()
		{
			this.CardsController.HighlightAllCards();
		}

		#endregion

		#region Build

		public void EnableHighlightForValidBuildLocations(List<BuildingSlot> validBuildings)
		{
			// Build locations use slot highlights, while sell-cotton sources and destinations use
			// outlines. Each Disable method clears only its own kind of mark.
			EnableHighlightForIndustrySlots(validBuildings);
		}
		
		public void DisableHighlightForAllBuildLocations()
		{
			DisableHighlightForAllIndustrySlots();
		}

		#endregion

		#region Connect

		public void EnableHighlightForValidConnectLocations(List<Connection> validConnections)
		{
			// Connections without a controller are skipped. Each highlighted connection also gets
			// a VP peek on the object '<UnityID>Highlight/Background/Icon', and the lambda lets
			// AnimateVPPeek ask whether the select-connect-location step is still active.
			foreach (Connection connection in validConnections)
			{
				ConnectionController connectionController = ConnectionsController.GetConnectionController(connection);

				if (connectionController != null)
				{
					connectionController.EnableHighlight();
					this.AnimationController.AnimateVPPeek(GameLogic.CalculateVPsForConnection(connection), GameLogic.CalculateMaxVPsForConnection(connection), GameObject.Find(connection.UnityID + "Highlight/Background/Icon"), () => { return Presenter.IsSelectConnectLocationStepActive(); }, 2.0f);
				}
			}
		}

		public void DisableHighlightForAllConnectLocations()
		{
			// Clears every connection in Connection.allConnections, not only the ones highlighted
			// earlier, so no record of the earlier list is needed.
			foreach (Connection connection in Connection.allConnections)
			{
				ConnectionController connectionController = ConnectionsController.GetConnectionController(connection);

				if (connectionController != null)
				{
					connectionController.DisableHighlight();
				}
			}
		}

		#endregion

		#region Sell Cotton

		public void EnableHighlightForValidSellCottonSourceLocations(List<BuildingSlot> validBuildings)
		{
			EnableOutlineForIndustrySlots(validBuildings);
		}
		
		public void DisableHighlightForValidSellCottonSourceLocations()
		{
			DisableOutlineForAllIndustrySlots();
		}
		
		public void EnableHighlightForValidSellCottonDestinationLocations(List<BuildingSlot> validBuildings)
		{
			EnableOutlineForIndustrySlots(validBuildings);
		}

		public void DisableHighlightForValidSellCottonDestinationLocations()
		{
			DisableOutlineForAllIndustrySlots();
		}

		#endregion
	
		#region Resource Popovers

		public void ShowAvailableCoalPopovers(List<CoalMine> activeCoalMines, bool shouldPopoversBlink)
		{
			// A show is skipped when popovers of that kind are already visible, so
			// CoalPopoversOpened fires once per opening. The cotton and port shows raise no event.
			if (!PopoversController.IsCoalPopoversVisible)
			{
				PopoversController.ShowAvailableCoalPopovers(activeCoalMines, shouldPopoversBlink);
				CoalPopoversOpened();
			}
		}

		public void HideAvailableCoalPopovers()
		{
			// Each hide closes popovers of every kind through HideAllPopovers, but only when
			// popovers of its own kind are visible.
			if (PopoversController.IsCoalPopoversVisible)
				PopoversController.HideAllPopovers();
		}

		public void ShowAvailableIronPopovers(List<IronWorks> activeIronWorks, bool shouldPopoversBlink)
		{
			if (!PopoversController.IsIronPopoversVisible)
			{
				PopoversController.ShowAvailableIronPopovers(activeIronWorks, shouldPopoversBlink);
				IronPopoversOpened();
			}
		}
		
		public void HideAvailableIronPopovers()
		{
			if (PopoversController.IsIronPopoversVisible)
				PopoversController.HideAllPopovers();
		}

		public void ShowAvailableCottonPopovers(List<CottonMill> activeCottonMills, bool shouldPopoversBlink)
		{
			if (!PopoversController.IsCottonPopoversVisible)
			{
				PopoversController.ShowAvailableCottonPopovers(activeCottonMills, shouldPopoversBlink);
			}
		}
		
		public void HideAvailableCottonPopovers()
		{
			if (PopoversController.IsCottonPopoversVisible)
				PopoversController.HideAllPopovers();
		}

		public void ShowAvailablePortPopovers(List<Port> activePorts, bool shouldPopoversBlink)
		{
			if (!PopoversController.IsPortPopoversVisible)
			{
				PopoversController.ShowAvailablePortPopovers(activePorts, shouldPopoversBlink);
			}
		}
		
		public void HideAvailablePortPopovers()
		{
			if (PopoversController.IsPortPopoversVisible)
				PopoversController.HideAllPopovers();
		}

		#endregion

		#region Region and Industry Outlines Helpers
		
		private void EnableHighlightForIndustrySlots(List<BuildingSlot> validBuildings)
		{
			// Slots without a controller are skipped. Only the listed slots gain a highlight,
			// while the matching disable walks the whole board.
			foreach (BuildingSlot buildSlot in validBuildings)
			{
				IndustrySlotController industrySlotController = IndustrySlotsController.GetIndustrySlotController(buildSlot);

				if (industrySlotController != null)
				{
					industrySlotController.EnableHighlight();
				}
			}
		}
		
		private void DisableHighlightForAllIndustrySlots()
		{
			// Walks every slot of every region in GameState.Instance.Regions, so the result does
			// not depend on which slots were highlighted.
			foreach (Region region in GameState.Instance.Regions)
			{
				foreach (BuildingSlot buildSlot in region.Slots)
				{
					IndustrySlotController industrySlotController = IndustrySlotsController.GetIndustrySlotController(buildSlot);
					
					if (industrySlotController != null)
					{
						industrySlotController.DisableHighlight();
					}
				}
			}
		}
		
		public void EnableOutlineForIndustrySlots(List<BuildingSlot> validBuildings)
		{
			foreach (BuildingSlot buildSlot in validBuildings)
			{
				IndustrySlotController industrySlotController = IndustrySlotsController.GetIndustrySlotController(buildSlot);
				
				if (industrySlotController != null)
				{
					industrySlotController.EnableOutline();
				}
			}
		}
		
		public void DisableOutlineForAllIndustrySlots()
		{
			// Clears outlines across the whole board, so it serves the sell-cotton source, the
			// sell-cotton destination and the bankruptcy building highlights alike.
			foreach (Region region in GameState.Instance.Regions)
			{
				foreach (BuildingSlot buildSlot in region.Slots)
				{
					IndustrySlotController industrySlotController = IndustrySlotsController.GetIndustrySlotController(buildSlot);
					
					if (industrySlotController != null)
					{
						industrySlotController.DisableOutline();
					}
				}
			}
		}

		#endregion
			
		#region New Turn Popup

		public void ShowNewTurnPopup(NewTurnPopupLayout newTurnPopupLayout, bool isTurnReplay, bool isWaitForNetworkGame)
		{
			// The layout is applied before the popup is shown, so it opens with the new content.
			NewTurnPopupController.SetupNewTurnPopup(newTurnPopupLayout);
			NewTurnPopupController.ShowNewTurnPopup(isTurnReplay, isWaitForNetworkGame);
		}

		#endregion

		#region Dialog Boxes

		public void ShowCantUseLoanActionPopup(List<GameLogic.LoanNotPossibleReasons> loanNotPossibleReasons)
		{
			// Each 'cannot use' popup fills in its reasons first and then shows itself in the
			// usual way. The 'cannot build here' and 'cannot sell here' variants slide in from the
			// right instead.
			InfoPopupController.SetupForYouCannotUseLoanActionPopup(loanNotPossibleReasons);
			InfoPopupController.ShowPopup();
		}
		
		public void ShowCantUseDevelopActionPopup(List<GameLogic.DevelopNotPossibleReasons> developNotPossibleReasons)
		{
			InfoPopupController.SetupForYouCannotUseDevelopActionPopup(developNotPossibleReasons);
			InfoPopupController.ShowPopup();
		}
		
		public void ShowCantUseSellCottonActionPopup(List<GameLogic.SellCottonNotPossibleReasons> sellCottonNotPossibleReasons)
		{
			InfoPopupController.SetupForYouCannotUseSellCottonActionPopup(sellCottonNotPossibleReasons);
			InfoPopupController.ShowPopup();
		}
		
		public void ShowCantUseBuildActionPopup(List<GameLogic.BuildNotPossibleReasons> buildNotPossibleReasons)
		{
			InfoPopupController.SetupForYouCannotUseBuildActionPopup(buildNotPossibleReasons);
			InfoPopupController.ShowPopup();
		}
		
		public void ShowCantUseConnectActionPopup(List<GameLogic.BuildNotPossibleReasons> buildNotPossibleReasons)
		{
			InfoPopupController.SetupForYouCannotUseLinkActionPopup(buildNotPossibleReasons);
			InfoPopupController.ShowPopup();
		}
		
		public void ShowBuildIndustryPopup(string industrySlotUnityID)
		{
			SelectionPopupController.SetupForBuildIndustryPopup(industrySlotUnityID);
			
			// onComplete is declared before it is assigned so the anonymous method can refer to
			// itself and unsubscribe on the first ShowComplete. Without that, handlers from
			// earlier calls would stay attached and raise BuildingLocationSelected again on every
			// later show.
			GenericPopupController.ShowCompleteHandler onComplete = null;
			onComplete = delegate()
			{
				BuildingLocationSelected();
				SelectionPopupController.ShowComplete -= onComplete;
			};
			SelectionPopupController.ShowComplete += onComplete;
			SelectionPopupController.ShowPopup();
		}

		public void ShowConnectionPopup(string connectionUnityID)
		{
			SelectionPopupController.SetupForBuildConnectionPopup(connectionUnityID);
			
			GenericPopupController.ShowCompleteHandler onComplete = null;
			onComplete = delegate()
			{
				ConnectionLocationSelected();
				SelectionPopupController.ShowComplete -= onComplete;
			};
			SelectionPopupController.ShowComplete += onComplete;
			SelectionPopupController.ShowPopup();
		}

		public void ShowCantBuildConnectionPopup(string connectionUnityID, List<GameLogic.BuildNotPossibleReasons> buildNotPossibleReasons)
		{
			InfoPopupController.SetupForYouCannotBuildHerePopup(connectionUnityID, buildNotPossibleReasons);
			InfoPopupController.ShowPopupBySlidingFromRight();
		}

		public void ShowSellCottonSourcePopup(string industrySlotUnityID)
		{
			SelectionPopupController.SetupForSellCottonSelectSourcePopup(industrySlotUnityID);

			GenericPopupController.ShowCompleteHandler onComplete = null;
			onComplete = delegate()
			{
				SellCottonSourceLocationSelected();
				SelectionPopupController.ShowComplete -= onComplete;
			};
			SelectionPopupController.ShowComplete += onComplete;
			SelectionPopupController.ShowPopup();
		}
		
		public void ShowCantSellCottonFromHerePopup(string cottonMillUnityID, List<GameLogic.SellCottonNotPossibleReasons> sellCottonNotPossibleReasons)
		{
			this.InfoPopupController.SetupForYouCannotSellCottonFromHerePopup(cottonMillUnityID, sellCottonNotPossibleReasons);
			this.InfoPopupController.ShowPopupBySlidingFromRight();
		}
		
		public void ShowSellCottonDestinationPopup(string cottonMillUnityID, string industrySlotUnityID)
		{
			this.SelectionPopupController.SetupForSellCottonSelectDestinationPopup(cottonMillUnityID, industrySlotUnityID);

			GenericPopupController.ShowCompleteHandler onComplete = null;
			onComplete = delegate()
			{
				SellCottonDestinationLocationSelected();
				SelectionPopupController.ShowComplete -= onComplete;
			};
			SelectionPopupController.ShowComplete += onComplete;
			SelectionPopupController.ShowPopup();

			// After the destination popup starts showing, the markets' cotton tab is also shown
			// above the blend.
			MarketsController.ShowCottonTabAboveBlend();
		}
		
		public void ShowCantSellCottonToHerePopup(string portUnityID, List<GameLogic.SellCottonNotPossibleReasons> sellCottonNotPossibleReasons)
		{
			this.InfoPopupController.SetupForYouCannotSellCottonToHerePopup(portUnityID, sellCottonNotPossibleReasons);
			this.InfoPopupController.ShowPopupBySlidingFromRight();
		}

		public void ShowSellCottonToDistantMarketLoteryPopup(Action onComplete)
		{
			SellCottonToDistantMarketLoteryPopup.ShowPopup (onComplete);
		}

		public void HideSellCottonToDistantMarketLotteryPopup()
		{
			SellCottonToDistantMarketLoteryPopup.HidePopup ();
		}

		public void StartSellCottonToDistantMarketLotery(int amount, bool closeOnComplete)
		{
			MarketsController.UpdateTracks ();
			// The tracks are refreshed before the lottery starts. closeOnComplete is passed
			// through to the popup as given.
			SellCottonToDistantMarketLoteryPopup.StartLotery (amount, closeOnComplete);
		}

		public void ShowSellCottonSourceOrUpdateIndustryPopup(string industrySlotUnityID)
		{
			SelectionPopupController.SetupForSellCottonAndUpdateIndustryPopup(industrySlotUnityID);
			// Unlike the build, connect and sell-cotton selections, these setups raise no
			// location-selected event when their popup shows.
			SelectionPopupController.ShowPopup();
		}

		public void ShowUdateIndustryPopup(string industrySlotUnityID)
		{
			SelectionPopupController.SetupForUpdateIndustryPopup(industrySlotUnityID);
			SelectionPopupController.ShowPopup();
		}

		public void ShowIndustryDetailsPopup(string industrySlotUnityID)
		{
			SelectionPopupController.SetupForIndustryDetailsPopup(industrySlotUnityID);
			SelectionPopupController.ShowPopup();
		}

		public void HideSelectionPopup()
		{
			SelectionPopupController.HidePopup();
		}

		public void SlideSelectionPopupToLeft()
		{
			SelectionPopupController.SlideToLeft();
		}

		public void HideInfoPopup()
		{
			// check if this InfoPopup was created after SlideToLeft
			// HideInfoPopup should be called for TryBuildSameIndustryAgainPopup so everytime SelectionPopup is on left
			// InfoPopup pop above it
			if (SelectionPopupController.IsOnLeft) {	
				SelectionPopupController.SlideToCenter ();
			}

			InfoPopupController.HidePopup();
		}

		public void HideQuestionPopup()
		{
			// the same as in method HideInfoPopup
			if (SelectionPopupController.IsOnLeft)
				SelectionPopupController.SlideToCenter ();

			QuestionPopupController.HidePopup();
		}
		#endregion
		
		#region Turn Replay UI

		public void ShowTurnReplayOverlay()
		{
			TurnReplayOverlayController.ShowTurnReplayOverlay();
		}
		
		public void HideTurnReplayOverlay()
		{
			TurnReplayOverlayController.HideTurnReplayOverlay();
		}
		
		public void ShowTurnReplayBanner(string key, string sheet)
		{
			// Lock follows Show, and HideTurnReplayBanner unlocks before it hides.
			// ShowBankruptcyBanner and HideBankruptcyBanner use the same pair.
			string text = Language.Get(key, sheet);
			TextBannerController.SetText(text);
			TextBannerController.ShowTextBanner();
			TextBannerController.Lock();
		}
		
		public void HideTurnReplayBanner()
		{
			TextBannerController.Unlock();
			TextBannerController.HideTextBanner();
		}

		#endregion

		#region InfoPopup Dialogs

		public void ShowBorderRegionInfoPopup()
		{
			// Only sets up the info popup with a no-op callback. No ShowPopup call follows, unlike
			// the 'cannot use' popups.
			InfoPopupController.SetupForBorderRegion(() => { });
		}

		public void ShowSmallCityInfoPopup()
		{
			InfoPopupController.SetupForSmallCity(() => { });
		}

		public void ShowLastTurnToTakeALoan()
		{
			InfoPopupController.SetupForLastTurnToTakeALoan(() => { });
		}

		#endregion

		#region QuestionPopup Dialogs

		public void ShowDoYouWantToBuildAnotherConnectionPopup()
		{
			// Uses the same self-removing ShowComplete handler as the selection popups, raising
			// ComplexActionPopupAnimationCompleted once. No ShowPopup call follows here, and the
			// handler is attached before the setup call.
			GenericPopupController.ShowCompleteHandler onComplete = null;
			onComplete = delegate()
			{
				ComplexActionPopupAnimationCompleted();
				QuestionPopupController.ShowComplete -= onComplete;
			};
			QuestionPopupController.ShowComplete += onComplete;
			// OK goes through the generic question OK path. Close notifies the presenter first and
			// then hides the popup.
			QuestionPopupController.SetupForBuildAnotherConnectionPopup(() => {QuestionPopupBuildAnotherConnectionOkClickedHandler();}, () => {Presenter.QuestionPopupCloseClicked(); QuestionPopupController.HidePopup();});
		}

		public void ShowCantBuildAnotherConnectionPopup(List<GameLogic.BuildNotPossibleReasons> buildNotPossibleReasons)
		{
			InfoPopupController.SetupForYouCannotConnectAgainPopup(buildNotPossibleReasons);
			InfoPopupController.ShowPopup();
		}

		public void ShowDoYouWantToDevelopAgainPopup()
		{
			GenericPopupController.ShowCompleteHandler onComplete = null;
			onComplete = delegate()
			{
				ComplexActionPopupAnimationCompleted();
				QuestionPopupController.ShowComplete -= onComplete;
			};
			QuestionPopupController.ShowComplete += onComplete;
			QuestionPopupController.SetupForDevelopAnotherIndustryPopup(() => {QuestionPopupDevelopAnotherIndustryOkClickedHandler();}, () => {Presenter.QuestionPopupCloseClicked(); QuestionPopupController.HidePopup();});
		}

		public void ShowCantDevelopAgainPopup(List<GameLogic.DevelopNotPossibleReasons> developNotPossibleReasons)
		{
			InfoPopupController.SetupForYouCannotDevelopAgainPopup(developNotPossibleReasons);
			InfoPopupController.ShowPopup();
		}

		public void ShowDoYouWantToSellCottonAgainPopup(int sellCottonActionsLeft)
		{
			GenericPopupController.ShowCompleteHandler onComplete = null;
			onComplete = delegate()
			{
				ComplexActionPopupAnimationCompleted();
				QuestionPopupController.ShowComplete -= onComplete;
			};
			QuestionPopupController.ShowComplete += onComplete;
			QuestionPopupController.SetupForSellAnotherCottonPopup(sellCottonActionsLeft, () => {QuestionPopupSellAnotherCottonOkClickedHandler();}, () => {Presenter.QuestionPopupCloseClicked(); QuestionPopupController.HidePopup();});
		}

		public void ShowCantSellCottonAgainPopup(List<GameLogic.SellCottonNotPossibleReasons> sellCottonNotPossibleReasons)
		{
			InfoPopupController.SetupForYouCannotSellCottonAgainPopup(sellCottonNotPossibleReasons);
			InfoPopupController.ShowPopup();
		}

		public void ShowDoYouWantToBuildWithTwoActionsPopup()
		{
			// This prompt attaches no ShowComplete handler, so
			// ComplexActionPopupAnimationCompleted is not raised for it. Its close goes to
			// QuestionPopupBuildWithTwoActionsCloseClicked rather than the generic close.
			QuestionPopupController.SetupForBuildWithTwoActionsPopup(() => {QuestionPopupBuildWithTwoActionsOkClickedHandler();}, () => {Presenter.QuestionPopupBuildWithTwoActionsCloseClicked(); QuestionPopupController.HidePopup();});
		}

		public void ShowCantBuildWithTwoActionsPopup(string industrySlotUnityID, List<GameLogic.BuildNotPossibleReasons> buildNotPossibleReasons)
		{
			InfoPopupController.SetupForYouCannotBuildHerePopup(industrySlotUnityID, buildNotPossibleReasons);
			InfoPopupController.ShowPopupBySlidingFromRight();
		}

		#endregion

		#region Action animations
		
		public void ShowDiscardCardStepAnimation(string cardName, bool isTurnReplay)
		{
			// The isTurnReplay flag is passed through so the cards controller can animate a
			// replayed discard.
			CardsController.DiscardCard(cardName, isTurnReplay);
		}

		public void ShowDeliverCoalAnimation(BuildingSlot source, Region sourceRegion, BuildingSlot destination, Region destinationRegion, bool isFromMarket)
		{
			List<Transform> animationPath = GetDeliveryAnimationPathPoints(sourceRegion, destinationRegion);

			if (isFromMarket)
			{
				MarketsController.ShouldCoalButtonBlinkWhenClosed = false;

				// From the market, the top coal icon first flies to animationPath[0], the source
				// region; that entry always exists because the path starts with it. The board
				// delivery runs only when that flight completes, and both branches end in
				// DeliverCoalAnimationCompleteHandler.
				AnimationController.AnimateDeliveryFromMarket(MarketsController.GetTopCoalIcon(), animationPath[0], board, null, ()=> {
					AnimationController.AnimateDeliverCoal(source, destination, animationPath, board, BoardScrollController, ()=> {
						DeliverCoalAnimationCompleteHandler();
					});
				});
			}
			else
			{
				AnimationController.AnimateDeliverCoal(source, destination, animationPath, board, BoardScrollController, ()=> {
					DeliverCoalAnimationCompleteHandler();
				});
			}
		}

		public void ShowUnsuccessfulShipmentToDistantMarket()
		{
			InfoPopupController.SetupForUnsuccessfulShipmentToDistantMarket();
		}
		
		public void ShowDeliverIronAnimation(BuildingSlot source, Region sourceRegion, BuildingSlot destination, Region destinationRegion, bool isFromMarket, bool isDevelopAction)
		{
			
			// There are four iron routes. From the market, the top icon flies to the destination
			// region, or to Checklist/Steps for a develop. From a board source, it follows the
			// two-point iron path, or flies from the source region to the checklist for a develop.
			// All four end in TakeIronAnimationCompleteHandler.
			if (isFromMarket)
			{
				MarketsController.ShouldIronButtonBlinkWhenClosed = false;

				if (!isDevelopAction) {
					AnimationController.AnimateDeliveryFromMarket(MarketsController.GetTopIronIcon(), GameObject.Find(destinationRegion.Name).transform, board, destination, ()=> {				
						TakeIronAnimationCompleteHandler();
					});
				} else {
					AnimationController.AnimateDeliveryFromMarketToChecklist(MarketsController.GetTopIronIcon(), GameObject.Find("Checklist/Steps").transform, ()=> {				
						TakeIronAnimationCompleteHandler();
					});
				}
			}
			else
			{
				if (!isDevelopAction) {
					List<Transform> animationPath = GetIronAnimationPathPoints(sourceRegion, destinationRegion);

					AnimationController.AnimateDeliverIron(source, destination, animationPath, board, BoardScrollController, ()=> {
						TakeIronAnimationCompleteHandler();
					});
				} else {
					AnimationController.AnimateDeliveryToChecklist(GameObject.Find(sourceRegion.Name).transform, GameObject.Find("Checklist/Steps").transform, BoardScrollController, source, ()=> {
						TakeIronAnimationCompleteHandler();
					});
				}
			}
		}

		public void ShowDeliverCottonAnimation(BuildingSlot source, Region sourceRegion, BuildingSlot destination, Region destinationRegion, int distantMarketIncome, Action onComplete)
		{
			List<Transform> animationPath = GetDeliveryAnimationPathPoints(sourceRegion, destinationRegion);

			AnimationController.AnimateDeliverCotton(source, destination, animationPath, board, BoardScrollController, ()=>
				{
					// The income pop runs only for a positive distant-market income. With an
					// income of 0, onComplete runs as soon as the delivery finishes, and with 3 it
					// runs after a pop of 3 over the destination slot.
					if (distantMarketIncome > 0)
					{
						AnimationController.AnimateIncomePop(distantMarketIncome, GameObject.Find(destination.UnityID), ()=> {
							onComplete();
						});
					}
					else
					{
						onComplete();
					}
				});
		}
		
		public void ShowAddNewCardsAnimation(List<Card> newCards)
		{
			CardsController.ShowAddCardsAnimation(newCards);
		}

		public void ScrollMapToPlaceOnCard(string cardName)
		{
			BoardScrollController.ScrollMapToPlaceOnCard(cardName);
		}

		public void ScrollMapToRegion(Region region, Action onComplete)
		{
			BoardScrollController.ScrollMapToRegion(region, onComplete);
		}

		public void ScrollMapToConnection(Region r1, Region r2, Action onComplete)
		{
			BoardScrollController.ScrollMapToConnection(r1, r2, onComplete);
		}

		#endregion
		
		#region Confirm Build animation
		
		public void ShowDummyConfirmActionAnimation()
		{
			// Plays a confirm animation with no cost or location, then raises the same
			// ConfirmActionStepAnimationComplete as the real confirm animations.
			AnimationController.AnimateDummyConfirmAction(()=> {
				ConfirmActionStepAnimationComplete();
			});
		}
		
		public void ShowConfirmBuildActionAnimation(int totalCost, BuildingSlot buildingSlot)
		{
			// because people have lost money, but the flip is not done, thus the income tracks can be wrong
			IndustrySlotsController.UpdateIndustries(false);

			// param for anim
			GameObject industrySlotGameObject = GameObject.Find (buildingSlot.UnityID + "/IndustrySlot");

			AnimationController.AnimateConfirmBuildAction (totalCost, industrySlotGameObject, ()=> {
				ConfirmActionStepAnimationComplete();
			});
		}

		#endregion
		
		#region Confirm Connect animation
		
		public void ShowConfirmConnectActionAnimation(int totalCost, int vp, Region region1, Region region2, Player player)
		{
			// params for anim
			GameObject connectionGameObject = GameObject.Find("Board/Connections/" + string.Format("{0}_{1}", region1.Name, region2.Name));
			SpriteRenderer mainConnectionGraphics = connectionGameObject.transform.Find("ConnectionGraphicsMain").GetComponent<SpriteRenderer>();
			Color colorOfConnection = UIHelper.GetUnityColorFromText(player.Color);
			GameObject connectionHighlightGameObject = connectionGameObject.transform.Find("Highlight").gameObject;
			GameObject connectionPopAnchorGameObject = connectionGameObject.transform.Find("PopAnchor").gameObject;

			// The first callback refreshes ConnectionsController while the animation is still
			// running. The second raises ConfirmActionStepAnimationComplete once the animation has
			// finished.
			AnimationController.AnimateConfirmConnectAction(totalCost, vp, mainConnectionGraphics, colorOfConnection, connectionHighlightGameObject, connectionPopAnchorGameObject, 
			                                                 ()=> { // showing connection animation
																 	ConnectionsController.UpdateConnections();
			                                                 }, 
			                                                 ()=> { // completion animation
																	ConfirmActionStepAnimationComplete();
			                                                 });
		}
		
		#endregion

		#region Confirm Loan animation

		public void ShowConfirmLoanActionAnimation(int amount)
		{
			// The loan amount animates towards a fixed object found by its full scene path.
			GameObject destination = GameObject.Find("05. Anchor (MiddleCenter)/Center").gameObject;

			AnimationController.AnimateConfirmLoanAction(amount, destination, ()=> {
				ConfirmActionStepAnimationComplete();
			});
		}

		#endregion

		#region Resupply Markets animation

		public void ResupplyCoalToMarket(BuildingSlot source, Region sourceRegion, BuildingSlot destination, Region destinationRegion, int resupplyAmount, int cashEarned)
		{
			MarketsController.ShowCoalTab();
			
			List<Transform> animationPath = GetDeliveryAnimationPathPoints(sourceRegion, destinationRegion);
			
			// The icons are picked before any track update: a resupplyAmount of 2 takes the top 2
			// coal icons. The tracks are refreshed only after those icons have animated.
			GameObject[] icons = MarketsController.GetTopCoalIcons(resupplyAmount);

			// Each step starts from the previous step's callback, in this order: coal travels
			// along the board path, the icons go into the market, the tracks update, the money
			// pops, the money summary counts up, and the completion handler closes the markets.
			AnimationController.AnimateDeliverCoal(source, destination, animationPath, board, BoardScrollController, ()=> {
				AnimationController.AnimateResupplyCoalToMarket(destination, icons, GameObject.Find(destination.GetRegion().Name).transform, BoardScrollController, ()=> {
					MarketsController.UpdateTracks();
					AnimationController.AnimateMoneyPop(cashEarned, GameObject.Find(destination.UnityID + "/IndustrySlot"), ()=> {
						MoneySummaryController.AnimateMoneyUpdate(cashEarned, ()=> {
							ResupplyCoalToMarketAnimationCompleteHandler();
						});
					});
				});
			});
		}

		public void ResupplyIronToMarket(BuildingSlot source, Region sourceRegion, BuildingSlot destination, Region destinationRegion, int resupplyAmount, int cashEarned)
		{
			MarketsController.ShowIronTab();

			GameObject[] icons = MarketsController.GetTopIronIcons(resupplyAmount);

			// Iron resupply has no board delivery step. The icons animate from the source's
			// region, followed by the same track, money and completion chain as coal.
			AnimationController.AnimateResupplyIronToMarket(source, icons, GameObject.Find(source.GetRegion().Name).transform, BoardScrollController,()=> {
				MarketsController.UpdateTracks();
				AnimationController.AnimateMoneyPop(cashEarned, GameObject.Find(source.UnityID + "/IndustrySlot"), ()=> {
					MoneySummaryController.AnimateMoneyUpdate(cashEarned, ()=> {
						ResupplyIronToMarketAnimationCompleteHandler();
					});
				});
			});			
		}
		#endregion				
		
		#region Flip Industry animation
		
		public void FlipIndustry(Building building, List<KeyValuePair<Connection, int>> playerConnectionsAndVP, int income, int vp)
		{
			// for AnimateVPPeek()
			GameObject popAnchoreGameObject = GameObject.Find(building.GetBuildingSlot().UnityID + "/IndustrySlot");
			
			// Each connection is turned into its PopAnchor object, keeping its VP value, because
			// the flip animation works on scene objects.
			List<KeyValuePair<GameObject, int>> playerConnectionsAndVPGameObjects = new List<KeyValuePair<GameObject, int>>();
			foreach (KeyValuePair<Connection, int> pair in playerConnectionsAndVP)
			{
				GameObject connectionGameObject = GameObject.Find("Board/Connections/" + string.Format("{0}_{1}", pair.Key.R1.Name, pair.Key.R2.Name));
				GameObject connectionPopAnchorGameObject = connectionGameObject.transform.Find("PopAnchor").gameObject;
				playerConnectionsAndVPGameObjects.Add(new KeyValuePair<GameObject, int >(connectionPopAnchorGameObject, pair.Value));
			}

			AnimationController.AnimateIndustryFlipped(income, vp, popAnchoreGameObject, playerConnectionsAndVPGameObjects, BoardScrollController, () => { 
				// The slot controller is refreshed only after the flip animation ends, and
				// IndustryFlippedAnimationComplete follows it.
				IndustrySlotsController.GetIndustrySlotController(building.GetBuildingSlot()).SetSlot(building.GetBuildingSlot(), true);
				IndustryFlippedAnimationComplete();
			});
		}
		#endregion

		#region Income & VP Animation

		public void ShowIncomeAndVPAnimation(int incomeTrackPosition, int victoryPoints, Action onComplete)
		{
			MoneySummaryController.AnimateIncomeAndVPChange(incomeTrackPosition, victoryPoints, onComplete);
		}

		#endregion

		#region Replay Animations

		public void ShowBuildActionAnimation(BuildingSlot buildingSlot)
		{
			// Finds the slot's controller directly on the object named by UnityID, not through
			// IndustrySlotsController.
			IndustrySlotController industrySlotController = GameObject.Find(buildingSlot.UnityID).GetComponent<IndustrySlotController>();
			industrySlotController.EnableConstructionSite();
		}

		public void ShowConnectActionAnimation(string r1, string r2)
		{
			ConnectionController connectionController = GameObject.Find("Board/Connections/" + string.Format("{0}_{1}", r1, r2)).GetComponent<ConnectionController>();
			connectionController.EnableConstructionSite();
		}
		
		public void StartReplayAnimationsSkip()
		{
			// defTimeScale covers tweens created later, and the loop retimes tweens already
			// running, so both new and current animations speed up.
			HOTween.defTimeScale = GameUIProperties.ReplayAnimationsSkipTimeScale;
			
			foreach (IHOTweenComponent tween in HOTween.GetAllTweens())
				tween.timeScale = GameUIProperties.ReplayAnimationsSkipTimeScale;
		}
		
		public void StopReplayAnimationsSkip()
		{
			// Both are set back to 1, so neither new nor running tweens stay fast.
			HOTween.defTimeScale = 1.0f;
			
			foreach (IHOTweenComponent tween in HOTween.GetAllTweens())
				tween.timeScale = 1.0f;
		}
		
		public void SpeedupAddNewCardsAnimation()
		{
			// Only tweens that exist right now are sped up. defTimeScale is left unchanged, so
			// tweens created afterwards run at the default scale.
			foreach (IHOTweenComponent tween in HOTween.GetAllTweens())
				tween.timeScale = GameUIProperties.AddNewCardsAnimationTimeScale;
		}

		#endregion

		#region Game control
		
		public void Pause()
		{
			// Time.timeScale is global: at 0, every update driven by scaled time in the scene
			// stops until Unpause sets it back to 1.
			Time.timeScale = 0.0f;
		}
		
		public void Unpause()
		{
			Time.timeScale = 1.0f;
		}
		
		#endregion

		#region Connection VP Peek

		public void ShowConnectionVPs(Connection connection, int connectionVPs, int connectionMaxVPs)
		{
			// This is a static peek: the condition always returns false and the last argument is
			// 0.0, where the connect highlight passes a step check and 2.0. The icon path is built
			// the same way, '<UnityID>Highlight/Background/Icon'.
			this.AnimationController.AnimateVPPeek(connectionVPs, connectionMaxVPs, GameObject.Find(connection.UnityID + "Highlight" + "/" + "Background" + "/" + "Icon"), () => { return false; }, 0.0f);
		}

		public void EndGameAndGoBackToMenu()
		{
			GameSceneController.EndGameAndGoBackToMenu();
		}

		#endregion
	
		#region End of Era

		public void ShowEraSummaryPopup()
		{
			// The era summary reuses the game report popup, passing true where ShowGameReport
			// passes false, and raises ReportOpened just as the report toggle does.
			HideAll();
			GameReportPopupController.ShowGameReportPopup (true);
			ReportOpened ();
		}

		public void EraSummaryCloseClickedHandler()
		{
			// Only starts the hide; EraSummaryClosed is raised once the popup reports
			// CloseComplete.
			EndOfEraSummaryPopup.HidePopup();
		}

		public void EraSummaryClosedHandler(bool wasCanceled)
		{
			EraSummaryClosed();
		}

		public void RetireBuildings(List<BuildingSlot> buildingSlots)
		{
			// The overlay and banner shown here are hidden in RefillMarketsEnd, so later
			// end-of-era steps called in between run under the same overlay.
			TurnReplayOverlayController.ShowTurnReplayOverlay();
			TextBannerController.SetText(Language.Get("END_OF_ERA_RETIRE_BUILDINGS_BANNER_TEXT", "Game"));
			TextBannerController.ShowTextBanner();

			// The counter is shared by every callback closure. With 3 slots, the third completion
			// brings retiredBuildings to 3 and calls RetireBuildingsEnd once. An empty list starts
			// no animation, so RetireBuildingsEnd is not reached from here.
			int retiredBuildings = 0;

			foreach (BuildingSlot buildingSlot in buildingSlots)
			{
				GameObject industrySlot = GameObject.Find(buildingSlot.UnityID + "/IndustrySlot");
				AnimationController.AnimateBuildingRetirement(industrySlot, () => {
					retiredBuildings++;
					if (retiredBuildings == buildingSlots.Count)
						RetireBuildingsEnd();
				});
			}
		}

		private void RetireBuildingsEnd()
		{
			// The slots are redrawn from the game state before the presenter continues with the
			// next end-of-era step.
			IndustrySlotsController.UpdateIndustries(true);
			Presenter.EndOfEraRetireBuildingsEnd();
		}

		public void RetireConnections(List<Connection> connections)
		{
			TextBannerController.SetText(Language.Get("END_OF_ERA_RETIRE_CONNECTIONS_BANNER_TEXT", "Game"));
			// This step flashes the banner rather than showing it, and uses the same completion
			// count as RetireBuildings: RetireConnectionsEnd runs when the counter equals
			// connections.Count.
			TextBannerController.FlashTextBanner();

			int retiredConnections = 0;

			foreach (Connection connection in connections)
			{
				GameObject connectionGraphics = GameObject.Find(connection.UnityID + "/ConnectionGraphicsMain");
				AnimationController.AnimateConnectionRetirement(connectionGraphics, () => {
					retiredConnections++;
					if (retiredConnections == connections.Count)
						RetireConnectionsEnd();
				});
			}
		}

		private void RetireConnectionsEnd()
		{
			ConnectionsController.UpdateConnections();
			Presenter.EndOfEraRetireConnectionsEnd();
		}

		public void ScoreForBuildings(List<BuildingSlot> buildingSlots)
		{
			TextBannerController.SetText(Language.Get("END_OF_ERA_SCORE_FOR_BUILDINGS_BANNER_TEXT", "Game"));
			TextBannerController.FlashTextBanner();

			int scoredBuildings = 0;
			// Only the first animation receives true. With three buildings, the calls pass true,
			// false, false, and ScoreBuildingsEnd runs after the third completion.
			bool planeShouldBeOnTop = true;

			foreach (BuildingSlot buildingSlot in buildingSlots)
			{
				GameObject industrySlot = GameObject.Find(buildingSlot.UnityID + "/IndustrySlot");
				AnimationController.AnimateScoreVPForBuilding(buildingSlot.Building.VP, industrySlot, () => {
					scoredBuildings++;
					if (scoredBuildings == buildingSlots.Count)
						ScoreBuildingsEnd();
				}, true, planeShouldBeOnTop);
				planeShouldBeOnTop = false;
			}
		}

		private void ScoreBuildingsEnd()
		{
			Presenter.EndOfEraScoreForBuildingsEnd();
		}

		public void RefillMarkets()
		{
			TextBannerController.SetText(Language.Get("END_OF_ERA_REFILL_MARKETS_BANNER_TEXT", "Game"));
			TextBannerController.FlashTextBanner();

			// RefillMarketsEnd runs when the refill animation ends. The lottery popup's
			// cover-and-shuffle is called right after the animation starts and does not wait for
			// it.
			AnimationController.AnimateMarketRefill(MarketsController, RefillMarketsEnd);

			SellCottonToDistantMarketLoteryPopup.CoverAndShuffleForRailEra();
		}

		public void RefillMarketsEnd()
		{
			// Hides the banner and overlay that RetireBuildings showed, then hands control back to
			// the presenter.
			TextBannerController.HideTextBanner();
			TurnReplayOverlayController.HideTurnReplayOverlay();
			Presenter.EndOfEraRefillMarketsEnd();
		}

		public void ShowGameSummaryNewspaper(List<Player> winningOrder)
		{
			NewTurnPopupController.SetupGameSummaryPopup(winningOrder);
			// The final newspaper reuses the new-turn popup with both the replay flag and the
			// network-wait flag set to false.
			NewTurnPopupController.ShowNewTurnPopup(false, false);
		}

		public void ShowBankruptcyPopup(int debt, bool canRepay, Action onClose)
		{
			// Only sets up the popup. onClose is given to InfoPopupController to run when the
			// popup is closed.
			InfoPopupController.SetupForBankruptcy(debt, canRepay, onClose);
		}

		public void EnableHighlightForPlayerBuildings(List<BuildingSlot> buildingSlots)
		{
			EnableOutlineForIndustrySlots (buildingSlots);
		}

		public void ShowSellBuildingPopup(string industrySlotUnityID)
		{
			SelectionPopupController.SetupForSellBuilding(industrySlotUnityID);
			SelectionPopupController.ShowPopup();
		}

		public void ShowBankruptcyBanner(string key, string sheet)
		{
			string text = Language.Get (key, sheet);

			TextBannerController.SetText (text);
			TextBannerController.ShowTextBanner ();
			TextBannerController.Lock ();
		}

		public void HideBankruptcyBanner()
		{
			TextBannerController.Unlock ();
			TextBannerController.HideTextBanner ();
		}

		public void ShowSellBuildingAnimation(BuildingSlot buildingSlot, int debtPayoffValue, Action onComplete)
		{
			GameObject buildingGameObject = GameObject.Find(buildingSlot.UnityID + "/IndustrySlot");

			// The steps run in sequence: the building retires, the payoff pops over it, the money
			// summary counts up, the slots redraw, and then onComplete runs.
			AnimationController.AnimateBuildingRetirement(buildingGameObject, () => {
				AnimationController.AnimateMoneyPop(debtPayoffValue, buildingGameObject, ()=> {
					MoneySummaryController.AnimateMoneyUpdate(debtPayoffValue, ()=> {
						IndustrySlotsController.UpdateIndustries(true);
						onComplete();
					});
				});
			});
		}

		public void StartNextTutorial()
		{
			GameSceneController.StartNextTutorial();
		}

		public void GoToTutorialMenu()
		{
			GameSceneController.GoToTutorialMenu();
		}

		public void GoBackToMenu()
		{
			GameSceneController.GoBackToMenu();
		}

		#endregion

		#region Network popups
			
		public void ShowNetworkProblemPopup(string errorTitle, List<string> items, Action onComplete)
		{
			// Only sets up a custom info popup with the error title and items. onComplete is given
			// to InfoPopupController.
			InfoPopupController.SetupForCustomPopup(errorTitle, items, onComplete);
		}
		
		public void ShowNetworkProblemQuestionPopup(Action onConfirm, Action onCancel)
		{
			QuestionPopupController.SetupForCantSendActionsPopup(onConfirm, onCancel);
		}
		
		public void HideNetworkProblemQuestionPopup()
		{
			QuestionPopupController.HidePopup();
			// The controller's visibility flag is also cleared directly after the hide call.
			QuestionPopupController.IsPopupVisible = false;
		}

		public void ShowSendingActionsPopup()
		{
			// Shows the connecting view while actions are being sent; HideSendingActionsPopup
			// closes it.
			ConnectingView.ShowPopup ();
		}

		public void HideSendingActionsPopup()
		{
			ConnectingView.HidePopup ();
		}

		#endregion

		#region Helpers

		// General

		private void PrepareReferences()
		{
			// Every lookup is by scene name or path. If an object is renamed, GameObject.Find
			// returns null and the GetComponent call on it throws. AnimationController is the only
			// component read from this object.
			GameSceneController = GameObject.Find("00_Scene/GameSceneController").GetComponent<GameSceneController>();
			MarketsController = GameObject.Find("Markets").GetComponent<MarketsController>();
			CardsController = GameObject.Find("Cards").GetComponent<CardsController>();
			IndustriesSummaryController = GameObject.Find("IndustriesSummary").GetComponent<IndustriesSummaryController>();
			IndustriesDetailsController = GameObject.Find("IndustriesDetails").GetComponent<IndustriesDetailsController>();
			GameReportPopupController = GameObject.Find("GameReportPopup").GetComponent<GameReportPopupController>();
			MoneySummaryController = GameObject.Find("MoneySummary").GetComponent<MoneySummaryController>();
			ActionsCounterController = GameObject.Find("ActionsCounter").GetComponent<ActionsCounterController>();
			ActionsController = GameObject.Find("Actions").GetComponent<ActionsController>();
			ChecklistController = GameObject.Find("Checklist").GetComponent<ChecklistController>();
			InfoPopupController = GameObject.Find("InfoPopup").GetComponent<InfoPopupController>();
			QuestionPopupController = GameObject.Find("QuestionPopup").GetComponent<QuestionPopupController>();
			SelectionPopupController = GameObject.Find("SelectionPopup").GetComponent<SelectionPopupController>();
			LoanPopupController = GameObject.Find("LoanPopup").GetComponent<LoanPopupController>();
			SellCottonToDistantMarketLoteryPopup = GameObject.Find("SellCottonToDistantMarketLoteryPopup").GetComponent<SellCottonToDistantMarketLoteryPopup>();
			IndustrySlotsController = GameObject.Find("IndustrySlots").GetComponent<IndustrySlotsController>();
			ConnectionsController = GameObject.Find("Connections").GetComponent<ConnectionsController>();
			PopoversController = GameObject.Find("Popovers").GetComponent<ResourcePopoversController>();
			NewTurnPopupController = GameObject.Find("NewTurnPopup").GetComponent<NewTurnPopupController>();
			TurnOrderController = GameObject.Find("TurnOrder").GetComponent<TurnOrderController>();
			TurnReplayOverlayController = GameObject.Find("TurnReplayOverlay").GetComponent<TurnReplayOverlayController>();
			TextBannerController = GameObject.Find("TextBanner").GetComponent<TextBannerController>();
			BoardScrollController = GameObject.Find("GameWindow").GetComponent<BoardScrollController>();
			FullBoardPreviewIndustrySlotsController = GameObject.Find("IndustrySlotsList").GetComponent<FullBoardPreviewIndustrySlotsController>();
			EndOfEraSummaryPopup = GameObject.Find("EndOfEraSummaryPopup").GetComponent<EndOfEraSummaryPopup>();
			ConnectingView = GameObject.Find("ConnectingView").GetComponent<ConnectingView>();
			AnimationController = GetComponent<AnimationController>();
			this.settingsView = GameObject.Find("SettingsView").GetComponent<SettingsView>();
			this.industriesOverviewController = GameObject.Find("IndustriesOverview").GetComponent<IndustriesOverviewController>();
			this.statisticsPopupController = GameObject.Find("StatisticsPopup").GetComponent<StatisticsPopupController>();
			GameRulesSummaryController = GameObject.Find("GameRulesSummary").GetComponent<GameRulesSummaryController>();
			GameLogPopupController = GameObject.Find("GameLogPopup").GetComponent<GameLogPopupController>();
			KeyboardInputManager = GameObject.Find("00_Scene/KeyboardInputManager").GetComponent<KeyboardInputManager>();

			// The board transform is looked up once and then shared by all delivery animations.
			board = GameObject.Find("Board").transform;
			
			// The presenter is created only after every reference is assigned, so the controllers
			// are already in place if its constructor calls back into this view.
			Presenter = new GameplayPresenter(this);
		}

		private void EnableUIDelegates()
		{			
			// Subscribes handler methods to the controller events. The checklist and the lottery
			// popup share ConfirmActionHandler and CancelActionHandler, so both confirm and cancel
			// through the same presenter calls.
			CardsController.CardsShowComplete += CardsShowCompleteHandler;
			CardsController.CardsHideComplete += CardsHideCompleteHandler;
			CardsController.CardClicked += CardClickedHandler;
			CardsController.CardDiscardCompleted += CardDiscardCompleteHandler;
			CardsController.CardsAddCompleted += CardsAddCompleteHandler;
			CardsController.CardsFadeClicked += CardsFadeClicked;
			
			MarketsController.CoalPriceClicked += CoalPriceClickedHandler;
			MarketsController.IronPriceClicked += IronPriceClickedHandler;
			MarketsController.HideMarketsComplete += HideMarketsCompletedHandler;

			IndustriesSummaryController.IndustrySummaryClicked += IndustrySummaryClickedHandler;

			IndustriesDetailsController.IndustryDetailsCloseClicked += IndustryDetailsCloseClickedHandler;
			IndustriesDetailsController.IndustryDetailsCloseComplete += IndustryDetailsCloseCompleteHandler;
			IndustriesDetailsController.IndustryDetailsDevelopClicked += IndustryDetailsDevelopClickedHandler;

			IndustrySlotsController.IndustrySlotClicked += IndustrySlotClickedHandler;
			IndustrySlotsController.SmallCityClicked += SmallCityClickedHandler;

			LoanPopupController.LoanPopupCancelClicked += LoanPopupCancelClickedHandler;
			LoanPopupController.LoanPopupLoanConfirmClicked += LoanPopupLoanConfirmClickedHandler;

			SelectionPopupController.BuildingSelectionClicked += BuildingSelectionClickedHandler;
			SelectionPopupController.CloseClicked += SelectionPopupCloseClickedHandler;
			SelectionPopupController.CloseComplete += SelectionPopupCloseCompleteHandler;
			SelectionPopupController.ConnectionSelectionClicked += ConnectionSelectionClickedHandler;
			SelectionPopupController.SellCottonSourceSelectionClicked += SellCottonSourceSelectionClickedHandler;
			SelectionPopupController.SellCottonDestinationSelectionClicked += SellCottonDestinationSelectionClickedHandler;

			InfoPopupController.CloseClicked += InfoPopupCloseClickedHandler;
			InfoPopupController.CloseComplete += InfoPopupCloseCompleteHandler;

			SellCottonToDistantMarketLoteryPopup.ConfirmAction += ConfirmActionHandler;
			SellCottonToDistantMarketLoteryPopup.CancelAction += CancelActionHandler;
			SellCottonToDistantMarketLoteryPopup.CloseComplete += SellCottonToDistantMarketLoteryPopupCloseCompleteHandler;

			ChecklistController.ConfirmAction += ConfirmActionHandler;
			ChecklistController.CancelAction += CancelActionHandler;
			ChecklistController.SkipAction += SkipActionHandler;
			ChecklistController.ChecklistShowComplete += ChecklistShowCompleteHandler;
			
			ConnectionsController.ConnectionClicked += ConnectionSlotClickedHandler;
			
			PopoversController.ResourcePopoverClicked += ResourcePopoverClickedHandler;
			
			NewTurnPopupController.CloseComplete += NewTurnPopupCloseCompleteHandler;
			NewTurnPopupController.SkipTurnReplay += NewTurnPopupSkipTurnReplayHandler;
			NewTurnPopupController.ExitToMenu += NewTurnPopupExitToMenuHandler;

			BoardScrollController.ScrollingMapCompleted += ScrollMapToPlaceOnCardCompleteHandler;

			EndOfEraSummaryPopup.CloseClicked += EraSummaryCloseClickedHandler;
			EndOfEraSummaryPopup.CloseComplete += EraSummaryClosedHandler;

			TurnReplayOverlayController.OverlayClicked += TurnReplayOverlayClickedHandler;

			LoanPopupController.LoanAmountSelected += LoanAmountSelectedHandler;

			this.settingsView.ShowComplete += this.SettingsShowCompleteHandler;

			this.GameReportPopupController.PlayerIconClicked += this.GameReportPlayerIconClickedHandler;

			this.GameRulesSummaryController.CloseClicked += this.GameRulesSummaryCloseClickedHandler;
		}
		
		private void DisableUIDelegates()
		{
			// Removes subscriptions by the same method groups; C# removes a delegate whose target
			// and method match the one that was added.
			CardsController.CardsShowComplete -= CardsShowCompleteHandler;
			CardsController.CardsHideComplete -= CardsHideCompleteHandler;
			CardsController.CardClicked -= CardClickedHandler;
			CardsController.CardDiscardCompleted -= CardDiscardCompleteHandler;
			CardsController.CardsAddCompleted -= CardsAddCompleteHandler;
			CardsController.CardsFadeClicked -= CardsFadeClicked;
			
			MarketsController.CoalPriceClicked -= CoalPriceClickedHandler;
			MarketsController.IronPriceClicked -= IronPriceClickedHandler;
			
			MarketsController.HideMarketsComplete -= HideMarketsCompletedHandler;

			IndustriesSummaryController.IndustrySummaryClicked -= IndustrySummaryClickedHandler;
			
			IndustriesDetailsController.IndustryDetailsCloseClicked -= IndustryDetailsCloseClickedHandler;
			IndustriesDetailsController.IndustryDetailsCloseComplete -= IndustryDetailsCloseCompleteHandler;
			IndustriesDetailsController.IndustryDetailsDevelopClicked -= IndustryDetailsDevelopClickedHandler;
			
			IndustrySlotsController.IndustrySlotClicked -= IndustrySlotClickedHandler;
			
			LoanPopupController.LoanPopupCancelClicked -= LoanPopupCancelClickedHandler;
			LoanPopupController.LoanPopupLoanConfirmClicked -= LoanPopupLoanConfirmClickedHandler;
			
			SelectionPopupController.BuildingSelectionClicked -= BuildingSelectionClickedHandler;
			SelectionPopupController.CloseClicked -= SelectionPopupCloseClickedHandler;
			SelectionPopupController.CloseComplete -= SelectionPopupCloseCompleteHandler;
			SelectionPopupController.ConnectionSelectionClicked -= ConnectionSelectionClickedHandler;
			SelectionPopupController.SellCottonSourceSelectionClicked -= SellCottonSourceSelectionClickedHandler;
			SelectionPopupController.SellCottonDestinationSelectionClicked -= SellCottonDestinationSelectionClickedHandler;
			
			InfoPopupController.CloseClicked -= InfoPopupCloseClickedHandler;
			InfoPopupController.CloseComplete -= InfoPopupCloseCompleteHandler;

			SellCottonToDistantMarketLoteryPopup.ConfirmAction -= ConfirmActionHandler;
			SellCottonToDistantMarketLoteryPopup.CancelAction -= CancelActionHandler;
			SellCottonToDistantMarketLoteryPopup.CloseComplete -= SellCottonToDistantMarketLoteryPopupCloseCompleteHandler;
			
			ChecklistController.ConfirmAction -= ConfirmActionHandler;
			ChecklistController.CancelAction -= CancelActionHandler;
			ChecklistController.SkipAction -= SkipActionHandler;
			ChecklistController.ChecklistShowComplete -= ChecklistShowCompleteHandler;
			
			ConnectionsController.ConnectionClicked -= ConnectionSlotClickedHandler;
			
			PopoversController.ResourcePopoverClicked -= ResourcePopoverClickedHandler;
			
			NewTurnPopupController.CloseComplete -= NewTurnPopupCloseCompleteHandler;
			NewTurnPopupController.SkipTurnReplay -= NewTurnPopupSkipTurnReplayHandler;
			NewTurnPopupController.ExitToMenu -= NewTurnPopupExitToMenuHandler;

			BoardScrollController.ScrollingMapCompleted -= ScrollMapToPlaceOnCardCompleteHandler;

			EndOfEraSummaryPopup.CloseClicked -= EraSummaryCloseClickedHandler;
			EndOfEraSummaryPopup.CloseComplete -= EraSummaryClosedHandler;

			TurnReplayOverlayController.OverlayClicked -= TurnReplayOverlayClickedHandler;

			LoanPopupController.LoanAmountSelected -= LoanAmountSelectedHandler;

			settingsView.ShowComplete -= this.SettingsShowCompleteHandler;

			this.GameReportPopupController.PlayerIconClicked -= this.GameReportPlayerIconClickedHandler;

			GameRulesSummaryController.CloseClicked -= this.GameRulesSummaryCloseClickedHandler;
		}

		private List<Transform> GetDeliveryAnimationPathPoints(Region sourceRegion, Region destinationRegion)
		{
			// The source region is always the first point. For different regions, the route
			// regions follow in the order GetRouteTo returns them, and names with no scene object
			// are skipped. When source and destination are the same region, the path has that
			// single point.
			List<Transform> animationPath = new List<Transform>();
			animationPath.Add(GameObject.Find(sourceRegion.Name).transform);
			
			if (!sourceRegion.Equals(destinationRegion)) 
			{
				List<Region> routeRegions = sourceRegion.GetRouteTo(destinationRegion);
				foreach (Region routeRegion in routeRegions) 
				{				
					GameObject routeRegionGameObject = GameObject.Find(routeRegion.Name);
					
					if (routeRegionGameObject != null)
					{
						animationPath.Add(routeRegionGameObject.transform);
					}
				}
			}
			return animationPath;
		}
		
		private List<Transform> GetIronAnimationPathPoints(Region sourceRegion, Region destinationRegion)
		{
			// The iron path has at most two points, source and destination, without any
			// intermediate route regions. Delivering from A to A gives just A.
			List<Transform> animationPath = new List<Transform>();
			animationPath.Add(GameObject.Find(sourceRegion.Name).transform);
			
			if (!sourceRegion.Equals(destinationRegion)) 
			{
				animationPath.Add(GameObject.Find(destinationRegion.Name).transform);
			}
			return animationPath;
		}

		private void SwitchOrientation()
		{
			// Runs as a coroutine so the work can be deferred until the end of the frame.
			StartCoroutine(SwitchOrientationCoroutine());
		}

		private IEnumerator SwitchOrientationCoroutine()
		{
			// Waits for the end of the current frame, so when it is called from Start or Update
			// the resize runs after the rest of that frame's work.
			yield return new WaitForEndOfFrame();

			Log.Debug("SwitchOrientation");

			// Analytics records portrait or landscape. Face-up, face-down and unknown orientations
			// log nothing, but the resize below still runs for them.
			if (Input.deviceOrientation == DeviceOrientation.Portrait || Input.deviceOrientation == DeviceOrientation.PortraitUpsideDown)
			{
				Analytics.LogEvent("DeviceOrientation", "Portrait");
			}
			else if (Input.deviceOrientation == DeviceOrientation.LandscapeLeft || Input.deviceOrientation == DeviceOrientation.LandscapeRight)
			{
				Analytics.LogEvent("DeviceOrientation", "Landscape");
			}

			// The map is refit to the screen width first, then each orientation-aware controller
			// re-lays itself out.
			BoardScrollController.scrollableAreaComponent.ResizeMapToFitWidth();
			LoanPopupController.SwitchOrientation();
			GameReportPopupController.SwitchOrientation();
			NewTurnPopupController.SwitchOrientation();
			IndustriesDetailsController.SwitchOrientation();
			GameRulesSummaryController.SwitchOrientation();
			TextBannerController.SwitchOrientation();
			CardsController.SwitchOrientation();
			GameLogPopupController.SwitchOrientation();
		}

		#endregion
	}
}

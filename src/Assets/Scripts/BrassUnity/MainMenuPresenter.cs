/*
 * Drives the main menu by turning view events into triggers on a Stateless state machine built for
 * this presenter, and by running the enter and exit actions that show, hide and animate each menu.
 * Button handlers either fire a trigger, call the view directly, or start a BrassBackend request
 * whose callback maps the HTTP status to a trigger or a localized info popup. A selected online
 * game is stored in a field before its trigger fires, so the menu being entered can read it. While
 * the player's online games list is open, a background loop waits 20 seconds between refreshes of
 * that list on the main thread, until the menu is left.
 */
using System;
using BrassInternals;
using Facepunch.Steamworks;
using Frankfort.Threading;
using Stateless;
using UnityEngine;
using System.Net;
using System.Threading;
using System.Collections.Generic;

namespace BrassUnity {
	public class MainMenuPresenter {
		private IMainMenuView View { get; set; }

		private Thread PollingNetworkGameThread { get; set; }

		/// <summary>
		/// Built in the constructor with this presenter passed in, so the Entering and Exiting
		/// methods below can serve as the machine's enter and exit actions; every trigger fired
		/// here goes through it.
		/// </summary>
		private StateMachine<MainMenuState, MainMenuTrigger> mainMenuStateMachine;

		private BrassBackend Backend = BrassBackend.Instance;
		private readonly string SEEN_WHAT_IS_NEW_V1_5 = "SEEN_WHAT_IS_NEW_V1_5";

		/// <summary>
		/// Shared between handlers and enter actions: OnJoinOnlineGameSelected and
		/// OnLaunchOnlineGame set it before firing their trigger, and
		/// JoinOnlineGameCreateMenuEntering and OnlineGameConfigurationMenuEntering read it, so the
		/// assignment must come before the Fire call.
		/// </summary>
		private OnlineGame OnlineGameSelected;
		/// <summary>
		/// Set to true when the offline game menu is entered and reset to false when the main menu
		/// is entered.
		/// </summary>
		public bool WasInOfflineView {get; set;}

		public MainMenuPresenter(IMainMenuView view) {
			View = view;

			mainMenuStateMachine = MainMenuStateMachine.CreateMainMenuStateMachine(this);
		}

		/// <summary>
		/// SplashSeen lives on the World singleton, not on this presenter, so the splash plays once
		/// and later presenters go straight to the background animation.
		/// </summary>
		public void Init() {

			if(World.Instance.SplashSeen) {
				mainMenuStateMachine.Fire(MainMenuTrigger.StartBackgroundAnimation);
			}
			else {
				World.Instance.SplashSeen = true;
				mainMenuStateMachine.Fire(MainMenuTrigger.ShowSplashScreen);
			}
		}

		/// <summary>
		/// Disabling touch first makes the first tap the only one that speeds the animation up.
		/// </summary>
		public void OnBackgroundTouched(){
			View.DisableBackgroundTouch();
			View.SpeedUpBackgroundAnimation();
		}

		public void OnBetaWarningPopupClicked(){
			View.HideBetaWarningPopup();
		}

		public void OnPlayTutorialFromOfflineGameViewClicked(){
			mainMenuStateMachine.Fire(MainMenuTrigger.TutorialMenuClicked);
		}

		public void OnPlayTutorialChapterClicked(int chapterIndex) {
			View.StartTutorialGame(chapterIndex);
		}

		public void OnBackClicked() {
			mainMenuStateMachine.Fire(MainMenuTrigger.BackClicked);
		}

		public void OnHelpAndTutorialClicked() {
			mainMenuStateMachine.Fire(MainMenuTrigger.HelpAndTutorialMenuClicked);
		}

		public void OnSettingsClicked() {
			mainMenuStateMachine.Fire(MainMenuTrigger.SettingsMenuClicked);
		}

		public void OnCreditsClicked() {
			mainMenuStateMachine.Fire(MainMenuTrigger.CreditsMenuClicked);
		}

		public void OnRulebookClicked() {
			mainMenuStateMachine.Fire(MainMenuTrigger.RulebookMenuClicked);
		}

		public void InfoPopupCloseClicked() {
			View.HideInfoPopup();
		}
				
		/// <summary>
		/// PlayerPrefs.GetInt returns 0 for a missing key, so the tutorial popup shows on the first
		/// visit only; the flag is then set to 1 and later calls skip it.
		/// </summary>
		public void OnOfflinePlayClicked() {
			if(PlayerPrefs.GetInt("FirstPlay") == 0){
				View.ShowFirstPlayTutorialPopup();
				PlayerPrefs.SetInt("FirstPlay", 1);
			}
			mainMenuStateMachine.Fire(MainMenuTrigger.OfflineGameClicked);
		}

		/// <summary>
		/// When a resumable save exists, the trigger is held back behind the override popup, and
		/// OnSavedGameOverrideClicked fires the same trigger once the player confirms.
		/// </summary>
		public void OnNewOfflineGameClicked() {
			if(GameSaveManager.CanResumeGame()) {
				View.ShowSavedGameOverridePopup();
			}
			else {
				mainMenuStateMachine.Fire(MainMenuTrigger.NewOfflineGameClicked);
			}
		}

		public void OnSavedGameOverrideClicked(){
			Analytics.LogEvent("GameEnded","OverrideOfflineGame");
			mainMenuStateMachine.Fire(MainMenuTrigger.NewOfflineGameClicked);
		}

		public void OnNewOfflineGameCreateClicked(Player[] players) {
			View.StartNewOfflineGame(players);
		}

		public void OnResumeOfflineGameClicked() {
			View.ResumeOfflineGame();
		}

		public void OnFirstPlayTutorialClicked() {
			OnPlayTutorialChapterClicked(0);
		}

		public void OnOnlinePlayClicked() {
			mainMenuStateMachine.Fire(MainMenuTrigger.OnlineGameClicked);
		}

		public void AllowForPushNotificationOkClicked(){
			Analytics.LogEvent("PushNotification","Accepted");
			World.Instance.NativePlatform.RetriveDevicePushId();
			View.HideAllowForPushNotificationQuestionPopup();
		}

		public void AllowForPushNotificationCloseClicked(){
			Analytics.LogEvent("PushNotification","Delayed");
			View.HideAllowForPushNotificationQuestionPopup();
		}

		/// <summary>
		/// The overlay is shown after the request is started, and every branch of the callback
		/// hides it again. OK moves to the logged-in state, 401 shows a wrong-credentials popup,
		/// and any other status shows a generic network popup.
		/// </summary>
		public void OnLoginClicked(string login, string password) {
			Log.Debug("Email = " + login);

			Backend.Login(login, password, (statusCode, errorTitle, errorMessages) =>
			{
				View.HideConnectingOverlay();

				if(statusCode.Equals(HttpStatusCode.OK)) {
					mainMenuStateMachine.Fire(MainMenuTrigger.UserLoggedIn);
				}
				else if(statusCode.Equals(HttpStatusCode.Unauthorized)) {
					View.ShowInfoPopup(Language.Get("UNAUTHORIZED_ERROR_TITLE", "MainMenu"),new List<string>{Language.Get("UNAUTHORIZED_ERROR_MESSAGE", "MainMenu")});
				}
				else {
					View.ShowInfoPopup(Language.Get("NETWORK_PROBLEM_TITLE", "MainMenu"),new List<string>{Language.Get("NETWORK_PROBLEM_MESSAGE", "MainMenu")});
				}
			});

			View.ShowConnectingOverlay();
		}

		/// <summary>
		/// Unlike login, success does not change state; the player stays on the current menu and
		/// sees a confirmation popup. On 422 the title and messages come from the server response
		/// and are shown as they are.
		/// </summary>
		public void OnRegisterClicked(string login, string password) {
			Backend.Register(login, password, (statusCode, errorTitle, errorMessages) =>
			{
				View.HideConnectingOverlay();

				if(statusCode.Equals(HttpStatusCode.OK)) {
					View.ShowInfoPopup(Language.Get("REGISTRATION_SUCCESSFUL_TITLE", "MainMenu"),new List<string>{Language.Get("REGISTRATION_SUCCESSFUL_MESSAGE", "MainMenu")});
				}
				else if(statusCode.Equals(HttpStatusCode.UnprocessableEntity)) {
					View.ShowInfoPopup(errorTitle,errorMessages);
				}
				else {
					View.ShowInfoPopup(Language.Get("NETWORK_PROBLEM_TITLE", "MainMenu"),new List<string>{Language.Get("NETWORK_PROBLEM_MESSAGE", "MainMenu")});
				}
			});

			View.ShowConnectingOverlay();
		}

		/// <summary>
		/// Follows the same status mapping as registration: OK confirms, 422 shows the server's
		/// messages, and anything else is reported as a network problem.
		/// </summary>
		public void OnResetPasswordClicked(string login) {
			Backend.ResetPassword(login, (statusCode, errorTitle, errorMessages) =>
			{
				View.HideConnectingOverlay();

				if(statusCode.Equals(HttpStatusCode.OK)) {
					View.ShowInfoPopup(Language.Get("PASSWORD_RESET_SUCCESSFUL_TITLE", "MainMenu"),new List<string>{Language.Get("PASSWORD_RESET_SUCCESSFUL_MESSAGE", "MainMenu")});
				}
				else if(statusCode.Equals(HttpStatusCode.UnprocessableEntity)) {
					View.ShowInfoPopup(errorTitle,errorMessages);
				}
				else {
					View.ShowInfoPopup(Language.Get("NETWORK_PROBLEM_TITLE", "MainMenu"),new List<string>{Language.Get("NETWORK_PROBLEM_MESSAGE", "MainMenu")});
				}
			});

			View.ShowConnectingOverlay();
		}

		/// <summary>
		/// Logs out with the backend and then leaves the menu through the ordinary back trigger.
		/// </summary>
		public void OnLogoutClicked() {
			Backend.Logout();
			OnBackClicked();
		}

		public void OnNewOnlineGameClicked() {
			mainMenuStateMachine.Fire(MainMenuTrigger.NewOnlineGameClicked);
		}

		/// <summary>
		/// Only 201 Created moves on. A 422 is always shown as a missing password for a private
		/// game, whatever the server's reason was.
		/// </summary>
		public void OnNewOnlineGameCreateClicked(OnlineGame onelineGame) {
			Backend.CreateGame(onelineGame.GameName, (int)onelineGame.NumberOfPlayers, onelineGame.JoiningPlayer.Color, (int)onelineGame.Duration, onelineGame.IsPrivate, onelineGame.Password, (statusCode) =>
			{
				if(statusCode.Equals(HttpStatusCode.Created)) {
					mainMenuStateMachine.Fire(MainMenuTrigger.NewOnlineGameCreateCompleted);
				}
				else if(statusCode == HttpStatusCode.UnprocessableEntity) {
					View.ShowInfoPopup(Language.Get("CANT_CREATE_ONLINE_GAME_NO_PASSWORD_TITLE", "MainMenu"),new List<string>{Language.Get("PROVIDE_PASSWORD_FOR_PRIVATE_GAME_MESSAGE", "MainMenu")});
				}
				else {
					View.ShowInfoPopup(Language.Get("CANT_CREATE_ONLINE_GAME_TITLE", "MainMenu"),new List<string>{Language.Get("CANT_CREATE_ONLINE_GAME_MESSAGE", "MainMenu")});
				}
			});
		}

		public void OnJoinOnlineGameClicked() {
			mainMenuStateMachine.Fire(MainMenuTrigger.JoinOnlineGameClicked);
		}

		public void OnJoinOnlineGameSelected(OnlineGame game) {
			OnlineGameSelected = game;
			mainMenuStateMachine.Fire(MainMenuTrigger.JoinOnlineGameClickedSelected);
		}

		/// <summary>
		/// After a successful join the game is fetched again to see whether the player filled it.
		/// For example, in a 3-player game where this player is the third, Players.Length equals 3,
		/// so the players are shuffled from the game seed and the game is started. Every path after
		/// 201, including a failed fetch, ends by firing JoinOnlineGameClickedCompleted.
		/// </summary>
		public void OnJoinOnlineGameCreateClicked(OnlineGame onlineGame) {
			Backend.JoinGame(onlineGame.Id, onlineGame.JoiningPlayer.Color, onlineGame.Password, (statusCode, errorTitle, errorMessages) =>
			{
				if(statusCode.Equals(HttpStatusCode.Created)) 
				{
					Backend.GetGame(onlineGame.Id,(getGameStatusCode,game)=>{
						if(getGameStatusCode.Equals(HttpStatusCode.OK)){
							if((int)game.NumberOfPlayers == game.Players.Length) {
								BrassNetworkPlayer[] shuffledPlayers = GameSaveManager.ShufflePlayersBasedOnInitialSeed(game.Seed, game.Players);
								// The last argument is one less than the total turn count for this
								// player count; a total of 40 would be passed as 39. The menu
								// moves on once StartGame calls back, whatever status it reports.
								Backend.StartGame(game.Id, shuffledPlayers, OnlineGameEraType.ERA_CHANNEL, (uint)GameLogic.GetTotalNumberOfTurns(game.Players.Length) - 1, (startGameStatusCode) =>
								{
									mainMenuStateMachine.Fire(MainMenuTrigger.JoinOnlineGameClickedCompleted);
								});
							}
							else{
								mainMenuStateMachine.Fire(MainMenuTrigger.JoinOnlineGameClickedCompleted);
							}									
						}
						else{
							mainMenuStateMachine.Fire(MainMenuTrigger.JoinOnlineGameClickedCompleted);
						}

					});
				}
				else if(statusCode.Equals(HttpStatusCode.UnprocessableEntity)) {
					View.ShowInfoPopup(errorTitle,errorMessages);
				}
				else if(statusCode.Equals(HttpStatusCode.Forbidden)) {
					View.ShowInfoPopup(Language.Get("CANT_JOIN_ONLINE_GAME_WRONG_PASSWORD_TITLE", "MainMenu"),new List<string>{Language.Get("CANT_JOIN_ONLINE_GAME_WRONG_PASSWORD", "MainMenu")});
				}
				else {
					View.ShowInfoPopup(Language.Get("CANT_JOIN_ONLINE_GAME_TITLE", "MainMenu"),new List<string>{Language.Get("CANT_JOIN_ONLINE_GAME_MESSAGE", "MainMenu")});
				}				
			});
		}

		public void OnLeaveOnlineGameClicked() {
			mainMenuStateMachine.Fire(MainMenuTrigger.LeaveOnlineGameClicked);
		}

		/// <summary>
		/// Only 204 NoContent counts as success. The state leaves first, and then the view is told
		/// to drop the game.
		/// </summary>
		public void OnLeaveOnlineGameCompleted(OnlineGame game) {
			Backend.LeaveGame(game.Id, Backend.GetSavedPlayerId(),(statusCode)=>{
				if(statusCode.Equals(HttpStatusCode.NoContent)){
					mainMenuStateMachine.Fire(MainMenuTrigger.LeaveOnlineGameCompleted);
					View.LeaveOnlineGame(game);
					Analytics.LogEvent("GameEnded", "LeaveOnlineGame");
				}
				else{
					View.ShowInfoPopup(Language.Get("CANT_DELETE_ONLINE_GAME_TITLE", "MainMenu"),new List<string>{Language.Get("CANT_DELETE_ONLINE_GAME_MESSAGE", "MainMenu")});
				}
			});
		}

		/// <summary>
		/// Active or finished games first load their action list, and the replay starts from index
		/// 0. A game that is only created opens its configuration menu instead. Any other state
		/// does nothing.
		/// </summary>
		public void OnLaunchOnlineGame(OnlineGame game) {

			if(game.State == OnlineGameState.GAME_STATE_ACTIVE || game.State == OnlineGameState.GAME_STATE_FINISHED) {

				Backend.GetActions(game.Id, (statusCode, actions) => {

					if(statusCode.Equals(HttpStatusCode.OK)) {
						game.Actions = actions;
						game.CurrentActionIndex = 0;
						View.LaunchOnlineGame(game);
					}
					else {
						// Only the failure branch hides the overlay here; on success the view
						// launches the game.
						View.HideConnectingOverlay();
						View.ShowInfoPopup(Language.Get("CANT_LAUNCH_ONLINE_GAME_TITLE", "MainMenu"),new List<string>{Language.Get("CANT_LAUNCH_ONLINE_GAME_MESSAGE", "MainMenu")});
					}
				});

				View.ShowConnectingOverlay();

			}
			else if(game.State == OnlineGameState.GAME_STATE_CREATED) {
				OnlineGameSelected = game;
				mainMenuStateMachine.Fire(MainMenuTrigger.OnlineGameConfigurationClicked);
			}

		}

		/// <summary>
		/// Called when the splash ends, and it leads on to the same trigger Init fires when the
		/// splash was already seen.
		/// </summary>
		public void SplashAnimationComplete() {
			mainMenuStateMachine.Fire(MainMenuTrigger.StartBackgroundAnimation);
		}

		public void BackgroundAnimationComplete() {
			View.DisableBackgroundTouch();
			mainMenuStateMachine.Fire(MainMenuTrigger.BackgroundAnimationCompleted);
		}
		
		/// <summary>
		/// Starts the native platform login. The device push id is fetched here only when the user
		/// was already asked about push notifications.
		/// </summary>
		public void SplashScreenEntering() {
			World.Instance.NativePlatform.Login ();
			if (NativePlatformSettings.DidAskUserToAcceptPush) {
				World.Instance.NativePlatform.RetriveDevicePushId ();
			}
			View.ShowSplashScreen();
		}

		public void BackgroundAnimationEntering() {
			View.HideAllMenus();
			View.EnableBackgroundTouch();
			View.StartBackgroundAnimation();
		}

		/// <summary>
		/// The rate popup needs both a game finished before returning to the menu and no earlier
		/// rating or refusal.
		/// </summary>
		public void MainMenuEntering() {
			Analytics.LogScreen("MainMenu");

			if(!World.Instance.BetaSeen) {
				World.Instance.BetaSeen = true;
			}

			if(PlayerPrefs.GetInt(SEEN_WHAT_IS_NEW_V1_5,0) == 0){
				PlayerPrefs.SetInt(SEEN_WHAT_IS_NEW_V1_5,1);
				PlayerPrefs.Save();
			}

			if(World.Instance.FinishedGameAndBackInMenu && !NativePlatformSettings.DidRateOrDeclineToRateTheApp) {
				World.Instance.NativePlatform.ShowRatePopup();
			}

			View.ShowMainMenu();

			// The flag is used up here: the help menu opens once and the flag is cleared, so the
			// next return to the main menu stays put.
			if(GameLogic.automaticallyEnterTutorialMenu){
				mainMenuStateMachine.Fire(MainMenuTrigger.HelpAndTutorialMenuClicked);
				GameLogic.automaticallyEnterTutorialMenu = false;
			}

			WasInOfflineView = false;
		}

		public void MainMenuExiting() {

		}

		/// <summary>
		/// The animation depends on which menu is being left. Coming from the offline menu it
		/// slides in from the right, coming from the rulebook it slides in from the left, and from
		/// anywhere else it grows out of its button.
		/// </summary>
		public void HelpAndTutorialMenuEntering(StateMachine<MainMenuState, MainMenuTrigger>.Transition transition) {
			Analytics.LogScreen("HelpAndTutorial");

			if(transition.Source.Equals(MainMenuState.OfflineGameMenu)) {
				View.ShowHelpAndTutorialMenuBySlidingFromRight();
			} else if(transition.Source.Equals(MainMenuState.RulebookMenu)) {
				View.ShowHelpAndTutorialMenuBySlidingFromLeft();
			} else {
				View.ShowHelpAndTutorialMenuByResizeFromButton();
			}
		}

		/// <summary>
		/// Mirrors the entering animation, chosen by the menu being entered.
		/// </summary>
		public void HelpAndTutorialMenuExiting(StateMachine<MainMenuState, MainMenuTrigger>.Transition transition) {
			if(transition.Destination.Equals(MainMenuState.OfflineGameMenu)) {
				View.HideHelpAndTutorialMenuBySlidingToRight();
			}			
			else if(transition.Destination.Equals(MainMenuState.RulebookMenu)) {
				View.HideHelpAndTutorialMenuBySlidingToLeft();
			}
			else {
				View.HideHelpAndTutorialMenuByResizeToButton();
			}
		}

		public void SettingsMenuEntering() {
			Analytics.LogScreen("Settings");

			View.ShowSettingsMenu();
		}

		public void SettingsMenuExiting() {
			View.HideSettingsMenu();
		}

		public void CreditsMenuEntering() {
			Analytics.LogScreen("Credits");

			View.ShowCreditsMenu();
		}

		public void CreditsMenuExiting() {
			View.HideCreditsMenu();
		}

		public void RulebookMenuEntering() {
			Analytics.LogScreen("Rulebook");
			View.ShowRulebookMenu();
		}

		public void RulebookMenuExiting() {
			View.HideRulebookMenu();
		}

		public void ExitGameMenuEntering() {
			View.ShowExitGameMenu();
		}

		public void ExitGameMenuExiting() {
			View.HideExitGameMenu();
		}

		/// <summary>
		/// Returning with Back slides in from the left; any other way in grows out of the button.
		/// The save check is run on every entry so the resume option matches the current save.
		/// </summary>
		public void OfflineGameMenuEntering(StateMachine<MainMenuState, MainMenuTrigger>.Transition transition) {
			Analytics.LogScreen("OfflineGame");
			bool hasSavedGame = GameSaveManager.CanResumeGame();

			if(transition.Trigger.Equals(MainMenuTrigger.BackClicked)) {
				View.ShowOfflineGameMenuBySlidingFromLeft(hasSavedGame);
			}
			else {
				View.ShowOfflineGameMenuByResizeFromButton(hasSavedGame);
			}

			WasInOfflineView = true;
		}

		/// <summary>
		/// Back leads to the main menu, so the menu shrinks into its button; other triggers go
		/// deeper and slide it away to the left.
		/// </summary>
		public void OfflineGameMenuExiting(StateMachine<MainMenuState, MainMenuTrigger>.Transition transition) {
			if(transition.Trigger.Equals(MainMenuTrigger.BackClicked)) {
				View.HideOfflineGameMenuByResizeToButton();
			}
			else {
				View.HideOfflineGameMenuBySlidingToLeft();
			}
		}

		public void NewOfflineGameCreateMenuEntering() {
			View.ShowNewOfflineGameCreateMenu();
		}

		public void NewOfflineGameCreateMenuExiting() {
			View.HideNewOfflineGameCreateMenu();
		}

		/// <summary>
		/// Returning from Back, a finished create or a finished join slides in from the left; other
		/// entries slide in from the right.
		/// </summary>
		public void OnlineGameMenuEntering(StateMachine<MainMenuState, MainMenuTrigger>.Transition transition) {
			Analytics.LogScreen("OnlineGame");
			if(transition.Trigger.Equals(MainMenuTrigger.BackClicked) || transition.Trigger.Equals(MainMenuTrigger.NewOnlineGameCreateCompleted) || transition.Trigger.Equals(MainMenuTrigger.JoinOnlineGameClickedCompleted)) {
				View.ShowOnlineGameMenuBySlidingFromLeft();
			}
			else {
				View.ShowOnlineGameMenuBySlidingFromRight();
			}

			// Users who were never asked get the permission question. Users who were asked but
			// have no device id are asked to enable push notifications. Otherwise the device id is
			// registered with the backend on every entry.
			if(!NativePlatformSettings.DidAskUserToAcceptPush){
				View.ShowAllowForPushNotificationQuestionPopup();
			}
			else if (World.Instance.NativePlatform.PushNotificationDeviceId == null ) {
				View.ShowPleaseEnablePushNotificationInfoPopup();
			} else if (World.Instance.NativePlatform.PushNotificationDeviceId != null) {
				Log.Debug("OnlineGameMenuEntering - RegisterDeviceForPushNotification");
				Backend.RegisterDeviceForPushNotification (World.Instance.NativePlatform.PushNotificationDeviceId, delegate(HttpStatusCode statusCode) {
					/*When associating device with user completed (with error or succesfully) we dont need 
					to do anything extra. We send this push notification id when we require. No need to call
					this api everytime user open this menu view*/
				});
			}
		}

		public void OnlineGameMenuExiting(StateMachine<MainMenuState, MainMenuTrigger>.Transition transition) {
			if(transition.Destination.Equals(MainMenuState.MainMenu)) {
				View.HideOnlineGameMenuByResizeToButton();
			}
			else {
				View.HideOnlineGameMenuBySlidingToLeft();
			}
		}

		/// <summary>
		/// The list is requested once right away, and then polling keeps it fresh. A failed fetch
		/// only logs, so the menu keeps showing its last list.
		/// </summary>
		public void PlayerOnlineGamesMenuEntering() {
			View.ShowPlayerOnlineGamesMenu();
			Backend.GetPlayerGames(Backend.GetSavedPlayerId(), (statusCode, playerGames) => 
			{
				if(statusCode.Equals(HttpStatusCode.OK)) {
					View.UpdatePlayerOnlineGamesMenu(playerGames);
				}
				else {
					Log.Debug("PlayerOnlineGamesMenuEntering(): Can't retreive game list. Continue trying silently.");
				}
			});

			StartPollingNetworkGame();
		}

		/// <summary>
		/// Stopping the poll here pairs with starting it on entry; without this the background loop
		/// keeps calling the backend after the menu is gone.
		/// </summary>
		public void PlayerOnlineGamesMenuExiting() {
			View.HidePlayerOnlineGamesMenu();
			StopPollingNetworkGame();
		}

		public void NewOnlineGameCreateMenuEntering() {
			View.ShowNewOnlineGameCreateMenu();
		}

		public void NewOnlineGameCreateMenuExiting() {
			View.HideNewOnlineGameCreateMenu();
		}

		/// <summary>
		/// Auto login happens only when both the saved login and the saved password are non-null
		/// and non-empty. The request is put inside the callback given to ShowLoginView, so it
		/// starts only when the view calls it back.
		/// </summary>
		public void LoginMenuEntering() {
			string login = string.Empty;
			string password = string.Empty;
			bool autoLogin = false;

			login = Backend.GetSavedLogin();
			password = Backend.GetSavedPassword();
			if(login != null && !login.Equals(string.Empty) && password != null && !password.Equals(string.Empty)) {
				autoLogin = true;
			}

			View.ShowLoginView(login, password, () => {
				if(autoLogin) {
					OnLoginClicked(login, password);
				}
			});
		}

		public void LoginMenuExiting(StateMachine<MainMenuState, MainMenuTrigger>.Transition transition) {
			if(transition.Trigger.Equals(MainMenuTrigger.BackClicked)) {
				View.HideLoginViewByRescaleToButton();
			}
			else {
				View.HideLoginViewBySlidingToLeft();
			}
		}

		public void LeaveOnlineGameMenuEntering() {
			View.ShowLeaveGameMenu();
		}

		public void LeaveOnlineGameMenuExiting() {
			View.HideLeaveGameMenu();
		}

		/// <summary>
		/// Coming back from the join-create menu slides in from the left; otherwise it slides in
		/// from the right. The open games list is fetched again on every entry.
		/// </summary>
		public void JoinOnlineGameMenuEntering(StateMachine<MainMenuState, MainMenuTrigger>.Transition transition) {
			if(transition.Source.Equals(MainMenuState.JoinOnlineGameCreateMenu)) {
				View.ShowJoinGameMenuBySlidingFromLeft();
			}
			else {
				View.ShowJoinGameMenuBySlidingFromRight();
			}

			Backend.GetOpenGames((statusCode, openGames) =>
			{
				if(statusCode == HttpStatusCode.OK) {
					View.UpdateJoinOnlineGamesList(openGames);
				}
				else {
					View.ShowInfoPopup(Language.Get("CANT_RETRIEVE_GAME_LIST_TITLE", "MainMenu"),new List<string>{Language.Get("CANT_RETRIEVE_GAME_LIST_MESSAGE", "MainMenu")});
				}
			});
		}

		public void JoinOnlineGameMenuExiting(StateMachine<MainMenuState, MainMenuTrigger>.Transition transition) {
			if(transition.Trigger.Equals(MainMenuTrigger.BackClicked)) {
				View.HideJoinGameMenuBySlidingToRight();
			}
			else {
				View.HideJoinGameMenuBySlidingToLeft();
			}
		}

		public void JoinOnlineGameCreateMenuEntering() {
			View.ShowJoinOnlineGameCreateMenu(OnlineGameSelected);
		}

		public void JoinOnlineGameCreateMenuExiting() {
			View.HideJoinOnlineGameCreateMenu();
		}

		public void OnlineGameConfigurationMenuEntering() {
			View.ShowOnlineGameConfigurationMenu(OnlineGameSelected);
		}

		public void OnlineGameConfigurationMenuExiting() {
			View.HideOnlineGameConfigurationMenu();
		}

		private static BrassBackend.RegisterDeviceForPushNotificationCompleted bot;

		/// <summary>
		/// The loop never ends by itself. It waits 20 seconds, then hands the player games request
		/// to the main thread, so the view is only updated there. The thread reference is kept so
		/// StopPollingNetworkGame can reach it.
		/// </summary>
		private void StartPollingNetworkGame(){
			PollingNetworkGameThread = Loom.StartSingleThread(new ThreadStart(()=>{
				while(true){
					Loom.WaitForSeconds(20);
					Loom.DispatchToMainThread(delegate
					{
						
						Backend.GetPlayerGames(Backend.GetSavedPlayerId(), (statusCode, playerGames) => 
						{
							if(statusCode.Equals(HttpStatusCode.OK)) {
								View.UpdatePlayerOnlineGamesMenu(playerGames); 	
							}
							else {
								Log.Debug("Can't retreive game list. Continue trying silently.");
							}
						});
					}, false, true);
				}
			}), System.Threading.ThreadPriority.Normal, true);
		}

		/// <summary>
		/// Thread.Interrupt takes effect only when the target thread blocks in a wait, sleep or
		/// join, so the loop stops at its next wait. Nothing happens if polling never started or
		/// the thread has already ended.
		/// </summary>
		private void StopPollingNetworkGame(){
			if(PollingNetworkGameThread != null && PollingNetworkGameThread.IsAlive){
				PollingNetworkGameThread.Interrupt();
			}
		}
	}
}

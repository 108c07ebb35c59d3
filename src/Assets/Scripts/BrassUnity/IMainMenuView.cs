/*
 * Declares the calls that drive the main-menu screen: showing and hiding each menu, starting
 * offline, tutorial and online games, and filling the online game lists. Most screens come as Show
 * and Hide pairs, some in several variants that differ only by transition (sliding from the left
 * or right, or resizing from or to a button). The interface holds no state; the caller picks the
 * variant and the order of calls.
 */
using System.Collections.Generic;
using BrassInternals;
using Action = System.Action;

namespace BrassUnity {
	/// <summary>
	/// What MainMenuPresenter asks of the main-menu screen; MainMenuView implements it.
	/// </summary>
	public interface IMainMenuView {
		/// <summary>
		/// Start-up steps: the splash, the animated background, whether taps on the background are
		/// accepted, and a way to speed the animation up.
		/// </summary>
		void ShowSplashScreen();
		void EnableBackgroundTouch();
		void DisableBackgroundTouch();
		void StartBackgroundAnimation();
		void SpeedUpBackgroundAnimation();
		void HideAllMenus();
		void HideBetaWarningPopup();
		void ShowMainMenu();
		/// <summary>
		/// Both offline-menu entries take the same flag, so the resume choice is set each time the
		/// menu appears, whichever transition is used.
		/// </summary>
		void ShowOfflineGameMenuBySlidingFromLeft(bool isResumeGameActive);
		void ShowOfflineGameMenuByResizeFromButton(bool isResumeGameActive);
		void HideOfflineGameMenuBySlidingToLeft();
		void HideOfflineGameMenuByResizeToButton();
		void ShowNewOfflineGameCreateMenu();
		void HideNewOfflineGameCreateMenu();
		void ShowSavedGameOverridePopup();
		/// <summary>
		/// The player array is passed straight through; the interface puts no rule on its length or
		/// order.
		/// </summary>
		void StartNewOfflineGame(Player[] players);
		void ResumeOfflineGame();
		void StartTutorialGame(int chapterIndex);
		void ShowFirstPlayTutorialPopup();
		void ShowAllowForPushNotificationQuestionPopup();
		void HideAllowForPushNotificationQuestionPopup();
		void ShowPleaseEnablePushNotificationInfoPopup();
		void ShowOnlineGameMenuBySlidingFromRight();
		void ShowOnlineGameMenuBySlidingFromLeft();
		void HideOnlineGameMenuByResizeToButton();
		void HideOnlineGameMenuBySlidingToLeft();
		/// <summary>
		/// Receives the login and password to show, plus a callback that the view holds; when it is
		/// called is left to the implementation.
		/// </summary>
		void ShowLoginView(string login, string password, Action onComplete);
		void HideLoginViewByRescaleToButton();
		void HideLoginViewBySlidingToLeft();
		void ShowConnectingOverlay();
		void HideConnectingOverlay();
		/// <summary>
		/// Takes a title and a list of lines to show together in one popup.
		/// </summary>
		void ShowInfoPopup(string errorTitle, List<string> items);
		void HideInfoPopup();
		void ShowPlayerOnlineGamesMenu();
		void HidePlayerOnlineGamesMenu();
		/// <summary>
		/// Receives the whole list to show; UpdateJoinOnlineGamesList does the same for open games.
		/// </summary>
		void UpdatePlayerOnlineGamesMenu(List<OnlineGame> playerGames);
		void ShowNewOnlineGameCreateMenu();
		void HideNewOnlineGameCreateMenu();
		void ShowLeaveGameMenu();
		void HideLeaveGameMenu();
		void LeaveOnlineGame(OnlineGame game);
		void ShowJoinGameMenuBySlidingFromRight();
		void ShowJoinGameMenuBySlidingFromLeft();
		void HideJoinGameMenuBySlidingToRight();
		void HideJoinGameMenuBySlidingToLeft();
		void UpdateJoinOnlineGamesList(List<OnlineGame> openGames);
		void ShowJoinOnlineGameCreateMenu(OnlineGame onlineGame);
		void HideJoinOnlineGameCreateMenu();
		void LaunchOnlineGame(OnlineGame game);
		void ShowOnlineGameConfigurationMenu(OnlineGame game);
		void HideOnlineGameConfigurationMenu();
		/// <summary>
		/// Help, settings, credits, rulebook and exit screens each have a matching Hide for every
		/// Show.
		/// </summary>
		void ShowHelpAndTutorialMenuBySlidingFromRight();
		void ShowHelpAndTutorialMenuBySlidingFromLeft();
		void ShowHelpAndTutorialMenuByResizeFromButton();
		void HideHelpAndTutorialMenuBySlidingToRight();
		void HideHelpAndTutorialMenuBySlidingToLeft();
		void HideHelpAndTutorialMenuByResizeToButton();
		void ShowSettingsMenu();
		void HideSettingsMenu();
		void ShowCreditsMenu();
		void HideCreditsMenu();
		void ShowRulebookMenu();
		void HideRulebookMenu();
		void ShowExitGameMenu();
		void HideExitGameMenu();
	}
}

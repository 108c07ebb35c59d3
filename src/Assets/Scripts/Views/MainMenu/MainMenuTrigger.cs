/*
 * Lists the events that can move the main-menu state machine from one MainMenuState to another.
 * Most are named for a tap or for a finished step; the enum only names them, and which screen each
 * one leads to is set where the machine is configured.
 */
namespace BrassUnity
{
	/// <summary>
	/// What moves MainMenuStateMachine from one screen to another.
	/// </summary>
	public enum MainMenuTrigger
	{
		ShowSplashScreen,
		StartBackgroundAnimation,
		BackgroundAnimationCompleted,
		OfflineGameClicked,
		OnlineGameClicked,
		HelpAndTutorialMenuClicked,
		SettingsMenuClicked,
		CreditsMenuClicked,
		BackClicked,
		UserLoggedIn,
		RulebookMenuClicked,
		NewOfflineGameClicked,
		TutorialMenuClicked,
		PlayerOnlineGamesMenuClicked,
		NewOnlineGameClicked,
		LeaveOnlineGameClicked,
		JoinOnlineGameClicked,
		OnlineGameConfigurationClicked,
		NewOnlineGameCreateCompleted,
		LeaveOnlineGameCompleted,
		JoinOnlineGameClickedSelected,
		JoinOnlineGameClickedCompleted
	}
}

namespace BrassUnity
{
	/// <summary>
	/// The screens of the main menu, the states of MainMenuStateMachine.
	/// </summary>
	public enum MainMenuState
	{
		MainMenuStart,
		SplashScreen,
		BackgroundAnimation,
		MainMenu,
		OfflineGameMenu,
		LoginMenu,
		HelpAndTutorialMenu,
		SettingsMenu,
		CreditsMenu,
		ExitGameMenu,
		OnlineGameMenu,
		RulebookMenu,
		NewOfflineGameCreateMenu,
		PlayerOnlineGamesMenu,
		NewOnlineGameCreateMenu,
		LeaveOnlineGameMenu,
		JoinOnlineGameMenu,
		OnlineGameConfigurationMenu,
		JoinOnlineGameCreateMenu
	}
}

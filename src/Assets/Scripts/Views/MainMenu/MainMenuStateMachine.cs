/*
 * Builds the main menu's navigation as a Stateless state machine that starts in MainMenuStart,
 * where each state's entry and exit actions call matching presenter methods. The three Add methods
 * configure states on the same machine, and configuring a state a second time adds to its rules
 * rather than replacing them. Firing a trigger the current state does not permit makes Fire throw,
 * and every completed transition is logged.
 */
using BrassInternals;
using Stateless;

namespace BrassUnity
{
	public class MainMenuStateMachine
	{
		public static StateMachine<MainMenuState, MainMenuTrigger> CreateMainMenuStateMachine(MainMenuPresenter presenter)
		{
			StateMachine<MainMenuState, MainMenuTrigger> mainMenuStateMachine = new StateMachine<MainMenuState, MainMenuTrigger>(MainMenuState.MainMenuStart);

			AddMainMenuStateMachine(mainMenuStateMachine, presenter);  
			AddOfflineGameMenuStateMachine(mainMenuStateMachine, presenter);
			AddOnlineGameMenuStateMachine(mainMenuStateMachine, presenter);

			mainMenuStateMachine.OnTransitioned(StateMachineTransitionHandler);

			return mainMenuStateMachine;
		}

		private static void AddMainMenuStateMachine(StateMachine<MainMenuState, MainMenuTrigger> mainMenuStateMachine, MainMenuPresenter presenter)
		{
			// StartBackgroundAnimation is allowed from both MainMenuStart and SplashScreen, so the
			// splash screen can be skipped; only BackgroundAnimationCompleted leads on into
			// MainMenu.
			mainMenuStateMachine
				.Configure(MainMenuState.MainMenuStart)
				.Permit(MainMenuTrigger.ShowSplashScreen, MainMenuState.SplashScreen)
				.Permit(MainMenuTrigger.StartBackgroundAnimation, MainMenuState.BackgroundAnimation)
				;
			mainMenuStateMachine
				.Configure(MainMenuState.SplashScreen)
				.OnEntry(t => presenter.SplashScreenEntering())

				.Permit(MainMenuTrigger.StartBackgroundAnimation, MainMenuState.BackgroundAnimation)
				;
			mainMenuStateMachine
				.Configure(MainMenuState.BackgroundAnimation)
				.OnEntry(t => presenter.BackgroundAnimationEntering())

				.Permit(MainMenuTrigger.BackgroundAnimationCompleted, MainMenuState.MainMenu)
				;
			mainMenuStateMachine
				.Configure(MainMenuState.MainMenu)
				.OnEntry(t => presenter.MainMenuEntering())
				.OnExit(t => presenter.MainMenuExiting())

				.Permit(MainMenuTrigger.OfflineGameClicked, MainMenuState.OfflineGameMenu)
				.Permit(MainMenuTrigger.OnlineGameClicked, MainMenuState.LoginMenu)
				.Permit(MainMenuTrigger.HelpAndTutorialMenuClicked, MainMenuState.HelpAndTutorialMenu)
				.Permit(MainMenuTrigger.SettingsMenuClicked, MainMenuState.SettingsMenu)
				.Permit(MainMenuTrigger.CreditsMenuClicked, MainMenuState.CreditsMenu)
				.Permit(MainMenuTrigger.BackClicked, MainMenuState.ExitGameMenu)
				;
			// Some handlers receive the transition t, so the presenter can tell which trigger or
			// source state caused the change.
			mainMenuStateMachine
				.Configure(MainMenuState.OfflineGameMenu)
				.OnEntry(t => presenter.OfflineGameMenuEntering(t))
				.OnExit(t => presenter.OfflineGameMenuExiting(t))

				.Permit(MainMenuTrigger.BackClicked, MainMenuState.MainMenu)
				;
			mainMenuStateMachine
				.Configure(MainMenuState.LoginMenu)
				.OnEntry(t => presenter.LoginMenuEntering())
				.OnExit(t => presenter.LoginMenuExiting(t))
				
				.Permit(MainMenuTrigger.UserLoggedIn, MainMenuState.OnlineGameMenu)
				.Permit(MainMenuTrigger.BackClicked, MainMenuState.MainMenu)
				;
			mainMenuStateMachine
				.Configure(MainMenuState.OnlineGameMenu)
				.OnEntry(t => presenter.OnlineGameMenuEntering(t))
				.OnExit(t => presenter.OnlineGameMenuExiting(t))

				.Permit(MainMenuTrigger.BackClicked, MainMenuState.MainMenu)
				;
			// The two BackClicked rules use opposite guards on presenter.WasInOfflineView, so
			// exactly one applies: back goes to OfflineGameMenu when it is true and to MainMenu
			// otherwise. Returning here from RulebookMenu leaves the next back subject to the same
			// check.
			mainMenuStateMachine
				.Configure(MainMenuState.HelpAndTutorialMenu)
				.OnEntry(t => presenter.HelpAndTutorialMenuEntering(t))
				.OnExit(t => presenter.HelpAndTutorialMenuExiting(t))

				.PermitIf(MainMenuTrigger.BackClicked, MainMenuState.OfflineGameMenu, () => presenter.WasInOfflineView)
				.PermitIf(MainMenuTrigger.BackClicked, MainMenuState.MainMenu, () => !presenter.WasInOfflineView)
				.Permit(MainMenuTrigger.RulebookMenuClicked, MainMenuState.RulebookMenu)
				;
			mainMenuStateMachine
				.Configure(MainMenuState.SettingsMenu)
				.OnEntry(t => presenter.SettingsMenuEntering())
				.OnExit(t => presenter.SettingsMenuExiting())

				.Permit(MainMenuTrigger.BackClicked, MainMenuState.MainMenu)
				;
			mainMenuStateMachine
				.Configure(MainMenuState.CreditsMenu)
				.OnEntry(t => presenter.CreditsMenuEntering())
				.OnExit(t => presenter.CreditsMenuExiting())

				.Permit(MainMenuTrigger.BackClicked, MainMenuState.MainMenu)
				;
			mainMenuStateMachine
				.Configure(MainMenuState.RulebookMenu)
				.OnEntry(t => presenter.RulebookMenuEntering())
				.OnExit(t => presenter.RulebookMenuExiting())

				.Permit(MainMenuTrigger.BackClicked, MainMenuState.HelpAndTutorialMenu)
				;
			// Reached by BackClicked from MainMenu; BackClicked again returns to MainMenu.
			mainMenuStateMachine
				.Configure(MainMenuState.ExitGameMenu)
				.OnEntry(t => presenter.ExitGameMenuEntering())
				.OnExit(t => presenter.ExitGameMenuExiting())

				.Permit(MainMenuTrigger.BackClicked, MainMenuState.MainMenu)
				;
		}
		private static void AddOfflineGameMenuStateMachine(StateMachine<MainMenuState, MainMenuTrigger> mainMenuStateMachine, MainMenuPresenter presenter)
		{
			// Adds the offline game triggers to the OfflineGameMenu configured above;
			// TutorialMenuClicked reaches the same HelpAndTutorialMenu that the main menu opens.
			mainMenuStateMachine
				.Configure(MainMenuState.OfflineGameMenu)
				.Permit(MainMenuTrigger.NewOfflineGameClicked, MainMenuState.NewOfflineGameCreateMenu)
				.Permit(MainMenuTrigger.TutorialMenuClicked, MainMenuState.HelpAndTutorialMenu)
				;
			mainMenuStateMachine
				.Configure(MainMenuState.NewOfflineGameCreateMenu)
				.OnEntry(t => presenter.NewOfflineGameCreateMenuEntering())
				.OnExit(t => presenter.NewOfflineGameCreateMenuExiting())
				
				.Permit(MainMenuTrigger.BackClicked, MainMenuState.OfflineGameMenu)
				;
		}
		private static void AddOnlineGameMenuStateMachine(StateMachine<MainMenuState, MainMenuTrigger> mainMenuStateMachine, MainMenuPresenter presenter)
		{
			// Entering OnlineGameMenu fires PlayerOnlineGamesMenuClicked at once, so after
			// UserLoggedIn the machine moves on to PlayerOnlineGamesMenu rather than resting here.
			mainMenuStateMachine
				.Configure(MainMenuState.OnlineGameMenu)
				.OnEntry(t => mainMenuStateMachine.Fire(MainMenuTrigger.PlayerOnlineGamesMenuClicked))

				.Permit(MainMenuTrigger.PlayerOnlineGamesMenuClicked, MainMenuState.PlayerOnlineGamesMenu)
				;
			// As a substate of OnlineGameMenu, this state has no BackClicked of its own and uses
			// the superstate's, which leads to MainMenu.
			mainMenuStateMachine
				.Configure(MainMenuState.PlayerOnlineGamesMenu)
				.SubstateOf(MainMenuState.OnlineGameMenu)
				.OnEntry(t => presenter.PlayerOnlineGamesMenuEntering())
				.OnExit(t => presenter.PlayerOnlineGamesMenuExiting())

				.Permit(MainMenuTrigger.NewOnlineGameClicked, MainMenuState.NewOnlineGameCreateMenu)
				.Permit(MainMenuTrigger.LeaveOnlineGameClicked, MainMenuState.LeaveOnlineGameMenu)
				.Permit(MainMenuTrigger.JoinOnlineGameClicked, MainMenuState.JoinOnlineGameMenu)
				.Permit(MainMenuTrigger.OnlineGameConfigurationClicked, MainMenuState.OnlineGameConfigurationMenu)
				;
			// NewOnlineGameCreateMenu is not a substate, so it defines its own BackClicked; both
			// completion and back return to PlayerOnlineGamesMenu.
			mainMenuStateMachine
				.Configure(MainMenuState.NewOnlineGameCreateMenu)
				.OnEntry(t => presenter.NewOnlineGameCreateMenuEntering())
				.OnExit(t => presenter.NewOnlineGameCreateMenuExiting())

				.Permit(MainMenuTrigger.NewOnlineGameCreateCompleted, MainMenuState.PlayerOnlineGamesMenu)
				.Permit(MainMenuTrigger.BackClicked, MainMenuState.PlayerOnlineGamesMenu)
				;
			// The explicit BackClicked here takes precedence over the one inherited from
			// OnlineGameMenu, so back goes to PlayerOnlineGamesMenu instead of MainMenu.
			mainMenuStateMachine
				.Configure(MainMenuState.LeaveOnlineGameMenu)
				.SubstateOf(MainMenuState.OnlineGameMenu)
				.OnEntry(t => presenter.LeaveOnlineGameMenuEntering())
				.OnExit(t => presenter.LeaveOnlineGameMenuExiting())

				.Permit(MainMenuTrigger.LeaveOnlineGameCompleted, MainMenuState.PlayerOnlineGamesMenu)
				.Permit(MainMenuTrigger.BackClicked, MainMenuState.PlayerOnlineGamesMenu)
				;
			mainMenuStateMachine
				.Configure(MainMenuState.JoinOnlineGameMenu)
				.OnEntry(t => presenter.JoinOnlineGameMenuEntering(t))
				.OnExit(t => presenter.JoinOnlineGameMenuExiting(t))
				.Permit(MainMenuTrigger.JoinOnlineGameClickedSelected, MainMenuState.JoinOnlineGameCreateMenu)

				.Permit(MainMenuTrigger.BackClicked, MainMenuState.PlayerOnlineGamesMenu)
				;
			// Back returns one step to JoinOnlineGameMenu, while a completed join goes to
			// PlayerOnlineGamesMenu.
			mainMenuStateMachine
				.Configure(MainMenuState.JoinOnlineGameCreateMenu)
				.OnEntry(t => presenter.JoinOnlineGameCreateMenuEntering())
				.OnExit(t => presenter.JoinOnlineGameCreateMenuExiting())

				.Permit(MainMenuTrigger.JoinOnlineGameClickedCompleted, MainMenuState.PlayerOnlineGamesMenu)

				.Permit(MainMenuTrigger.BackClicked, MainMenuState.JoinOnlineGameMenu)
				;
			// As a substate of PlayerOnlineGamesMenu, this state also accepts that menu's
			// triggers, such as NewOnlineGameClicked, which it does not define itself.
			mainMenuStateMachine
				.Configure(MainMenuState.OnlineGameConfigurationMenu)
				.SubstateOf(MainMenuState.PlayerOnlineGamesMenu)
				.OnEntry(t => presenter.OnlineGameConfigurationMenuEntering())
				.OnExit(t => presenter.OnlineGameConfigurationMenuExiting())

				.Permit(MainMenuTrigger.BackClicked, MainMenuState.PlayerOnlineGamesMenu)
				;
		}

		/// <summary>
		/// Receives each transition through OnTransitioned and writes its source and destination to
		/// the debug log.
		/// </summary>
		private static void StateMachineTransitionHandler(StateMachine<MainMenuState, MainMenuTrigger>.Transition transition)
		{
			Log.Debug($"[StateMachine] Transitioned from '{transition.Source}' to '{transition.Destination}'...");
		}
	}
}

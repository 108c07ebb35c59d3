/*
 * Drives the main menu scene through the same inputs a player gives and checks where its
 * presenter's state machine ends up. xUnit builds a new instance for each test, so the constructor
 * boots the game, signs out, sets a local game type and loads the menu before every test, and
 * `loaded` starts empty each time. Send and Click each run half a second of frames after the input
 * so transitions settle before the next step. Type only sets the text box, so what it types counts
 * once a later Send or Click acts on it. State reads the presenter's private state machine by
 * reflection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using BrassInternals;
using BrassUnity;
using UnityEngine;
using Xunit;

namespace Brass.Tests
{
	/// <summary>
	/// Drives the main menu as the Host does: its scene table, then the same send/click/type input.
	/// </summary>
	public class MainMenuTests
	{
		private const string Ui = "01_UI";
		private const string Login = "01_UI/02. Level/LoginView/Popup/Buttons/";
		private const string InfoTitle = "01_UI/99. Helpers/InfoPopup/Popup/Title";
		/// <summary>
		/// Records each scene name the scene loader is asked for, so a test can check whether the
		/// game scene was reached.
		/// </summary>
		private readonly List<string> loaded = new List<string>();

		public MainMenuTests()
		{
			// A fresh start: signed out, and the game type a new run has.
			TestGame.Boot();
			BrassBackend.Instance.Logout();
			GameLogic.TypeOfGame = GameLogic.GameType.LOCAL_GAME;
			// The loader records the name first and then builds the scene from Program.Scenes.
			Engine.SceneLoader = name => { loaded.Add(name); Program.Scenes[name](); };
			Application.LoadLevel("MainMenuScene");
			// Five seconds of frames let the menu finish coming up before a test reads its state.
			Engine.RunFor(5f);
		}

		private static void Send(string path, string method)
		{
			GameObject.Find(path).SendMessage(method, null, SendMessageOptions.RequireReceiver);
			Engine.RunFor(0.5f);
		}

		private static void Click(string path)
		{
			GameObject.Find(path).GetComponent<tk2dUIItem>().SimulateClick();
			Engine.RunFor(0.5f);
		}

		private static void Type(string path, string text)
		{
			GameObject.Find(path).GetComponent<tk2dUITextInput>().Text = text;
		}

		private static string Text(string path)
		{
			return GameObject.Find(path).GetComponent<tk2dTextMesh>().text;
		}

		/// <summary>
		/// Gets the view's Presenter field and then its mainMenuStateMachine field, and returns the
		/// Stateless machine's current state.
		/// </summary>
		private static MainMenuState State()
		{
			object presenter = Field(GameObject.Find(Ui).GetComponent<MainMenuView>(), "Presenter");
			return ((Stateless.StateMachine<MainMenuState, MainMenuTrigger>)Field(presenter, "mainMenuStateMachine")).State;
		}

		/// <summary>
		/// Looks only for non-public instance fields declared on the runtime type. A public field,
		/// or a private one declared on a base class, is not found, and GetValue on the null result
		/// throws.
		/// </summary>
		private static object Field(object target, string name)
		{
			return target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(target);
		}

		/// <summary>
		/// Fills both boxes first, because the login handler on the root object reads them when
		/// OnLoginClicked arrives.
		/// </summary>
		private static void SignIn(string email, string password)
		{
			Type(Login + "EmailEditBox", email);
			Type(Login + "PasswordEditBox", password);
			Send(Ui, "OnLoginClicked");
		}

		[Fact]
		public void MainMenuComesUp_BackAsksToExit_AndOkQuits()
		{
			Assert.Equal(MainMenuState.MainMenu, State());
			Send(Ui, "OnBackClicked");
			Assert.Equal(MainMenuState.ExitGameMenu, State());
			Click("01_UI/99. Helpers/QuestionPopup/Popup/OkButton");
			// Engine.QuitRequested is static, so it is reset here and a later test does not start
			// with a quit already asked for.
			Assert.True(Engine.QuitRequested);
			Engine.QuitRequested = false;
		}

		[Fact]
		public void NewOfflineGame_ThreePlayers_HumanAiLevel1AiLevel2_WithTypedNames_IsSavedAndTheGameSceneLoads()
		{
			string setup = "01_UI/03. Level/NewOfflineGameSetupView";
			Send(Ui, "OnOfflinePlayClicked");
			Send(Ui, "OnNewOfflineGameClicked");
			Assert.Equal(MainMenuState.NewOfflineGameCreateMenu, State());
			// Lowers the total to three players. The assertions below expect one human and two AIs
			// of different types after the Yellow slot is toggled twice.
			Send(setup, "OnGameTotalPlayersPrev");
			Send(setup, "OnYellowSlotToggle");
			Send(setup, "OnYellowSlotToggle");
			Type(setup + "/Popup/PlayerSlots/RedSlot/NameEditBox", "Ann");
			Type(setup + "/Popup/PlayerSlots/YellowSlot/NameEditBox", "Bob");
			Send(Ui, "OnNewOfflineGameCreateClicked");
			Engine.RunFor(5f);

			Assert.Contains("GameScene", loaded);
			Assert.True(GameSaveManager.CanResumeGame());
			// Sorting ordinally makes the check independent of seating order. The slot with no
			// typed name has the empty string, which sorts first.
			Assert.Equal(new[] { "HardAI", "NormalAI", "none" },
				GameState.Instance.Players.Select(p => p.ControllingAI == null ? "none" : p.ControllingAI.GetType().Name).OrderBy(n => n, StringComparer.Ordinal));
			Assert.Equal(new[] { "", "Ann", "Bob" }, GameState.Instance.Players.Select(p => p.Name).OrderBy(n => n, StringComparer.Ordinal));
		}

		[Fact]
		public void Resume_IsOfferedOnlyWhenASaveExists()
		{
			string resume = "01_UI/02. Level/OfflineGameView/Popup/Buttons/ContinueGameButton";
			Send(Ui, "OnOfflinePlayClicked");
			// No save exists yet, so Continue must not load the game scene.
			Click(resume);
			Engine.RunFor(5f);
			Assert.DoesNotContain("GameScene", loaded);

			// StartNewGame writes a save. The offline menu is then left and reopened before
			// Continue is clicked again.
			GameSaveManager.StartNewGame(TestGame.Players(3));
			Send(Ui, "OnBackClicked");
			Send(Ui, "OnOfflinePlayClicked");
			Click(resume);
			Engine.RunFor(5f);
			Assert.Contains("GameScene", loaded);
		}

		[Fact]
		public void HelpAndTutorial_RulebookTabs_AndAChapterStarts()
		{
			string rulebook = "01_UI/02. Level/RulebookView";
			Send(Ui, "OnHelpAndTutorialClicked");
			Send(Ui, "OnRulebookClicked");
			Assert.Equal(MainMenuState.RulebookMenu, State());
			Send(rulebook, "OnIndustriesClick");
			// The Industries tab activates its own scroll area and hides the Introduction one.
			Assert.True(GameObject.Find(rulebook + "/ScrollableAreaIndustries").activeSelf);
			Assert.False(GameObject.Find(rulebook + "/ScrollableAreaIntroduction").activeSelf);
			// Back from the rulebook returns to the Help and Tutorial menu, not to the main menu.
			Send(Ui, "OnBackClicked");
			Assert.Equal(MainMenuState.HelpAndTutorialMenu, State());

			Send(Ui, "OnPlayTutorialChapter01Clicked");
			Engine.RunFor(5f);
			Assert.Contains("GameScene", loaded);
			Assert.Equal(GameLogic.GameType.TUTORIAL_CHAPTER_01, GameLogic.TypeOfGame);
		}

		[Fact]
		public void Settings_SoundAndMusicToggles_AreKeptThroughPlayerPrefs_AndCreditsOpen()
		{
			string settings = "01_UI/02. Level/SettingsView";
			// The toggles are checked against the starting value. For example, if sound starts on,
			// toggling turns it off, the label reads "OFF" and the prefs file holds
			// SoundDisabled=1.
			bool sound = World.Instance.AudioController.IsSoundEnabled();
			Send(Ui, "OnSettingsClicked");
			Send(settings, "ChangeColorSound");
			Send(settings, "ChangeColorMusic");
			Send(Ui, "OnBackClicked");

			// Reloading the menu scene shows that the setting comes back from the saved prefs and
			// not from the objects in the scene.
			Application.LoadLevel("MainMenuScene");
			Engine.RunFor(5f);
			Send(Ui, "OnSettingsClicked");
			Assert.Equal(sound ? "OFF" : "ON", Text(settings + "/SoundOnOff"));
			Assert.Contains("SoundDisabled=" + (sound ? 1 : 0), File.ReadAllText(Path.Combine(TestGame.DataDir, "PlayerPrefs.txt")));
			Send(Ui, "OnBackClicked");

			Send(Ui, "OnCreditsClicked");
			Assert.Equal(MainMenuState.CreditsMenu, State());
			Send(Ui, "OnBackClicked");
			Assert.Equal(MainMenuState.MainMenu, State());
		}

		[Fact]
		public void Login_RegisterResetPassword_AndAWrongPasswordIsRefused()
		{
			// New random addresses each run, so a registration does not meet an account left by an
			// earlier run.
			string ann = Guid.NewGuid().ToString("N") + "@example.com", bob = Guid.NewGuid().ToString("N") + "@example.com";
			Send(Ui, "OnOnlinePlayClicked");
			Type(Login + "EmailEditBox", bob);
			Type(Login + "PasswordEditBox", "secret");
			Send(Ui, "OnRegisterClicked");
			Send(Ui, "OnResetPasswordClicked");
			Assert.Equal("PASSWORD_RESET_SUCCESSFUL_TITLE", Text(InfoTitle));

			// The password box still holds "secret" from the first registration, so the second
			// account is registered with that password.
			Type(Login + "EmailEditBox", ann);
			Send(Ui, "OnRegisterClicked");
			Assert.Equal("REGISTRATION_SUCCESSFUL_TITLE", Text(InfoTitle));
			SignIn(ann, "wrong");
			Assert.Equal("UNAUTHORIZED_ERROR_TITLE", Text(InfoTitle));
			// A refused sign-in leaves the menu on the login screen. The correct password then
			// moves it on to the player's games.
			Assert.Equal(MainMenuState.LoginMenu, State());
			SignIn(ann, "secret");
			Assert.Equal(MainMenuState.PlayerOnlineGamesMenu, State());
		}

		[Fact]
		public void OnlineGames_Create_ListJoin_AndLeave()
		{
			string ann = Guid.NewGuid().ToString("N") + "@example.com", bob = Guid.NewGuid().ToString("N") + "@example.com";
			string item = "/Popup/OnlinePlayerGamesListPlaceholder/OnlinePlayerGameList/GameList/List/OnlineGameListItem_0";
			// A unique game name lets the test pick this game out of any other open games on the
			// backend.
			string name = "Mills" + Guid.NewGuid().ToString("N");
			Send(Ui, "OnOnlinePlayClicked");
			Type(Login + "EmailEditBox", ann);
			Type(Login + "PasswordEditBox", "secret");
			Send(Ui, "OnRegisterClicked");
			SignIn(ann, "secret");
			Send(Ui, "OnNewOnlineGameClicked");
			Type("01_UI/03. Level/NewOnlineGameSetupView/Popup/GameNameEditBox", name);
			Send("01_UI/03. Level/NewOnlineGameSetupView", "OnRedSlotToggle");
			// Green, then a game for three: Green closes and the creator's seat moves back to Red.
			Send("01_UI/03. Level/NewOnlineGameSetupView", "OnGreenSlotToggle");
			Send("01_UI/03. Level/NewOnlineGameSetupView", "OnOnlineGameTotalPlayersPrev");
			Send(Ui, "OnNewOnlineGameCreateClicked");
			// The newly created game is expected as the first item in the creator's list.
			Assert.Equal(name, Text("01_UI/02. Level/OnlineGameView" + item + "/GameName"));
			Send(Ui, "OnLogoutClicked");

			Send(Ui, "OnOnlinePlayClicked");
			Type(Login + "EmailEditBox", bob);
			Type(Login + "PasswordEditBox", "secret");
			Send(Ui, "OnRegisterClicked");
			SignIn(bob, "secret");
			int bobId = BrassBackend.Instance.GetSavedPlayerId();
			Send(Ui, "OnJoinOnlineGameClicked");
			Assert.Equal(MainMenuState.JoinOnlineGameMenu, State());
			List<OnlineGame> open = null;
			// `open` is used on the next line, so the callback must already have run when
			// GetOpenGames returns.
			BrassBackend.Instance.GetOpenGames((status, games) => open = games);
			// Turns the item path into the index of this game in the open list. If the name were
			// missing, FindIndex would give -1 and the path would end in "_-1".
			Click("01_UI/03. Level/JoinOnlineGameView" + item.Replace("_0", "_" + open.FindIndex(g => g.GameName == name)));
			Send("01_UI/03. Level/NewOnlineGameSetupView", "OnYellowSlotToggle");
			Send(Ui, "OnJoinOnlineGameCreateClicked");
			Assert.Equal(MainMenuState.PlayerOnlineGamesMenu, State());
			List<OnlineGame> bobs = null;
			BrassBackend.Instance.GetPlayerGames(bobId, (status, games) => bobs = games);
			// Bob is in exactly one game, and that game has two seats taken: the creator's and
			// Bob's.
			Assert.Equal(2, Assert.Single(bobs).Players.Length);

			Send(Ui, "OnLeaveOnlineGameClicked");
			// After Leave, clicking the game item leaves that game, so Bob's game list is empty
			// afterwards.
			Click("01_UI/02. Level/OnlineGameView" + item);
			BrassBackend.Instance.GetPlayerGames(bobId, (status, games) => bobs = games);
			Assert.Empty(bobs);
			Assert.Equal(MainMenuState.PlayerOnlineGamesMenu, State());
		}
	}
}

using System.Linq;
using System.Reflection;
using BrassInternals;
using BrassUnity;
using UnityEngine;
using Xunit;

namespace Brass.Tests
{
	/// <summary>
	/// Drives GameplayPresenter through the real GameplayView in the game scene on the stand-in, running frames only.
	/// </summary>
	public class GameSceneTests : System.IDisposable
	{
		// The scene is cleared after each test (its presenter stops observing the game), so no other test meets it.
		public void Dispose()
		{
			ClearScene();
		}

		internal static void ClearScene()
		{
			// With a no-op loader, loading "Empty" builds nothing, and the frame that follows
			// drops the current scene.
			Engine.SceneLoader = name => { };
			Application.LoadLevel("Empty");
			Engine.RunFrame();
		}

		internal static GameplayView LoadGameScene(Player[] players)
		{
			// Clears first, so a scene left by an earlier test is gone before the new game is
			// created.
			ClearScene();
			TestGame.Boot();
			// The real scene builders are put back, so the game scene is built in full.
			Engine.SceneLoader = name => Program.Scenes[name]();
			GameSaveManager.StartNewGame(players);
			Application.LoadLevel("GameScene");
			Engine.RunFor(1f);
			// The first game shows the rules summary; closing it opens the first newspaper.
			GameObject.Find("GameRulesSummary").SendMessage("OnCloseClicked", null, SendMessageOptions.RequireReceiver);
			return GameObject.Find("02_UI").GetComponent<GameplayView>();
		}

		// Taps the newspaper's Play (or, for a turn replay, Show) button once it is up.
		internal static void RunAndReadNewspapers(float seconds)
		{
			// Works in 1-second steps and checks the popups after each one, so every popup that
			// opens in between is closed.
			for (float t = 0; t < seconds; t += 1f)
			{
				Engine.RunFor(1f);
				// (The final newspaper, at the game's end, is left up: it has Exit to menu instead.)
				if (GameObject.Find("NewTurnPopup").GetComponent<NewTurnPopupController>().IsNewTurnPopupVisible && GameState.Instance.Period != Periods.Endgame)
				{
					GameObject.Find("NewTurnPopup").SendMessage("OnPlayButton", null, SendMessageOptions.RequireReceiver);
				}
				// The era summary (the game report) waits for its close.
				if (GameObject.Find("GameReportPopup").GetComponent<GameReportPopupController>().IsGameReportPopupVisible)
				{
					GameObject.Find("GameReportPopup").SendMessage("OnCloseClicked", null, SendMessageOptions.RequireReceiver);
				}
				// A replay's message (e.g. a failed distant-market sale) and the era summary wait for their close.
				foreach (string popup in new[] { "InfoPopup", "EndOfEraSummaryPopup" })
				{
					if (GameObject.Find(popup).GetComponent<GenericPopupController>().IsPopupVisible)
					{
						GameObject.Find(popup).SendMessage("OnCloseClicked", null, SendMessageOptions.RequireReceiver);
					}
				}
			}
		}

		[Fact]
		public void AllAIGamePlaysItsTurnsAsReplaysInTheGameScene()
		{
			LoadGameScene(TestGame.Players(3, p => new NormalAI()));

			// 150 seconds of frames give the AIs time for three rounds or more.
			RunAndReadNewspapers(150f);

			// Each AI move went through the presenter's checklist replay: three rounds and more are played.
			Assert.True(GameState.Instance.ActionsExecuted.Count >= 9, "actions: " + GameState.Instance.ActionsExecuted.Count);
			Assert.True(GameState.Instance.GameTurn >= 2, "turn: " + GameState.Instance.GameTurn);
		}

		private static GameplayState PresenterState(GameplayView view)
		{
			// Reads the private field gameplayStateMachine by name, so renaming that field breaks
			// these tests.
			object machine = typeof(GameplayPresenter).GetField("gameplayStateMachine", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(view.Presenter);
			return ((Stateless.StateMachine<GameplayState, GameplayTrigger>)machine).State;
		}

		[Fact]
		public void AllAIGamePlaysToItsFinalNewspaperAndGoesBackToTheMenu()
		{
			GameplayView view = LoadGameScene(TestGame.Players(3, p => new NormalAI()));

			// Both eras, their summaries and scoring, to the final newspaper (RunAndReadNewspapers leaves that one up).
			NewTurnPopupController newspaper = GameObject.Find("NewTurnPopup").GetComponent<NewTurnPopupController>();
			// Bounded at 60 runs of 30 seconds, so a game that never ends fails the assertion
			// below instead of hanging.
			for (int i = 0; i < 60 && !(GameState.Instance.Period == Periods.Endgame && newspaper.IsNewTurnPopupVisible); i++)
			{
				RunAndReadNewspapers(30f);
			}
			Assert.Equal(Periods.Endgame, GameState.Instance.Period);
			Assert.True(GameState.Instance.GameTurn >= 16, "turn: " + GameState.Instance.GameTurn);
			Assert.Equal(GameplayState.EndOfEraGameSummaryNewspaper, PresenterState(view));
			Assert.Equal("NEWSPAPER_END_GAME_TITLE", GameObject.Find("NewTurnPopup/Popup/SummaryHeader").GetComponent<tk2dTextMesh>().text);

			// Its exit goes back to the main menu; the finished game is no longer offered for resume.
			GameObject.Find("NewTurnPopup").SendMessage("OnExitToMenu", null, SendMessageOptions.RequireReceiver);
			Assert.Equal(GameplayState.TopLevelEnd, PresenterState(view));
			Engine.RunFor(10f);
			Assert.NotEmpty(Object.FindObjectsOfType(typeof(MainMenuView)));
			Assert.Empty(Object.FindObjectsOfType(typeof(GameplayView)));
			Assert.False(GameSaveManager.CanResumeGame());
		}

		private static string Summary()
		{
			GameState state = GameState.Instance;
			// Turn, player turn, actions and each player's cash, income and hand size: equal
			// strings mean the loaded game matches the saved one.
			return state.GameTurn + " " + state.PlayerTurn + " " + state.Actions + ": "
				+ string.Join(", ", state.Players.Select(p => p.Name + " " + p.Cash + " " + p.IncomeTrackPosition + " " + p.hand.Count));
		}

		[Fact]
		public void MenuBackToTheMainMenuSavesTheGameAndTheMenuResumesIt()
		{
			LoadGameScene(TestGame.Players(3, p => new NormalAI()));
			RunAndReadNewspapers(60f);

			// Menu, Back to menu: the game is saved and the main menu comes.
			Assert.True(GameObject.Find("MenuButton").GetComponent<tk2dUIItem>().SimulateClick());
			Engine.RunFor(2f);
			Assert.True(GameObject.Find("SettingsView/backToMenuButton").GetComponent<tk2dUIItem>().SimulateClick());
			Engine.RunFor(10f);
			Assert.NotEmpty(Object.FindObjectsOfType(typeof(MainMenuView)));
			Assert.Empty(Object.FindObjectsOfType(typeof(GameplayView)));
			Assert.True(GameSaveManager.CanResumeGame());
			int turn = GameState.Instance.GameTurn;
			string saved = Summary();

			// The menu's Offline, Continue: the saved game is loaded in the game scene and goes on.
			GameObject.Find("01_UI").SendMessage("OnOfflinePlayClicked", null, SendMessageOptions.RequireReceiver);
			Engine.RunFor(2f);
			Assert.True(GameObject.Find("01_UI/02. Level/OfflineGameView/Popup/Buttons/ContinueGameButton").GetComponent<tk2dUIItem>().SimulateClick());
			Engine.RunFor(5f);
			Assert.NotEmpty(Object.FindObjectsOfType(typeof(GameplayView)));
			// Right after loading, the state must be exactly what was saved, before any further
			// play.
			Assert.Equal(saved, Summary());
			RunAndReadNewspapers(60f);
			Assert.NotEqual(saved, Summary());
			Assert.True(GameState.Instance.GameTurn > turn, "turn: " + turn + " -> " + GameState.Instance.GameTurn);
		}

		[Fact]
		public void PlayTappedAgainWhileTheNewspaperSlidesOutClosesItOnce()
		{
			GameplayView view = LoadGameScene(TestGame.Players(3));
			NewTurnPopupController newspaper = GameObject.Find("NewTurnPopup").GetComponent<NewTurnPopupController>();
			Engine.RunFor(3f);
			Assert.True(newspaper.IsNewTurnPopupVisible);

			// The game's log (Debug) is read: a second close would fire the presenter's trigger again, which it refuses.
			System.IO.TextWriter stdout = System.Console.Out;
			System.IO.StringWriter log = new System.IO.StringWriter();
			System.Console.SetOut(log);
			try
			{
				GameObject.Find("NewTurnPopup").SendMessage("OnPlayButton", null, SendMessageOptions.RequireReceiver);
				// A single frame between the taps: the second one lands while the newspaper is
				// still sliding out.
				Engine.RunFrame();
				GameObject.Find("NewTurnPopup").SendMessage("OnPlayButton", null, SendMessageOptions.RequireReceiver);
				Engine.RunFor(3f);
			}
			finally
			{
				System.Console.SetOut(stdout);
			}

			Assert.DoesNotContain("Exception", log.ToString());
			Assert.Equal(GameplayState.ReadyToStartAction, PresenterState(view));
		}

		[Fact]
		public void HumanLoanIsCancelledThenTakenThroughItsChecklist()
		{
			GameplayView view = LoadGameScene(TestGame.Players(3));
			RunAndReadNewspapers(5f);
			Player player = GameLogic.CurrentPlayer();
			int money = player.Cash, hand = player.hand.Count;

			// Loan, then Cancel: nothing changes.
			Assert.True(GameObject.Find("Actions/05. ActionTakeLoan").GetComponent<tk2dUIItem>().SimulateClick());
			Engine.RunFor(3f);
			Assert.True(GameObject.Find("Checklist").activeSelf);
			GameObject.Find("Checklist/BackButton").GetComponent<tk2dUIItem>().SimulateClick();
			Engine.RunFor(3f);
			Assert.Equal(money, player.Cash);
			Assert.Equal(hand, player.hand.Count);
			Assert.Empty(GameState.Instance.ActionsExecuted);

			// Loan: discard a card, choose 10, confirm.
			Assert.True(GameObject.Find("Actions/05. ActionTakeLoan").GetComponent<tk2dUIItem>().SimulateClick());
			Engine.RunFor(3f);
			Card discarded = player.hand[0];
			// Calls the view's handlers directly instead of tapping through the card and loan
			// popups.
			view.CardClickedHandler(GameObject.Find(discarded.UnityID));
			Engine.RunFor(3f);
			view.LoanPopupLoanConfirmClickedHandler(10);
			Engine.RunFor(3f);
			GameObject.Find("Checklist/ConfirmButton").GetComponent<tk2dUIItem>().SimulateClick();
			Engine.RunFor(5f);

			Assert.Equal(money + 10, player.Cash);
			Assert.DoesNotContain(discarded, player.hand);
			Assert.IsType<TakeLoanAction>(GameState.Instance.ActionsExecuted.Last());
		}
	}
}

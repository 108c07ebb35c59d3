using System.Linq;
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
			Engine.SceneLoader = name => { };
			Application.LoadLevel("Empty");
			Engine.RunFrame();
		}

		internal static GameplayView LoadGameScene(Player[] players)
		{
			ClearScene();
			TestGame.Boot();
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
			for (float t = 0; t < seconds; t += 1f)
			{
				Engine.RunFor(1f);
				if (GameObject.Find("NewTurnPopup").GetComponent<NewTurnPopupController>().IsNewTurnPopupVisible)
				{
					GameObject.Find("NewTurnPopup").SendMessage("OnPlayButton", null, SendMessageOptions.RequireReceiver);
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

			RunAndReadNewspapers(150f);

			// Each AI move went through the presenter's checklist replay: three rounds and more are played.
			Assert.True(GameState.Instance.ActionsExecuted.Count >= 9, "actions: " + GameState.Instance.ActionsExecuted.Count);
			Assert.True(GameState.Instance.GameTurn >= 2, "turn: " + GameState.Instance.GameTurn);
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

using System.Linq;
using BrassInternals;
using BrassUnity;
using UnityEngine;
using Xunit;
using static Brass.Tests.OnlineGameTests;

namespace Brass.Tests
{
	/// <summary>
	/// An online game in the game scene: one player's turn, taken through the scene's input, is sent to the server stand-in;
	/// the next player opens the same game and its game scene replays that turn.
	/// </summary>
	public class NetworkGameSceneTests : System.IDisposable
	{
		/// <summary>
		/// Scene objects outlive a test, so each test clears what it built.
		/// </summary>
		public void Dispose()
		{
			GameSceneTests.ClearScene();
		}

		// What MainMenuView.LaunchOnlineGame does: the game launched, then the game scene loaded.
		private static void OpenInGameScene(int gameId)
		{
			// Both players open the game in one process, so the first player's scene is cleared
			// before the second opens it.
			GameSceneTests.ClearScene();
			Engine.SceneLoader = name => Program.Scenes[name]();
			Launch(gameId);
			Application.LoadLevel("GameScene");
			Engine.RunFor(1f);
			// The rules summary shows until it has been closed once (a setting kept in the data folder).
			if (GameObject.Find("GameRulesSummary").GetComponent<GameRulesSummaryController>().IsPopupVisible)
			{
				GameObject.Find("GameRulesSummary").SendMessage("OnCloseClicked", null, SendMessageOptions.RequireReceiver);
			}
			GameSceneTests.RunAndReadNewspapers(5f);
		}

		private static void Send(string path, string method)
		{
			GameObject.Find(path).SendMessage(method, null, SendMessageOptions.RequireReceiver);
			Engine.RunFor(3f);
		}

		[Fact]
		public void ALoanTakenInTheGameSceneIsSentAndReplayedByTheNextPlayer()
		{
			string[] logins;
			int gameId = StartedGame(out logins);
			string first = Get(gameId).CurrentPlayer.PlayerName;
			LogIn(first);
			OpenInGameScene(gameId);
			Player player = GameLogic.CurrentPlayer();
			Assert.Equal(first, player.Name);
			int cash = player.Cash;
			Card card = player.hand[0];

			// SimulateClick returns false when the click is not taken, so a disabled action fails
			// here.
			Assert.True(GameObject.Find("Actions/05. ActionTakeLoan").GetComponent<tk2dUIItem>().SimulateClick());
			Engine.RunFor(3f);
			Send("Cards/CardsContainer/" + card.UnityID, "OnCardClicked");
			Send("LoanPopup", "OnTakeLoan10");
			Send("LoanPopup", "OnConfirmClicked");
			Engine.RunFor(5f);
			// Taken before the second player launches, to compare with that player's replay.
			string after = Snapshot();

			// The loan is on the server and the turn has passed on.
			OnlineGame game = Get(gameId);
			Assert.Single(game.Actions);
			Assert.NotEqual(first, game.CurrentPlayer.PlayerName);
			// player is still the first player's object, so the loan shows in its cash and hand.
			Assert.Equal(cash + 10, player.Cash);
			Assert.DoesNotContain(card, player.hand);

			// The next player opens the game: its scene replays the loan to the same state, and it is that player's turn.
			string second = game.CurrentPlayer.PlayerName;
			LogIn(second);
			OpenInGameScene(gameId);
			// Extra time so the replay of the loan is finished before comparing.
			GameSceneTests.RunAndReadNewspapers(10f);
			Assert.Equal(after, Snapshot());
			Assert.IsType<TakeLoanAction>(GameState.Instance.ActionsExecuted.Last());
			Assert.Equal(second, GameLogic.CurrentPlayer().Name);
			// Opening the game records the replayed action as the last one this player has seen.
			Assert.Equal(game.Actions.Single().Key, Get(gameId).Players.Single(p => p.PlayerName == second).LastSeenActionId);
		}
	}
}

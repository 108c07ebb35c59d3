using System;
using System.Linq;
using System.Net;
using BrassInternals;
using BrassUnity;
using Xunit;
using Action = BrassInternals.Action;

namespace Brass.Tests
{
	/// <summary>
	/// Online play through the game server stand-in, as the main menu and the gameplay presenter call it.
	/// </summary>
	public class OnlineGameTests
	{
		/// <summary>
		/// One shared backend. Logging in switches which player every later call acts as.
		/// </summary>
		private static readonly BrassBackend Backend = BrassBackend.Instance;

		[Fact]
		public void ATurnSentByOnePlayerIsReplayedByAnother()
		{
			string[] logins;
			int gameId = StartedGame(out logins);

			// The first player in turn order launches the game and takes a loan, its one action of the first round.
			string first = Get(gameId).CurrentPlayer.PlayerName;
			LogIn(first);
			Launch(gameId);
			string start = Snapshot();
			Player current = GameLogic.CurrentPlayer();
			TakeLoanAction loan = new TakeLoanAction(current.hand[0], current, 10);
			// This string, not the object, is what reaches the server, and it is what the other
			// player dequeues.
			string serialized = ActionSerializer.SerializeToString(loan);
			Assert.True(loan.Execute());
			string after = Snapshot();
			Assert.NotEqual(start, after);

			PlayerTurnTransactionScript turn = new PlayerTurnTransactionScript();
			turn.SendActions(gameId, serialized);
			turn.EndMove(gameId);
			bool committed = false;
			// The first callback runs on success. Commit must have called it before returning for
			// the assert below to hold.
			turn.Commit(() => committed = true, () => { });
			Assert.True(committed);

			// Another player launches the same game and dequeues the same action, legal, with the same effect.
			LogIn(logins.First(l => l != first));
			OnlineGame game = Launch(gameId);
			// The action is not yet seen by this player, so launching leaves the starting state
			// and the action waits to be dequeued.
			Assert.Equal(start, Snapshot());
			ActionQueue queue = new ActionQueue();
			queue.Enqueue(game.Actions.Single().Value);
			Action received = queue.Dequeue();
			Assert.IsType<TakeLoanAction>(received);
			Assert.True(received.IsLegal());
			Assert.True(received.Execute());
			Assert.Equal(after, Snapshot());
			// Marks the action seen, so the next launch replays it.
			Backend.SetLastSeenActionId(gameId, Backend.GetSavedPlayerId(), game.Actions.Single().Key,
				s => Assert.Equal(HttpStatusCode.OK, s));

			// Once it has seen the action, launching again replays it; the server agrees on whose turn it is.
			Launch(gameId);
			Assert.Equal(after, Snapshot());
			Assert.Equal(Get(gameId).CurrentPlayer.Color, GameLogic.CurrentPlayer().Color);
		}

		[Fact]
		public void AWrongPasswordAndAFullGameAreRefused()
		{
			string[] logins;
			int gameId = StartedGame(out logins);
			HttpStatusCode login = HttpStatusCode.OK, join = HttpStatusCode.OK;

			Backend.Login(logins[0], "wrong", (s, title, messages) => login = s);
			Backend.Register("late" + logins[0], "pw", (s, title, messages) => { });
			LogIn("late" + logins[0]);
			// A fourth player joining a started game of three is refused with Conflict.
			Backend.JoinGame(gameId, null, null, (s, title, messages) => join = s);

			Assert.Equal(HttpStatusCode.Unauthorized, login);
			Assert.Equal(HttpStatusCode.Conflict, join);
		}

		/// <summary>
		/// Three players register; the first creates a game, the others join, and the last one starts it as MainMenuPresenter does.
		/// </summary>
		internal static int StartedGame(out string[] logins)
		{
			TestGame.Boot();
			string tag = Guid.NewGuid().ToString("N");
			logins = new[] { "one" + tag, "two" + tag, "three" + tag };
			foreach (string l in logins)
			{
				Backend.Register(l, "pw", (s, title, messages) => Assert.Equal(HttpStatusCode.OK, s));
			}
			LogIn(logins[0]);
			Backend.CreateGame("Game " + tag, 3, "Red", 3, false, null, s => Assert.Equal(HttpStatusCode.Created, s));
			int gameId = 0;
			// The creator's only game is this one.
			Backend.GetPlayerGames(Backend.GetSavedPlayerId(), (s, games) => gameId = games.Single().Id);
			foreach (string l in logins.Skip(1))
			{
				LogIn(l);
				Backend.JoinGame(gameId, null, null, (s, title, messages) => Assert.Equal(HttpStatusCode.Created, s));
			}
			OnlineGame game = Get(gameId);
			// Turn order is shuffled from the game's seed before the server is told to start.
			Backend.StartGame(gameId, GameSaveManager.ShufflePlayersBasedOnInitialSeed(game.Seed, game.Players),
				OnlineGameEraType.ERA_CHANNEL, (uint)GameLogic.GetTotalNumberOfTurns(3) - 1, s => Assert.Equal(HttpStatusCode.OK, s));
			return gameId;
		}

		internal static void LogIn(string login)
		{
			Backend.Login(login, "pw", (s, title, messages) => Assert.Equal(HttpStatusCode.OK, s));
		}

		/// <summary>
		/// Relies on GetGame calling back before it returns. Otherwise the result is null.
		/// </summary>
		internal static OnlineGame Get(int gameId)
		{
			OnlineGame game = null;
			Backend.GetGame(gameId, (s, g) => game = g);
			return game;
		}

		/// <summary>
		/// What MainMenuPresenter.OnLaunchOnlineGame does before the view launches the game.
		/// </summary>
		internal static OnlineGame Launch(int gameId)
		{
			OnlineGame game = Get(gameId);
			Backend.GetActions(gameId, (s, actions) => game.Actions = actions);
			// Replay starts from the first fetched action.
			game.CurrentActionIndex = 0;
			GameSaveManager.LaunchOnlineGame(game);
			return game;
		}

		/// <summary>
		/// Compares cash, income track, hands and turn counters, but not the board.
		/// </summary>
		internal static string Snapshot()
		{
			GameState s = GameState.Instance;
			return string.Join("; ", s.Players.Select(p => p.Color + " " + p.Cash + " " + p.IncomeTrackPosition + " " + string.Join(",", p.hand)))
				+ "; turn " + s.GameTurn + "/" + s.PlayerTurn + ", actions " + s.Actions + ", deck " + s.CardDeck.Count;
		}
	}
}

// Stand-in for the online game server client (BrassBackend): the game's server is not rebuilt here.
// Accounts, games and their action lists live in memory (static), so several players logged in one after the
// other in one process share them. Each call is applied for real and answered synchronously through its
// callback with the status code a REST server would give. Game seeds come from a seeded generator (as
// UnityEngine.Random is), so the games of a run are dealt alike from run to run. Only the members the project calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

using BrassInternals;

namespace BrassUnity
{
	public class BrassBackend
	{
		public delegate void RegisterDeviceForPushNotificationCompleted(HttpStatusCode statusCode);

		public class PlayerInfo
		{
			public string PlayerName { get; set; }
			public int GamesWon { get; set; }
			public int GamesLost { get; set; }
			public int GamesWithdrawn { get; set; }
		}

		private class Account
		{
			public int Id;
			public string Password;
			public string DeviceId;
			public PlayerInfo Info;
		}

		private static readonly string[] Colors = { "Red", "Yellow", "Violet", "Green" };
		private static readonly Dictionary<string, Account> Accounts = new Dictionary<string, Account>();
		private static readonly Dictionary<int, OnlineGame> Games = new Dictionary<int, OnlineGame>();
		private static readonly Random Rng = new Random(0);
		private static int lastId;

		private Account logged;
		private string savedLogin;
		private string savedPassword;

		public static BrassBackend Instance { get; } = new BrassBackend();

		public PlayerInfo LoggedPlayerInfo
		{
			get { return logged == null ? null : logged.Info; }
		}

		#region Accounts

		public void Login(string login, string password, Action<HttpStatusCode, string, List<string>> callback)
		{
			Account account;
			if (login == null || !Accounts.TryGetValue(login, out account) || account.Password != password)
			{
				callback(HttpStatusCode.Unauthorized, "Unauthorized", new List<string> { "Wrong login or password." });
				return;
			}
			logged = account;
			savedLogin = login;
			savedPassword = password;
			callback(HttpStatusCode.OK, null, new List<string>());
		}

		public void Register(string login, string password, Action<HttpStatusCode, string, List<string>> callback)
		{
			if (string.IsNullOrEmpty(login) || string.IsNullOrEmpty(password) || Accounts.ContainsKey(login))
			{
				callback(HttpStatusCode.UnprocessableEntity, "Registration failed",
					new List<string> { string.IsNullOrEmpty(login) || string.IsNullOrEmpty(password) ? "Login and password are required." : "This login is taken." });
				return;
			}
			Accounts[login] = new Account { Id = ++lastId, Password = password, Info = new PlayerInfo { PlayerName = login } };
			callback(HttpStatusCode.OK, null, new List<string>());
		}

		/// <summary>
		/// Gives the account a new password; the mail a server would send is written to the log.
		/// </summary>
		public void ResetPassword(string login, Action<HttpStatusCode, string, List<string>> callback)
		{
			Account account;
			if (login == null || !Accounts.TryGetValue(login, out account))
			{
				callback(HttpStatusCode.UnprocessableEntity, "Password reset failed", new List<string> { "No account with this login." });
				return;
			}
			account.Password = Rng.Next(100000, 1000000).ToString();
			Log.Debug("BrassBackend: mail to " + login + ": your new password is " + account.Password);
			callback(HttpStatusCode.OK, null, new List<string>());
		}

		public void Logout()
		{
			logged = null;
			savedLogin = null;
			savedPassword = null;
		}

		public string GetSavedLogin()
		{
			return savedLogin;
		}

		public string GetSavedPassword()
		{
			return savedPassword;
		}

		public int GetSavedPlayerId()
		{
			return logged == null ? -1 : logged.Id;
		}

		public void RegisterDeviceForPushNotification(string deviceId, RegisterDeviceForPushNotificationCompleted callback)
		{
			if (logged == null)
			{
				callback(HttpStatusCode.Unauthorized);
				return;
			}
			logged.DeviceId = deviceId;
			callback(HttpStatusCode.OK);
		}

		#endregion

		#region Game lists and set-up

		public void CreateGame(string name, int players, string color, int duration, bool isPrivate, string password, Action<HttpStatusCode> callback)
		{
			if (logged == null)
			{
				callback(HttpStatusCode.Unauthorized);
				return;
			}
			if ((players != 3 && players != 4) || (isPrivate && string.IsNullOrEmpty(password)))
			{
				callback(HttpStatusCode.UnprocessableEntity);
				return;
			}
			OnlineGame game = new OnlineGame
			{
				Id = ++lastId, GameName = name, Seed = Rng.Next(), State = OnlineGameState.GAME_STATE_CREATED,
				Players = new BrassNetworkPlayer[0], NumberOfPlayers = (OnlineGameTotalPlayersType)players,
				Duration = (OnlineGameDurationType)duration, IsPrivate = isPrivate, Password = password,
				Era = OnlineGameEraType.ERA_UNINITIALIZED, Actions = new List<KeyValuePair<int, string>>()
			};
			HttpStatusCode status = AddPlayer(game, color);
			if (status == HttpStatusCode.Created)
				Games[game.Id] = game;
			callback(status);
		}

		public void JoinGame(int gameId, string color, string password, Action<HttpStatusCode, string, List<string>> callback)
		{
			OnlineGame game;
			HttpStatusCode status;
			if (logged == null)
				status = HttpStatusCode.Unauthorized;
			else if (!Games.TryGetValue(gameId, out game))
				status = HttpStatusCode.NotFound;
			else if (game.IsPrivate && game.Password != password)
				status = HttpStatusCode.Forbidden;
			else if (game.State != OnlineGameState.GAME_STATE_CREATED || game.Players.Length == (int)game.NumberOfPlayers
				|| game.Players.Any(p => p.PlayerId == logged.Id))
				status = HttpStatusCode.Conflict;
			else
				status = AddPlayer(game, color);
			callback(status, status == HttpStatusCode.UnprocessableEntity ? "Can't join" : null,
				status == HttpStatusCode.UnprocessableEntity ? new List<string> { "This colour is not free." } : new List<string>());
		}

		public void LeaveGame(int gameId, int playerId, Action<HttpStatusCode> callback)
		{
			OnlineGame game;
			if (!Games.TryGetValue(gameId, out game) || !game.Players.Any(p => p.PlayerId == playerId))
			{
				callback(HttpStatusCode.NotFound);
				return;
			}
			game.Players = game.Players.Where(p => p.PlayerId != playerId).ToArray();
			if (game.State == OnlineGameState.GAME_STATE_ACTIVE)
			{
				// A player leaving a running game withdraws and the game is over.
				game.State = OnlineGameState.GAME_STATE_FINISHED;
				AccountOf(playerId).Info.GamesWithdrawn++;
			}
			if (game.Players.Length == 0)
				Games.Remove(gameId);
			callback(HttpStatusCode.NoContent);
		}

		public void GetPlayerGames(int playerId, Action<HttpStatusCode, List<OnlineGame>> callback)
		{
			callback(HttpStatusCode.OK, Games.Values.Where(g => g.Players.Any(p => p.PlayerId == playerId)).Select(View).ToList());
		}

		public void GetOpenGames(Action<HttpStatusCode, List<OnlineGame>> callback)
		{
			callback(HttpStatusCode.OK, Games.Values.Where(g => g.State == OnlineGameState.GAME_STATE_CREATED
				&& g.Players.Length < (int)g.NumberOfPlayers && (logged == null || !g.Players.Any(p => p.PlayerId == logged.Id)))
				.Select(View).ToList());
		}

		public void GetGame(int gameId, Action<HttpStatusCode, OnlineGame> callback)
		{
			OnlineGame game;
			if (Games.TryGetValue(gameId, out game))
				callback(HttpStatusCode.OK, View(game));
			else
				callback(HttpStatusCode.NotFound, null);
		}

		/// <summary>
		/// Starts a full game with its players in turn order (the order the seed gives them).
		/// </summary>
		public void StartGame(int gameId, BrassNetworkPlayer[] players, OnlineGameEraType era, uint roundsTillEraOver, Action<HttpStatusCode> callback)
		{
			OnlineGame game;
			if (!Games.TryGetValue(gameId, out game))
				callback(HttpStatusCode.NotFound);
			else if (game.State != OnlineGameState.GAME_STATE_CREATED || game.Players.Length != (int)game.NumberOfPlayers)
				callback(HttpStatusCode.Conflict);
			else
			{
				game.State = OnlineGameState.GAME_STATE_ACTIVE;
				callback(SetRound(game, players, era, (int)roundsTillEraOver));
			}
		}

		#endregion

		#region Game play

		public void GetActions(int gameId, Action<HttpStatusCode, List<KeyValuePair<int, string>>> callback)
		{
			OnlineGame game;
			if (Games.TryGetValue(gameId, out game))
				callback(HttpStatusCode.OK, new List<KeyValuePair<int, string>>(game.Actions));
			else
				callback(HttpStatusCode.NotFound, null);
		}

		/// <summary>
		/// Appends the logged player's actions to the game; the callback gets the new action's id.
		/// </summary>
		public void SendActions(int gameId, string actions, Action<HttpStatusCode, int> callback)
		{
			OnlineGame game;
			HttpStatusCode status = OnTurn(gameId, out game);
			if (status != HttpStatusCode.OK)
			{
				callback(status, -1);
				return;
			}
			game.Actions.Add(new KeyValuePair<int, string>(++lastId, actions));
			callback(HttpStatusCode.Created, lastId);
		}

		public void SetLastSeenActionId(int gameId, int playerId, int actionId, Action<HttpStatusCode> callback)
		{
			OnlineGame game;
			BrassNetworkPlayer player = null;
			if (Games.TryGetValue(gameId, out game))
				player = game.Players.FirstOrDefault(p => p.PlayerId == playerId);
			if (player == null || !game.Actions.Any(a => a.Key == actionId))
			{
				callback(HttpStatusCode.NotFound);
				return;
			}
			player.LastSeenActionId = actionId;
			callback(HttpStatusCode.OK);
		}

		public void EndMove(int gameId, Action<HttpStatusCode> callback)
		{
			OnlineGame game;
			HttpStatusCode status = OnTurn(gameId, out game);
			if (status == HttpStatusCode.OK)
			{
				BrassNetworkPlayer[] order = game.Players.OrderBy(p => p.OrderInTurn).ToArray();
				game.CurrentPlayer = order[(Array.IndexOf(order, game.CurrentPlayer) + 1) % order.Length];
			}
			callback(status);
		}

		/// <summary>
		/// Ends the round: the players' new turn order (the first one plays next), the era and the rounds left in it.
		/// </summary>
		public void NextRound(int gameId, BrassNetworkPlayer[] players, OnlineGameEraType era, int roundsTillEraOver, Action<HttpStatusCode> callback)
		{
			OnlineGame game;
			HttpStatusCode status = OnTurn(gameId, out game);
			callback(status == HttpStatusCode.OK ? SetRound(game, players, era, roundsTillEraOver) : status);
		}

		public void EndGame(int gameId, BrassNetworkPlayer winner, Action<HttpStatusCode> callback)
		{
			OnlineGame game;
			HttpStatusCode status = OnTurn(gameId, out game);
			if (status == HttpStatusCode.OK && (winner == null || !game.Players.Any(p => p.PlayerId == winner.PlayerId)))
				status = HttpStatusCode.UnprocessableEntity;
			if (status == HttpStatusCode.OK)
			{
				game.State = OnlineGameState.GAME_STATE_FINISHED;
				game.CurrentPlayer = null;
				foreach (BrassNetworkPlayer p in game.Players)
				{
					if (p.PlayerId == winner.PlayerId)
						AccountOf(p.PlayerId).Info.GamesWon++;
					else
						AccountOf(p.PlayerId).Info.GamesLost++;
				}
			}
			callback(status);
		}

		#endregion

		#region Helpers

		private HttpStatusCode AddPlayer(OnlineGame game, string color)
		{
			string[] free = Colors.Take((int)game.NumberOfPlayers)
				.Where(c => !game.Players.Any(p => p.Color.Equals(c, StringComparison.OrdinalIgnoreCase))).ToArray();
			string chosen = string.IsNullOrEmpty(color) ? free.FirstOrDefault()
				: free.FirstOrDefault(c => c.Equals(color, StringComparison.OrdinalIgnoreCase));
			if (chosen == null)
				return HttpStatusCode.UnprocessableEntity;
			int seconds = (int)game.Duration * 24 * 3600;
			BrassNetworkPlayer player = new BrassNetworkPlayer(logged.Id, logged.Info.PlayerName, chosen, seconds, game.Players.Length, -1);
			game.Players = game.Players.Concat(new[] { player }).ToArray();
			return HttpStatusCode.Created;
		}

		private HttpStatusCode SetRound(OnlineGame game, BrassNetworkPlayer[] players, OnlineGameEraType era, int roundsTillEraOver)
		{
			if (players == null || players.Length != game.Players.Length
				|| game.Players.Any(p => !players.Any(o => o != null && o.PlayerId == p.PlayerId)))
				return HttpStatusCode.UnprocessableEntity;
			foreach (BrassNetworkPlayer p in game.Players)
				p.OrderInTurn = Array.FindIndex(players, o => o.PlayerId == p.PlayerId);
			game.CurrentPlayer = game.Players.First(p => p.OrderInTurn == 0);
			game.Era = era;
			game.RoundsTillEraOver = roundsTillEraOver;
			return HttpStatusCode.OK;
		}

		private HttpStatusCode OnTurn(int gameId, out OnlineGame game)
		{
			if (logged == null)
			{
				game = null;
				return HttpStatusCode.Unauthorized;
			}
			if (!Games.TryGetValue(gameId, out game))
				return HttpStatusCode.NotFound;
			if (game.State != OnlineGameState.GAME_STATE_ACTIVE)
				return HttpStatusCode.Conflict;
			return game.CurrentPlayer.PlayerId == logged.Id ? HttpStatusCode.OK : HttpStatusCode.Forbidden;
		}

		private static Account AccountOf(int playerId)
		{
			return Accounts.Values.First(a => a.Id == playerId);
		}

		/// <summary>
		/// The game as the server sends it: new objects, the logged player among the players, the password for players only.
		/// </summary>
		private OnlineGame View(OnlineGame game)
		{
			BrassNetworkPlayer[] players = game.Players.Select(p =>
				new BrassNetworkPlayer(p.PlayerId, p.PlayerName, p.Color, p.RemainingGameTime, p.OrderInTurn, p.LastSeenActionId)).ToArray();
			bool member = logged != null && players.Any(p => p.PlayerId == logged.Id);
			return new OnlineGame
			{
				Id = game.Id, GameName = game.GameName, Seed = game.Seed, State = game.State, Players = players,
				CurrentPlayer = game.CurrentPlayer == null ? null : players.First(p => p.PlayerId == game.CurrentPlayer.PlayerId),
				LoggedPlayer = member ? players.First(p => p.PlayerId == logged.Id) : null,
				NumberOfPlayers = game.NumberOfPlayers, Duration = game.Duration, IsPrivate = game.IsPrivate,
				Password = member ? game.Password : null, RoundsTillEraOver = game.RoundsTillEraOver, Era = game.Era,
				Actions = new List<KeyValuePair<int, string>>(game.Actions)
			};
		}

		#endregion
	}
}

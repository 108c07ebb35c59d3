using System.Collections.Generic;

namespace BrassInternals
{
	/// <summary>
	/// This class is responsible for game save and resume.
	/// </summary>
    public class GameSaveManager
    {
		/// <summary>
		/// Starts a new game.
		/// </summary>
		public static void StartNewGame(Player[] players)
		{
			// 1. Shuffle players deterministically to support online play.
			Player[] shuffledPlayers = 
				ShufflePlayersBasedOnInitialSeed<Player>(new System.Random().Next(), players);

			// 2. Create a new game.
			new GameState.GameFactory(new System.Random().Next(), shuffledPlayers).CreateGame();

			// 3. Set the type of the current game.
			GameLogic.TypeOfGame = GameLogic.GameType.LOCAL_GAME;

			// 4. Save initial state of the game.
			SaveGame();
		}

		/// <summary>
		/// Saves the game.
		/// </summary>
		public static void SaveGame()
		{
			// Only local games are written. Network and tutorial games are never saved here.
			if (GameLogic.TypeOfGame == GameLogic.GameType.LOCAL_GAME)
				GameState.SerializeIncremental(GameLogicProperties.LastGameStateFileName);
		}

		/// <summary>
		/// Resumes the last game.
		/// </summary>
		public static void ResumeLastGame()
		{
			// The game type is set only after the state has loaded.
			GameState.DeserializeIncremental(GameLogicProperties.LastGameStateFileName);
			GameLogic.TypeOfGame = GameLogic.GameType.LOCAL_GAME;
		}

		/// <summary>
		/// Removes the last game.
		/// </summary>
		public static void RemoveLastGame()
		{	
			if (GameLogic.TypeOfGame == GameLogic.GameType.LOCAL_GAME) 
			{
				string filePath = Platform.GetPersistendDataDirectory() + "/" + GameLogicProperties.LastGameStateFileName;
				// The save is stored as a directory and is deleted recursively.
				if (System.IO.Directory.Exists(filePath))
					System.IO.Directory.Delete (filePath, true);				
			}
		}

		/// <summary>
		/// Returns true, if the last game can be resumed.
		/// </summary>
		/// <returns><c>true</c>, if game was can resumed, <c>false</c> otherwise.</returns>
		public static bool CanResumeGame()
		{
			string filePath = Platform.GetPersistendDataDirectory() + "/" + GameLogicProperties.LastGameStateFileName;
			// Resumable means the save directory exists; its contents are not checked.
			return System.IO.Directory.Exists(filePath);
		}

		/// <summary>
		/// Starts a new tutorial game.
		/// </summary>
		public static void StartTutorialGame(int chapterIndex)
		{
			// Indices 0 to 6 select the seven chapters. Any other value does nothing, leaving the
			// current state and game type unchanged.
			switch (chapterIndex)
			{
			case 0:
				GameState.Deserialize(GameLogicProperties.TutorialChapter01GameStateFileName);
				GameLogic.TypeOfGame = GameLogic.GameType.TUTORIAL_CHAPTER_01;
				break;
			case 1:
				GameState.Deserialize(GameLogicProperties.TutorialChapter02GameStateFileName);
				GameLogic.TypeOfGame = GameLogic.GameType.TUTORIAL_CHAPTER_02;
				break;
			case 2:
				GameState.Deserialize(GameLogicProperties.TutorialChapter03GameStateFileName);
				GameLogic.TypeOfGame = GameLogic.GameType.TUTORIAL_CHAPTER_03;
				break;
			case 3:
				GameState.Deserialize(GameLogicProperties.TutorialChapter04GameStateFileName);
				GameLogic.TypeOfGame = GameLogic.GameType.TUTORIAL_CHAPTER_04;
				break;
			case 4:
				GameState.Deserialize(GameLogicProperties.TutorialChapter05GameStateFileName);
				GameLogic.TypeOfGame = GameLogic.GameType.TUTORIAL_CHAPTER_05;
				break;
			case 5:
				GameState.Deserialize(GameLogicProperties.TutorialChapter06GameStateFileName);
				GameLogic.TypeOfGame = GameLogic.GameType.TUTORIAL_CHAPTER_06;
				break;
			case 6:
				GameState.Deserialize(GameLogicProperties.TutorialChapter07GameStateFileName);
				GameLogic.TypeOfGame = GameLogic.GameType.TUTORIAL_CHAPTER_07;
				break;
			}
		}
		

		/// <summary>
		/// Starts an online game.
		/// </summary>
		/// <param name="game">Game.</param>
		public static void LaunchOnlineGame(OnlineGame game)
		{
			// 1. Shuffle players deterministically to support online play.
			Player[] shuffledPlayers = ShufflePlayersBasedOnInitialSeed<BrassNetworkPlayer> (game.Seed, game.Players);
			
			// 2. Create game.
			new GameState.GameFactory(game.Seed, shuffledPlayers).CreateGame();			
			
			// 3. Apply all actions.
			RewindGameStateToLastSeenActionId (game);

			// 4. Set the type of the current game.
			GameLogic.TypeOfGame = GameLogic.GameType.NETWORK_GAME;
			// This is set only after the replay, once the rebuilt state is in place.
			GameLogic.OnlineGame = game;
		}

		/// <summary>
		/// Shuffles the players relying on a 'seed' value. This is done for an end user to have a mechanism 
		/// of selecting his color in an online game through a randomly-generated seed value. 
		/// </summary>
		/// <returns>The players shuffled.</returns>
		/// <param name="seed">Seed.</param>
		/// <param name="players">Players.</param>
		public static T[] ShufflePlayersBasedOnInitialSeed<T>(int seed, T[] players) where T : Player
		{
			List<T> playersToShuffle = new List<T>();
			List<T> shuffledPlayers = new List<T>();
			// Candidates are collected in a fixed colour order before shuffling, so the result
			// depends only on the seed and the colours, not on the input order. Players with other
			// colours are left out.
			playersToShuffle.Add(GameLogic.GetPlayerByColor<T>(players, "Red"));
			playersToShuffle.Add(GameLogic.GetPlayerByColor<T>(players, "Yellow"));
			playersToShuffle.Add(GameLogic.GetPlayerByColor<T>(players, "Violet"));
			// Green is added only for more than three players, so at most four are returned.
			if (players.Length > 3)
				playersToShuffle.Add(GameLogic.GetPlayerByColor<T>(players, "Green"));
			
			Utils.Random random = new Utils.Random(seed);
			while (playersToShuffle.Count > 0)
			{
				// Each step draws one index from those remaining and removes it. All clients given
				// the same seed get the same order only if Utils.Random yields the same sequence
				// for that seed.
				int randomInt = random.Next(playersToShuffle.Count);
				shuffledPlayers.Add(playersToShuffle[randomInt]);
				playersToShuffle.RemoveAt(randomInt);
			}
			return shuffledPlayers.ToArray();
		}

		/// <summary>
		/// Rewinds game state to the last action id seen by the logged in player.
		/// </summary>
		/// <param name="game">Game.</param>
		private static void RewindGameStateToLastSeenActionId(OnlineGame game)
		{	
			// -1 means no action was ever seen, so nothing is replayed and CurrentActionIndex is
			// left as it is.
			if (game.LoggedPlayer.LastSeenActionId == -1)
				// If player has never made a move in this game, skip this step.
				return;
			
			ActionQueue actionQueue = new ActionQueue();
			// 1. Find all the actions until we find the one that was seen last time.
			while(game.CurrentActionIndex < game.Actions.Count)
			{
				KeyValuePair<int,string> pair = game.Actions[game.CurrentActionIndex];
				Log.Debug("serializedAction = " + pair.Key + ", " + pair.Value);
				actionQueue.Enqueue (pair.Value);
				
				if (pair.Key == game.LoggedPlayer.LastSeenActionId)
				{
					game.CurrentActionIndex++;
					break;
				}
				else
				{
					game.CurrentActionIndex++;
				}
			}
			
			// 2. Execute all the actions.
			Action action = actionQueue.Dequeue ();
			// The loop relies on Dequeue returning null once the queue is empty.
			while(action != null)
			{
				Log.Debug("action = " + action + 
				          ", player = " + action.GetPlayer() + 
				          ", era = " + GameState.Instance.Period + 
				          ", game round before = " + GameState.Instance.GameTurn + 
				          ", palyer round before = " + GameState.Instance.PlayerTurn);
				action.Execute ();
				// Period end is tested after every action, so replay passes period boundaries as
				// live play would.
				if (GameState.Instance.IsEndOfPeriod)
					GameLogic.EndPeriod();
				
				action = actionQueue.Dequeue ();
			}
		}
    }
}

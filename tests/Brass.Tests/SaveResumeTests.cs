/*
 * Checks that a saved local game, once resumed, comes back to the same state and then plays on
 * exactly as it did before the resume. Snapshot flattens the shared GameState into one string:
 * players, every building slot, owned connections, turn counters, deck size and market demand. Two
 * moments of the game can then be compared by string equality. PlayActions advances the game by
 * letting the current player's AI act. The test saves after 25 actions, plays 15 more, then
 * resumes and replays the same 15.
 */
using System.Linq;
using BrassInternals;
using Xunit;
using Action = BrassInternals.Action;

namespace Brass.Tests
{
	public class SaveResumeTests
	{
		private static string Snapshot()
		{
			GameState s = GameState.Instance;
			// An empty slot shows as "-" and a flipped building gets a trailing "*", so flipping a
			// building alone changes the string.
			return string.Join("|", s.Players.Select(p => p.Color + ":" + p.Cash + ":" + p.Income + ":" + p.VP + ":" + string.Join(",", p.hand.Select(c => c.UnityID))))
				+ "|" + string.Join(",", s.Regions.SelectMany(r => r.Slots).Select(slot => slot.Building == null ? "-" : slot.Building.UnityID + (slot.Building.Flipped ? "*" : "")))
				+ "|" + string.Join(",", Connection.allConnections.Where(c => c.Owner != null).Select(c => c.UnityID))
				+ "|" + s.Period + s.GameTurn + "/" + s.PlayerTurn + "/" + s.Actions + "/" + s.CardDeck.Count + "/" + s.CoalDemand + "/" + s.IronDemand + "/" + s.CottonDemand;
		}

		private static void PlayActions(int count)
		{
			for (int i = 0; i < count; i++)
			{
				// The period is closed before the AI is asked, so a period that runs out on the
				// last of count actions is only closed by the next call.
				if (GameState.Instance.IsEndOfPeriod) GameLogic.EndPeriod();
				GameLogic.CurrentPlayer().ControllingAI.PerformAction().Execute();
			}
		}

		[Fact]
		public void ResumedGamePlaysOnAsTheSavedOne()
		{
			TestGame.Boot();
			// Boot has just pointed the data folder at a new empty directory, so no save can exist
			// yet.
			Assert.False(GameSaveManager.CanResumeGame());
			GameLogic.TypeOfGame = GameLogic.GameType.LOCAL_GAME;
			GameSaveManager.StartNewGame(TestGame.Players(3, p => p.Color == "Red" ? (BrassAI)new HardAI() : new NormalAI()));
			PlayActions(25);
			GameSaveManager.SaveGame();
			string saved = Snapshot();
			PlayActions(15);
			string playedOn = Snapshot();

			Assert.True(GameSaveManager.CanResumeGame());
			GameSaveManager.ResumeLastGame();
			Assert.Equal(saved, Snapshot());
			// Resuming must also rebuild the list of executed actions (25 here), not only the
			// visible state.
			Assert.Equal(25, GameState.Instance.ActionsExecuted.Count);
			PlayActions(15);
			Assert.Equal(playedOn, Snapshot());

			GameSaveManager.RemoveLastGame();
			Assert.False(GameSaveManager.CanResumeGame());
		}
	}
}

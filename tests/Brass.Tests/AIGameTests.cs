/*
 * Plays whole games with only AI players and checks that each one reaches the end. PlayToEnd
 * drives the shared GameState.Instance one step at a time: if the period is due to end it ends it,
 * otherwise it asks the current player's AI for a move, asserts that the move is legal and
 * executes it.
 */
using System;
using System.Linq;
using BrassInternals;
using Xunit;
using Action = BrassInternals.Action;

namespace Brass.Tests
{
	public class AIGameTests
	{
		/// <summary>
		/// Plays the game to its end the way the game scene does: each AI's move, executed, and the era ended when due.
		/// </summary>
		public static void PlayToEnd(int maxActions = 2000)
		{
			GameState s = GameState.Instance;
			// maxActions bounds the loop, so a game that never reaches Endgame stops here and the
			// test's Endgame assertion fails instead of hanging.
			for (int n = 0; n < maxActions && s.Period != Periods.Endgame; n++)
			{
				if (s.IsEndOfPeriod)
				{
					GameLogic.EndPeriod();
					continue;
				}
				Player current = GameLogic.CurrentPlayer();
				Action action = current.ControllingAI.PerformAction();
				Assert.True(action.IsLegal(), "illegal AI move: " + action);
				action.Execute();
			}
		}

		[Theory]
		[InlineData(3)]
		[InlineData(4)]
		public void AllAIGamePlaysToTheEndOfTheRailEra(int count)
		{
			TestGame.Boot();
			// Red and Violet get HardAI and the other colours get NormalAI, so both AI levels play
			// in the same game.
			GameSaveManager.StartNewGame(TestGame.Players(count, p => p.Color == "Red" || p.Color == "Violet" ? (BrassAI)new HardAI() : new NormalAI()));

			PlayToEnd();

			Assert.Equal(Periods.Endgame, GameState.Instance.Period);
			Assert.True(GameLogic.IsEndOfGame());
			Player[] winners = GameLogic.GetPlayersInWinningOrder().ToArray();
			Assert.Equal(count, winners.Length);
			Assert.True(winners[0].VP >= winners[count - 1].VP);
		}
	}
}

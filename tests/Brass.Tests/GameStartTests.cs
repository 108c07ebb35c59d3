/*
 * Starts a new three- or four-player game and checks its opening state.
 */
using System.Linq;
using BrassInternals;
using Xunit;

namespace Brass.Tests
{
	public class GameStartTests
	{
		[Theory]
		[InlineData(3, 66 - 9 - 24)]
		[InlineData(4, 66 - 6 - 32)]
		public void StartNewGameDealsHandsAndSetsTheCanalEra(int players, int deckLeft)
		{
			TestGame.Boot();
			GameSaveManager.StartNewGame(TestGame.Players(players));

			GameState s = GameState.Instance;
			Assert.Equal(players, s.Players.Length);
			Assert.All(s.Players, p => Assert.Equal(8, p.hand.Count));
			Assert.Equal(deckLeft, s.CardDeck.Count);
			Assert.Equal(Periods.Canal, s.Period);
			Assert.Equal(1, s.Actions);
			Assert.Equal(0, s.GameTurn);
			Assert.All(s.Players, p => Assert.Equal(30, p.Cash));
		}
	}
}

/*
 * Checks what happens when a round ends and when the canal era ends, on a real three-player game
 * from Board. The first test plays turn 0 with one action each and checks the new turn order by
 * cash spent, the income paid and the reset of CashSpent. The second sets up tiles and links,
 * empties every hand and the deck so the era is over, calls GameLogic.EndPeriod, and checks
 * scoring and the reset for the rail era.
 */
using System.Linq;
using BrassInternals;
using Xunit;
using static Brass.Tests.Board;

namespace Brass.Tests
{
	public class EraEndTests
	{
		[Fact]
		public void RoundEndOrdersPlayersByCashSpentAndPaysIncome()
		{
			NewGame();
			Player a = S.Players[0], b = S.Players[1], c = S.Players[2];
			a.IncomeTrackPosition = 15; // income 3

			new BuildAction(Give(a, "Bolton"), a, a.cottonMills.Peek(), Slot("Bolton", 0), null, null).Execute(); // 12
			new PassAction(b.hand[0], b).Execute();
			new BuildAction(Give(c, "Fleetwood"), c, c.ports.Peek(), Slot("Fleetwood", 0), null, null).Execute(); // 6

			// The next round is ordered by cash spent, least first: b spent 0, c 6 and a 12,
			// giving b, c, a.
			Assert.Equal(new[] { b, c, a }, S.Players);
			// Only a's income of 3 is paid: 30 - 12 + 3 = 21. The other players' cash shows no
			// income change.
			Assert.Equal(new[] { 30, 24, 18 + 3 }, S.Players.Select(p => p.Cash));
			Assert.All(S.Players, p => Assert.Equal(0, p.CashSpent));
			Assert.Equal(1, S.GameTurn);
			Assert.Equal(2, S.Actions);
			Assert.Same(b, GameLogic.CurrentPlayer());
		}

		/// <summary>
		/// Bolton: a's flipped mill (tech 1, 3 VP); Manchester: b's coal mine (tech 1, not flipped);
		/// Warrington: b's flipped port (tech 2, 4 VP); Liverpool: c's flipped port (tech 2, 4 VP).
		/// Canal links: a Bolton-Manchester (1 + 0), b Manchester-Warrington (0 + 1), c Liverpool-Warrington (1 + 1).
		/// </summary>
		[Fact]
		public void CanalEraEndScoresLinksAndFlippedIndustriesThenResetsForRail()
		{
			NewGame();
			Player a = S.Players[0], b = S.Players[1], c = S.Players[2];
			Place(a.cottonMills.Pop(), "Bolton", 0).Flipped = true;
			Place(b.coalMines.Pop(), "Manchester", 0);
			Place(Port.Create(2, b), "Warrington & Runcorn", 1).Flipped = true;
			Place(Port.Create(2, c), "Liverpool", 0).Flipped = true;
			new BuildLinkAction(a.hand[0], a, R("Bolton"), R("Manchester"), null).Execute();
			new BuildLinkAction(b.hand[0], b, R("Manchester"), R("Warrington & Runcorn"), null).Execute();
			new BuildLinkAction(c.hand[0], c, R("Liverpool"), R("Warrington & Runcorn"), null).Execute();

			// The era's last round is over: every card has been played.
			foreach (Player p in S.Players)
			{
				// Every hand and the whole deck go to the discard pile, so EndPeriod sees the
				// era's last round as fully played.
				p.hand.ForEach(S.DiscardedCards.Push);
				p.hand.Clear();
			}
			while (S.CardDeck.Count > 0) S.DiscardedCards.Push(S.CardDeck.Pop());
			S.IsEndOfPeriod = true;
			GameLogic.EndPeriod();

			// The summary's flipped tiles give 3, 4 and 4. Links score the sum of the VP shown in
			// brackets for their two ends, giving 1, 1 and 2 (totals 4, 5 and 6).
			Assert.Equal(new[] { 3, 4, 4 }, new[] { a, b, c }.Select(p => p.VPIndustry));
			Assert.Equal(new[] { 1, 1, 2 }, new[] { a, b, c }.Select(p => p.VPConnections));
			Assert.Equal(new[] { 4, 5, 6 }, new[] { a, b, c }.Select(p => p.VP));

			Assert.Equal(Periods.Rail, S.Period);
			Assert.False(S.IsEndOfPeriod);
			// Tech 1 tiles leave the board for the rail era and tech 2 tiles stay. Links lose
			// their owners and every player gets back 14 tokens.
			Assert.Null(Slot("Bolton", 0).Building);
			Assert.Null(Slot("Manchester", 0).Building);
			Assert.NotNull(Slot("Warrington & Runcorn", 1).Building);
			Assert.NotNull(Slot("Liverpool", 0).Building);
			Assert.All(Connection.allConnections, l => Assert.Null(l.Owner));
			Assert.All(S.Players, p => Assert.Equal(14, p.ConnectionTokens));
			Assert.All(S.Players, p => Assert.Equal(8, p.hand.Count));
			// Six cards are removed and eight are dealt to each player: 66 - 6 - 24 = 36 remain in
			// the deck. Cotton demand is back at 8.
			Assert.Equal(6, S.RemovedCards.Count);
			Assert.Equal(66 - 6 - 3 * 8, S.CardDeck.Count);
			Assert.Equal(8, S.CottonDemand);
		}
	}
}

/*
 * Tests each player action against a real new game. Board builds a three-player game from seed 7
 * and gives shortcuts to regions, slots, market ports and cards in hand. Each test begins with
 * NewGame, changes the state directly (placing tiles, giving cards, setting the era), builds an
 * action and checks IsLegal together with the matching not-possible reasons. It then executes the
 * action and checks cash, income track, tokens, cards, demand tracks, the open complex action and
 * whose turn it is.
 */
using System;
using System.Collections.Generic;
using BrassInternals;
using Xunit;
using static Brass.Tests.Board;
using static BrassInternals.GameLogic;

namespace Brass.Tests
{
	/// <summary>
	/// Sets up a situation on a real new game (3 players, a fixed seed, Canal era, turn 0: one action each).
	/// </summary>
	internal static class Board
	{
		/// <summary>
		/// Every helper reads the game through this, so they all act on whichever game was created
		/// last.
		/// </summary>
		public static GameState S { get { return GameState.Instance; } }

		/// <summary>
		/// The tests' cash figures start from 30 for each player in this game, e.g. 30 - 5 after an
		/// iron works.
		/// </summary>
		public static Player NewGame()
		{
			TestGame.Boot();
			new GameState.GameFactory(7, TestGame.Players(3)).CreateGame();
			return GameLogic.CurrentPlayer();
		}

		public static Region R(string name) { return S.GetRegion(name); }

		public static BuildingSlot Slot(string region, int index) { return R(region).Slots[index]; }

		/// <summary>
		/// Puts the tile straight into the slot with no cost, card or legality check. Callers Pop
		/// it from the owner's stack, so that stack no longer holds it.
		/// </summary>
		public static T Place<T>(T building, string region, int slot) where T : Building
		{
			Slot(region, slot).Building = building;
			return building;
		}

		/// <summary>A card of the given town, put in the player's hand.</summary>
		public static Card Give(Player p, string region)
		{
			// The id grows with the hand's size, so cards given one after another get different
			// ids.
			Card card = new RegionCard(R(region), 90 + p.hand.Count);
			p.hand.Add(card);
			return card;
		}

		/// <summary>
		/// Seat order wraps from the last player back to the first. The tests check that it names
		/// the player who acts after p in turn 0.
		/// </summary>
		public static Player Next(Player p) { return S.Players[(Array.IndexOf(S.Players, p) + 1) % S.Players.Length]; }

		/// <summary>
		/// The markets are the buildings in slot 0 of border regions such as Yorkshire and
		/// Scotland. The cast throws if that slot holds another kind of building.
		/// </summary>
		public static Port Market(string border) { return (Port)Slot(border, 0).Building; }

		/// <summary>
		/// Only the era, turn and action count change: two actions for a rail round. Tiles, links
		/// and hands stay as they are.
		/// </summary>
		public static void ToRailEra()
		{
			S.Period = Periods.Rail;
			S.GameTurn = 1;
			S.Actions = 2;
		}
	}

	public class ActionTests
	{
		#region Build

		[Fact]
		public void BuildBurnsCoalFromAnotherPlayersMineAndPaysThePrice()
		{
			Player p = NewGame();
			Player q = Next(p);
			// q's mine holds one cube. p burns it, which empties and flips the mine.
			CoalMine mine = Place(q.coalMines.Pop(), "Manchester", 0);
			mine.AvailableCoal = 1;
			Card card = Give(p, "Manchester");
			IronWorks works = p.ironWorks.Peek();
			// Read before the build, because flipping the mine moves q's track up by the mine's
			// income.
			int qIncome = q.IncomeTrackPosition;

			BuildAction build = new BuildAction(card, p, works, Slot("Manchester", 3), null, mine);
			Assert.True(build.IsLegal());
			build.Execute();

			Assert.Same(works, Slot("Manchester", 3).Building);
			Assert.Equal(30 - 5, p.Cash); // an iron works costs 5, coal from a mine is free
			Assert.Equal(0, mine.AvailableCoal);
			Assert.True(mine.Flipped); // its last cube: the owner's income goes up
			Assert.Equal(qIncome + mine.income, q.IncomeTrackPosition);
			Assert.Same(card, S.DiscardedCards.Peek());
			Assert.Same(q, CurrentPlayer()); // turn 0 has one action
		}

		[Fact]
		public void BuildOfATechLevel0ShipyardIsRefused()
		{
			Player p = NewGame();
			Building yard = p.shipyards.Peek();
			BuildingSlot slot = Slot("Barrow-in-Furness", 1);

			Assert.False(new BuildAction(Give(p, "Barrow-in-Furness"), p, yard, slot, null, null).IsLegal());
			// The level-0 shipyard is refused for this single reason, even though p holds a Barrow
			// card for the slot.
			Assert.Equal(new[] { BuildNotPossibleReasons.WRONG_TECH_LEVEL__LEVEL_0 }, GetBuildNotPossibleReasons(slot, yard));
		}

		[Fact]
		public void DoubleActionBuildPlaysTwoCardsAndBuysCoalFromTheMarketThroughABorder()
		{
			Player p = NewGame();
			// Turn 1 with two actions makes a double build possible. It is paid with the first two
			// cards of p's hand, whatever towns they show.
			S.GameTurn = 1;
			S.Actions = 2;
			Card c1 = p.hand[0], c2 = p.hand[1];
			Port yorkshire = Market("Yorkshire");
			// The only coal within reach of Rochdale is the Yorkshire market, through the border.
			Assert.Equal(new List<ICoalSource> { yorkshire }, GetValidCoalSources(new[] { R("Rochdale") }));

			new DoubleActionBuildAction(c1, c2, p, p.ironWorks.Peek(), Slot("Rochdale", 2), null, yorkshire).Execute();

			Assert.Equal(p, Slot("Rochdale", 2).Building.owner);
			Assert.Equal(30 - 5 - 1, p.Cash); // iron works 5, a coal cube at 1
			Assert.Equal(2, S.CoalDemand);
			Assert.DoesNotContain(c1, p.hand);
			Assert.DoesNotContain(c2, p.hand);
			// The double build uses both actions, so the turn passes to the next player.
			Assert.Same(Next(p), CurrentPlayer());
		}

		[Fact]
		public void DoubleActionBuildWithOneActionLeftIsRefused()
		{
			Player p = NewGame();
			// The hand now holds only a Lancaster card and a Fleetwood card, so no card matches
			// Rochdale. With turn 0's single action, a two-card build is not open either, and both
			// facts make up the one reason.
			p.hand.Clear();
			Card c1 = Give(p, "Lancaster"), c2 = Give(p, "Fleetwood");
			IronWorks works = p.ironWorks.Peek();
			BuildingSlot slot = Slot("Rochdale", 2);

			Assert.False(new DoubleActionBuildAction(c1, c2, p, works, slot, null, Market("Yorkshire")).IsLegal());
			Assert.Equal(new[] { BuildNotPossibleReasons.NO_CARD_AND_CANT_BUILD_WITH_TWO_ACTIONS }, GetBuildNotPossibleReasons(slot, works));
		}

		#endregion

		#region Links

		[Fact]
		public void CanalLinkCosts3AndJoinsTheTowns()
		{
			Player p = NewGame();
			// p's mill in Manchester is placed before p links from Manchester.
			Place(p.cottonMills.Pop(), "Manchester", 2);

			BuildLinkAction link = new BuildLinkAction(p.hand[0], p, R("Manchester"), R("Bolton"), null);
			Assert.True(link.IsLegal());
			link.Execute();

			Assert.Same(p, R("Manchester").GetConnectionTo(R("Bolton")).Owner);
			Assert.NotNull(R("Manchester").GetRouteTo(R("Bolton")));
			// A canal link costs 3 (30 to 27) and uses one of the 14 connection tokens.
			Assert.Equal(27, p.Cash);
			Assert.Equal(13, p.ConnectionTokens);
			Assert.Same(Next(p), CurrentPlayer());
		}

		/// <summary>
		/// The opening shared by the rail tests. p links Bolton-Wigan in the rail era, burning a
		/// cube from its own Wigan mine. The link costs 5 (30 to 25), the mine drops from 2 cubes
		/// to 1, and the link stays open as a complex action with both actions still counted, so a
		/// second link may follow.
		/// </summary>
		private static CoalMine FirstRailLink(Player p)
		{
			ToRailEra();
			CoalMine mine = Place(p.coalMines.Pop(), "Wigan", 0); // 2 cubes
			new BuildLinkAction(p.hand[0], p, R("Bolton"), R("Wigan"), mine).Execute();
			Assert.Equal(25, p.Cash);
			Assert.Equal(1, mine.AvailableCoal);
			Assert.Equal(typeof(BuildLinkAction), S.ComplexActionInProgress);
			Assert.Equal(2, S.Actions);
			return mine;
		}

		[Fact]
		public void RailLinkBurnsCoalAndASecondLinkCosts10()
		{
			Player p = NewGame();
			CoalMine mine = FirstRailLink(p);
			// With the first link open, a second rail link's base cost is 10.
			Assert.Equal(10, GetBaseConnectionCost());

			// The second link takes no card (null): it belongs to the action the first link
			// opened.
			new BuildLinkAction(null, p, R("Wigan"), R("Southport"), mine).Execute();

			// 25 - 10 = 15. The mine's last cube is burnt, so it flips. Two links use two tokens
			// (14 to 12), and closing the double link spends one action (2 to 1).
			Assert.Equal(15, p.Cash);
			Assert.True(mine.Flipped);
			Assert.Equal(12, p.ConnectionTokens);
			Assert.Null(S.ComplexActionInProgress);
			Assert.Equal(1, S.Actions);
		}

		[Fact]
		public void RailLinkAloneIsClosedByEndComplexAction()
		{
			Player p = NewGame();
			FirstRailLink(p);

			// Closing a lone rail link spends one action. With one action still left, p keeps the
			// turn.
			new EndComplexAction(p).Execute();

			Assert.Null(S.ComplexActionInProgress);
			Assert.Equal(1, S.Actions);
			Assert.Same(p, CurrentPlayer());
		}

		[Fact]
		public void RailLinkWithoutCoalWithinReachIsRefused()
		{
			Player p = NewGame();
			ToRailEra();
			Place(p.cottonMills.Pop(), "Bolton", 0);
			CoalMine farMine = Place(Next(p).coalMines.Pop(), "Colne", 0);

			// The only coal source offered is Next(p)'s mine in Colne. The assertion shows it is
			// not within reach of the Bolton-Wigan link, so NO_COAL is the single reason.
			Assert.False(new BuildLinkAction(p.hand[0], p, R("Bolton"), R("Wigan"), farMine).IsLegal());
			Assert.Equal(new[] { BuildNotPossibleReasons.NO_COAL }, GetLinkNotPossibleReasons(R("Bolton").GetConnectionTo(R("Wigan"))));
		}

		#endregion

		#region Develop

		[Fact]
		public void DevelopTwoIndustriesWithIronFromTheMarket()
		{
			Player p = NewGame();
			Port market = Market("Scotland");

			// The first development removes the top mill tile (12 to 11), opens a complex action
			// and keeps the turn. The second one, with no card, removes a port (8 to 7), closes
			// the action and passes the turn.
			new DevelopAction(p.hand[0], p, typeof(CottonMill), market).Execute();
			Assert.Equal(11, p.cottonMills.Count);
			Assert.Equal(typeof(DevelopAction), S.ComplexActionInProgress);
			Assert.Same(p, CurrentPlayer());

			new DevelopAction(null, p, typeof(Port), market).Execute();
			Assert.Equal(7, p.ports.Count);
			Assert.Equal(28, p.Cash); // two iron cubes at 1
			Assert.Equal(2, S.IronDemand);
			Assert.Null(S.ComplexActionInProgress);
			Assert.Same(Next(p), CurrentPlayer());
		}

		[Fact]
		public void DevelopWithNothingLeftIsRefused()
		{
			Player p = NewGame();
			// With all five tile stacks cleared, nothing is left to develop.
			p.coalMines.Clear(); p.ironWorks.Clear(); p.ports.Clear(); p.shipyards.Clear(); p.cottonMills.Clear();

			Assert.False(new DevelopAction(p.hand[0], p, typeof(CottonMill), Market("Scotland")).IsLegal());
			Assert.Equal(new[] { DevelopNotPossibleReasons.NOTHING_MORE_TO_DEVELOP }, GetDevelopNotPossibleReasons());
		}

		#endregion

		#region Sell cotton

		[Fact]
		public void SellCottonToAPortFlipsBothAndRaisesBothIncomes()
		{
			Player p = NewGame();
			Player q = Next(p);
			// p's mill and q's port are both in Lancaster. The sale flips both, raises p's track
			// by 5 and q's by 3, and stays open as a complex action until EndComplexAction hands
			// the turn to q.
			CottonMill mill = Place(p.cottonMills.Pop(), "Lancaster", 2);
			Port port = Place(q.ports.Pop(), "Lancaster", 1);
			int pIncome = p.IncomeTrackPosition, qIncome = q.IncomeTrackPosition;

			SellCottonAction sale = new SellCottonAction(p.hand[0], p, mill, port, false);
			Assert.True(sale.IsLegal());
			sale.Execute();

			Assert.True(mill.Flipped && port.Flipped);
			Assert.Equal(pIncome + 5, p.IncomeTrackPosition);
			Assert.Equal(qIncome + 3, q.IncomeTrackPosition);
			Assert.Equal(typeof(SellCottonAction), S.ComplexActionInProgress);
			Assert.Same(p, CurrentPlayer());

			new EndComplexAction(p).Execute();
			Assert.Null(S.ComplexActionInProgress);
			Assert.Same(q, CurrentPlayer());
		}

		[Fact]
		public void SellCottonToTheDistantMarketUntilADrawFails()
		{
			Player p = NewGame();
			CottonMill first = Place(p.cottonMills.Pop(), "Lancaster", 2);
			CottonMill second = Place(p.cottonMills.Pop(), "Lancaster", 0);
			Port scotland = Market("Scotland");
			// DMCards is a stack, so the -1 pushed last is drawn first. The first sale takes
			// demand from 8 to 7 and pays 3 more from the demand track. The second draw, -8, takes
			// demand to 0, so that sale fails.
			S.DMCards.Push(new DistantMarketCard(-8));
			S.DMCards.Push(new DistantMarketCard(-1));
			int income = p.IncomeTrackPosition;

			Assert.True(new SellCottonAction(p.hand[0], p, first, scotland, true).Execute());
			Assert.Equal(7, S.CottonDemand);
			Assert.Equal(income + 5 + 3, p.IncomeTrackPosition); // the mill's 5, and 3 from the demand track
			Assert.Equal(typeof(SellCottonAction), S.ComplexActionInProgress);

			SellCottonAction failed = new SellCottonAction(null, p, second, scotland, true);
			// The sale is legal before the draw. Only its Execute fails, returning false.
			Assert.True(failed.IsLegal());
			Assert.False(failed.Execute());

			// A failed draw leaves the mill unflipped and income at +8, ends the complex action
			// and still spends the action.
			Assert.False(second.Flipped);
			Assert.Equal(income + 8, p.IncomeTrackPosition);
			Assert.Equal(0, S.CottonDemand);
			Assert.Null(S.ComplexActionInProgress);
			Assert.Same(Next(p), CurrentPlayer()); // the action is spent
			Assert.Contains(SellCottonNotPossibleReasons.NO_MARKET_DEMAND, GetSellCottonDestinationNotPossibleReasons(second, scotland, true));
		}

		[Fact]
		public void SellCottonWithoutARouteIsRefused()
		{
			Player p = NewGame();
			CottonMill mill = Place(p.cottonMills.Pop(), "Bolton", 0);
			// On the new board nothing links Bolton to Lancaster, so the port cannot be reached.
			Port port = Place(Next(p).ports.Pop(), "Lancaster", 1);

			Assert.False(new SellCottonAction(p.hand[0], p, mill, port, false).IsLegal());
			Assert.Equal(new[] { SellCottonNotPossibleReasons.NO_ROUTE_TO_PORT }, GetSellCottonDestinationNotPossibleReasons(mill, port, false));
		}

		#endregion

		#region Loan, pass, bankruptcy

		[Fact]
		public void LoanStepsIncomeDownByLevelsAndPaysTheAmount()
		{
			Player p = NewGame();
			p.IncomeTrackPosition = 15; // the lower space of income 3
			// A loan of 20 steps income down two levels: position 15 (income 3) becomes 12 (income
			// 1), and cash becomes 30 + 20 = 50.
			Assert.Equal(12, GetIncomeTrackPositionForLoanAmount(20)); // the top space of income 1

			new TakeLoanAction(p.hand[0], p, 20).Execute();

			Assert.Equal(12, p.IncomeTrackPosition);
			Assert.Equal(1, p.Income);
			Assert.Equal(50, p.Cash);
			Assert.Same(Next(p), CurrentPlayer());
		}

		[Fact]
		public void LoanIsRefusedAtTheBottomOfTheTrackOrForAnOddAmount()
		{
			Player p = NewGame();
			// 15 is refused while income is still high enough, so the amount alone decides it.
			Assert.False(new TakeLoanAction(p.hand[0], p, 15).IsLegal());

			p.IncomeTrackPosition = 0;
			// At position 0 even 10 is refused, and the only reason is that income is too low.
			Assert.False(new TakeLoanAction(p.hand[0], p, 10).IsLegal());
			Assert.Equal(new[] { LoanNotPossibleReasons.INCOME_TOO_LOW }, GetLoanNotPossibleReasons());
		}

		[Fact]
		public void PassDiscardsTheCardAndEndsTheTurn()
		{
			Player p = NewGame();
			Card card = p.hand[0];

			new PassAction(card, p).Execute();

			Assert.DoesNotContain(card, p.hand);
			Assert.Equal(8, p.hand.Count); // one card dealt after turn 0
			Assert.Same(card, S.DiscardedCards.Peek());
			Assert.Same(Next(p), CurrentPlayer());
			// The next player in turn 0 also has one action.
			Assert.Equal(1, S.Actions);
		}

		[Fact]
		public void PassWithAnotherPlayersCardIsRefused()
		{
			Player p = NewGame();
			Assert.False(new PassAction(Next(p).hand[0], p).IsLegal());
		}

		[Fact]
		public void BankruptPlayerMustSellABuildingAtTurnStart()
		{
			NewGame();
			// The second seat with income -7 loses 7 a round: 30 - 5 x 7 = -5 once five rounds
			// have paid out.
			Player p = S.Players[1];
			p.IncomeTrackPosition = 3; // income -7: 30 in cash, -5 after five rounds
			CottonMill mill = Place(p.cottonMills.Pop(), "Bolton", 0);
			Port port = Place(p.ports.Pop(), "Fleetwood", 0);
			// Every player passes in turn until p starts a turn in debt. The cap of 100 ends the
			// loop if that never happens, and the -5 assertion then fails.
			for (int n = 0; n < 100 && !(CurrentPlayer() == p && p.Cash < 0); n++)
			{
				Player current = CurrentPlayer();
				Assert.True(new PassAction(current.hand[0], current).Execute());
			}
			Assert.Equal(-5, p.Cash);
			Assert.Equal(typeof(BankrupcySellBuildingAction), S.ComplexActionInProgress);
			// In debt at turn start, p's turn opens with a forced sale, so a plain pass is
			// refused.
			Assert.False(new PassAction(p.hand[0], p).IsLegal());

			// Selling the mill returns half its cost of 12: -5 + 6 = 1. The port stays, p keeps
			// the turn and then has the round's two actions.
			new BankrupcySellBuildingAction(p, mill).Execute();

			Assert.Equal(1, p.Cash); // half the mill's 12
			Assert.Null(Slot("Bolton", 0).Building);
			Assert.Same(port, Slot("Fleetwood", 0).Building);
			Assert.Null(S.ComplexActionInProgress);
			Assert.Same(p, CurrentPlayer());
			Assert.Equal(2, S.Actions);
		}

		[Fact]
		public void BankruptcySaleWithoutDebtIsRefused()
		{
			Player p = NewGame();
			CottonMill mill = Place(p.cottonMills.Pop(), "Bolton", 0);
			// p has 30 cash and no debt, so a forced sale is not legal.
			Assert.False(new BankrupcySellBuildingAction(p, mill).IsLegal());
		}

		#endregion
	}
}

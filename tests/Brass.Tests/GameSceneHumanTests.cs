/*
 * Plays human turns in the loaded game scene by tapping and messaging the scene's objects, then
 * checks the game state and the last executed action. StartTurn loads a three-human game, lets a
 * test change GameState before the first turn opens, and redraws the industry slots so the scene
 * matches. Each step runs engine time afterwards, so an action's popups and checklist exist before
 * the next tap. Each test must follow the order its action's screens ask for, ending with the
 * checklist's Confirm.
 */
using System.Linq;
using BrassInternals;
using BrassUnity;
using UnityEngine;
using Xunit;
using static Brass.Tests.Board;

namespace Brass.Tests
{
	/// <summary>
	/// Human turns taken in the game scene through the scene paths the Host's input uses: an action button, the board's
	/// slots, the cards in hand, the selection popup's items, the checklist's Confirm.
	/// </summary>
	public class GameSceneHumanTests : System.IDisposable
	{
		public void Dispose()
		{
			// xUnit disposes of each test's instance after the test runs, so the loaded scene is
			// cleared between tests.
			GameSceneTests.ClearScene();
		}

		// A new game of three humans; setUp changes the real GameState before the first player's newspaper is closed.
		private static Player StartTurn(System.Action<Player> setUp = null)
		{
			GameSceneTests.LoadGameScene(TestGame.Players(3));
			Player player = GameLogic.CurrentPlayer();
			if (setUp != null) setUp(player);
			// Called after setUp so the board's slots reflect tiles it placed.
			GameObject.Find("IndustrySlots").GetComponent<IndustrySlotsController>().UpdateIndustries();
			GameSceneTests.RunAndReadNewspapers(5f);
			return player;
		}

		private static void Tap(string path)
		{
			// SimulateClick returns false when the object is inactive or its collider is disabled.
			// The path is passed to the assertion so a failure names the button.
			Assert.True(GameObject.Find(path).GetComponent<tk2dUIItem>().SimulateClick(), path);
			Engine.RunFor(3f);
		}

		private static void Send(string path, string method)
		{
			// For objects whose handler is reached by a message rather than through a tk2dUIItem.
			GameObject.Find(path).SendMessage(method, null, SendMessageOptions.RequireReceiver);
			Engine.RunFor(3f);
		}

		private static void TapCard(Card card) { Send("Cards/CardsContainer/" + card.UnityID, "OnCardClicked"); }

		/// <summary>
		/// The slot's object is found under IndustrySlots by the path UIHelper builds for it.
		/// </summary>
		private static void TapSlot(BuildingSlot slot) { Send("IndustrySlots/" + UIHelper.GetGameObjectSearchPathForBuildingSlot(slot), "OnIndustrySlotClicked"); }

		// The selection popup's only (or first) item.
		private static void TapSelection() { Tap("SelectionPopup/Popup/ItemList/" + GameObject.Find("SelectionPopup/Popup/ItemList").transform.GetChild(0).name); }

		private static void Confirm()
		{
			Tap("Checklist/ConfirmButton");
			// Five more seconds on top of the tap's three let the executed action's results play
			// out.
			Engine.RunFor(5f);
		}

		/// <summary>
		/// Changes a player's cash by reflection, with no action taken.
		/// </summary>
		private static void SetCash(Player player, int cash) { typeof(Player).GetProperty("Cash").SetValue(player, cash); }

		private static T Last<T>() where T : Action
		{
			// Fails unless the last executed action has type T, and returns it for further checks.
			return Assert.IsType<T>(GameState.Instance.ActionsExecuted.Last());
		}

		[Fact]
		public void BuildACottonMillOnTheBoardWithATownCard()
		{
			BuildingSlot slot = null;
			Card card = null;
			Player player = StartTurn(p =>
			{
				// This Stockport slot takes only a cotton mill.
				slot = R("Stockport").Slots.First(s => s.ValidBuildings.Length == 1 && s.ValidBuildings[0] == typeof(CottonMill));
				card = Give(p, "Stockport");
			});

			// A human build runs in this order: the action button, the slot, the building in the
			// popup, the town's card, then Confirm.
			Tap("Actions/01. ActionBuildIndustry");
			TapSlot(slot);
			TapSelection();
			TapCard(card);
			Confirm();

			Assert.IsType<CottonMill>(slot.Building);
			Assert.Same(player, slot.Building.owner);
			// A cotton mill costs 12.
			Assert.Equal(30 - 12, player.Cash);
			Assert.DoesNotContain(card, player.hand);
			Last<BuildAction>();
			// The game log's row of the turn tells of the build.
			Send("02_UI", "GameLogClickHandler");
			// Row 0 of turn 0 in the log shows the industry and tech level by their text keys.
			Assert.Equal("Action: Built INDUSTRY_COTTONMILL TECH_LEVEL 1 in Stockport (level 1)", GameObject.Find("GameLogPopup/Popup/ActionListPlaceholder/ActionList/GameList/List/ActionListItem_0_0/ActionText01").GetComponent<tk2dTextMesh>().text);
		}

		[Fact]
		public void PassDiscardingACard()
		{
			Player player = StartTurn();
			Card card = player.hand[0];

			Tap("Actions/06. ActionPass");
			TapCard(card);
			Confirm();

			Assert.DoesNotContain(card, player.hand);
			Last<PassAction>();
			Assert.NotSame(player, GameLogic.CurrentPlayer());
		}

		[Fact]
		public void BuildWithNoMoneyShowsTheReason()
		{
			Player player = StartTurn(p => SetCash(p, 0));

			Tap("Actions/01. ActionBuildIndustry");

			Assert.True(GameObject.Find("InfoPopup").GetComponent<InfoPopupController>().IsPopupVisible);
			Assert.Equal("BUILD_ACTION_NOT_POSSIBLE_TITLE", GameObject.Find("InfoPopup/Popup/Title").GetComponent<tk2dTextMesh>().text);
			Assert.Contains(GameObject.Find("InfoPopup/Popup/ItemList").GetComponentsInChildren<tk2dTextMesh>(), t => t.text == "BUILD_NOT_POSSIBLE_REASON_NO_MONEY");
			// The refusal stops the action before its checklist opens.
			Assert.False(GameObject.Find("Checklist").activeSelf);
		}

		[Fact]
		public void BankruptPlayerSellsABuildingAtTurnStart()
		{
			CottonMill mill = null;
			Player bankrupt = null;
			Player player = StartTurn(p =>
			{
				// The bankrupt is the player after the first one. Once the first player passes,
				// the bankrupt's turn opens at -5, which forces the sale.
				bankrupt = Next(p);
				SetCash(bankrupt, -5);
				mill = Place(bankrupt.cottonMills.Pop(), "Bolton", 0);
			});
			Tap("Actions/06. ActionPass");
			TapCard(player.hand[0]);
			Confirm();
			GameSceneTests.RunAndReadNewspapers(3f);
			Assert.Same(bankrupt, GameLogic.CurrentPlayer());
			Assert.Equal(typeof(BankrupcySellBuildingAction), GameState.Instance.ComplexActionInProgress);

			TapSlot(mill.GetBuildingSlot());
			TapSelection();
			// The mill sells for half of 12: -5 + 6 = 1.
			Engine.RunFor(5f);

			Assert.Null(mill.GetBuildingSlot().Building);
			Assert.Equal(1, bankrupt.Cash);
			Last<BankrupcySellBuildingAction>();
		}

		[Fact]
		public void DevelopACottonMillWithIronFromTheMarket()
		{
			Player player = StartTurn();
			Card card = player.hand[0];
			int mills = player.cottonMills.Count;

			// Develop runs in this order: the button, a card, the mill's top tile in the summary,
			// Develop in its details, the market's iron price, then Confirm. The iron costs 1 (30
			// to 29).
			Tap("Actions/04. ActionDevelop");
			TapCard(card);
			// The industries summary shows the top tile of each kind under its UnityID.
			Tap("IndustriesSummary/" + player.GetTopBuilding(typeof(CottonMill)).UnityID);
			Send("IndustriesDetails", "OnDevelopClicked");
			Send("Markets", "OnIronPrice01");
			Confirm();
			// Develop is a complex action: decline a second development.
			Send("QuestionPopup", "OnCancelClicked");

			Assert.Equal(mills - 1, player.cottonMills.Count);
			Assert.Equal(30 - 1, player.Cash);
			Assert.DoesNotContain(card, player.hand);
			Assert.Contains(GameState.Instance.ActionsExecuted, a => a is DevelopAction);
			Assert.NotSame(player, GameLogic.CurrentPlayer());
		}

		[Fact]
		public void DoubleBuildWithTwoCardsThatDoNotMatch()
		{
			BuildingSlot slot = null;
			Player player = StartTurn(p =>
			{
				// Two actions allow a double build. Every card whose UnityID mentions Stockport or
				// CottonMill is removed, so no single card in hand fits this build.
				GameState.Instance.Actions = 2;
				slot = R("Stockport").Slots.First(s => s.ValidBuildings.Length == 1 && s.ValidBuildings[0] == typeof(CottonMill));
				p.hand.RemoveAll(c => c.UnityID.Contains("Stockport") || c.UnityID.Contains("CottonMill"));
			});
			Card card1 = player.hand[0], card2 = player.hand[1];

			Tap("Actions/01. ActionBuildIndustry");
			TapSlot(slot);
			TapSelection();
			// Accepts the question the popup asks before two cards are chosen.
			Send("QuestionPopup", "OnOkClicked");
			TapCard(card1);
			TapCard(card2);
			Confirm();

			Assert.IsType<CottonMill>(slot.Building);
			Assert.Equal(30 - 12, player.Cash);
			Assert.DoesNotContain(card1, player.hand);
			Assert.DoesNotContain(card2, player.hand);
			Last<DoubleActionBuildAction>();
			Assert.NotSame(player, GameLogic.CurrentPlayer());
		}

		[Fact]
		public void LinkLancasterToPrestonByCanal()
		{
			Player player = StartTurn(p => Place(p.cottonMills.Pop(), "Lancaster", 0));
			Card card = player.hand[0];

			Tap("Actions/02. ActionBuildConnection");
			TapCard(card);
			// The Lancaster_Preston connection is tapped by its object name. TapSelection takes
			// the first item of the popup that follows.
			Send("Board/Connections/Lancaster_Preston", "OnConnectionClicked");
			TapSelection();
			Confirm();

			Assert.Same(player, GameLogic.GetConnection("Lancaster_Preston").Owner);
			// A canal link costs 3.
			Assert.Equal(30 - 3, player.Cash);
			Assert.DoesNotContain(card, player.hand);
			Last<BuildLinkAction>();
		}

		[Fact]
		public void SellCottonToAnotherPlayersPort()
		{
			CottonMill mill = null;
			Port port = null;
			Player player = StartTurn(p =>
			{
				mill = Place(p.cottonMills.Pop(), "Lancaster", 0);
				port = Place(Next(p).ports.Pop(), "Lancaster", 1);
			});
			int income = player.IncomeTrackPosition, portIncome = port.owner.IncomeTrackPosition;

			// Ship runs in this order: the card, the mill's slot and its popup item, the port's
			// slot, then the port's item.
			Tap("Actions/03. ActionShip");
			TapCard(player.hand[0]);
			TapSlot(mill.GetBuildingSlot());
			TapSelection();
			TapSlot(port.GetBuildingSlot());
			// The port's item (the other one ships to the distant market).
			Tap("SelectionPopup/Popup/ItemList/" + port.UnityID);
			Confirm();

			Assert.True(mill.Flipped);
			Assert.True(port.Flipped);
			Assert.Equal(income + mill.income, player.IncomeTrackPosition);
			Assert.Equal(portIncome + port.income, port.owner.IncomeTrackPosition);
			// The cotton went to the port, not to the distant market.
			Assert.False(Last<SellCottonAction>().WasCottonShippedToDistantMarket());
		}

		[Fact]
		public void BuildIronWorksBurningCoalFromAnotherPlayersMine()
		{
			CoalMine mine = null;
			BuildingSlot slot = null;
			Card card = null;
			Player player = StartTurn(p =>
			{
				// The first Manchester slot that takes a coal mine. Its 2 cubes leave 1 after the
				// build burns one.
				mine = Place(Next(p).coalMines.Pop(), "Manchester", R("Manchester").Slots.ToList().FindIndex(s => s.ValidBuildings.Contains(typeof(CoalMine))));
				mine.AvailableCoal = 2;
				slot = R("Manchester").Slots.First(s => s.ValidBuildings.Length == 1 && s.ValidBuildings[0] == typeof(IronWorks));
				card = Give(p, "Manchester");
			});
			IronWorks works = player.ironWorks.Peek();

			Tap("Actions/01. ActionBuildIndustry");
			TapSlot(slot);
			Tap("SelectionPopup/Popup/ItemList/" + works.UnityID);
			TapCard(card);
			// The coal step: the mine's slot on the board (as its popover).
			TapSlot(mine.GetBuildingSlot());
			Confirm();

			Assert.Same(works, slot.Building);
			Assert.Equal(1, mine.AvailableCoal);
			Assert.Equal(30 - 5, player.Cash);
			Assert.Same(mine, Last<BuildAction>().GetCoalSource());
		}

		[Fact]
		public void ReportLogStatisticsMarketsCardsAndIndustriesOpen()
		{
			// Each view is opened through its 02_UI handler or button and checked as visible. The
			// same handler is sent again, or the popup's close is sent, before the next view is
			// opened.
			GameplayView view = GameSceneTests.LoadGameScene(TestGame.Players(3));
			GameSceneTests.RunAndReadNewspapers(5f);

			Send("02_UI", "GameReportClickHandler");
			Assert.True(GameObject.Find("GameReportPopup").GetComponent<GameReportPopupController>().IsGameReportPopupVisible);
			Tap("GameReportPopup/Popup/StatisticsButton");
			Assert.True(GameObject.Find("StatisticsPopup").GetComponent<StatisticsPopupController>().IsVisible);
			Send("StatisticsPopup", "OnCloseClicked");
			Send("02_UI", "GameReportClickHandler");
			Send("02_UI", "GameLogClickHandler");
			Assert.True(GameObject.Find("GameLogPopup").GetComponent<GameLogPopupController>().IsPopupVisible);
			Send("GameLogPopup", "OnCloseClicked");
			Send("02_UI", "CoalClickHandler");
			Assert.True(GameObject.Find("Markets").GetComponent<MarketsController>().IsMarketsVisible);
			Send("02_UI", "CoalClickHandler");
			Send("02_UI", "CardsClickHandler");
			Assert.True(GameObject.Find("Cards").GetComponent<CardsController>().IsCardsVisible);
			Send("02_UI", "CardsClickHandler");
			Send("02_UI", "IndustriesClickHandler");
			Assert.True(GameObject.Find("IndustriesSummary").GetComponent<IndustriesSummaryController>().IsIndustriesSummaryVisible);
		}
	}
}

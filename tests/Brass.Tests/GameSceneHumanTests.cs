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
			GameSceneTests.ClearScene();
		}

		// A new game of three humans; setUp changes the real GameState before the first player's newspaper is closed.
		private static Player StartTurn(System.Action<Player> setUp = null)
		{
			GameSceneTests.LoadGameScene(TestGame.Players(3));
			Player player = GameLogic.CurrentPlayer();
			if (setUp != null) setUp(player);
			GameObject.Find("IndustrySlots").GetComponent<IndustrySlotsController>().UpdateIndustries();
			GameSceneTests.RunAndReadNewspapers(5f);
			return player;
		}

		private static void Tap(string path)
		{
			Assert.True(GameObject.Find(path).GetComponent<tk2dUIItem>().SimulateClick(), path);
			Engine.RunFor(3f);
		}

		private static void Send(string path, string method)
		{
			GameObject.Find(path).SendMessage(method, null, SendMessageOptions.RequireReceiver);
			Engine.RunFor(3f);
		}

		private static void TapCard(Card card) { Send("Cards/CardsContainer/" + card.UnityID, "OnCardClicked"); }

		private static void TapSlot(BuildingSlot slot) { Send("IndustrySlots/" + UIHelper.GetGameObjectSearchPathForBuildingSlot(slot), "OnIndustrySlotClicked"); }

		// The selection popup's only (or first) item.
		private static void TapSelection() { Tap("SelectionPopup/Popup/ItemList/" + GameObject.Find("SelectionPopup/Popup/ItemList").transform.GetChild(0).name); }

		private static void Confirm()
		{
			Tap("Checklist/ConfirmButton");
			Engine.RunFor(5f);
		}

		private static void SetCash(Player player, int cash) { typeof(Player).GetProperty("Cash").SetValue(player, cash); }

		private static T Last<T>() where T : Action
		{
			return Assert.IsType<T>(GameState.Instance.ActionsExecuted.Last());
		}

		[Fact]
		public void BuildACottonMillOnTheBoardWithATownCard()
		{
			BuildingSlot slot = null;
			Card card = null;
			Player player = StartTurn(p =>
			{
				slot = R("Stockport").Slots.First(s => s.ValidBuildings.Length == 1 && s.ValidBuildings[0] == typeof(CottonMill));
				card = Give(p, "Stockport");
			});

			Tap("Actions/01. ActionBuildIndustry");
			TapSlot(slot);
			TapSelection();
			TapCard(card);
			Confirm();

			Assert.IsType<CottonMill>(slot.Building);
			Assert.Same(player, slot.Building.owner);
			Assert.Equal(30 - 12, player.Cash);
			Assert.DoesNotContain(card, player.hand);
			Last<BuildAction>();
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
			Assert.False(GameObject.Find("Checklist").activeSelf);
		}

		[Fact]
		public void BankruptPlayerSellsABuildingAtTurnStart()
		{
			CottonMill mill = null;
			Player bankrupt = null;
			Player player = StartTurn(p =>
			{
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
			Engine.RunFor(5f);

			Assert.Null(mill.GetBuildingSlot().Building);
			Assert.Equal(1, bankrupt.Cash);
			Last<BankrupcySellBuildingAction>();
		}

		[Fact]
		public void ReportMarketsCardsAndIndustriesOpen()
		{
			GameplayView view = GameSceneTests.LoadGameScene(TestGame.Players(3));
			GameSceneTests.RunAndReadNewspapers(5f);

			Send("02_UI", "GameReportClickHandler");
			Assert.True(GameObject.Find("GameReportPopup").GetComponent<GameReportPopupController>().IsGameReportPopupVisible);
			Send("02_UI", "GameReportClickHandler");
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

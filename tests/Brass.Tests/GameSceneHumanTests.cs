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
				slot = GameLogic.GetValidBuildingSlotsForBuildAction().First(s => s.ValidBuildings.Length == 1 && s.ValidBuildings[0] == typeof(CottonMill));
				card = Give(p, slot.GetRegion().Name);
			});

			Tap("Actions/Build");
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
	}
}

/*
 * Fills a popup with a localized title and a vertical stack of text items, then calls ShowPopup.
 * Each public Setup method either picks message keys from the reason list it is given or uses
 * fixed keys, then calls SetTitle, SetItems and ShowPopup in that order. Several also attach a
 * one-shot handler to CloseClicked that runs the caller's callback and then unsubscribes itself.
 * SetItems creates one prefab instance per string under ItemList and stacks them from the top
 * down. HidePopupComplete destroys those instances, so the next setup starts with an empty list.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using BrassInternals;
using static BrassInternals.GameLogic;
using UnityEngine;
using Action = System.Action;

namespace BrassUnity
{
	public class InfoPopupController : GenericPopupController
	{
		#region object references

		/// <summary>
		/// Parent of the per-item instances created by SetItems. Its children are destroyed only in
		/// DestroyItemList, and its local position is reset on every SetItems call to centre the
		/// stack.
		/// </summary>
		GameObject ItemList;
		/// <summary>
		/// Text mesh found by path under the close button graphic during PrepareReferences.
		/// </summary>
		tk2dTextMesh CloseButton;

		/// <summary>
		/// Must have a tk2dTextMesh somewhere in its children, because SetItems reads one both to
		/// measure the string and to display it.
		/// </summary>
		public GameObject GenericPopupItemPrefab;

		#endregion

		#region Unity lifecycle

		/// <summary>
		/// References are resolved here so that ItemList is set before any Setup method runs
		/// SetItems.
		/// </summary>
		void Awake()
		{
			PrepareReferences();
		}

		#endregion

		#region public API

		/// <summary>
		/// Only the first matching reason in this else-if chain is shown, so the order of checks
		/// sets the priority. For example, a list holding both NO_MONEY and NO_COAL shows only the
		/// two coal messages. If no listed reason matches, the items array is empty and the popup
		/// shows just its title.
		/// </summary>
		public void SetupForYouCannotBuildHerePopup(string industrySlotUnityID, List<BuildNotPossibleReasons> buildNotPossibleReasons)
		{
			// The region is looked up before the reason chain, even when NO_COAL is absent. The
			// slot ID must therefore resolve to a slot with a region in every case.
			string regionName = GameLogic.GetBuildingSlot(industrySlotUnityID).GetRegion().Name;

			var items = new List<string>();
			if (buildNotPossibleReasons.Contains(BuildNotPossibleReasons.WRONG_TECH_LEVEL))
			{
				items.Add(Language.Get("BUILD_NOT_POSSIBLE_REASON_WRONG_TECH_LEVEL", "Game"));
			}
			else if (buildNotPossibleReasons.Contains(BuildNotPossibleReasons.WRONG_TECH_LEVEL__LEVEL_0))
			{
				items.Add(Language.Get("BUILD_NOT_POSSIBLE_REASON_WRONG_TECH_LEVEL__LEVEL_0", "Game"));
			}
			else if (buildNotPossibleReasons.Contains(BuildNotPossibleReasons.WRONG_TECH_LEVEL__LEVEL_1))
			{
				items.Add(Language.Get("BUILD_NOT_POSSIBLE_REASON_WRONG_TECH_LEVEL__LEVEL_1", "Game"));
			}
			else if (buildNotPossibleReasons.Contains(BuildNotPossibleReasons.WRONG_TECH_LEVEL__LEVEL_2))
			{
				items.Add(Language.Get("BUILD_NOT_POSSIBLE_REASON_WRONG_TECH_LEVEL__LEVEL_2", "Game"));
			}
			else if (buildNotPossibleReasons.Contains(BuildNotPossibleReasons.MUST_USE_ANOTHER_SLOT))
			{
				items.Add(Language.Get("BUILD_NOT_POSSIBLE_REASON_MUST_USE_ANOTHER_SLOT", "Game"));
			}
			else if (buildNotPossibleReasons.Contains(BuildNotPossibleReasons.NO_PLACE_TO_BUILD_INDUSTRY_IN_THE_SLOT))
			{
				items.Add(Language.Get("BUILD_NOT_POSSIBLE_REASON_NO_PLACE_TO_BUILD_INDUSTRY_IN_THE_SLOT", "Game"));
			}
			else if (buildNotPossibleReasons.Contains(BuildNotPossibleReasons.NO_COAL))
			{
				// The region name is the single format argument. Invariant culture keeps
				// formatting independent of the device locale.
				items.Add(string.Format(CultureInfo.InvariantCulture, Language.Get("BUILD_NOT_POSSIBLE_REASON_NO_COAL", "Game"), regionName));
				items.Add(Language.Get("BUILD_NOT_POSSIBLE_REASON_NO_COAL_EXPLANATION", "Game"));
			}
			else if (buildNotPossibleReasons.Contains(BuildNotPossibleReasons.NO_MONEY))
			{
				items.Add(Language.Get("BUILD_NOT_POSSIBLE_REASON_NO_MONEY", "Game"));
			}
			else if (buildNotPossibleReasons.Contains(BuildNotPossibleReasons.HAS_BUILDING_CARD_BUT_NOT_IN_PERSONAL_NETWORK))
			{
				items.Add(Language.Get("BUILD_NOT_POSSIBLE_REASON_HAS_BUILDING_CARD_BUT_NOT_IN_PERSONAL_NETWORK", "Game"));
			}
			else if (buildNotPossibleReasons.Contains(BuildNotPossibleReasons.NO_CARD_AND_CANT_BUILD_WITH_TWO_ACTIONS))
			{
				items.Add(Language.Get("BUILD_NOT_POSSIBLE_REASON_NO_CARD_AND_CANT_BUILD_WITH_TWO_ACTIONS", "Game"));
			}
			else if (buildNotPossibleReasons.Contains(BuildNotPossibleReasons.NO_MORE_INDUSTRIES_TO_BUILD))
			{
				items.Add(Language.Get("BUILD_NOT_POSSIBLE_REASON_NO_MORE_INDUSTRIES_TO_BUILD", "Game"));
			}

			SetTitle(Language.Get("BUILD_HERE_NOT_POSSIBLE_TITLE", "Game"));
			SetItems(items.ToArray());
			ShowPopup();
		}

		/// <summary>
		/// Here NO_MONEY takes priority over the tech level, unlike the slot-specific popup above
		/// where tech level is checked first.
		/// </summary>
		public void SetupForYouCannotUseBuildActionPopup(List<BuildNotPossibleReasons> buildNotPossibleReasons)
		{
			var items = new List<string>();
			if (buildNotPossibleReasons.Contains(BuildNotPossibleReasons.NO_MONEY))
			{
				items.Add(Language.Get("BUILD_NOT_POSSIBLE_REASON_NO_MONEY", "Game"));
			}
			else if (buildNotPossibleReasons.Contains(BuildNotPossibleReasons.WRONG_TECH_LEVEL))
			{
				items.Add(Language.Get("BUILD_NOT_POSSIBLE_REASON_WRONG_TECH_LEVEL", "Game"));
			}
			else if (buildNotPossibleReasons.Contains(BuildNotPossibleReasons.NO_MORE_INDUSTRIES_TO_BUILD))
			{
				items.Add(Language.Get("BUILD_NOT_POSSIBLE_REASON_NO_MORE_INDUSTRIES_TO_BUILD", "Game"));
			}
			else if (buildNotPossibleReasons.Contains(BuildNotPossibleReasons.NO_PLACE_TO_BUILD_INDUSTRY_ON_BOARD))
			{
				items.Add(Language.Get("BUILD_NOT_POSSIBLE_REASON_NO_PLACE_TO_BUILD_INDUSTRY_ON_BOARD", "Game"));
			}

			SetTitle(Language.Get("BUILD_ACTION_NOT_POSSIBLE_TITLE", "Game"));
			SetItems(items.ToArray());
			ShowPopup();
		}

		/// <summary>
		/// Uses the same reason chain as SetupForYouCannotConnectAgainPopup; the two differ only in
		/// the title key.
		/// </summary>
		public void SetupForYouCannotUseLinkActionPopup(List<BuildNotPossibleReasons> buildNotPossibleReasons)
		{
			var items = new List<string>();
			if (buildNotPossibleReasons.Contains(BuildNotPossibleReasons.NO_MONEY))
			{
				items.Add(Language.Get("BUILD_NOT_POSSIBLE_REASON_NO_MONEY", "Game"));
			}
			else if (buildNotPossibleReasons.Contains(BuildNotPossibleReasons.NO_MORE_CONNECTIONS_TO_BUILD))
			{
				items.Add(Language.Get("BUILD_NOT_POSSIBLE_REASON_NO_MORE_CONNECTIONS_TO_BUILD", "Game"));
			}
			else if (buildNotPossibleReasons.Contains(BuildNotPossibleReasons.NO_PLACE_TO_BUILD_CONNECTION))
			{
				items.Add(Language.Get("BUILD_NOT_POSSIBLE_REASON_NO_PLACE_TO_BUILD_CONNECTION", "Game"));
			}

			SetTitle(Language.Get("CONNECT_ACTION_NOT_POSSIBLE_TITLE", "Game"));
			SetItems(items.ToArray());
			ShowPopup();
		}

		public void SetupForYouCannotConnectAgainPopup(List<BuildNotPossibleReasons> buildNotPossibleReasons)
		{
			var items = new List<string>();
			if (buildNotPossibleReasons.Contains(BuildNotPossibleReasons.NO_MONEY))
			{
				items.Add(Language.Get("BUILD_NOT_POSSIBLE_REASON_NO_MONEY", "Game"));
			}
			else if (buildNotPossibleReasons.Contains(BuildNotPossibleReasons.NO_MORE_CONNECTIONS_TO_BUILD))
			{
				items.Add(Language.Get("BUILD_NOT_POSSIBLE_REASON_NO_MORE_CONNECTIONS_TO_BUILD", "Game"));
			}
			else if (buildNotPossibleReasons.Contains(BuildNotPossibleReasons.NO_PLACE_TO_BUILD_CONNECTION))
			{
				items.Add(Language.Get("BUILD_NOT_POSSIBLE_REASON_NO_PLACE_TO_BUILD_CONNECTION", "Game"));
			}

			SetTitle(Language.Get("CONNECT_ACTION_NOT_POSSIBLE_2ND_TIME_TITLE", "Game"));
			SetItems(items.ToArray());
			ShowPopup();
		}

		/// <summary>
		/// Money for iron is checked before "nothing more to develop", so only the money message
		/// appears when both reasons are present.
		/// </summary>
		public void SetupForYouCannotUseDevelopActionPopup(List<DevelopNotPossibleReasons> developNotPossibleReasons)
		{
			var items = new List<string>();
			if (developNotPossibleReasons.Contains(DevelopNotPossibleReasons.NO_MONEY_TO_PUCHASE_IRON))
			{
				items.Add(Language.Get("DEVELOP_NOT_POSSIBLE_REASON_NO_MONEY_TO_PUCHASE_IRON", "Game"));
			}
			else if (developNotPossibleReasons.Contains(DevelopNotPossibleReasons.NOTHING_MORE_TO_DEVELOP))
			{
				items.Add(Language.Get("DEVELOP_NOT_POSSIBLE_REASON_NOTHING_MORE_TO_DEVELOP", "Game"));
			}

			SetTitle(Language.Get("DEVELOP_ACTION_NOT_POSSIBLE_TITLE", "Game"));
			SetItems(items.ToArray());
			ShowPopup();
		}

		/// <summary>
		/// Same chain as the first develop popup; only the title key differs.
		/// </summary>
		public void SetupForYouCannotDevelopAgainPopup(List<DevelopNotPossibleReasons> developNotPossibleReasons)
		{
			var items = new List<string>();
			if (developNotPossibleReasons.Contains(DevelopNotPossibleReasons.NO_MONEY_TO_PUCHASE_IRON))
			{
				items.Add(Language.Get("DEVELOP_NOT_POSSIBLE_REASON_NO_MONEY_TO_PUCHASE_IRON", "Game"));
			}
			else if (developNotPossibleReasons.Contains(DevelopNotPossibleReasons.NOTHING_MORE_TO_DEVELOP))
			{
				items.Add(Language.Get("DEVELOP_NOT_POSSIBLE_REASON_NOTHING_MORE_TO_DEVELOP", "Game"));
			}

			SetTitle(Language.Get("DEVELOP_ACTION_NOT_POSSIBLE_2ND_TIME_TITLE", "Game"));
			SetItems(items.ToArray());
			ShowPopup();
		}

		/// <summary>
		/// The combined message needs both NO_MARKET_DEMAND and NO_UNFLIPPED_PORT. A list with
		/// NO_MARKET_DEMAND alone matches nothing here and leaves the item list empty.
		/// </summary>
		public void SetupForYouCannotUseSellCottonActionPopup(List<SellCottonNotPossibleReasons> sellCottonNotPossibleReasons)
		{
			var items = new List<string>();
			if (sellCottonNotPossibleReasons.Contains(SellCottonNotPossibleReasons.NO_COTTON_MILL_ON_BOARD))
			{
				items.Add(Language.Get("SELL_COTTON_NOT_POSSIBLE_REASON_NO_COTTON_MILL_ON_BOARD", "Game"));
			}
			else if (sellCottonNotPossibleReasons.Contains(SellCottonNotPossibleReasons.NO_MARKET_DEMAND) &&
					 sellCottonNotPossibleReasons.Contains(SellCottonNotPossibleReasons.NO_UNFLIPPED_PORT))
			{
				items.Add(Language.Get("SELL_COTTON_NOT_POSSIBLE_REASON_NO_LOCAL_PORT_AND_NO_DEMAND", "Game"));
			}
			else if (sellCottonNotPossibleReasons.Contains(SellCottonNotPossibleReasons.NO_ROUTE_TO_PORT))
			{
				items.Add(Language.Get("SELL_COTTON_NOT_POSSIBLE_REASON_NO_ROUTE_TO_PORT", "Game"));
			}

			SetTitle(Language.Get("SELL_COTTON_ACTION_NOT_POSSIBLE_TITLE", "Game"));
			SetItems(items.ToArray());
			ShowPopup();
		}

		/// <summary>
		/// For a specific mill, the missing route is reported before ALREADY_SOLD, and both come
		/// before the demand and port case.
		/// </summary>
		public void SetupForYouCannotSellCottonFromHerePopup(string cottonMillUnityID, List<SellCottonNotPossibleReasons> sellCottonNotPossibleReasons)
		{
			var items = new List<string>();
			if (sellCottonNotPossibleReasons.Contains(SellCottonNotPossibleReasons.NO_ROUTE_TO_PORT))
			{
				items.Add(Language.Get("SELL_COTTON_NOT_POSSIBLE_REASON_NO_ROUTE_TO_PORT", "Game"));
			}
			else if (sellCottonNotPossibleReasons.Contains(SellCottonNotPossibleReasons.ALREADY_SOLD))
			{
				items.Add(Language.Get("SELL_COTTON_NOT_POSSIBLE_REASON_ALREADY_SOLD", "Game"));
			}
			else if (sellCottonNotPossibleReasons.Contains(SellCottonNotPossibleReasons.NO_MARKET_DEMAND) &&
					 sellCottonNotPossibleReasons.Contains(SellCottonNotPossibleReasons.NO_UNFLIPPED_PORT))
			{
				items.Add(Language.Get("SELL_COTTON_NOT_POSSIBLE_REASON_NO_LOCAL_PORT_AND_NO_DEMAND", "Game"));
			}

			SetTitle(Language.Get("SELL_COTTON_ACTION_NOT_POSSIBLE_TITLE", "Game"));
			SetItems(items.ToArray());
			ShowPopup();
		}

		public void SetupForYouCannotSellCottonToHerePopup(string portUnityID, List<SellCottonNotPossibleReasons> sellCottonNotPossibleReasons)
		{
			var items = new List<string>();
			// The combined check must come before the single NO_MARKET_DEMAND check. Otherwise a
			// list holding both reasons would always show the plain no-demand text.
			if (sellCottonNotPossibleReasons.Contains(SellCottonNotPossibleReasons.NO_MARKET_DEMAND) &&
				sellCottonNotPossibleReasons.Contains(SellCottonNotPossibleReasons.NO_UNFLIPPED_PORT))
			{
				items.Add(Language.Get("SELL_COTTON_NOT_POSSIBLE_REASON_NO_LOCAL_PORT_AND_NO_DEMAND", "Game"));
			}
			else if (sellCottonNotPossibleReasons.Contains(SellCottonNotPossibleReasons.NO_MARKET_DEMAND))
			{
				items.Add(Language.Get("SELL_COTTON_NOT_POSSIBLE_REASON_NO_DEMAND", "Game"));
			}
			else if (sellCottonNotPossibleReasons.Contains(SellCottonNotPossibleReasons.ALREADY_SHIPPED))
			{
				items.Add(Language.Get("SELL_COTTON_NOT_POSSIBLE_REASON_ALREADY_SHIPPED", "Game"));
			}

			SetTitle(Language.Get("SELL_COTTON_ACTION_NOT_POSSIBLE_TITLE", "Game"));
			SetItems(items.ToArray());
			ShowPopup();
		}

		/// <summary>
		/// Only the mill check and the combined demand and port check are offered here; other
		/// reasons produce no item.
		/// </summary>
		public void SetupForYouCannotSellCottonAgainPopup(List<SellCottonNotPossibleReasons> sellCottonNotPossibleReasons)
		{
			var items = new List<string>();
			if (sellCottonNotPossibleReasons.Contains(SellCottonNotPossibleReasons.NO_COTTON_MILL_ON_BOARD))
			{
				items.Add(Language.Get("SELL_COTTON_NOT_POSSIBLE_REASON_NO_COTTON_MILL_ON_BOARD", "Game"));
			}
			else if (sellCottonNotPossibleReasons.Contains(SellCottonNotPossibleReasons.NO_MARKET_DEMAND) &&
					 sellCottonNotPossibleReasons.Contains(SellCottonNotPossibleReasons.NO_UNFLIPPED_PORT))
			{
				items.Add(Language.Get("SELL_COTTON_NOT_POSSIBLE_REASON_NO_LOCAL_PORT_AND_NO_DEMAND", "Game"));
			}

			SetTitle(Language.Get("SELL_COTTON_ACTION_NOT_POSSIBLE_TITLE", "Game"));
			SetItems(items.ToArray());
			ShowPopup();
		}

		/// <summary>
		/// Takes no input and always shows exactly one fixed text item.
		/// </summary>
		public void SetupForUnsuccessfulShipmentToDistantMarket()
		{
			var items = new List<string>();
			items.Add(Language.Get("SELL_COTTON_TO_DISTANT_MARKET_FAILED_TEXT", "Game"));

			SetTitle(Language.Get("SSELL_COTTON_TO_DISTANT_MARKET_FAILED_TITLE", "Game"));
			SetItems(items.ToArray());
			ShowPopup();
		}

		/// <summary>
		/// An empty deck is reported in preference to low income when both reasons are present.
		/// </summary>
		public void SetupForYouCannotUseLoanActionPopup(List<LoanNotPossibleReasons> loanNotPossibleReasons)
		{
			var items = new List<string>();
			if (loanNotPossibleReasons.Contains(LoanNotPossibleReasons.CARD_DECK_IS_EMPTY))
			{
				items.Add(Language.Get("TAKE_LOAN_NOT_POSSIBLE_REASON_CARD_DECK_IS_EMPTY", "Game"));
			}
			else if (loanNotPossibleReasons.Contains(LoanNotPossibleReasons.INCOME_TOO_LOW))
			{
				items.Add(Language.Get("TAKE_LOAN_NOT_POSSIBLE_REASON_INCOME_TOO_LOW", "Game"));
			}

			SetTitle(Language.Get("TAKE_LOAN_ACTION_NOT_POSSIBLE_TITLE", "Game"));
			SetItems(items.ToArray());
			ShowPopup();
		}

		/// <summary>
		/// canRepay picks the text key, and debt is the format argument of either text. For
		/// example, with debt 12 and canRepay false, the end-game text is formatted with 12.
		/// </summary>
		public void SetupForBankruptcy(int debt, bool canRepay, Action onClose)
		{
			SetTitle(Language.Get("BANKRUPTCY_POPUP_TITLE", "Game"));

			string item = String.Empty;

			if (canRepay)
				item = String.Format(CultureInfo.InvariantCulture, Language.Get("BANKRUPTCY_POPUP_TEXT", "Game"), debt);
			else
				item = String.Format(CultureInfo.InvariantCulture, Language.Get("BANKRUPTCY_END_GAME_POPUP_TEXT", "Game"), debt);

			SetItems(new string[] { item });

			// The handler is declared as null first so that the lambda can refer to itself and
			// unsubscribe. onClose is invoked without a null check, so callers must pass a
			// delegate. Because the handler removes itself after the first close, reusing the
			// popup does not run earlier callbacks again.
			CloseClickedHandler closeAction = null;
			closeAction = () =>
			{
				onClose();
				CloseClicked -= closeAction;
			};
			CloseClicked += closeAction;

			ShowPopup();
		}

		/// <summary>
		/// Same one-shot close pattern as the bankruptcy popup, with a fixed title and a single
		/// fixed text.
		/// </summary>
		public void SetupForBorderRegion(Action onClose)
		{
			SetTitle(Language.Get("BORDER_REGION_INFO_POPUP_TITLE", "Game"));

			string item = Language.Get("BORDER_REGION_INFO_POPUP_TEXT", "Game");

			SetItems(new string[] { item });

			CloseClickedHandler closeAction = null;
			closeAction = () =>
			{
				onClose();
				CloseClicked -= closeAction;
			};
			CloseClicked += closeAction;

			ShowPopup();
		}

		/// <summary>
		/// Identical in structure to SetupForBorderRegion; only the keys differ.
		/// </summary>
		public void SetupForSmallCity(Action onClose)
		{
			SetTitle(Language.Get("SMALL_CITY_INFO_POPUP_TITLE", "Game"));

			string item = Language.Get("SMALL_CITY_INFO_POPUP_TEXT", "Game");

			SetItems(new string[] { item });

			CloseClickedHandler closeAction = null;
			closeAction = () =>
			{
				onClose();
				CloseClicked -= closeAction;
			};
			CloseClicked += closeAction;

			ShowPopup();
		}

		/// <summary>
		/// Fixed title and text under the newspaper keys, with the same self-removing close
		/// callback.
		/// </summary>
		public void SetupForLastTurnToTakeALoan(Action onClose)
		{
			SetTitle(Language.Get("NEWSPAPER_LAST_TURN_TO_TAKE_A_LOAN_TITLE", "Game"));

			string item = Language.Get("NEWSPAPER_LAST_TURN_TO_TAKE_A_LOAN_TEXT", "Game");

			SetItems(new string[] { item });

			CloseClickedHandler closeAction = null;
			closeAction = () =>
			{
				onClose();
				CloseClicked -= closeAction;
			};
			CloseClicked += closeAction;

			ShowPopup();
		}

		/// <summary>
		/// The caller supplies an already localized title and items. No close callback is attached.
		/// </summary>
		public void SetupForCustomPopup(string errorTitle, List<string> items)
		{
			SetTitle(errorTitle);
			SetItems(items.ToArray());
			ShowPopup();
		}

		/// <summary>
		/// Same as the overload above, plus a close callback that runs once and then unsubscribes
		/// itself.
		/// </summary>
		public void SetupForCustomPopup(string errorTitle, List<string> items, Action onClose)
		{
			SetTitle(errorTitle);
			SetItems(items.ToArray());

			CloseClickedHandler closeAction = null;
			closeAction = () =>
			{
				onClose();
				CloseClicked -= closeAction;
			};
			CloseClicked += closeAction;

			ShowPopup();
		}

		#endregion

		#region internal implementation

		/// <summary>
		/// Calls the base version first, then resolves the children by hierarchy path. If either
		/// path is missing, Find returns null and the .gameObject access throws, so these paths
		/// must match the prefab hierarchy.
		/// </summary>
		protected override void PrepareReferences()
		{
			base.PrepareReferences();

			ItemList = gameObject.transform.Find("Popup/ItemList").gameObject;
			CloseButton = gameObject.transform.Find("Popup/CloseButton/ButtonSmallBackgroundGraphic/Text").gameObject.GetComponent<tk2dTextMesh>();
		}

		/// <summary>
		/// Lays the items out top to bottom. nextItemTopY tracks the top edge of the next item, and
		/// each item's centre is placed half its height below that edge. Example with margin m=10
		/// and heights 20 and 40: the first centre is at -40 and the top moves to -60. The second
		/// centre is at -80 and the top moves to -110. The list is then shifted up by 55. Items are
		/// appended without clearing, so emptying relies on DestroyItemList.
		/// </summary>
		private void SetItems(string[] items)
		{
			float nextItemTopY = -30.0f;
			for (int i = 0; i < items.Length; i++)
			{
				var item = items[i];

				// Each string gets its own prefab instance, parented under ItemList.
				var itemGO = UnityEngine.Object.Instantiate(GenericPopupItemPrefab);
				itemGO.transform.parent = ItemList.transform;

				// Height is estimated from the string itself, before the text is assigned, so the
				// instance can be positioned before it shows the text.
				float itemHeight = itemGO.GetComponentInChildren<tk2dTextMesh>().GetEstimatedMeshBoundsForString(item).size.y;
				itemGO.transform.localPosition = new Vector3(0.0f, nextItemTopY - itemHeight / 2.0f, 0.0f);
				// Setting transform.parent keeps the world scale, so the local scale is reset to
				// one after parenting.
				itemGO.transform.localScale = Vector3.one;
				itemGO.GetComponentInChildren<tk2dTextMesh>().text = item;

				nextItemTopY -= itemHeight;
				// The margin is added after every item, including the last, so the total extent
				// ends one margin below the final item.
				nextItemTopY -= GameUIProperties.GenericPopupItemListMargin;
			}

			// Moves the list up by half of the consumed height, including the initial 30 offset
			// and the trailing margin, so the stack sits roughly centred on the parent.
			ItemList.transform.localPosition = new Vector3(0.0f, -nextItemTopY / 2.0f, 0.0f);
		}

		/// <summary>
		/// Object.Destroy takes effect at the end of the frame, so iterating the child transforms
		/// while destroying them is safe. The children stay visible until the frame ends.
		/// </summary>
		private void DestroyItemList()
		{
			foreach (Transform child in ItemList.transform)
			{
				UnityEngine.Object.Destroy(child.gameObject);
			}
		}

		/// <summary>
		/// The base hide-completion logic runs first; only then are the item instances removed,
		/// ready for the next Setup call.
		/// </summary>
		protected override void HidePopupComplete()
		{
			base.HidePopupComplete();

			DestroyItemList();
		}

		#endregion
	}
}

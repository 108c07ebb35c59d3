/*
 * Turns game Action objects into localized sentences for two views: a one-line checklist entry per
 * action, and newspaper items built from up to two groups of a previous player's actions, along
 * with the names of the cards played for those groups. Each text picks a format string by key from
 * the "Game" language table and fills it with translated colours, building names, region names and
 * numbers, using the invariant culture. The action type is found with a chain of is checks, so the
 * first matching type decides the text. Unknown types give an empty string in the checklist and
 * null in the newspaper, and null newspaper or card texts are dropped from the result arrays.
 */
using System.Collections.Generic;
using System.Linq;
using System.Globalization;

using UnityEngine;

namespace BrassUnity
{
	/// <summary>
	/// This converter class is to convert actions to readable text, to be
	/// used in the replay checklist and in the newspaper.
	/// </summary>
	public class ActionToTextConverter
	{
		public ActionToTextConverter()
		{
		}

		/// <summary>
		/// Returns string.Empty when the action matches none of the listed types, so the caller
		/// gets a blank line rather than null.
		/// </summary>
		public static string GetActionTextForChecklist(BrassInternals.Action action)
		{
			string actionText = string.Empty;

			if (action is BrassInternals.BuildAction)
			{
				// Arguments reach the format as {0} colour, {1} building, {2} tech level and {3}
				// region, so the translated REPLAY_BUILD_CHECKLIST_TEXT must use those positions.
				string buildingTypeText = UIHelper.GetTranslatedBuildingText(((BrassInternals.BuildAction) action).GetBuilding());
				string playerColorText = UIHelper.GetTranslatedPlayerColorText(((BrassInternals.BuildAction) action).GetPlayer().Color);
				string regionNameText = ((BrassInternals.BuildAction) action).GetBuilding().GetRegion().Name;
				// Concatenating with string.Empty turns the numeric tech level into text before it
				// is passed to the format call.
				string techLvlText = string.Empty + ((BrassInternals.BuildAction) action).GetBuilding().techLvl;

				// E.g.: "Red built a + 2 brewery in Preston"
				actionText = string.Format(CultureInfo.InvariantCulture, Language.Get("REPLAY_BUILD_CHECKLIST_TEXT", "Game"), playerColorText, buildingTypeText, techLvlText, regionNameText);
			}
			else if (action is BrassInternals.DoubleActionBuildAction)
			{
				// The double build case uses its own format key but the same argument order as a
				// plain build.
				string buildingTypeText = UIHelper.GetTranslatedBuildingText(((BrassInternals.DoubleActionBuildAction) action).GetBuilding());
				string playerColorText = UIHelper.GetTranslatedPlayerColorText(((BrassInternals.DoubleActionBuildAction) action).GetPlayer().Color);
				string regionNameText = ((BrassInternals.DoubleActionBuildAction) action).GetBuilding().GetRegion().Name;
				string techLvlText = string.Empty + ((BrassInternals.DoubleActionBuildAction) action).GetBuilding().techLvl;

				// E.g.: "Red built a + 2 brewery in Preston"
				actionText = string.Format(CultureInfo.InvariantCulture, Language.Get("REPLAY_DOUBLE_BUILD_CHECKLIST_TEXT", "Game"), playerColorText, buildingTypeText, techLvlText, regionNameText);
			}
			else if (action is BrassInternals.BuildLinkAction)
			{
				// GetRegion1 supplies the start and GetRegion2 the end of the connection in the
				// sentence.
				string startRegionNameText = ((BrassInternals.BuildLinkAction) action).GetRegion1().Name;
				string endRegionNameText = ((BrassInternals.BuildLinkAction) action).GetRegion2().Name;
				string playerColorText = UIHelper.GetTranslatedPlayerColorText(((BrassInternals.BuildLinkAction) action).GetPlayer().Color);

				// E.g.: "Red built a rail connection from Manchester to Preston"
				actionText = string.Format(CultureInfo.InvariantCulture, Language.Get("REPLAY_CONNECT_CHECKLIST_TEXT", "Game"), playerColorText, startRegionNameText, endRegionNameText);
			}
			else if (action is BrassInternals.TakeLoanAction)
			{
				string playerColorText = UIHelper.GetTranslatedPlayerColorText(((BrassInternals.TakeLoanAction) action).GetPlayer().Color);
				string loanAmountText = string.Empty + ((BrassInternals.TakeLoanAction) action).GetLoanAmount();

				// E.g.: "Red took a loan of 15 coins"
				actionText = string.Format(CultureInfo.InvariantCulture, Language.Get("REPLAY_LOAN_CHECKLIST_TEXT", "Game"), playerColorText, loanAmountText);
			}
			else if (action is BrassInternals.DevelopAction)
			{
				string playerColorText = UIHelper.GetTranslatedPlayerColorText(((BrassInternals.DevelopAction) action).GetPlayer().Color);
				string developedTypeText = UIHelper.GetTranslatedBuildingTypeText(((BrassInternals.DevelopAction) action).GetDevelopedBuildingType());

				// E.g.: "Red developed a cotton mill"
				actionText = string.Format(CultureInfo.InvariantCulture, Language.Get("REPLAY_DEVELOP_CHECKLIST_TEXT", "Game"), playerColorText, developedTypeText);
			}
			else if (action is BrassInternals.SellCottonAction)
			{
				string playerColorText = UIHelper.GetTranslatedPlayerColorText(((BrassInternals.SellCottonAction) action).GetPlayer().Color);
				// Both region names are read up front, although the target port name is used only
				// when the cotton did not go to the distant market.
				string regionNameText = ((BrassInternals.SellCottonAction) action).GetSourceCottonMill().GetRegion().Name;
				string targetPortText = ((BrassInternals.SellCottonAction) action).GetTargetPort().GetRegion().Name;

				// Three outcomes are possible: a distant-market sale that succeeded, one that
				// failed, or cotton sent to a port; only the port case names a second region.
				if (((BrassInternals.SellCottonAction) action).WasCottonShippedToDistantMarket())
				{
					if (((BrassInternals.SellCottonAction) action).WasSaleSuccessful())
					{
						// E.g.: "Red sold cotton in Preston to the export market successfully"
						actionText = string.Format(CultureInfo.InvariantCulture, Language.Get("REPLAY_SELL_COTTON_TO_EXPORT_SUCCESS_CHECKLIST_TEXT", "Game"), playerColorText, regionNameText);
					}
					else
					{
						// E.g.: "Red failed to sell cotton in Preston to the export market"
						actionText = string.Format(CultureInfo.InvariantCulture, Language.Get("REPLAY_SELL_COTTON_TO_EXPORT_FAILED_CHECKLIST_TEXT", "Game"), playerColorText, regionNameText);
					}
				}
				else
				{
					// E.g.: "Red sold cotton in Preston to Liverpool"
					actionText = string.Format(CultureInfo.InvariantCulture, Language.Get("REPLAY_SELL_COTTON_TO_PORT_CHECKLIST_TEXT", "Game"), playerColorText, regionNameText, targetPortText);
				}
			}
			else if (action is BrassInternals.PassAction)
			{
				string playerColorText = UIHelper.GetTranslatedPlayerColorText(((BrassInternals.PassAction) action).GetPlayer().Color);

				// E.g.: "Red passes and chooses a new turn order"
				actionText = string.Format(CultureInfo.InvariantCulture, Language.Get("REPLAY_PASS_CHECKLIST_TEXT", "Game"), playerColorText);
			}
			else if (action is BrassInternals.BankrupcySellBuildingAction)
			{
				// A bankruptcy sale is described by colour and building only, with no region or
				// tech level.
				string playerColorText = UIHelper.GetTranslatedPlayerColorText(((BrassInternals.BankrupcySellBuildingAction) action).GetPlayer().Color);
				string buildingTypeText = UIHelper.GetTranslatedBuildingText(((BrassInternals.BankrupcySellBuildingAction) action).GetBuilding());

				// E.g.: "Red sold a coal mine"
				actionText = string.Format(CultureInfo.InvariantCulture, Language.Get("REPLAY_BANKRUPCY_SELL_CHECKLIST_TEXT", "Game"), playerColorText, buildingTypeText);
			}

			return actionText;
		}

		/// <summary>
		/// Only the first two groups are turned into text, and any further groups are ignored. A
		/// null list returns null, while an empty list returns an empty array. A group whose text
		/// is null is skipped, so the result can hold 0, 1 or 2 items and an item's index need not
		/// match its group's index.
		/// </summary>
		public static string[] GetActionsTextForNewspaper(List<List<BrassInternals.Action>> previousPlayerActionsGroupped)
		{
			List<string> actionsItems = new List<string>();

			if (previousPlayerActionsGroupped != null)
			{
				// Actions for the first item
				if (previousPlayerActionsGroupped.Count > 0 && previousPlayerActionsGroupped[0] != null)
				{
					List<BrassInternals.Action> previousPlayerActions = previousPlayerActionsGroupped[0];
					string actionsText = ActionToTextConverter.GetTextForActions(previousPlayerActions);
					if (actionsText != null)
					{
						actionsItems.Add(actionsText);
					}
				}

				// Actions for the second item
				if (previousPlayerActionsGroupped.Count > 1 && previousPlayerActionsGroupped[1] != null)
				{
					List<BrassInternals.Action> previousPlayerActions = previousPlayerActionsGroupped[1];
					string actionsText = ActionToTextConverter.GetTextForActions(previousPlayerActions);
					if (actionsText != null)
					{
						actionsItems.Add(actionsText);
					}
				}
			}
			else
			{
				return null;
			}

			return actionsItems.ToArray();
		}
		
		/// <summary>
		/// Picks a sentence for one group. A single action is described by its own type, while a
		/// group of two or more is described by the type of its first action, read as a pair or,
		/// for cotton sales, counted. Returns null for a null or empty group and for any type it
		/// does not handle.
		/// </summary>
		private static string GetTextForActions(List<BrassInternals.Action> actions)
		{
			string text = null;

			if (actions != null && actions.Count == 1)
			{
				BrassInternals.Action action = actions[0];

				if (action is BrassInternals.BuildAction)
				{
					string buildingTypeText = UIHelper.GetTranslatedBuildingText(((BrassInternals.BuildAction) action).GetBuilding());
					// A building without a region yields an empty region name instead of failing.
					string regionNameText = ((BrassInternals.BuildAction) action).GetBuilding().GetRegion() != null ? ((BrassInternals.BuildAction) action).GetBuilding().GetRegion().Name : string.Empty;
					string techLvlText = string.Empty + ((BrassInternals.BuildAction) action).GetBuilding().techLvl;

					// The argument order here differs from the checklist: {0} building, {1}
					// region, {2} tech level.
					text = string.Format(CultureInfo.InvariantCulture, Language.Get("NEWSPAPER_ACTIONS_BUILDING_BUILT", "Game"), buildingTypeText, regionNameText, techLvlText);
				}
				else if (action is BrassInternals.DoubleActionBuildAction)
				{
					string buildingTypeText = UIHelper.GetTranslatedBuildingText(((BrassInternals.DoubleActionBuildAction) action).GetBuilding());
					string regionNameText = ((BrassInternals.DoubleActionBuildAction) action).GetBuilding().GetRegion().Name;
					string techLvlText = string.Empty + ((BrassInternals.DoubleActionBuildAction) action).GetBuilding().techLvl;
					
					text = string.Format(CultureInfo.InvariantCulture, Language.Get("NEWSPAPER_ACTIONS_BUILDING_BUILT", "Game"), buildingTypeText, regionNameText, techLvlText);
				}
				else if (action is BrassInternals.TakeLoanAction)
				{
					// The loan amount becomes text by concatenation with string.Empty.
					string loanAmountText = string.Empty + ((BrassInternals.TakeLoanAction) action).GetLoanAmount();

					text = string.Format(CultureInfo.InvariantCulture, Language.Get("NEWSPAPER_ACTIONS_TOOK_LOAN", "Game"), loanAmountText);
				}
				else if (action is BrassInternals.PassAction)
				{
					// Passing takes no arguments, so the translated text is returned without
					// formatting.
					text = Language.Get("NEWSPAPER_ACTIONS_PASSED", "Game");
				}
				else if (action is BrassInternals.BuildLinkAction)
				{
					string startRegionNameText = ((BrassInternals.BuildLinkAction) action).GetRegion1().Name;
					string endRegionNameText = ((BrassInternals.BuildLinkAction) action).GetRegion2().Name;
					
					text = string.Format(CultureInfo.InvariantCulture, Language.Get("NEWSPAPER_ACTIONS_CONNECTION_BUILT", "Game"), startRegionNameText, endRegionNameText);
				}
				else if (action is BrassInternals.DevelopAction)
				{
					string developedTypeText = UIHelper.GetTranslatedBuildingTypeText(((BrassInternals.DevelopAction) action).GetDevelopedBuildingType());

					text = string.Format(CultureInfo.InvariantCulture, Language.Get("NEWSPAPER_ACTIONS_INDUSTRY_DEVELOPED", "Game"), developedTypeText);
				}
				else if (action is BrassInternals.SellCottonAction)
				{
					if (((BrassInternals.SellCottonAction) action).WasCottonShippedToDistantMarket())
					{
						// The card change is turned into text here and fills {1}, with the success
						// phrase as {2}.
						string changeText = string.Empty + ((BrassInternals.SellCottonAction) action).GetDistantMarketCardChange();
						string successText = string.Empty;
						if (((BrassInternals.SellCottonAction) action).WasSaleSuccessful())
						{
							successText = Language.Get("NEWSPAPER_ACTIONS_COTTON_SOLD_TO_MARKET_SUCCESSFUL", "Game");
						}
						else
						{
							successText = Language.Get("NEWSPAPER_ACTIONS_COTTON_SOLD_TO_MARKET_UNSUCCESSFUL", "Game");
						}

						// The count argument is the literal 1 because this branch describes
						// exactly one sale; the multi-sale branch uses the same format key with
						// the real count.
						text = string.Format(CultureInfo.InvariantCulture, Language.Get("NEWSPAPER_ACTIONS_COTTON_SOLD_TO_MARKET", "Game"), 1, changeText, successText);
					}
					else
					{
						text = string.Format(CultureInfo.InvariantCulture, Language.Get("NEWSPAPER_ACTIONS_COTTON_SOLD_TO_PORT", "Game"), 1);
					}
				}
			}
			else if (actions != null && actions.Count > 1)
			{
				// Only the first action's type selects the branch. The link and develop branches
				// then read actions[0] and actions[1], so a longer group still produces a sentence
				// about two items.
				BrassInternals.Action action = actions[0];

				if (action is BrassInternals.BuildLinkAction)
				{
					string startRegionNameText = ((BrassInternals.BuildLinkAction) actions[0]).GetRegion1().Name;
					string endRegionNameText = ((BrassInternals.BuildLinkAction) actions[0]).GetRegion2().Name;
					// The second link of the pair fills {2} and {3}, after the first link's start
					// and end.
					string startRegionNameSecondText = ((BrassInternals.BuildLinkAction) actions[1]).GetRegion1().Name;
					string endRegionNameSecondText = ((BrassInternals.BuildLinkAction) actions[1]).GetRegion2().Name;
					
					text = string.Format(CultureInfo.InvariantCulture, Language.Get("NEWSPAPER_ACTIONS_DOUBLE_CONNECTION_BUILT", "Game"), startRegionNameText, endRegionNameText, startRegionNameSecondText, endRegionNameSecondText);
				}
				else if (action is BrassInternals.DevelopAction)
				{
					string developedTypeText = UIHelper.GetTranslatedBuildingTypeText(((BrassInternals.DevelopAction) actions[0]).GetDevelopedBuildingType());
					string developedTypeSecondText = UIHelper.GetTranslatedBuildingTypeText(((BrassInternals.DevelopAction) actions[1]).GetDevelopedBuildingType());
					
					text = string.Format(CultureInfo.InvariantCulture, Language.Get("NEWSPAPER_ACTIONS_INDUSTRY_DOUBLE_DEVELOPED", "Game"), developedTypeText, developedTypeSecondText);
				}
				else if (action is BrassInternals.SellCottonAction)
				{
					// Stays true only when no distant-market sale in the group failed, and also
					// when there were no distant sales at all; a single failure switches the whole
					// group to the unsuccessful phrase.
					bool atLeastOneCottonWasSoldToDistantMarketSuccessfully = true;
					string successText = string.Empty;
					string distantMarketChangesText = string.Empty;
					int numberOfCottonsShippedToPorts = 0;
					int numberOfCottonsShippedToDistantMarket = 0;
					// Every action in the group is cast to SellCottonAction and counted either as
					// a port shipment or as a distant-market shipment.
					foreach (BrassInternals.Action actionObj in actions)
					{
						if (((BrassInternals.SellCottonAction) actionObj).WasCottonShippedToDistantMarket())
						{
							numberOfCottonsShippedToDistantMarket++;

							// Card changes are joined with ", ", so changes printing as 1 and -2
							// give "1, -2".
							if (!string.IsNullOrEmpty(distantMarketChangesText))
							{
								distantMarketChangesText += ", ";
							}
							distantMarketChangesText += ((BrassInternals.SellCottonAction) actionObj).GetDistantMarketCardChange();

							if (!((BrassInternals.SellCottonAction) actionObj).WasSaleSuccessful())
							{
								atLeastOneCottonWasSoldToDistantMarketSuccessfully = false;
							}
						}
						else
						{
							numberOfCottonsShippedToPorts++;
						}
					}

					if (atLeastOneCottonWasSoldToDistantMarketSuccessfully)
					{
						successText = Language.Get("NEWSPAPER_ACTIONS_COTTON_SOLD_TO_MARKET_SUCCESSFUL", "Game");
					}
					else
					{
						successText = Language.Get("NEWSPAPER_ACTIONS_COTTON_SOLD_TO_MARKET_UNSUCCESSFUL", "Game");
					}
						
					// For example, one port sale and two distant sales fill the combined format
					// with {0}=1, {1}=2, {2}=the joined changes and {3}=the success phrase. A
					// group with only port sales or only distant sales uses one of the shorter
					// formats.
					if (numberOfCottonsShippedToPorts > 0 && numberOfCottonsShippedToDistantMarket > 0)
					{
						text = string.Format(CultureInfo.InvariantCulture, Language.Get("NEWSPAPER_ACTIONS_COTTON_SOLD_TO_PORT_AND_MARKET", "Game"), numberOfCottonsShippedToPorts, numberOfCottonsShippedToDistantMarket, distantMarketChangesText, successText);
					}
					else if (numberOfCottonsShippedToPorts > 0)
					{
						text = string.Format(CultureInfo.InvariantCulture, Language.Get("NEWSPAPER_ACTIONS_COTTON_SOLD_TO_PORT", "Game"), numberOfCottonsShippedToPorts);
					}
					else if (numberOfCottonsShippedToDistantMarket > 0)
					{
						text = string.Format(CultureInfo.InvariantCulture, Language.Get("NEWSPAPER_ACTIONS_COTTON_SOLD_TO_MARKET", "Game"), numberOfCottonsShippedToDistantMarket, distantMarketChangesText, successText);
					}
				}
			}

			return text;
		}

		/// <summary>
		/// Works like GetActionsTextForNewspaper but returns card names: only the first two groups
		/// are read, a null list returns null, and groups without a card name are skipped.
		/// </summary>
		public static string[] GetCardName(List<List<BrassInternals.Action>> previousPlayerActionsGroupped)
		{
			List<string> actionsCardNames = new List<string>();

			if (previousPlayerActionsGroupped != null)
			{
				// Card Name for the first item
				if (previousPlayerActionsGroupped.Count > 0 && previousPlayerActionsGroupped[0] != null)
				{
					List<BrassInternals.Action> previousPlayerActions = previousPlayerActionsGroupped[0];
					string actionsCardNameText = ActionToTextConverter.GetCardTextForActions(previousPlayerActions);
					if (actionsCardNameText != null)
					{
						actionsCardNames.Add(actionsCardNameText);
					}
				}
				
				// Card Name for the second item
				if (previousPlayerActionsGroupped.Count > 1 && previousPlayerActionsGroupped[1] != null)
				{
					List<BrassInternals.Action> previousPlayerActions = previousPlayerActionsGroupped[1];
					string actionsCardNameText = ActionToTextConverter.GetCardTextForActions(previousPlayerActions);
					if (actionsCardNameText != null)
					{
						actionsCardNames.Add(actionsCardNameText);
					}
				}
			}
			else
			{
				return null;
			}
			
			return actionsCardNames.ToArray();
		}

		/// <summary>
		/// Returns the name of the first card played by any action in the group, or null if none
		/// carries a card. A null group is not checked here; the caller filters it out first.
		/// </summary>
		private static string GetCardTextForActions(List<BrassInternals.Action> actions)
		{
			string text = null;

			foreach (BrassInternals.Action action in actions)
			{
				if (action.GetPlayedCard() != null)
				{
					text = ActionToTextConverter.GetCardPrettyName(action.GetPlayedCard());
					break;
				}
			}

			return text;
		}

		private static string GetCardPrettyName(BrassInternals.Card card)
		{
			string prettyName = string.Empty;

			// Building cards are named by their translated building type and region cards by their
			// region. Any other card yields an empty string, which is not null and so is still
			// added by GetCardName.
			if (card is BrassInternals.BuildingCard)
			{
				prettyName = UIHelper.GetTranslatedBuildingTypeText(((BrassInternals.BuildingCard)card).BuildingType);
			}
			else if (card is BrassInternals.RegionCard)
			{
				prettyName = ((BrassInternals.RegionCard)card).TargetRegion.Name;
			}

			return prettyName;
		}
	}
}

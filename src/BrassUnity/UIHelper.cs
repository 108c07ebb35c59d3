/*
 * Static helpers for screen setup and for how game objects look. They build sprite and scene-path
 * names by joining fixed prefixes with player colours, region names, building type names and tech
 * levels. They fetch translated text through Language.Get with a key and a table name, and they
 * map colour names to Unity colours. Several results depend on GameState.Instance.Period, so the
 * same object gets canal or rail art depending on the era. The class keeps no state besides two
 * read-only text-mesh colour codes.
 */
using System;
using BrassInternals;
using UnityEngine;

namespace BrassUnity
{
	/// <summary>
	/// Turns game objects into what the views show: sprite names, translated texts, colours and scene paths.
	/// </summary>
	public static class UIHelper
	{
		public static readonly string tk2dTextMeshGold = "^CFFC83CFF";
		public static readonly string tk2dTextMeshWhite = "^CFFFFFFFF";

		#region Screen

		public static void DisableScreenAutoRotation()
		{
			// Locking to LandscapeLeft stops rotation; EnableScreenAutoRotation undoes it by
			// setting the orientation back to AutoRotation.
			Screen.orientation = ScreenOrientation.LandscapeLeft;
		}

		public static void EnableScreenAutoRotation()
		{
			Screen.orientation = ScreenOrientation.AutoRotation;
		}

		/// <summary>
		/// Picks the sprite collection matching the screen: tk2d's platform is "2x" for most screens, "4x" for big ones.
		/// </summary>
		public static void SetupResourcesResolution()
		{
			// Only a width strictly above 2048 switches to 4x; a screen exactly 2048 wide stays on
			// 2x.
			tk2dSystem.CurrentPlatform = tk2dCamera.Instance.ScreenExtents.width > 2048 ? "4x" : "2x";
		}

		public static Bounds GetCameraBounds()
		{
			Rect extents = tk2dCamera.Instance.ScreenExtents;
			// The centre is the rectangle's midpoint and the size is its width and height, with
			// zero depth; for xMin -512 and width 1024 the centre x is 0.
			return new Bounds(new Vector3(extents.xMin + extents.width / 2, extents.yMin + extents.height / 2, 0), new Vector3(extents.width, extents.height, 0));
		}

		public static void SetLayerRecursively(GameObject gameObject, int layer)
		{
			// Sets this object, then recurses into each child transform, so the whole hierarchy
			// below ends up on the layer.
			gameObject.layer = layer;
			foreach (Transform child in gameObject.transform)
			{
				SetLayerRecursively(child.gameObject, layer);
			}
		}

		#endregion

		#region Texts

		public static string FirstCharToUpper(string text)
		{
			// Null and empty text come back unchanged; otherwise only the first character is
			// upper-cased, using the current culture.
			return string.IsNullOrEmpty(text) ? text : char.ToUpper(text[0]) + text.Substring(1);
		}

		public static string FormatRegionNameForCard(string regionName)
		{
			// Breaks the translated name after an ampersand so it wraps on a card: "A & B" becomes
			// "A &" on one line and "B" on the next.
			return Language.Get(regionName, "Regions").Replace(" & ", " &\n");
		}

		public static string GetTranslatedPlayerColorText(string color)
		{
			return Language.Get("PLAYER_COLOR_" + color.ToUpperInvariant(), "Game");
		}

		public static string GetTranslatedBuildingTypeText(Type buildingType)
		{
			// The key comes from the building type's class name, upper-cased, so CottonMill gives
			// INDUSTRY_COTTONMILL.
			return Language.Get("INDUSTRY_" + buildingType.Name.ToUpperInvariant(), "Game");
		}

		public static string GetTranslatedBuildingTypeTextForCards(Type buildingType)
		{
			return Language.Get("CARD_INDUSTRY_" + buildingType.Name.ToUpperInvariant(), "Game");
		}

		public static string GetTranslatedBuildingText(Building building)
		{
			return GetTranslatedBuildingTypeText(building.GetType()) + " " + Language.Get("TECH_LEVEL", "Game") + " " + building.techLvl;
		}

		public static string GetTranslatedBuildingSlotText(BuildingSlot slot)
		{
			// Every valid building type of the slot is translated, and the results are joined with
			// " / " after the region's translated name.
			string[] types = Array.ConvertAll(slot.ValidBuildings, t => GetTranslatedBuildingTypeText(t));
			return Language.Get(slot.GetRegion().Name, "Regions") + ": " + string.Join(" / ", types);
		}

		public static string GetIndustryTooltipForBuildingOnMap(Building building)
		{
			// The owner's colour in parentheses is added only when the building has an owner.
			return GetTranslatedBuildingText(building) + (building.owner != null ? " (" + GetTranslatedPlayerColorText(building.owner.Color) + ")" : "");
		}

		public static string GetTotalPlayersText(OnlineGameTotalPlayersType totalPlayers)
		{
			// The translated text is used as the format string, so a {0} in it receives the enum's
			// number, 3 or 4.
			return string.Format(Language.Get("TOTAL_PLAYERS_{0}", "Menu"), (int)totalPlayers);
		}

		public static string GetOnlineGameDurationText(OnlineGameDurationType duration)
		{
			return string.Format(Language.Get("GAME_DURATION_{0}_DAYS", "Menu"), (int)duration);
		}

		/// <summary>
		/// The time left to a player of an online game, from seconds.
		/// </summary>
		public static string GetRemainingGameTimeLeftText(int seconds)
		{
			// Negative input is clamped to zero. At an hour or more it shows hours and minutes:
			// 5400 gives "1h 30m", and 90061 gives "25h 01m" because TotalHours is not capped at
			// 24. Below an hour, 59 gives "0m 59s".
			TimeSpan left = TimeSpan.FromSeconds(Math.Max(0, seconds));
			return left.TotalHours >= 1 ? string.Format("{0}h {1:D2}m", (int)left.TotalHours, left.Minutes) : string.Format("{0}m {1:D2}s", left.Minutes, left.Seconds);
		}

		public static string GetSummaryHeader()
		{
			GameState state = GameState.Instance;
			// Rail and Endgame have their own keys; Canal, which Channel equals, falls through to
			// ERA_CANAL.
			string era = Language.Get(state.Period == Periods.Rail ? "ERA_RAIL" : state.Period == Periods.Endgame ? "ERA_END" : "ERA_CANAL", "Game");
			return era + " - " + Language.Get("ROUND", "Game") + " " + GameLogic.GetCurrentTurnNumber();
		}

		#endregion

		#region Colours

		public static Color GetUnityColorFromText(string color)
		{
			// Matching is case-insensitive through invariant lower-casing, and any name not listed
			// gives white.
			switch (color.ToLowerInvariant())
			{
				case "red": return new Color(0.78f, 0.16f, 0.14f, 1f);
				case "yellow": return new Color(0.93f, 0.76f, 0.18f, 1f);
				case "violet": return new Color(0.48f, 0.27f, 0.6f, 1f);
				case "green": return new Color(0.26f, 0.55f, 0.25f, 1f);
				default: return Color.white;
			}
		}

		public static Color GetConnectionUnityColorFromText(string color)
		{
			Color c = GetUnityColorFromText(color);
			// Scales each channel to 80% with full alpha, so red becomes about (0.62, 0.13, 0.11),
			// the darker shade used as a link's supporting colour.
			return new Color(c.r * 0.8f, c.g * 0.8f, c.b * 0.8f, 1f);
		}

		/// <summary>
		/// The main and the supporting colour of a link: its owner's, or white for a link nobody owns.
		/// </summary>
		public static Color[] GetConnectionColors(Connection connection)
		{
			if (connection.Owner == null)
			{
				return new[] { Color.white, Color.white };
			}
			return new[] { GetUnityColorFromText(connection.Owner.Color), GetConnectionUnityColorFromText(connection.Owner.Color) };
		}

		public static string Gettk2dTextMeshPlayerColor(string color)
		{
			Color c = GetUnityColorFromText(color);
			// Builds a tk2d inline colour code from the RGB channels as two-digit hex, followed by
			// FF. Red's 0.78, 0.16 and 0.14 truncate to 198, 40 and 35, giving "^CC62823FF".
			return string.Format("^C{0:X2}{1:X2}{2:X2}FF", (int)(c.r * 255), (int)(c.g * 255), (int)(c.b * 255));
		}

		#endregion

		#region Sprite names and scene paths

		public static string GetPlayerAvatarImageName(Player player)
		{
			return "Avatar_" + player.Color;
		}

		public static string GetPlayerAvatarBigImageName(Player player)
		{
			return "AvatarBig_" + player.Color;
		}

		public static string GetPlayerTokenName(Player player)
		{
			return "Token_" + player.Color;
		}

		public static string GetRegionImageName(Region region)
		{
			return "Region_" + region.Name;
		}

		public static string GetRegionHighlightImageName(Region region)
		{
			return "Region_" + region.Name + "_Highlight";
		}

		public static string GetGameObjectSearchPathForBuildingSlot(BuildingSlot slot)
		{
			return slot.GetRegion().Name + "/" + slot.UnityID;
		}

		public static string GetIndustrySlotImageNameForBuildingSlot(BuildingSlot slot)
		{
			// Joins the type names in the slot's array order, so a slot for CottonMill and Port
			// gives "Slot_CottonMill_Port".
			return "Slot_" + string.Join("_", Array.ConvertAll(slot.ValidBuildings, t => t.Name));
		}

		public static string GetIndustrySlotBackgroundImageName(BuildingSlot slot)
		{
			return GetIndustrySlotImageNameForBuildingSlot(slot) + "_Background";
		}

		public static string GetIndustryImageNameForBuildingOnMap(Building building, bool flipped)
		{
			// For example, a tech 2 Port drawn flipped is "Map_Port_Tech2_Flipped".
			return "Map_" + building.GetType().Name + "_Tech" + building.techLvl + (flipped ? "_Flipped" : "");
		}

		public static string GetIndustryOutlineImageNameForBuildingOnMap(Building building)
		{
			return "Map_" + building.GetType().Name + "_Outline";
		}

		public static string GetIndustryImageNameForBuildingInUI(Building building)
		{
			return "UI_" + building.GetType().Name + "_Tech" + building.techLvl;
		}

		public static string GetIndustryImageNameForInactiveBuildingInUI(Building building)
		{
			return GetIndustryImageNameForBuildingInUI(building) + "_Inactive";
		}

		public static string GetIndustryImageNameForInactiveBuildingInUI(Type buildingType)
		{
			return "UI_" + buildingType.Name + "_Inactive";
		}

		public static string GetIndustryImageNameForDistantMarket()
		{
			return "UI_DistantMarket";
		}

		public static string GetIndustryImageNameForInactiveDistantMarket()
		{
			return "UI_DistantMarket_Inactive";
		}

		public static string GetConnectionIconImageName()
		{
			// Only the Rail era gives the rail icon; Endgame falls back to the canal one.
			return GameState.Instance.Period == Periods.Rail ? "Icon_Rail" : "Icon_Canal";
		}

		public static string GetConnectionImageNameForConnection(Connection connection)
		{
			// The rail sprite needs both a connection of rail type and the Rail era; anything else
			// shows the canal sprite.
			return "UI_" + (connection.IsType(ConnectionTypes.Rail) && GameState.Instance.Period == Periods.Rail ? "Rail" : "Canal");
		}

		public static string GetConnectionImageNameForInactiveConnection(Connection connection)
		{
			return GetConnectionImageNameForConnection(connection) + "_Inactive";
		}

		/// <summary>
		/// The sprites of a link on the board, the main and the supporting one, for the current era.
		/// </summary>
		public static string[] GetConnectionImageNames(Connection connection)
		{
			// The names depend only on the era, Rail or else Canal, as the main sprite followed by
			// its _Supporting companion.
			string kind = GameState.Instance.Period == Periods.Rail ? "Rail" : "Canal";
			return new[] { "Connection_" + kind, "Connection_" + kind + "_Supporting" };
		}

		#endregion
	}
}

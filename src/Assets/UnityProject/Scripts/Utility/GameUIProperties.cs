/*
 * Holds shared static read-only UI tuning values: durations, scales, margins, positions, colors
 * and a layer name, grouped by screen area. These are fields rather than constants, so they are
 * read at runtime and nothing here changes them.
 */
using UnityEngine;

namespace BrassUnity
{
	public class GameUIProperties
	{
		public static readonly float LogoSceneDuration = 1f;
		public static readonly float SplashSceneDuration = 1.5f;
		/// <summary>
		/// The fade-out and fade-in values between scenes add up to 1 in total for a scene change.
		/// </summary>
		public static readonly float FadeOutDurationBetweenScenes = 0.5f;
		public static readonly float FadeInDurationBetweenScenes = 0.5f;

		//MAIN MENU
		public static readonly float MainMenuBackgroundAnimationDuration = 2f;
		public static readonly float MainMenuSlideTime = 0.3f;

		//BOARD
		public static readonly float BoardMaxZoomScale = 3f;
		/// <summary>
		/// The maximum board zoom scale is three times the minimum of 1.
		/// </summary>
		public static readonly float BoardMinZoomScale = 1f;
		public static readonly float BoardScrollDecelerationSpeedFactor = 2.5f;
		public static readonly float BoardScrollBounceBackTime = 0.15f;
		public static readonly float BoardScrollEdgeResistanceMaxDistance = 300f;
		/// <summary>
		/// A layer name that is matched by string, so it must equal the layer name set up in the
		/// project exactly.
		/// </summary>
		public static readonly string BoardUILayer = "BoardGUI";
		public static readonly float BoardShowFullBoardPreviewDuration = 0.3f;

		//POPUPS
		public static readonly float FadeAmountForPopups = 0.6f;

		//COLORS
		public static readonly Color TransparentColor = new Color(0f, 0f, 0f, 0f);
		/// <summary>
		/// These channels are fractions of 255: .24313725490196 is 62/255 and .26666666666667 is
		/// 68/255, a slightly blue dark gray that is fully opaque.
		/// </summary>
		public static readonly Color HighlightColor = new Color(.24313725490196f, .24313725490196f, .26666666666667f, 1);

		public static readonly float HighlightMoveDownTime = 0.1f;
		public static readonly float HighlightColorTime = 0.2f;
		/// <summary>
		/// Shifts the element 2 units right and 2 units down, with no change in depth.
		/// </summary>
		public static readonly Vector3 HighlightPositionDiff = new Vector3(2f, -2f, 0f);
		public static readonly float BlinkingTime = 1f;
		/// <summary>
		/// .12156862745098 is 31/255 and .13333333333333 is 34/255, so the hover tint is about half
		/// the strength of HighlightColor.
		/// </summary>
		public static readonly Color HoverColor = new Color(.12156862745098f, .12156862745098f, .13333333333333f, 1);
		public static readonly float HoverColorTime = 0.2f;
		public static readonly float DisableButtonDuration = 0.3f;
		public static readonly Color DisableColor = new Color(0f, 0f, 0f, .3f);
		/// <summary>
		/// Dividing by 255f keeps the arithmetic in float; with integer division, 105 / 255 would
		/// give 0.
		/// </summary>
		public static readonly Color DisableTextColor = new Color(105 / 255f, 95 / 255f, 73 / 255f, .5f);
		public static readonly Color NormalColor = new Color(255 / 255f, 255 / 255f, 255 / 255f, 1f);
		/// <summary>
		/// Highlightable sprites rest at opaque black, unlike NormalColor, which is opaque white
		/// because each channel is 255/255 = 1.
		/// </summary>
		public static readonly Color NormalColorForHighlightableSprites = new Color(0, 0, 0, 1f);
		public static readonly Color NormalTextColor = new Color(49 / 255f, 25 / 255f, 13 / 255f, 1);
		public static readonly Color GreenTextColor = new Color(31 / 255f, 94 / 255f, 24 / 255f, 1);
		public static readonly Color RedTextColor = new Color(117 / 255f, 15 / 255f, 28 / 255f, 1);
		public static readonly Color LightTextColor = new Color(213 / 255f, 194 / 255f, 149 / 255f, 1);

		//MARKETS AND CARDS
		public static readonly float MarketsSlideTime = 0.3f;
		public static readonly float CardsSlideTime = 0.4f;
		public static readonly float IndustriesDetailsIndustryAnimationTime = 0.3f;
		public static readonly float IndustriesDetailsPopupShowTime = 0.3f;
		public static readonly float NewTurnPopupShowDelayTime = 0.1f;
		public static readonly float NewTurnPopupShowTime = 0.3f;
		public static readonly float NewTurnPopupShowDuration = 1f;
		public static readonly float NewCardShowDelayTime = 0.7f;
		public static readonly float TextBannerShowTime = 0.3f;
		public static readonly float TextBannerFlashTime = 0.1f;
		/// <summary>
		/// Enlarges x and y by 1.2 and leaves z at 1, so the banner grows only in the flat plane.
		/// </summary>
		public static readonly Vector3 TextBannerFlashScale = new Vector3(1.2f, 1.2f, 1f);
		public static readonly float ActionsSlideTime = 0.3f;
		public static readonly float ChecklisSlideTime = 0.3f;
		public static readonly float LoanButtonAnimationTime = 0.3f;
		public static readonly float GenericPopupShowTime = 0.3f;
		public static readonly float DiscardCardDuration = 0.3f;
		public static readonly float HighlightCardDuration = 0.3f;
		public static readonly float TouchDelayTime = 0.15f;
		public static readonly float IconFadeTime = 0.3f;
		public static readonly float ScrollMapToPlaceOnCardTime = 0.6f;
		public static readonly float RegionRibbonFlashTime = 0.3f;
		/// <summary>
		/// Unlike the banner flash, this flash scales z as well, by 1.4 in all three axes.
		/// </summary>
		public static readonly Vector3 RegionRibbonFlashScale = new Vector3(1.4f, 1.4f, 1.4f);
		/// <summary>
		/// At 0.001 this is nearly instant while still being a nonzero duration.
		/// </summary>
		public static readonly float SpotlightAppearTime = 0.001f;
        public static readonly float MarketDeliveryDuration = 0.5f;
		public static readonly float DeliverCoalDuration = 1f;
		public static readonly float DeliveryBreakDuration = 0.2f;
		public static readonly float TakeIronDuration = 0.5f;
		public static readonly float IconPositionZ = -50f;
		public static readonly float CardsUpdatePositionTime = 0.3f;
		public static readonly float CardsUpdatePositionDelay = 0.4994f;
		public static readonly float IndustryDevelopDiscardAnimationTime = 0.3f;
		public static readonly float CardsMargin = 2f;
		public static readonly float ChecklistMargin = 8f;
		public static readonly float GenericPopupItemListMargin = 12f;
		/// <summary>
		/// The active player icon, at 1.1, is about 1.83 times the size of the inactive one at 0.6.
		/// </summary>
		public static readonly Vector3 PlayerIconInactiveScale = new Vector3(0.6f, 0.6f, 0.6f);
		public static readonly Vector3 PlayerIconActiveScale = new Vector3(1.1f, 1.1f, 1.1f);

		//ANIMATIONS
		public static readonly float DelayAfterAnimationEnd = 0.2f;
		/// <summary>
		/// 1/30 is about 0.0333, one frame at 30 frames per second.
		/// </summary>
		public static readonly float FrameDuration = 1.0f / 30.0f;
		public static readonly float UIPulsationScale = 1.2f;
		public static readonly float UIPulsationDuration = 0.5f;
        /// <summary>
        /// Time scales multiply playback speed: at 100000000, a 1-unit animation finishes in 1e-8
        /// units, which in effect skips it.
        /// </summary>
        public static readonly float ReplayAnimationsSkipTimeScale = 100000000f;
        /// <summary>
        /// At a scale of 3, an animation with a duration of 0.3 plays in 0.1.
        /// </summary>
        public static readonly float AddNewCardsAnimationTimeScale = 3;
		public static readonly float TooltipWaitTime = 0.5f;
		public static readonly float AIPlayerAnimationDelay = 1f;
	}
}

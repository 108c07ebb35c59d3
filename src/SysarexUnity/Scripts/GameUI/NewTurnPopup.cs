/*
 * Defines a layout key for the newspaper popup and a controller that slides the newspaper up from
 * below the screen. The newspaper shows either the previous player's actions, the cash each player
 * spent and a news item, or the final standings. Callers fill it with SetupNewTurnPopup or
 * SetupGameSummaryPopup, then call ShowNewTurnPopup, which picks the Play button or the Show and
 * Skip buttons and tweens the popup to y=-35 after a delay. HideNewTurnPopup, reached through the
 * buttons or ClosePopupFromKeyboard, tweens it back to PopoupYLocalPosition and raises
 * SkipTurnReplay or CloseComplete. IsNewTurnPopupVisible changes only when a tween completes, and
 * IsNewTurnPopupHiding blocks a second hide while one is running.
 */
using System;
using System.Collections.Generic;
using Holoville.HOTween;
using BrassInternals;
using UnityEngine;

namespace BrassUnity
{
	/// <summary>
	/// Chooses which content SetupNewTurnPopup writes; only Normal fills anything beyond the
	/// summary header there.
	/// </summary>
	public enum Layout : int 
	{
		Normal,
		EndOfEra
	};

	/// <summary>
	/// Value-equal pair of layout and news type: two instances with the same fields compare equal
	/// and hash alike, so they can serve as dictionary or set keys.
	/// </summary>
	public class NewTurnPopupLayout
	{
		public Layout Layout { get; set; }
        public GameNewsType GameNewsType { get; set; }

		public override bool Equals(object obj)
		{
			if (obj == null)
			{
				return false;
			}

			NewTurnPopupLayout newTurnPopupLayout = obj as NewTurnPopupLayout;

			if (newTurnPopupLayout == null)
			{
				return false;
			}

			return newTurnPopupLayout.Layout == this.Layout && newTurnPopupLayout.GameNewsType == this.GameNewsType;
		}

		/// <summary>
		/// Typed overload with the same comparison as the object version, minus the cast.
		/// </summary>
		public bool Equals(NewTurnPopupLayout other)
		{
			if (other == null)
			{
				return false;
			}

			return other.Layout == this.Layout && other.GameNewsType == this.GameNewsType;
		}

		public override int GetHashCode()
		{
			// Weights the two enum values, so EndOfEra (1) with a news value of 2 hashes to 1200;
			// equal instances always get equal hashes.
			return 1000 * (int)Layout + 100 * (int)GameNewsType;
		}
	}
	///<summary>
	///Newspaper popup shown between turns and at the end of the game.
	///</summary>
	public class NewTurnPopupController : MonoBehaviour, IKeyboardClosablePopup
	{
		public AudioClip EndGameFanfareSound;

		/// <summary>
		/// One slot per podium place, filled in PrepareReferences; the index is the place minus
		/// one.
		/// </summary>
		private GameObject[] PlayerWinningOrder = new GameObject[4];

        public delegate void CloseCompleteHanlder();
        public event CloseCompleteHanlder CloseComplete = delegate { };

        public delegate void SkipTurnReplayHanlder();
        public event SkipTurnReplayHanlder SkipTurnReplay = delegate { };

        public delegate void EndOfGameHanlder();
        public event EndOfGameHanlder ExitToMenu = delegate { };

		/// <summary>
		/// Off-screen y below the screen; only SwitchOrientation sets it.
		/// </summary>
		private float PopoupYLocalPosition { get; set; }

		private FadeController FadeController;
		private GameObject Popup;
		private tk2dTextMesh SummaryHeader;
        private GameObject NormalLayout;
		private tk2dTextMesh TurnOrderTitle;
		private TurnOrderController TurnOrder;
		private tk2dTextMesh TurnOrderText;
		private GameObject PlayerNews;
		private tk2dSprite PlayerNews1Image;
		private tk2dTextMesh PlayerNews1Text;
		private tk2dSprite PlayerNews2Image;
		private tk2dTextMesh PlayerNews2Text;
		private tk2dTextMesh GameNewsTitle;
		private tk2dTextMesh GameNewsText;
        private GameObject EndOfEraLayout;
        private GameObject PlayButton;
        private GameObject ShowButton;
        private GameObject SkipButton;

        private KeyboardInputManager KeyboardInputManager;

        /// <summary>
        /// True from the start of a hide until its tween completes; it keeps button and keyboard
        /// presses from starting a second hide.
        /// </summary>
        private bool IsNewTurnPopupHiding;

		/// <summary>
		/// Initialization method.
		/// </summary>
		protected void Awake()
		{
			this.PrepareReferences();
		}

        /// <summary>
        /// Set on each ShowNewTurnPopup to true for a turn replay; ClosePopupFromKeyboard uses it
        /// to choose between Skip and Play.
        /// </summary>
        public bool IsNewTurnPopupForSkip
        {
            get;
            set;
        }

        public bool IsNewTurnPopupVisible
        {
            get;
            set;
        }

		public void ShowNewTurnPopup(bool isTurnReplay, bool isWaitForNetworkGame)
		{
            // A replay shows the Show and Skip buttons; otherwise only Play is shown, labelled as
            // a wait button while a network game is pending.
            if (isTurnReplay)
            {
                this.PlayButton.SetActive(false);
                this.ShowButton.SetActive(true);
                this.SkipButton.SetActive(true);
                this.IsNewTurnPopupForSkip = true;
            }
            else
            {
                this.PlayButton.SetActive(true);
                this.ShowButton.SetActive(false);
                this.SkipButton.SetActive(false);
                this.IsNewTurnPopupForSkip = false;

                tk2dTextMesh playButtonText = PlayButton.GetComponentInChildren<tk2dTextMesh>();
                if (isWaitForNetworkGame)
                {
                    if (playButtonText != null)
                    {
                        playButtonText.text = Language.Get("WAIT_BUTTON", "Game");
                    }
                }
                else
                {
                    if (playButtonText != null)
                    {
                        playButtonText.text = Language.Get("PLAY_BUTTON", "Game");
                    }
                }
            }

            // Content and buttons are refreshed on every call, but fading, stack pushing and the
            // slide run only while the popup is not marked visible.
            if (!IsNewTurnPopupVisible)
			{
                FadeController.FadeIn(GameUIProperties.FadeAmountForPopups);
                KeyboardInputManager.PushViewToStack(this);

				// The popup is first snapped to the hidden y so the slide always starts from below
				// the screen, whatever its current position.
				Popup.transform.localPosition = new Vector3(Popup.transform.localPosition.x, this.PopoupYLocalPosition, Popup.transform.localPosition.z);

				HOTween.To(Popup.transform, GameUIProperties.NewTurnPopupShowTime,
					new TweenParms().Prop("localPosition", new Vector3(Popup.transform.localPosition.x, -35f, Popup.transform.localPosition.z)).Ease(EaseType.EaseInOutQuad)
					.Delay(GameUIProperties.NewTurnPopupShowDelayTime).OnComplete( () => { IsNewTurnPopupVisible = true; }));
			}
		}

        public void HideNewTurnPopup(bool skip)
		{
            // A hide needs the show tween to have finished and no hide running; a call during the
            // show tween does nothing.
            if ( IsNewTurnPopupVisible && !IsNewTurnPopupHiding )
            {
                IsNewTurnPopupHiding = true;
                // The view leaves the keyboard stack at once, while the fade-out waits for the
                // tween to actually start.
                KeyboardInputManager.PopViewFromStack(this);

				HOTween.To(Popup.transform, GameUIProperties.NewTurnPopupShowTime,
					new TweenParms().Prop("localPosition", new Vector3(Popup.transform.localPosition.x, this.PopoupYLocalPosition, Popup.transform.localPosition.z)).Ease(EaseType.EaseInOutQuad)
					.OnStart( () => { FadeController.FadeOut(0f); })
					.OnComplete(() =>
							{
								IsNewTurnPopupVisible = false;
								IsNewTurnPopupHiding = false;
                                // The skip argument picks the event raised after the slide-out:
                                // SkipTurnReplay for true, CloseComplete for false.
                                if (skip)
                                {
								    this.SkipTurnReplay();
                                }
                                else
                                {
                                    this.CloseComplete();
                                }
							})
					);
			}
		}

		public void SetupNewTurnPopup(NewTurnPopupLayout newTurnPopupLayout)
		{
			// The header is set for every layout; everything after it is written only for Normal.
			SetupSummaryHeader();

            var currentTurnActions = GameLogic.GetActionsForGameTurn(GameState.Instance.GameTurn);

			// Flattens the game turn and player turn into one counter: game turn 3 with 4 players
			// and player turn 1 gives 13, so the previous player turn is 12.
			var currentPlayerTurn = GameState.Instance.GameTurn * GameState.Instance.Players.Length + GameState.Instance.PlayerTurn;
            var previousActions = GameLogic.GetActionsForPreviousPlayerTurn(currentPlayerTurn - 1);
            var previousActionsGroupedByAction = GameLogic.GroupActions(previousActions);
            Player previousPlayer = null;
            // Yields up to two newspaper lines, shown below as the first and second player news
            // entries.
            var actionsTextToDisplay = ActionToTextConverter.GetActionsTextForNewspaper(previousActionsGroupedByAction);

            if (newTurnPopupLayout.Layout == Layout.Normal)
			{
                this.NormalLayout.SetActive(true);
                this.EndOfEraLayout.SetActive(false);

                this.TurnOrderTitle.text = Language.Get("NEWSPAPER_NEW_TURN_ORDER_TITLE", "Game");
                TurnOrder.UpdateTurnOrderForNewspaper(GameState.Instance.Players, GameLogic.CurrentPlayer());
                this.TurnOrderText.text = GetCashSpentText(currentTurnActions);

                var gameNewsTitleAndText = GetGameNewsTitleAndText(newTurnPopupLayout.GameNewsType);
                GameNewsTitle.text = gameNewsTitleAndText[0];
                GameNewsText.text = gameNewsTitleAndText[1];

                // With a news item, the player news block moves to y=-40 below it; without one, it
                // moves up to y=100 into the free space.
                if ( newTurnPopupLayout.GameNewsType != GameNewsType.NONE )
                {
                    this.PlayerNews.transform.localPosition = new Vector3(PlayerNews.transform.localPosition.x, -40f, PlayerNews.transform.localPosition.z); 
                }
                else
                {
                    this.PlayerNews.transform.localPosition = new Vector3(PlayerNews.transform.localPosition.x, 100f, PlayerNews.transform.localPosition.z);
                }

                // The block stays hidden unless at least one news line is present.
                this.PlayerNews.SetActive(false);

                if ( actionsTextToDisplay != null && actionsTextToDisplay.Length > 0 && actionsTextToDisplay[0] != null )
                {

                    // Both entries show the avatar of the player of the first previous action.
                    previousPlayer = previousActions[0].GetPlayer();
                    this.PlayerNews.SetActive(true);
                    this.PlayerNews1Image.SetSprite(UIHelper.GetPlayerAvatarImageName(previousPlayer));
                    this.PlayerNews1Text.text = actionsTextToDisplay[0];

                    // Text whose estimated half-height exceeds 50 is drawn at 0.2 scale, otherwise
                    // at 0.25; the scale is set each time because the text mesh is reused between
                    // turns.
                    if ( PlayerNews1Text.GetEstimatedMeshBoundsForString(PlayerNews1Text.text).extents.y > 50)
                    {
                        PlayerNews1Text.scale = new Vector3(0.2f, 0.2f, 0.2f);
                    }
                    else
                    {
                        PlayerNews1Text.scale = new Vector3(0.25f, 0.25f, 0.25f);
                    }

                }
                else
                {
                    // An empty entry shows the sprite named Transparent and no text, so the last
                    // turn's entry does not remain.
                    PlayerNews1Image.SetSprite( "Transparent" );
                    this.PlayerNews1Text.text = string.Empty;
                }

                if (actionsTextToDisplay != null && actionsTextToDisplay.Length > 1 && actionsTextToDisplay[1] != null)
                {
                    previousPlayer = previousActions[0].GetPlayer();
                    this.PlayerNews.SetActive(true);
                    this.PlayerNews2Image.SetSprite(UIHelper.GetPlayerAvatarImageName(previousPlayer));
                    this.PlayerNews2Text.text = actionsTextToDisplay[1];

                    if (PlayerNews2Text.GetEstimatedMeshBoundsForString(PlayerNews2Text.text).extents.y > 50)
                    {
                        PlayerNews2Text.scale = new Vector3(0.2f, 0.2f, 0.2f);
                    }
                    else
                    {
                        PlayerNews2Text.scale = new Vector3(0.25f, 0.25f, 0.25f);
                    }
                }
                else
                {
                    this.PlayerNews2Image.SetSprite("Transparent");
                    this.PlayerNews2Text.text = string.Empty;
                }
			}
		}

        /// <summary>
        /// Index 0 of winningOrder is the winner, who gets the big avatar; one slot is filled per
        /// listed player with their avatar and VP.
        /// </summary>
        public void SetupGameSummaryPopup(List<Player> winningOrder)
        {
            this.NormalLayout.SetActive(false);
            this.EndOfEraLayout.SetActive(true);
            this.SummaryHeader.text = Language.Get("NEWSPAPER_END_GAME_TITLE", "Game");

            for (var i = 0; i < winningOrder.Count; i++)
            {
                var avatarName = string.Empty;
                if (i == 0)
                {
                    avatarName = UIHelper.GetPlayerAvatarBigImageName(winningOrder[i]);
                }
                else
                {
                    avatarName = UIHelper.GetPlayerAvatarImageName(winningOrder[i]);
                }
                this.PlayerWinningOrder[i].transform.Find("PlayerIcon").GetComponent<tk2dSprite>().SetSprite(avatarName);
                this.PlayerWinningOrder[i].transform.Find("VPAmount").GetComponent<tk2dTextMesh>().text = string.Empty + winningOrder[i].VP;
            }

            // First place is never moved. With three players, second and third sit at x=-150 and
            // 150 and fourth is hidden; with four, they sit at -300, 0 and 300 and fourth is
            // shown. Other counts leave positions unchanged.
            if (winningOrder.Count == 3)
            {
                this.PlayerWinningOrder[1].transform.localPosition = new Vector3(-150f, -170f, 0f);
                this.PlayerWinningOrder[2].transform.localPosition = new Vector3(150f, -170f, 0f);
                this.PlayerWinningOrder[3].SetActive(false);
            }
            else if (winningOrder.Count == 4)
            {
                this.PlayerWinningOrder[1].transform.localPosition = new Vector3(-300f, -170f, 0f);
                this.PlayerWinningOrder[2].transform.localPosition = new Vector3(0f, -170f, 0f);
                this.PlayerWinningOrder[3].transform.localPosition = new Vector3(300f, -170f, 0f);
                this.PlayerWinningOrder[3].SetActive(true);
            }

            // The fanfare plays each time the summary is set up, not when it is shown.
            BrassInternals.World.Instance.AudioController.PlaySound(this.EndGameFanfareSound);
        }

         /// <summary>
         /// The hidden y is the lower-centre anchor's y minus the 339 window height minus a 20
         /// margin; with the anchor at -300 it is -659. A hidden popup is moved there at once.
         /// </summary>
         public void SwitchOrientation()
        {
            GameObject gameObject = GameObject.Find("08. Anchor (LowerCenter)").gameObject;
            float popupWindowHeight = 339f;
            PopoupYLocalPosition = gameObject.transform.localPosition.y - popupWindowHeight - 20;

            if (!IsNewTurnPopupVisible)
            {
                Popup.transform.localPosition = new Vector3(Popup.transform.localPosition.x, PopoupYLocalPosition, Popup.transform.localPosition.z);
            }
        }

		public void ClosePopupFromKeyboard()
		{
			// Keyboard closes are ignored until the show tween has completed.
			if ( !IsNewTurnPopupVisible )
			{
				return;
			}

            // Replays close as Skip and normal turns close as Play, matching the button visible on
            // screen.
            if ( IsNewTurnPopupForSkip )
            {
                this.OnSkipButton();
            }
            else
            {
                this.OnPlayButton();
            }
		}

        // Signal

        private void OnPlayButton()
        {
            HideNewTurnPopup(false);
        }

        private void OnSkipButton()
        {
            HideNewTurnPopup(true);
        }

        private void OnExitToMenu()
        {
            this.ExitToMenu();
        }

		/// <summary>
		/// The keyboard manager is found by an absolute scene path, and every other reference is
		/// found relative to this object.
		/// </summary>
		private void PrepareReferences()
		{
            KeyboardInputManager = GameObject.Find("00_Scene/KeyboardInputManager").GetComponent<KeyboardInputManager>();

			FadeController = transform.Find("FadeObject").GetComponent<FadeController>();
			Popup = transform.Find("Popup").gameObject;
			SummaryHeader = transform.Find("Popup/SummaryHeader").GetComponent<tk2dTextMesh>();

            NormalLayout = transform.Find("Popup/NormalLayout").gameObject;
            TurnOrderTitle = transform.Find("Popup/NormalLayout/NewspaperTurnOrder/NewspaperTurnOrderTitle").GetComponent<tk2dTextMesh>();
            TurnOrder = transform.Find("Popup/NormalLayout/NewspaperTurnOrder/NewspaperTurnOrder").GetComponent<TurnOrderController>();
            TurnOrderText = transform.Find("Popup/NormalLayout/NewspaperTurnOrder/NewspaperTurnOrderText").GetComponent<tk2dTextMesh>();
            PlayerNews = transform.Find("Popup/NormalLayout/PlayerNews").gameObject;
            PlayerNews1Image = transform.Find("Popup/NormalLayout/PlayerNews/PlayerNews1/PlayerNews1Image").GetComponent<tk2dSprite>();
            PlayerNews1Text = transform.Find("Popup/NormalLayout/PlayerNews/PlayerNews1/PlayerNews1Text").GetComponent<tk2dTextMesh>();
            PlayerNews2Image = transform.Find("Popup/NormalLayout/PlayerNews/PlayerNews2/PlayerNews2Image").GetComponent<tk2dSprite>();
            PlayerNews2Text = transform.Find("Popup/NormalLayout/PlayerNews/PlayerNews2/PlayerNews2Text").GetComponent<tk2dTextMesh>();
            GameNewsTitle = transform.Find("Popup/NormalLayout/GameNews/GameNewsTitle").GetComponent<tk2dTextMesh>();
            GameNewsText = transform.Find("Popup/NormalLayout/GameNews/GameNewsText").GetComponent<tk2dTextMesh>();

            EndOfEraLayout = transform.Find("Popup/EndOfEraLayout").gameObject;

            PlayButton = transform.Find("Popup/NormalLayout/PlayButton").gameObject;
            ShowButton = transform.Find("Popup/NormalLayout/ShowButton").gameObject;
            SkipButton = transform.Find("Popup/NormalLayout/SkipButton").gameObject;

            // Slots are filled in place order, which SetupGameSummaryPopup depends on when
            // indexing by winningOrder position.
            this.PlayerWinningOrder[0] = transform.Find("Popup/EndOfEraLayout/1stPlace").gameObject;
            this.PlayerWinningOrder[1] = transform.Find("Popup/EndOfEraLayout/2ndPlace").gameObject;
            this.PlayerWinningOrder[2] = transform.Find("Popup/EndOfEraLayout/3rdPlace").gameObject;
            this.PlayerWinningOrder[3] = transform.Find("Popup/EndOfEraLayout/4thPlace").gameObject;
        }

		private void SetupSummaryHeader()
		{
            SummaryHeader.text = UIHelper.GetSummaryHeader();
		}

        /// <summary>
        /// Returns a two-element array of title then text; NONE and any unlisted type give two
        /// empty strings, which clear the news area.
        /// </summary>
        private string[] GetGameNewsTitleAndText(GameNewsType gameNewsType)
        {
            var title = string.Empty;
            var text = string.Empty;

			if (gameNewsType == GameNewsType.FIRST_ROUND_CHANNEL_ERA_INFO)
			{
                title = Language.Get("NEWSPAPER_FIRST_ROUND_CHANNEL_ERA_TITLE", "Game");
                text = Language.Get("NEWSPAPER_FIRST_ROUND_CHANNEL_ERA_TEXT", "Game");
			}
			else if (gameNewsType == GameNewsType.FIRST_ROUND_RAIL_ERA_INFO)
			{
                title = Language.Get("NEWSPAPER_FIRST_ROUND_RAIL_ERA_TITLE", "Game");
                text = Language.Get("NEWSPAPER_FIRST_ROUND_RAIL_ERA_TEXT", "Game");
			}
            else if (gameNewsType == GameNewsType.LAST_TURN_TO_TAKE_A_LOAN_INFO)
			{
                title = Language.Get("NEWSPAPER_LAST_TURN_TO_TAKE_A_LOAN_TITLE", "Game");
                text = Language.Get("NEWSPAPER_LAST_TURN_TO_TAKE_A_LOAN_TEXT", "Game");
			}
			else if (gameNewsType == GameNewsType.LAST_TURN_IN_CHANNEL_PERIOD_INFO)
			{
                title = Language.Get("NEWSPAPER_RAIL_ERA_IS_ABOUT_TO_BEGIN_TITLE", "Game");
                text = Language.Get("NEWSPAPER_RAIL_ERA_IS_ABOUT_TO_BEGIN_TEXT", "Game");
			}
			else if (gameNewsType == GameNewsType.LAST_TURN_IN_RAIL_PERIOD_INFO)
			{
                title = Language.Get("NEWSPAPER_GAME_IS_ABOUT_TO_END_TITLE", "Game");
                text = Language.Get("NEWSPAPER_GAME_IS_ABOUT_TO_END_TEXT", "Game");
			}

            return new string[] {title, text};
        }

		private string GetCashSpentText(List<BrassInternals.Action> previousActions)
		{
			// Builds one line: a pound prefix, then one value per player in GameState player
			// order, joined by fixed runs of spaces so values line up with the turn order icons. A
			// player with no actions shows "-", so three players spending 5, nothing and 12 read
			// as 5, -, 12.
			var cashSpentText = "£      ";
            var separator = "            ";
			for ( var i = 0; i < GameState.Instance.Players.Length; i++ )
			{
				if ( i != 0 )
				{
					cashSpentText = cashSpentText + separator;
				}

                var cashSpent = ComputeCashSpent(previousActions, GameState.Instance.Players[i]);
				if (cashSpent == -1)
				{
					cashSpentText = cashSpentText + "-";
				}
				else
				{
					cashSpentText = cashSpentText +  string.Empty + cashSpent;
				}
			}
			return cashSpentText;
		}

		/// <summary>
		/// Starts at -1 so that "no actions by this player" differs from "actions costing 0"; the
		/// first matching action turns it into 0 before its cost is added. A null list gives -1 for
		/// every player.
		/// </summary>
		private int ComputeCashSpent(List<BrassInternals.Action> previousActions, Player player)
		{
			var cashSpent = -1;
			if ( previousActions != null )
			{
				foreach ( var action in previousActions )
				{
					// Relies on Player.Equals to match the acting player to the player being
					// totalled.
					if ( action.GetPlayer().Equals(player) )
					{
						if ( cashSpent == -1 )
						{
							cashSpent = 0;
						}

						cashSpent += action.GetTotalCost();
					}
				}
			}

			return cashSpent;
		}
	}
}

/*
 * Runs the game report popup: a player table with one column per player, a money track, and a
 * header button whose icon and tooltip show the current era. Start builds the rows and the track,
 * relays each row's icon clicks through PlayerIconClicked, fills the content and sets the button.
 * Showing refreshes the content and, only if the popup is not yet visible, pushes keyboard
 * handlers, scrolls the track, darkens the background and slides the popup down to y -2. Hiding
 * pops the handlers, brightens the background and slides the popup back to PopoupYLocalPosition,
 * which SwitchOrientation derives from the upper-center anchor. The visible flag changes only when
 * a slide finishes.
 */
using BrassInternals;
using Holoville.HOTween;
using Holoville.HOTween.Core;
using System;
using UnityEngine;

namespace BrassUnity
{
    public class GameReportPopupController : GenericPopupController
    {
        // Prefabs.
        public GameObject PlayerRowPrefab;
        public GameObject MoneyTrackPrefab;

        // References.
        private KeyboardInputManager KeyboardInputManager;
        private FadeController FadeController;
        private GameObject Popup;
        /// <summary>
        /// The track instance made in CreateMoneyTrack. It supplies the scrollable area for
        /// keyboard input and the scroll-to-current-player call.
        /// </summary>
        private MoneyTrackController moneyTrackController;
        private tk2dSprite GameReportButtonIcon;
        private tk2dUIItemTooltip GameReportButtonTooltip;
        // Popup.
        private GameObject Players;
        private GameObject Track;
        private GameObject PredictedVPIcon;
        private tk2dTextMesh Title;
        /// <summary>
        /// One controller per GameState player, built in Start. Unlike the end-of-era table, index
        /// i always matches Players[i] because these rows are never sorted.
        /// </summary>
        private GameReportPopupPlayerRowController[] rowControllers;
        private tk2dTextMesh closeButtonText;
        private GameplayView GameplayView;

        // Delegates.
        public event Action<Player, tk2dUIItem> PlayerIconClicked = delegate { };

        // Properties.
        private float PopoupYLocalPosition { get; set; } // Depends on current zoom.

        // ----------------------------------------------------------------------
        /// <summary>
        /// Player icon in a row is clicked.
        /// </summary>
        /// <param name="player"></param>
        /// <param name="button"></param>
        private void PlayerIconClickedHandler(Player player, tk2dUIItem button)
        {
            // Re-raises the row's event, so outside code subscribes once to the popup rather than
            // to each row.
            PlayerIconClicked(player, button);
        }

        /// <summary>
        /// Awake.
        /// </summary>
        void Awake()
        {
            PrepareReferences();
        }

        /// <summary>
        /// Start.
        /// </summary>
        void Start()
        {
            // The rows must exist before EnableEvents subscribes to them and before
            // UpdateGameReportPopup indexes rowControllers.
            CreatePlayerRows();

            EnableEvents();
            // The track is created before the first update, because UpdateGameReportPopup finds
            // the MoneyTrackController among Track's children.
            CreateMoneyTrack();
            UpdateGameReportPopup(false);
            UpdateGameReportButton();
        }

        void OnDestroy()
        {
            // Removes the row subscriptions that EnableEvents added in Start.
            DisableEvents();
        }

        /// <summary>
        /// Is visible?
        /// </summary>
        public bool IsGameReportPopupVisible { get; set; }

        /// <summary>
        /// Show popup.
        /// </summary>
        /// <param name="isForEndOfEraSummary"></param>
        public void ShowGameReportPopup(bool isForEndOfEraSummary)
        {
            // The content is refreshed even when the popup is already open, so calling this again
            // updates it in place.
            UpdateGameReportPopup(isForEndOfEraSummary);

            // The flag turns true only when the slide finishes, in ShowGameReportPopupComplete,
            // not when the tween starts.
            if (IsGameReportPopupVisible == false)
            {
                // Keyboard input.
                KeyboardInputManager.PushScrollableAreaComponentToStack(moneyTrackController.ScrollableAreaComponent);
                // Each push here is matched by a pop in HideGameReportPopup.
                KeyboardInputManager.PushViewToStack(this);

                // scroll to current player position
                moneyTrackController.ScrollToCurrentPlayer();

                // Darken background.
                FadeController.FadeIn(GameUIProperties.FadeAmountForPopups);

                // With the relative flag false, HOTween treats the target as absolute: the popup
                // moves to y -2 and keeps its current x and z.
                HOTween.To(
                    Popup.transform,
                    GameUIProperties.IndustriesDetailsPopupShowTime,
                    new TweenParms()
                        .Prop("localPosition", new Vector3(Popup.transform.localPosition.x, -2f, Popup.transform.localPosition.z), false)
                        .Ease(EaseType.EaseInOutQuad)
                        .OnComplete(ShowGameReportPopupComplete)
                );
            }
        }

        /// <summary>
        /// Hide popup.
        /// </summary>
        public void HideGameReportPopup()
        {
            // Convenience overload that hides with a no-op completion callback.
            HideGameReportPopup(
                delegate { }
                );
        }

        /// <summary>
        /// Hide popup.
        /// </summary>
        /// <param name="onComplete"></param>
        public void HideGameReportPopup(System.Action onComplete)
        {
            // If the popup is not visible, nothing happens and onComplete is never called.
            if (IsGameReportPopupVisible)
            {
                // Keyboard input.
                KeyboardInputManager.PopScrollableAreaComponentFromStack(moneyTrackController.ScrollableAreaComponent);
                KeyboardInputManager.PopViewFromStack(this);

                // Brighten background.
                FadeController.FadeOut(0f);

                // Slides back to the hidden y computed in SwitchOrientation. If SwitchOrientation
                // has never run, the auto-property still holds 0, and that becomes the target.
                HOTween.To(
                    Popup.transform,
                    GameUIProperties.IndustriesDetailsPopupShowTime,
                    new TweenParms()
                        .Prop("localPosition", new Vector3(Popup.transform.localPosition.x, PopoupYLocalPosition, Popup.transform.localPosition.z), false)
                        .Ease(EaseType.EaseInOutQuad)
                        .OnComplete((TweenDelegate.TweenCallback)delegate
                        {
                            // The flag is cleared before the caller's callback runs, so the
                            // callback already sees the popup as hidden.
                            HideGameReportPopupComplete();
                            onComplete();
                        })
                );
            }
        }

        /// <summary>
        /// Update popup.
        /// </summary>
        public void UpdateGameReportPopup(bool isForEndOfEraSummary)
        {
            UpdateHeader();
            // Rows are reused in GameState order. Each one is refilled with the summary flag so it
            // can blank its predicted cell.
            for (int i = 0; i < GameState.Instance.Players.Length; i++)
            {
                rowControllers[i].Player = GameState.Instance.Players[i];
                rowControllers[i].UpdatePlayer(isForEndOfEraSummary);
            }

            // Hide predicterd victory points cell, if this is end of era summary.
            if (isForEndOfEraSummary)
            {
                // The header icon is hidden for the end-of-era view. In that case the rows also
                // leave their predicted VP cell empty.
                PredictedVPIcon.SetActive(false);
            }
            else
            {
                PredictedVPIcon.SetActive(true);
            }

            // The track controller is looked up again among Track's children instead of using the
            // stored moneyTrackController field.
            Track.GetComponentInChildren<MoneyTrackController>().UpdateTrack();
        }

        /// <summary>
        /// Update button text.
        /// </summary>
        public void UpdateGameReportButton()
        {
            // The canal sprite and tooltip are shown only for the Channel period. Every other
            // period, including the endgame, shows the rail-era ones.
            if (GameState.Instance.Period.Equals(Periods.Channel))
            {
                GameReportButtonIcon.SetSprite("GameReportButtonIconCanalEra");
                GameReportButtonTooltip.Text = Language.Get("ERA_CANAL", "Tooltips");
            }
            else
            {
                GameReportButtonIcon.SetSprite("GameReportButtonIconRailEra");
                GameReportButtonTooltip.Text = Language.Get("ERA_RAIL", "Tooltips");
            }
        }

        /// <summary>
        /// Switch orientation.
        /// </summary>
        public void SwitchOrientation()
        {
            GameObject upperCenter = GameObject.Find("02. Anchor (UpperCenter)").gameObject;

            float popupTopMargin = 378f;

            // Worked example: with the upper-center anchor at y 300, the hidden position is 300 +
            // 378 + 20 = 698.
            PopoupYLocalPosition = upperCenter.transform.localPosition.y + popupTopMargin + 20f; // + some space for the rulebook above it.
            // A visible popup is not moved here. The new value only applies on the next hide,
            // whose tween targets it.
            if (IsGameReportPopupVisible == false)
            {
                Popup.transform.localPosition = new Vector3(Popup.transform.localPosition.x, PopoupYLocalPosition, Popup.transform.localPosition.z);
            }
        }

        // ----------------------------------------------------------------------
        /// <summary>
        /// Prepare object references.
        /// </summary>
        private void PrepareReferences()
        {
            FadeController = gameObject.transform.Find("FadeObject").GetComponent<FadeController>();
            Popup = gameObject.transform.Find("Popup").gameObject;
            // Button.
            GameReportButtonIcon = GameObject.Find("GameReportButton/ButtonSmallBackgroundGraphic/Icon").GetComponent<tk2dSprite>();
            GameReportButtonTooltip = GameObject.Find("GameReportButton").GetComponent<tk2dUIItemTooltip>();
            // Popup.
            Players = gameObject.transform.Find("Popup/Table/Players").gameObject;
            Track = gameObject.transform.Find("Popup/Track").gameObject;
            PredictedVPIcon = gameObject.transform.Find("Popup/Table/Headers/PredictedVPIcon").gameObject;
            closeButtonText = Popup.transform.Find("CloseButton").GetComponentInChildren<tk2dTextMesh>();
            Title = gameObject.transform.Find("Popup/Title").GetComponent<tk2dTextMesh>();

            // Ascend to the GameplayView.
            KeyboardInputManager = GameObject.Find("00_Scene/KeyboardInputManager").GetComponent<KeyboardInputManager>();
            GameplayView = GameObject.Find("02_UI").GetComponent<GameplayView>();

            // Clicking close is routed to GameplayView's handler rather than calling
            // HideGameReportPopup directly.
            CloseClicked += delegate
            {
                GameplayView.GameReportClickHandler();
            };
        }

        /// <summary>
        /// Enable events.
        /// </summary>
        private void EnableEvents()
        {
            // Subscribe for clicking events.
            for (int i = 0; i < rowControllers.Length; i++)
            {
                rowControllers[i].PlayerIconClicked += PlayerIconClickedHandler;
            }
        }

        /// <summary>
        /// Disable events.
        /// </summary>
        private void DisableEvents()
        {
            // Unsubscribe from clicking events.
            for (int i = 0; i < rowControllers.Length; i++)
            {
                rowControllers[i].PlayerIconClicked -= PlayerIconClickedHandler;
            }
        }

        /// <summary>
        /// Create rows with player stats.
        /// </summary>
        private void CreatePlayerRows()
        {
            rowControllers = new GameReportPopupPlayerRowController[GameState.Instance.Players.Length];
            for (int i = 0; i < GameState.Instance.Players.Length; i++)
            {
                GameObject newRow = Instantiate(PlayerRowPrefab);
                newRow.transform.parent = Players.transform;
                // Columns are spaced 88 units apart from x 55, all at y 200. Four players give x
                // 55, 143, 231 and 319.
                newRow.transform.localPosition = new Vector3(55 + i * 88, 200f, 0f);
                rowControllers[i] = newRow.GetComponent<GameReportPopupPlayerRowController>();
                rowControllers[i].Player = GameState.Instance.Players[i];
                rowControllers[i].UpdatePlayer(false);
            }
        }

        /// <summary>
        /// Create money track.
        /// </summary>
        private void CreateMoneyTrack()
        {
            // The parent is set before the position, so Vector3.zero places the track at Track's
            // origin.
            GameObject newTrack = Instantiate(MoneyTrackPrefab);
            newTrack.transform.parent = Track.transform;
            newTrack.transform.localPosition = Vector3.zero;
            moneyTrackController = newTrack.GetComponent<MoneyTrackController>();
            moneyTrackController.UpdateTrack();
        }

        /// <summary>
        /// Show game report popup complete.
        /// </summary>
        private void ShowGameReportPopupComplete()
        {
            IsGameReportPopupVisible = true;
        }

        /// <summary>
        /// Hide game report popup complete.
        /// </summary>
        private void HideGameReportPopupComplete()
        {
            IsGameReportPopupVisible = false;
        }

        /// <summary>
        /// Update header.
        /// </summary>
        private void UpdateHeader()
        {
            Title.text = UIHelper.GetSummaryHeader();
        }
    }
}

/*
 * Fills one player's column in the game report: avatar button, name, VP, predicted VP, cash,
 * income and cash spent. Awake subscribes to four static GameStateEvents, and OnDestroy
 * unsubscribes from them. Any of those events for this row's player re-runs UpdatePlayer(false).
 * Icon clicks are re-raised with the row's Player attached so the popup can forward them.
 */
using BrassInternals;
using UnityEngine;
using System;

namespace BrassUnity
{
    /// <summary>
    /// Controls the Game Report Popup player rows.
    /// </summary>
    public class GameReportPopupPlayerRowController : MonoBehaviour
    {
        // Properties.
        public Player Player { get; set; }

        // Delegates.
        public event Action<Player, tk2dUIItem> PlayerIconClicked = delegate { };

        // References.
        private tk2dSprite playerAvatar;
        private tk2dTextMesh playerName;
        private tk2dTextMesh victoryPoints;
        private tk2dTextMesh predictedVictoryPoints;
        private tk2dTextMesh money;
        private tk2dTextMesh income;
        private tk2dTextMesh spendings;

        // ----------------------------------------------------------------------
        /// <summary>
        /// Awake.
        /// </summary>
        void Awake()
        {
            PrepareReferences();
            // The static events keep references to this component, so the matching unsubscribe in
            // OnDestroy is what stops handlers from running on destroyed rows.
            EnableDelegates();
        }

        void OnDestroy()
        {
            DisableDelegates();
        }

        /// <summary>
        /// Player icon is clicked.
        /// </summary>
        /// <param name="button"></param>
        private void PlayerIconClickedHandler(tk2dUIItem button)
        {
            // The Player assigned at the moment of the click is sent, so reassigning Player
            // changes what later clicks report.
            PlayerIconClicked(Player, button);
        }

        /// <summary>
        /// Update row with player.
        /// </summary>
        public void UpdatePlayer(bool isForEndOfEraSummary)
        {
            // Set player avatar image.
            playerAvatar.SetSprite(
                UIHelper.GetPlayerAvatarImageName(Player)
            );

            // Set name as the player's name (just for easier debug).
            gameObject.name = Player.Name;

            // Player name.
            playerName.text = Player.Name;

            // Predictions of Victory Points.
            if (GameState.Instance.Period.Equals(Periods.Endgame))
            {
                // In the endgame only the actual VP is shown. In other periods the VP column adds
                // a prediction.
                victoryPoints.text = string.Empty + Player.VP;
            }
            else
            {
                // The VP column and the predicted column both call CalculatePredictedVPs and
                // differ only in the last argument: false here, true below.
                victoryPoints.text = string.Empty + (Player.VP + GameLogic.CalculatePredictedVPs(Player, true, true, false));
            }

            if (isForEndOfEraSummary)
            {
                // Left blank for the end-of-era view. In that view the popup also hides the
                // matching header icon.
                predictedVictoryPoints.text = string.Empty;
            }
            else
            {
                predictedVictoryPoints.text = string.Empty + (Player.VP + GameLogic.CalculatePredictedVPs(Player, true, true, true));
            }

            // Set money.
            money.text = "£" + Player.Cash;

            // Set income.
            income.text = "+£" + Player.Income;

            // Set spendings.
            spendings.text = "£" + Player.CashSpent;
        }

        /// <summary>
        /// Player cash changed.
        /// </summary>
        /// <param name="p"></param>
        /// <param name="amount"></param>
        private void HandlePlayerCashChanged(Player p, int amount)
        {
            // Events for other players are ignored. A matching event always refreshes with false,
            // so an event that arrives during the end-of-era view fills in the predicted cell
            // again.
            if (p.Equals(Player))
            {
                UpdatePlayer(false);
            }
        }

        /// <summary>
        /// Player cash spent changed.
        /// </summary>
        /// <param name="p"></param>
        /// <param name="amount"></param>
        private void HandlePlayerCashSpentChanged(Player p, int amount)
        {
            // Same filter and refresh as for cash changes.
            if (p.Equals(Player))
            {
                UpdatePlayer(false);
            }
        }

        /// <summary>
        /// Player income track position changed.
        /// </summary>
        /// <param name="p"></param>
        /// <param name="amount"></param>
        private void HandlePlayerIncomeTrackPositionChanged(Player p, int amount)
        {
            // Same filter and refresh as for cash changes.
            if (p.Equals(Player))
            {
                UpdatePlayer(false);
            }
        }

        /// <summary>
        /// Player VP points changed.
        /// </summary>
        /// <param name="p"></param>
        /// <param name="amount"></param>
        private void HandlePlayerVPChanged(Player p, int amount)
        {
            // Same filter and refresh as for cash changes.
            if (p.Equals(Player))
            {
                UpdatePlayer(false);
            }
        }

        // ----------------------------------------------------------------------
        /// <summary>
        /// Prepare references.
        /// </summary>
        private void PrepareReferences()
        {
            // The avatar sits inside the icon button's hierarchy, so this full path must match the
            // prefab.
            playerAvatar = gameObject.transform.Find("PlayerIconButton/ButtonSmallBackgroundGraphic/PlayerAvatar").GetComponent<tk2dSprite>();
            playerName = gameObject.transform.Find("PlayerName").GetComponent<tk2dTextMesh>();
            victoryPoints = gameObject.transform.Find("VictoryPoints").GetComponent<tk2dTextMesh>();
            predictedVictoryPoints = gameObject.transform.Find("PredictedVictoryPoints").GetComponent<tk2dTextMesh>();
            money = gameObject.transform.Find("Money").GetComponent<tk2dTextMesh>();
            income = gameObject.transform.Find("Income").GetComponent<tk2dTextMesh>();
            spendings = gameObject.transform.Find("Spendings").GetComponent<tk2dTextMesh>();
        }

        /// <summary>
        /// Enable delegates.
        /// </summary>
        private void EnableDelegates()
        {
            // These are static events shared by every row. Each row checks the player itself in
            // its handlers.
            GameStateEvents.PlayerCashChanged += HandlePlayerCashChanged;
            GameStateEvents.PlayerCashSpentChanged += HandlePlayerCashSpentChanged;
            GameStateEvents.PlayerIncomeTrackPositionChanged += HandlePlayerIncomeTrackPositionChanged;
            GameStateEvents.PlayerVPChanged += HandlePlayerVPChanged;
        }

        /// <summary>
        /// Disable delegates.
        /// </summary>
        private void DisableDelegates()
        {
            GameStateEvents.PlayerCashChanged -= HandlePlayerCashChanged;
            GameStateEvents.PlayerCashSpentChanged -= HandlePlayerCashSpentChanged;
            GameStateEvents.PlayerIncomeTrackPositionChanged -= HandlePlayerIncomeTrackPositionChanged;
            GameStateEvents.PlayerVPChanged -= HandlePlayerVPChanged;
        }
    }
}

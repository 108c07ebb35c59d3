/*
 * Shows a table with one row per player in GameState, ordered by total VP from highest to lowest,
 * and can fade those rows in one after another. Rows are created in Start. Each time the popup is
 * shown, the rows are refreshed, re-sorted, repositioned and hidden. FadeInRows then reveals them
 * with staggered delays. Because rows only exist after Start, both ShowPopup and FadeInRows depend
 * on Start having run. The bool overload only swaps the close button's text key for the endgame
 * case.
 */
using BrassInternals;
using System;
using UnityEngine;

namespace BrassUnity
{
    /// <summary>
    /// Controls the End-Of-Era-Summary Popup.
    /// </summary>
    public class EndOfEraSummaryPopup : GenericPopupController
    {
        // Prefabs.
        public GameObject PlayerRowPrefab;

        // Decoration stuff.
        private readonly float fadeInDelay = 2f;

        // References.
        private tk2dTextMesh buttonText;
        /// <summary>
        /// Row controllers. After UpdateRows their order follows the score ranking, not the player
        /// order in GameState.
        /// </summary>
        private EndOfEraSummaryPopupPlayerRowController[] rows;

        // ----------------------------------------------------------------------
        /// <summary>
        /// Awake.
        /// </summary>
        private void Awake()
        {
            PrepareReferences();
        }

        /// <summary>
        /// Start.
        /// </summary>
        private void Start()
        {
            CreatePlayerRows();
        }

        /// <summary>
        /// Show popup.
        /// </summary>
        public void ShowPopup(bool isEndgameSummary)
        {
            ShowPopup();

            if (isEndgameSummary)
            {
                // The key is set only when isEndgameSummary is true. A later call with false does
                // not put back the earlier key.
                buttonText.textKey = "ENDGAME_SUMMARY_BUTTON_TEXT";
            }
        }

        /// <summary>
        /// Update and show popup.
        /// </summary>
        public override void ShowPopup()
        {
            // Rows are refilled, sorted and hidden before the base class shows the popup, so the
            // popup appears with the rows transparent until FadeInRows runs.
            UpdateRows();

            base.ShowPopup();
        }

        /// <summary>
        /// Fade in rows one-by-one.
        /// </summary>
        public void FadeInRows()
        {
            for (int i = 0; i < rows.Length; i++)
            {
                // The order of animation for rows is 4.3.2.1.
                float delay = ((rows.Length - i - 1) * fadeInDelay);
                // The delay is counted from the bottom of the sorted array. With 4 rows and 2 s
                // per step, index 3 (lowest VP) starts at 0 s, then index 2 at 2 s, index 1 at 4 s
                // and index 0 (highest VP) at 6 s.
                rows[i].FadeIn(delay);
            }
        }

        // ----------------------------------------------------------------------
        /// <summary>
        /// Prepare object references.
        /// </summary>
        protected override void PrepareReferences()
        {
            base.PrepareReferences();

            buttonText = transform.Find("Popup/CloseButton").GetComponentInChildren<tk2dTextMesh>();
        }

        /// <summary>
        /// Create rows with player stats.
        /// </summary>
        private void CreatePlayerRows()
        {
            // The array size is fixed here to the current player count. UpdateRows later indexes
            // it with that same count.
            rows = new EndOfEraSummaryPopupPlayerRowController[GameState.Instance.Players.Length];
            GameObject rowParent = gameObject.transform.Find("Popup/Table/Players").gameObject;
            for (int i = 0; i < GameState.Instance.Players.Length; i++)
            {
                GameObject newRow = Instantiate(PlayerRowPrefab);
                // Assigning the parent keeps the world transform, so the local scale is reset to
                // one afterwards to match the table.
                newRow.transform.parent = rowParent.transform;
                newRow.transform.localScale = Vector3.one;
                rows[i] = newRow.GetComponent<EndOfEraSummaryPopupPlayerRowController>();
            }

            UpdateRows();
        }

        /// <summary>
        /// Update rows.
        /// </summary>
        private void UpdateRows()
        {
            // Rows are refilled by index from GameState. Because the previous sort reordered the
            // array, a row object may get a different player on each call. The sort below then
            // puts the rows back in score order.
            for (int i = 0; i < GameState.Instance.Players.Length; i++)
            {
                rows[i].Player = GameState.Instance.Players[i];
                rows[i].UpdatePlayer();
            }

            // Sort by scores.
            Array.Sort(rows, ((first, second) =>
            {
                // Negating the comparison gives descending VP. Array.Sort is not stable, so the
                // order of players with equal VP is not fixed.
                return -first.Player.VP.CompareTo(second.Player.VP);
            })
            );

            // Position rows accordingly.
            for (int i = 0; i < rows.Length; i++)
            {
                // Each row sits 100 units below the previous one, starting at y 140: 140, 40, -60,
                // -160 for four rows. The following call makes each row transparent again.
                rows[i].transform.localPosition = new Vector3(0f, 140 - (i * 100), 0f);
                // Hide the row first.
                rows[i].HideRow();
            }
        }
    }
}

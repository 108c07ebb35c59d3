/*
 * Shows one entry of an action list: a player avatar plus up to two action lines, each with a
 * matching card line. Assigning Actions stores the list and at once refreshes the avatar from the
 * first action's player and the texts from the grouped actions. The child sprites and text meshes
 * are found by name in Awake, so Actions must not be assigned before Awake has run.
 * EnableHighlight and SetRoundInfo change only the background alpha and the round text.
 */
using BrassInternals;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace BrassUnity
{
    public class ActionListItemController : MonoBehaviour
    {
        /// <summary>
        /// Actions currently shown. SetIcon reads element 0, so assigning an empty list throws
        /// rather than showing a blank entry.
        /// </summary>
        private List<Action> actions;

        public List<Action> Actions
        {
            get { return actions; }
            set
            {
                actions = value;

                // Both refreshes run on every assignment, including when the same list is assigned
                // again. The icon is set before the texts.
                SetIcon();
                SetText();
            }
        }

        // References.
        private tk2dSlicedSprite Background;
        private tk2dSprite PlayerIcon;
        private tk2dTextMesh RoundInfoText;
        private tk2dTextMesh ActionText01;
        private tk2dTextMesh ActionText02;
        private tk2dTextMesh CardText01;
        private tk2dTextMesh CardText02;

        // ----------------------------------------------------------------------
        private void Awake()
        {
            // The references must be resolved here, before any Actions assignment reaches SetIcon
            // or SetText, which use them.
            PrepareReferences();
        }

        /// <summary>
        /// Enable(disable) highlighting
        /// </summary>
        /// <param name="enable"></param>
        public void EnableHighlight(bool enable)
        {
            if(enable)
            {
                // Highlight is a white tint at 30% alpha. Disabling it sets alpha to 0, so the
                // background turns fully transparent but stays active.
                Background.color = new Color(1f, 1f, 1f, 0.3f);
            }
            else
            {
                Background.color = new Color(1f, 1f, 1f, 0f);
            }
        }

        /// <summary>
        /// Set round info.
        /// </summary>
        /// <param name="text"></param>
        public void SetRoundInfo(string text)
        {
            RoundInfoText.text = text;
        }

        // ----------------------------------------------------------------------
        /// <summary>
        /// Prepare references.
        /// </summary>
        private void PrepareReferences()
        {
            // Each lookup uses an exact child name. If a child is renamed or missing, Find returns
            // null and the GetComponent call throws.
            Background = gameObject.transform.Find("Background").GetComponent<tk2dSlicedSprite>();
            PlayerIcon = gameObject.transform.Find("PlayerIcon").GetComponent<tk2dSprite>();
            RoundInfoText = gameObject.transform.Find("RoundInfoText").GetComponent<tk2dTextMesh>();
            ActionText01 = gameObject.transform.Find("ActionText01").GetComponent<tk2dTextMesh>();
            ActionText02 = gameObject.transform.Find("ActionText02").GetComponent<tk2dTextMesh>();
            CardText01 = gameObject.transform.Find("CardText01").GetComponent<tk2dTextMesh>();
            CardText02 = gameObject.transform.Find("CardText02").GetComponent<tk2dTextMesh>();
        }

        /// <summary>
        /// Set icon image.
        /// </summary>
        private void SetIcon()
        {
            // Only the player of the first action picks the avatar. The players of later actions
            // are not read.
            string iconSpriteName = UIHelper.GetPlayerAvatarBigImageName(actions[0].GetPlayer());
            PlayerIcon.SetSprite(iconSpriteName);
        }

        /// <summary>
        /// Set actions and card texts.
        /// </summary>
        private void SetText()
        {
            string actionText01 = string.Empty;
            string actionText02 = string.Empty;
            string cardText01 = string.Empty;
            string cardText02 = string.Empty;

            // Both converters receive the same grouped list, and their results are read in
            // parallel by index: arr[i] fills the action line and cardNamesOnly[i] fills the card
            // line of the same slot.
            List<List<Action>> groupedActions = GameLogic.GroupActions(actions);
            string[] arr = ActionToTextConverter.GetActionsTextForNewspaper(groupedActions);
            string[] cardNamesOnly = ActionToTextConverter.GetCardName(groupedActions);

            // if at least 1 action
            if (arr != null && arr.Length > 0 && arr[0] != null)
            {
                actionText01 = arr[0];
                // If a card name is missing, cardText01 stays empty but the card line is still
                // formatted, so it shows the localized template with an empty argument.
                if (cardNamesOnly != null && cardNamesOnly.Length > 0 && cardNamesOnly[0] != null)
                {
                    cardText01 = cardNamesOnly[0];
                }

                // The localized GAME_LOG_ACTION_TEXT string acts as a composite format string with
                // the action text as its argument. Invariant culture keeps the formatting the same
                // on every device.
                ActionText01.text = string.Format(
                    CultureInfo.InvariantCulture,
                    Language.Get("GAME_LOG_ACTION_TEXT", "Game"),
                    actionText01
                    );
                CardText01.text = string.Format(
                    CultureInfo.InvariantCulture,
                    Language.Get("GAME_LOG_CARD_TEXT", "Game"),
                    cardText01
                    );
            }
            else
            {
                // Clearing both lines keeps text from an earlier Actions assignment from staying
                // on screen when there is no first group.
                ActionText01.text = string.Empty;
                CardText01.text = string.Empty;
            }

            // if at least 2 actions
            if (arr != null && arr.Length > 1 && arr[1] != null)
            {
                actionText02 = arr[1];
                if (cardNamesOnly != null && cardNamesOnly.Length > 1 && cardNamesOnly[1] != null)
                {
                    cardText02 = cardNamesOnly[1];
                }

                ActionText02.text = string.Format(
                    CultureInfo.InvariantCulture,
                    Language.Get("GAME_LOG_ACTION_TEXT", "Game"),
                    actionText02
                    );
                CardText02.text = string.Format(
                    CultureInfo.InvariantCulture,
                    Language.Get("GAME_LOG_CARD_TEXT", "Game"),
                    cardText02
                    );
            }
            else
            {
                // Same reset as above, so a list that shrinks from two groups to one leaves no
                // stale second line.
                ActionText02.text = string.Empty;
                CardText02.text = string.Empty;
            }
        }
    }
}

/*
 * Wires the action panel in Awake by pairing each button name in ActionButtonNames with the
 * GameplayView handler at the same index. Every tap passes through a touch flag that DisableTouch
 * and EnableTouch switch together with the buttons' colliders. HideActions and ShowActions tween
 * the panel between the local position captured in Awake and that position plus hiddenOffset.
 */
using BrassInternals;
using Holoville.HOTween;
using UnityEngine;

namespace BrassUnity
{
    /// <summary>
    /// The panel of the six action buttons (Pass, Loan, Develop, Sell cotton, Build, Connect). A tap on a button goes to
    /// the GameplayView handler of that action; the panel slides away while a checklist is shown.
    /// </summary>
    public class ActionsController : MonoBehaviour
    {
        // The scene's names, which the tutorial unblocks (Pass, unnamed there, follows them).
        public static readonly string[] ActionButtonNames = { "06. ActionPass", "05. ActionTakeLoan", "04. ActionDevelop", "03. ActionShip", "01. ActionBuildIndustry", "02. ActionBuildConnection" };

        /// <summary>
        /// Added to the visible position to get the hidden one. For example, a panel that wakes at
        /// (0, 50, 0) slides to (0, -150, 0).
        /// </summary>
        [SerializeField]
        private Vector3 hiddenOffset = new Vector3(0f, -200f, 0f);

        /// <summary>
        /// Looked up by the object name 02_UI in Awake, so that object needs a GameplayView by
        /// then; without it, building the handler array fails.
        /// </summary>
        private GameplayView GameplayView;
        private tk2dUIItem[] ActionButtons;
        private tk2dSprite ConnectIcon;
        private Vector3 visiblePosition;
        /// <summary>
        /// Checked inside each click lambda as well as through the colliders, so a tap is dropped
        /// while touch is off even if a click still arrives.
        /// </summary>
        private bool isTouchEnabled = true;

        void Awake()
        {
            PrepareReferences();
            // Taken after the references are prepared. ShowActions always returns to this spot,
            // and repeated hides or shows simply tween again to the same target.
            visiblePosition = transform.localPosition;
        }

        void PrepareReferences()
        {
            GameplayView = GameObject.Find("02_UI").GetComponent<GameplayView>();
            // The order must match ActionButtonNames: index 0 pairs the Pass button with
            // ActionPassClickHandler, and so on through index 5, the connection button with
            // ActionConnectClickHandler.
            System.Action[] clickHandlers = { GameplayView.ActionPassClickHandler, GameplayView.ActionLoanClickHandler, GameplayView.ActionDevelopClickHandler,
                GameplayView.ActionShipCottonClickHandler, GameplayView.ActionBuildClickHandler, GameplayView.ActionConnectClickHandler };
            ActionButtons = new tk2dUIItem[ActionButtonNames.Length];
            for (int i = 0; i < ActionButtonNames.Length; i++)
            {
                // Copied into a local on each pass of the loop so that every lambda keeps its own
                // handler rather than sharing the loop index.
                System.Action clickHandler = clickHandlers[i];
                // Find returns null for a missing child, so a renamed button makes this line throw
                // in Awake.
                ActionButtons[i] = transform.Find(ActionButtonNames[i]).GetComponent<tk2dUIItem>();
                ActionButtons[i].OnClick += () =>
                {
                    if (isTouchEnabled)
                    {
                        clickHandler();
                    }
                };
            }
            ConnectIcon = transform.Find("02. ActionBuildConnection/Icon").GetComponent<tk2dSprite>();
        }

        public void HideActions()
        {
            HOTween.To(transform, GameUIProperties.ActionsSlideTime, new TweenParms().Prop("localPosition", visiblePosition + hiddenOffset).Ease(EaseType.EaseInQuad));
        }

        public void ShowActions(float delay)
        {
            HOTween.To(transform, GameUIProperties.ActionsSlideTime, new TweenParms().Delay(delay).Prop("localPosition", visiblePosition).Ease(EaseType.EaseOutQuad));
        }

        public void EnableTouch(bool isTutorialInProgress)
        {
            // Restores both the flag and every button's collider, undoing each change that
            // DisableTouch makes.
            isTouchEnabled = true;
            foreach (tk2dUIItem button in ActionButtons)
            {
                button.GetComponent<Collider>().enabled = true;
            }
        }

        public void DisableTouch()
        {
            isTouchEnabled = false;
            foreach (tk2dUIItem button in ActionButtons)
            {
                button.GetComponent<Collider>().enabled = false;
            }
        }

        public void SetupProperConnectionIcon()
        {
            // Only the Rail period gets the rail icon; every other period shows the canal icon.
            ConnectIcon.SetSprite(GameState.Instance.Period == Periods.Rail ? "action_rail" : "action_canal");
        }
    }
}

/*
 * Drives a yes/no question popup whose text, button labels, icon and two click callbacks are
 * filled in by one of several Setup methods before the popup is shown. Awake resolves the child
 * objects by path, and Start wires both buttons once to OnOkClicked and OnCancelClicked. Each
 * Setup method writes the localized title, question and button captions, sets the icon's
 * visibility, stores the caller's two callbacks and then calls ShowPopup. A click only forwards to
 * whichever callback pair the latest Setup call stored.
 */
using System;
using DG.Tweening;
using UnityEngine;

namespace BrassUnity
{
    public class QuestionPopupController : GenericPopupController
    {
        /// <summary>
        /// Scene references filled by PrepareReferences; they stay null until Awake has run, so no
        /// Setup or helper method can be used earlier.
        /// </summary>
        GameObject QuestionText;
        tk2dUIItem CancelButton;
        tk2dUIItem OkButton;
        GameObject Image;

        /// <summary>
        /// Overwritten by every Setup call, so only the callbacks of the most recent Setup run on a
        /// click.
        /// </summary>
        Action confirmButtonClickedHandler;
        Action cancelButtonClickedHandler;
        
        /// <summary>
        /// Resolving references here, before Start, means the button objects already exist when
        /// Start subscribes to them.
        /// </summary>
        private void Awake()
        {
            PrepareReferences();
        }
        
        /// <summary>
        /// Subscribing once here, rather than in each Setup method, keeps reopening the popup from
        /// adding duplicate click handlers.
        /// </summary>
        private void Start()
        {
            OkButton.OnClick += OnOkClicked;
            CancelButton.OnClick += OnCancelClicked;
        }

        /// <summary>
        /// Every Setup method follows the same order: texts, button labels, icon state, callbacks,
        /// and ShowPopup last, so the popup appears already filled in.
        /// </summary>
        public void SetupForBuildWithTwoActionsPopup(Action onConfirm, Action onCancel)
        {
            SetTitle(Language.Get("BUILD_WITH_TWO_ACTION_POPUP_TITLE", "Game"));
            SetQuestion(Language.Get("BUILD_WITH_TWO_ACTION_POPUP_INFO", "Game"));
            // The first argument labels the cancel button and the second labels the OK button.
            SetButtons(Language.Get("CLOSE_BUTTON", "Game"), Language.Get("BUILD_BUTTON", "Game"));
            HideIcon();
            confirmButtonClickedHandler = onConfirm;
            cancelButtonClickedHandler = onCancel;
            ShowPopup();
        }

        public void SetupForBuildAnotherConnectionPopup(Action onConfirm, Action onCancel)
        {
            SetTitle(Language.Get("BUILD_2ND_CONNECTION_POPUP_TITLE", "Game"));
            SetQuestion(Language.Get("BUILD_2ND_CONNECTION_POPUP_INFO", "Game"));
            SetButtons(Language.Get("CLOSE_BUTTON", "Game"), Language.Get("BUILD_BUTTON", "Game"));
            ShowTrackIcon();
            confirmButtonClickedHandler = onConfirm;
            cancelButtonClickedHandler = onCancel;
            ShowPopup();
        }
            
        public void SetupForDevelopAnotherIndustryPopup(Action onConfirm, Action onCancel)
        {
            SetTitle(Language.Get("DEVELOP_2ND_TIME_POPUP_TITLE", "Game"));
            SetQuestion(Language.Get("DEVELOP_2ND_TIME_POPUP_INFO", "Game"));
            SetButtons(Language.Get("CLOSE_BUTTON", "Game"), Language.Get("DEVELOP_BUTTON", "Game"));
            ShowDevelopIcon();
            confirmButtonClickedHandler = onConfirm;
            cancelButtonClickedHandler = onCancel;
            ShowPopup();
        }

        /// <summary>
        /// sellCottonActionsLeft is shown inside the localized question text.
        /// </summary>
        public void SetupForSellAnotherCottonPopup(int sellCottonActionsLeft, Action onConfirm, Action onCancel)
        {
            SetTitle(Language.Get("SELL_MORE_COTTON_POPUP_TITLE", "Game"));
            // The localized text acts as a format pattern. For example, a value of 3 is formatted
            // with "D" and the invariant culture to "3", and that string replaces the {0}
            // placeholder in the pattern.
            SetQuestion(String.Format(System.Globalization.CultureInfo.InvariantCulture, Language.Get("SELL_MORE_COTTON_POPUP_INFO", "Game"), sellCottonActionsLeft.ToString("D", System.Globalization.CultureInfo.InvariantCulture)));
            SetButtons(Language.Get("CLOSE_BUTTON", "Game"), Language.Get("SELL_COTTON_BUTTON", "Game"));
            ShowSellCottonIcon();
            confirmButtonClickedHandler = onConfirm;
            cancelButtonClickedHandler = onCancel;
            ShowPopup();
        }
        
        public void SetupForAllowPushNotificationPopup(Action onConfirm, Action onCancel)
        {
            SetTitle(Language.Get("ALLOW_FOR_PUSH_NOTIFICATION_POPUP_TITLE", "MainMenu"));
            SetQuestion(Language.Get("ALLOW_FOR_PUSH_NOTIFICATION_POPUP_INFO", "MainMenu"));
            SetButtons(Language.Get("NO_THANKS_BUTTON", "Game"), Language.Get("ENABLE_BUTTON", "Game"));
            HideIcon();
            confirmButtonClickedHandler = onConfirm;
            cancelButtonClickedHandler = onCancel;
            ShowPopup();
        }

        public void SetupForAllowEmailNotificationPopup(Action onConfirm, Action onCancel)
        {
            SetTitle(Language.Get("ALLOW_FOR_EMAIL_NOTIFICATION_POPUP_TITLE", "MainMenu"));
            SetQuestion(Language.Get("ALLOW_FOR_EMAIL_NOTIFICATION_POPUP_INFO", "MainMenu"));
            SetButtons(Language.Get("NO_THANKS_BUTTON", "Game"), Language.Get("ENABLE_BUTTON", "Game"));
            HideIcon();
            confirmButtonClickedHandler = onConfirm;
            cancelButtonClickedHandler = onCancel;
            ShowPopup();
        }
        
        public void SetupForFirstPlayTutorialPopup(Action onConfirm, Action onCancel)
        {
            SetTitle(Language.Get("FIRST_PLAY_TUTORIAL_TITLE", "MainMenu"));
            SetQuestion(Language.Get("FIRST_PLAY_TUTORIAL_QUESTION", "MainMenu"));
            // The confirm button reuses the title key as its caption.
            SetButtons(Language.Get("NO_THANKS_BUTTON", "Game"), Language.Get("FIRST_PLAY_TUTORIAL_TITLE", "MainMenu"));
            HideIcon();
            confirmButtonClickedHandler = onConfirm;
            cancelButtonClickedHandler = onCancel;
            ShowPopup();
        }
        
        public void SetupForSavedGameOverridePopup(Action onConfirm, Action onCancel)
        {
            SetTitle(Language.Get("SAVED_GAME_OVERRIDE_TITLE", "MainMenu"));
            SetQuestion(Language.Get("SAVED_GAME_OVERRIDE_QUESTION", "MainMenu"));
            SetButtons(Language.Get("NO_THANKS_BUTTON", "Game"), Language.Get("SAVED_GAME_OVERRIDE_CONFIRM_BUTTON", "MainMenu"));
            HideIcon();
            confirmButtonClickedHandler = onConfirm;
            cancelButtonClickedHandler = onCancel;
            ShowPopup();
        }
        
        public void SetupForExitGamePopup(Action onConfirm, Action onCancel)
        {
            SetTitle(Language.Get("EXIT_GAME_TITLE", "MainMenu"));
            SetQuestion(Language.Get("EXIT_GAME_QUESTION", "MainMenu"));
            SetButtons(Language.Get("NO_THANKS_BUTTON", "Game"), Language.Get("EXIT_GAME_CONFIRM_BUTTON", "MainMenu"));
            HideIcon();
            confirmButtonClickedHandler = onConfirm;
            cancelButtonClickedHandler = onCancel;
            ShowPopup();
        }
        
        public void SetupForCantSendActionsPopup(Action onConfirm, Action onCancel)
        {
            SetTitle(Language.Get("NETWORK_PROBLEM_TITLE", "MainMenu"));
            SetQuestion(Language.Get("NETWORK_PROBLEM_QUESTION", "MainMenu"));
            // The cancel button carries the exit caption and the OK button carries the retry
            // caption.
            SetButtons(Language.Get("EXIT_GAME_CONFIRM_BUTTON", "MainMenu"), Language.Get("NETWORK_PROBLEM_RETRY", "MainMenu"));
            HideIcon();
            confirmButtonClickedHandler = onConfirm;
            cancelButtonClickedHandler = onCancel;
            ShowPopup();
        }

        /// <summary>
        /// Requires an earlier Setup call with a non-null onConfirm; otherwise invoking the unset
        /// delegate throws a NullReferenceException.
        /// </summary>
        public void OnOkClicked()
        {
            confirmButtonClickedHandler();
        }

        /// <summary>
        /// Same precondition as OnOkClicked, applied to the onCancel callback.
        /// </summary>
        public void OnCancelClicked()
        {
            cancelButtonClickedHandler();
        }
        
        /// <summary>
        /// Runs the base lookup first, then finds its own children under the "Popup" object. If a
        /// path is missing, Transform.Find returns null and the chained member access throws during
        /// Awake.
        /// </summary>
        protected override void PrepareReferences()
        {
            base.PrepareReferences();
            
            // Stores the GameObject rather than its tk2dTextMesh, so SetQuestion looks up the
            // component again on each call.
            QuestionText = gameObject.transform.Find("Popup/QuestionText").gameObject;
            CancelButton = gameObject.transform.Find("Popup/CancelButton").GetComponent<tk2dUIItem>();
            OkButton = gameObject.transform.Find("Popup/OkButton").GetComponent<tk2dUIItem>();
            Image = gameObject.transform.Find("Popup/Image").gameObject;
        }

        void SetQuestion(string question)
        {
            QuestionText.GetComponent<tk2dTextMesh>().text = question;
        }

        /// <summary>
        /// Each button's caption is the first tk2dTextMesh found in that button's children.
        /// </summary>
        void SetButtons(string cancelButtonText, string okButtonText)
        {
            CancelButton.GetComponentInChildren<tk2dTextMesh>().text = cancelButtonText;
            OkButton.GetComponentInChildren<tk2dTextMesh>().text = okButtonText;

            // Runs after the caption is assigned so the shrinker acts on the new text. Only the OK
            // label is passed through LongTextShrinker; the cancel label is set as it is.
            OkButton.GetComponentInChildren<LongTextShrinker>().Shrink();
        }
        
        /// <summary>
        /// Used by the popups that show no icon, so a sprite left by an earlier icon popup is not
        /// visible.
        /// </summary>
        void HideIcon()
        {
            Image.SetActive(false);
        }
        
        /// <summary>
        /// Reactivates the image, because an earlier HideIcon call may have disabled it, and then
        /// assigns the sprite by name on the first tk2dSprite found under it.
        /// </summary>
        void ShowTrackIcon()
        {
            Image.SetActive(true);
            tk2dSprite mySprite = Image.GetComponentInChildren<tk2dSprite>();
            mySprite.SetSprite("Transparent");
        }
        
        void ShowDevelopIcon()
        {
            Image.SetActive(true);
            tk2dSprite mySprite = Image.GetComponentInChildren<tk2dSprite>();
            mySprite.SetSprite("Transparent");
        }
        
        void ShowSellCottonIcon()
        {
            Image.SetActive(true);
            tk2dSprite mySprite = Image.GetComponentInChildren<tk2dSprite>();
            mySprite.SetSprite("Transparent");
        }
    }
}

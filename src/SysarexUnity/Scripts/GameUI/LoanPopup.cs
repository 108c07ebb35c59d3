/*
 * Slides a loan popup into view, lets the current player pick a loan of 10, 20 or 30, and reports
 * the result through events. Awake resolves the child objects, and Start builds the money track
 * from a prefab, so both must run before ShowLoanPopup is called. Showing resets the choice,
 * refreshes the player's cash and income, enables only the amounts the income track position
 * allows, and tweens the popup to y=0. Each amount handler clears the other two buttons, stores
 * the amount, enables confirm and previews it on the money track. Confirm raises the event with
 * the stored amount, and IsLoanPopupVisible changes only when a show or hide tween completes.
 */
using System;
using Holoville.HOTween;
using BrassInternals;
using UnityEngine;

namespace BrassUnity
{
	///<summary>
	///Popup for choosing and confirming a loan.
	///</summary>
	public class LoanPopupController : GenericPopupController
	{
        /// <summary>
        /// Instantiated once in CreateMoneyTrack; it must carry a MoneyTrackController, because the
        /// component is used without a null check.
        /// </summary>
        public GameObject MoneyTrackPrefab;

        private KeyboardInputManager KeyboardInputManager;

        private MoneyTrackController moneyTrackController;

        private FadeController FadeController;
        private GameObject Popup;
		private ButtonDownPressComponent Loan10;
		private ButtonDownPressComponent Loan20;
        private ButtonDownPressComponent Loan30;
        private tk2dSprite PlayerIcon;
        private tk2dTextMesh PlayerMoney;
        private tk2dTextMesh PlayerIncome;
        private GameObject confirmButton;

        /// <summary>
        /// Amount of the last loan button pressed, or 0 before any press; ShowLoanPopup sets it
        /// back to 0 and OnConfirmClicked passes it on unchanged.
        /// </summary>
        private int currentLoanAmount;

        public delegate void LoanPopupCancelClickedHandler();
        /// <summary>
        /// The events start with empty delegates, so they can be raised without a null check when
        /// no listener is attached.
        /// </summary>
        public event LoanPopupCancelClickedHandler LoanPopupCancelClicked = delegate { };
        public delegate void LoanPopupLoanConfirmClickedHandler(int loanAmount);
        public event LoanPopupLoanConfirmClickedHandler LoanPopupLoanConfirmClicked = delegate { };
        /// <summary>
        /// Raised after any amount button is chosen and carries no amount; listeners needing the
        /// value must get it some other way.
        /// </summary>
        public event System.Action LoanAmountSelected = delegate { };

        /// <summary>
        /// Off-screen y that the popup hides at; only SwitchOrientation sets it, so it stays 0
        /// until that has run.
        /// </summary>
        private float PopoupYLocalPosition { get; set; }

		/// <summary>
		/// Initialization method.
		/// </summary>
		protected void Awake()
		{
            // References are resolved in Awake so they exist before Start and before other
            // components call in.
            PrepareReferences();
            currentLoanAmount = 0;
		}

        protected void Start()
        {
            IsLoanPopupVisible = false;
            // Start creates moneyTrackController, which ShowLoanPopup, HideLoanPopup and the
            // effect helpers dereference, so those must not run before Start.
            this.CreateMoneyTrack();
            this.UpdatePlayerInfo();
        }

        public bool IsLoanPopupVisible
        {
            get;
            set;
        }

        public void ShowLoanPopup()
        {
            // Every showing starts with no amount chosen and confirm disabled, so a confirm always
            // needs a fresh press.
            currentLoanAmount = 0;
            this.UpdatePlayerInfo();
            this.DisableConfirmButton();
            this.Loan10.ResetButton();
            this.Loan20.ResetButton();
            this.Loan30.ResetButton();
            // This runs after the ResetButton calls so the allowed or disallowed state is what the
            // player finally sees.
            this.DisableInvalidLoanButtons();
            this.moneyTrackController.ScrollToCurrentPlayer();

            // The stack pushes, the fade and the tween run only while the popup is not marked
            // visible; that flag becomes true only when the tween finishes.
            if ( !IsLoanPopupVisible )
            {
                // The scrollable area is pushed before the view, and HideLoanPopup pops them in
                // that same order.
                this.KeyboardInputManager.PushScrollableAreaComponentToStack(this.moneyTrackController.ScrollableAreaComponent);
                KeyboardInputManager.PushViewToStack(this);
                FadeController.FadeIn(GameUIProperties.FadeAmountForPopups);

                // Only y is tweened, to 0; x and z are copied from the current position, and the
                // flag is set in ShowLoanPopupComplete.
                HOTween.To(Popup.transform, GameUIProperties.IndustriesDetailsPopupShowTime, new TweenParms().Prop(
                    "localPosition", new Vector3(Popup.transform.localPosition.x, 0f, Popup.transform.localPosition.z)).Ease(EaseType.EaseInOutQuad).OnComplete(ShowLoanPopupComplete));
            }
        }

        public void HideLoanPopup()
        {
            if ( IsLoanPopupVisible )
            {
                this.KeyboardInputManager.PopScrollableAreaComponentFromStack(this.moneyTrackController.ScrollableAreaComponent);
                KeyboardInputManager.PopViewFromStack(this);
                FadeController.FadeOut(0f);

                // The popup slides back to PopoupYLocalPosition; HideLoanPopupComplete then clears
                // the preview and the flag.
                HOTween.To(Popup.transform, GameUIProperties.IndustriesDetailsPopupShowTime, new TweenParms().Prop(
                    "localPosition", new Vector3(Popup.transform.localPosition.x, PopoupYLocalPosition, Popup.transform.localPosition.z)).Ease(EaseType.EaseInOutQuad).OnComplete(HideLoanPopupComplete));
            }
        }

        /// <summary>
        /// The hidden y is the upper-centre anchor's y plus the 378 window height plus a 20 margin;
        /// with the anchor at y=300 it is 698. A hidden popup is moved there at once, while a
        /// visible one keeps its place until the next hide.
        /// </summary>
        public void SwitchOrientation()
        {
            GameObject gameObject = GameObject.Find("02. Anchor (UpperCenter)").gameObject;
            float popupWindowHeight = 378f;
            PopoupYLocalPosition = gameObject.transform.localPosition.y + popupWindowHeight + 20;

            if (!IsLoanPopupVisible)
            {
                Popup.transform.localPosition = new Vector3(Popup.transform.localPosition.x, PopoupYLocalPosition, Popup.transform.localPosition.z);
            }
        }

		private void OnCancel()
		{
			// Hooked to CloseClicked in PrepareReferences; it only raises the event and does not
			// hide the popup.
			this.LoanPopupCancelClicked();
        }

        private void OnTakeLoan10()
        {
			// Clearing the other two buttons leaves at most one amount shown as pressed.
			this.Loan20.ResetButton();
			this.Loan30.ResetButton();
            currentLoanAmount = 10;
            this.EnableConfirmButton();
            // The money track receives the amount divided by ten: 1, 2 or 3 for 10, 20 or 30.
            this.ShowLoanEffect(1);
            this.LoanAmountSelected();
        }

        private void OnTakeLoan20()
        {
			this.Loan10.ResetButton();
			this.Loan30.ResetButton();
            currentLoanAmount = 20;
            this.EnableConfirmButton();
            this.ShowLoanEffect(2);
            this.LoanAmountSelected();
        }

        private void OnTakeLoan30()
        {
			this.Loan10.ResetButton();
			this.Loan20.ResetButton();
            currentLoanAmount = 30;
            this.EnableConfirmButton();
            this.ShowLoanEffect(3);
            this.LoanAmountSelected();
        }

        private void OnConfirmClicked()
        {
            // Confirm is only enabled after an amount handler runs, so the value sent is normally
            // 10, 20 or 30.
            this.LoanPopupLoanConfirmClicked(currentLoanAmount);
        }

		private void PrepareReferences()
		{
            // Paths are relative to this object; if a child is renamed, Find returns null and the
            // GetComponent call throws.
            FadeController = transform.Find("FadeObject").GetComponent<FadeController>();
            Popup = transform.Find("Popup").gameObject;

            // GetComponentInChildren also accepts a button component on the named object itself,
            // not only on a descendant.
            Loan10 = transform.Find("Popup/LoanButtons/Loan10").GetComponentInChildren<ButtonDownPressComponent>();
            Loan20 = transform.Find("Popup/LoanButtons/Loan20").GetComponentInChildren<ButtonDownPressComponent>();
            Loan30 = transform.Find("Popup/LoanButtons/Loan30").GetComponentInChildren<ButtonDownPressComponent>();
            confirmButton = transform.Find("Popup/ConfirmButton").gameObject;

            PlayerIcon = transform.Find("Popup/PlayerSummary/PlayerIcon").GetComponent<tk2dSprite>();
            PlayerMoney = transform.Find("Popup/PlayerSummary/Money").GetComponent<tk2dTextMesh>();
            PlayerIncome =transform.Find("Popup/PlayerSummary/Income").GetComponent<tk2dTextMesh>();

            KeyboardInputManager = GameObject.Find("00_Scene/KeyboardInputManager").GetComponent<KeyboardInputManager>();

            // Subscribed once, in Awake, so cancel fires once per close click.
            this.CloseClicked += this.OnCancel;
        }

         private void CreateMoneyTrack()
        {
            GameObject track = transform.Find("Popup/Track").gameObject;

            // The new track is parented under Popup/Track at the local origin, so its position
            // follows the popup's tween.
            GameObject moneyTrackGameObject = UnityEngine.Object.Instantiate(this.MoneyTrackPrefab) as GameObject; ;
            moneyTrackGameObject.transform.parent = track.transform;
            moneyTrackGameObject.transform.localPosition = Vector3.zero;
            this.moneyTrackController = moneyTrackGameObject.GetComponent<MoneyTrackController>();

            this.moneyTrackController.UpdateTrack();
        }

        private void ShowLoanPopupComplete()
        {
            IsLoanPopupVisible = true;
        }

        private void HideLoanPopupComplete()
        {
            // The preview is cleared only after the slide-out ends, so it stays visible while the
            // popup moves away.
            ClearLoanEffect();
            IsLoanPopupVisible = false;
        }

        private void DisableConfirmButton()
        {
			foreach ( var component in this.confirmButton.GetComponentsInChildren<ButtonDisableComponent>() )
			{
				component.DisableButton();
			}
        }

        private void EnableConfirmButton()
        {
			foreach ( var component in this.confirmButton.GetComponentsInChildren<ButtonDisableComponent>() )
			{
				component.EnableButton(true);
			}
        }

        private void ShowLoanEffect(int amount)
        {
            moneyTrackController.ShowLoanEffect(amount);
        }

        private void ClearLoanEffect()
        {
            moneyTrackController.ClearLoanEffect();
        }

        private void DisableInvalidLoanButtons()
        {
            // The income track position decides which amounts are allowed: 0 allows none, 1 allows
            // only 10, 2 allows 10 and 20, and any other value allows all three. For example,
            // position 2 enables Loan10 and Loan20 and disables Loan30.
            if (GameLogic.CurrentPlayer().IncomeTrackPosition == 0)
            {
				foreach ( var component in this.Loan10.GetComponentsInChildren<ButtonDisableComponent>() )
				{
					component.DisableButton();
				}

				foreach ( var component in this.Loan20.GetComponentsInChildren<ButtonDisableComponent>() )
				{
					component.DisableButton();
				}
                
                foreach ( var component in this.Loan30.GetComponentsInChildren<ButtonDisableComponent>() )
				{
					component.DisableButton();
				}
            }
            else if (GameLogic.CurrentPlayer().IncomeTrackPosition == 1)
            {
				foreach ( var component in this.Loan10.GetComponentsInChildren<ButtonDisableComponent>() )
				{
					component.EnableButton(true);
				}

				foreach ( var component in this.Loan20.GetComponentsInChildren<ButtonDisableComponent>() )
				{
					component.DisableButton();
				}
                foreach ( var component in this.Loan30.GetComponentsInChildren<ButtonDisableComponent>() )
				{
					component.DisableButton();
				}
            }
            else if (GameLogic.CurrentPlayer().IncomeTrackPosition == 2)
            {
				foreach ( var component in this.Loan10.GetComponentsInChildren<ButtonDisableComponent>() )
				{
					component.EnableButton(true);
				}

				foreach ( var component in this.Loan20.GetComponentsInChildren<ButtonDisableComponent>() )
				{
					component.EnableButton(true);
				}

                foreach ( var component in this.Loan30.GetComponentsInChildren<ButtonDisableComponent>() )
				{
					component.DisableButton();
				}
            }
            else
            {
				foreach ( var component in this.Loan10.GetComponentsInChildren<ButtonDisableComponent>() )
				{
					component.EnableButton(true);
				}

				foreach ( var component in this.Loan20.GetComponentsInChildren<ButtonDisableComponent>() )
				{
					component.EnableButton(true);
				}

                foreach ( var component in this.Loan30.GetComponentsInChildren<ButtonDisableComponent>() )
				{
					component.EnableButton(true);
				}
            }
        }
        private void UpdatePlayerInfo()
        {
            Player currentPlayer = GameLogic.CurrentPlayer();
            this.PlayerIcon.SetSprite(UIHelper.GetPlayerAvatarBigImageName(currentPlayer));
            // Concatenating with string.Empty turns the integer into its decimal text.
            this.PlayerMoney.text = string.Empty + currentPlayer.Cash;
            this.PlayerIncome.text = string.Empty + currentPlayer.Income;
        }
	}
}

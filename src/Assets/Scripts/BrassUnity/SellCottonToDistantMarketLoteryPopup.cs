/*
 * Drives a popup of covered lottery buttons that reveal distant-market amounts. ShowPopup covers
 * every button, uncovers one button for each discarded distant-market card already in the game
 * state, and opens the pick with only Cancel visible. The first click on a covered button
 * remembers that button and raises ConfirmAction. Outside code then calls StartLotery with the
 * amount. That call spins the button down to zero scale, writes the amount, spins it back, and
 * then either enables the Close button or waits two seconds and closes the popup. The
 * lotteryEnabled flag is what ties the click, cancel and close paths together.
 */
using System;
using System.Linq;
using Holoville.HOTween;
using UnityEngine;

namespace BrassUnity
{
	public class SellCottonToDistantMarketLoteryPopup : GenericPopupController
	{
		public GameObject[] lotteryButtons;

		/// <summary>
		/// Both events start with an empty delegate, so invoking them never hits a null.
		/// </summary>
		public event ConfirmActionHandler ConfirmAction = delegate {
			// default empty handler for running via editor
		};

		public event CancelActionHandler CancelAction = delegate {
			// default empty handler for running via editor
		};

		public delegate void ConfirmActionHandler();
		public delegate void CancelActionHandler();

		/// <summary>
		/// Set by a click, or by the fallback in AnimateUncover, and cleared by Uncover(int) once
		/// the amount is written.
		/// </summary>
		private GameObject lastClickedItem;

		private GameObject cancelButton;
		private GameObject closeButton;

		private ButtonDisableComponent closeButtonDisabler;

		/// <summary>
		/// True only from ShowPopup until the first lottery click or StartLotery. While it is true,
		/// clicks are accepted and Close acts as Cancel.
		/// </summary>
		private bool lotteryEnabled;

		private GameplayPresenter GameplayPresenter;

		private void Awake ()
		{
			lotteryEnabled = false;
			PrepareReferences ();
			// Shuffling in Awake gives each popup instance a random order of button positions.
			ShuffleLotteryButtons ();
		}

		private void Start ()
		{
			// Looked up on "02_UI" and read by RecoverGameState to check IsTurnReplay.
			GameplayPresenter = GameObject.Find ("02_UI").GetComponent<GameplayView> ().Presenter;
		}

		public override void ShowPopup (Action onComplete)
		{
			base.ShowPopup (onComplete);
			RecoverGameState ();
			// The true argument makes the move relative, so each show slides the popup 100 units
			// along x from wherever it currently sits.
			HOTween.To (Popup.transform, GameUIProperties.GenericPopupShowTime, new TweenParms ().Prop ("localPosition", new Vector3 (100f, 0f, 0f), true).Ease (EaseType.EaseInOutQuad));
			lotteryEnabled = true;
			cancelButton.SetActive (true);
			closeButton.SetActive (false);

			if (closeButtonDisabler != null) {
				closeButtonDisabler.DisableButton ();
			}

		}

		/// <summary>
		/// Closes the pick before animating, so further clicks are ignored and Close replaces
		/// Cancel.
		/// </summary>
		public void StartLotery (int amount, bool closeOnComplete)
		{
			lotteryEnabled = false;
			cancelButton.SetActive (false);
			closeButton.SetActive (true);
			AnimateUncover (amount, closeOnComplete);
		}

		public void CoverAndShuffleForRailEra ()
		{
			CoverAll ();
			ShuffleLotteryButtons ();
		}

		protected virtual void OnCancelClicked ()
		{
			wasCanceled = true;
			CancelAction ();
		}

		protected virtual void OnOkClicked ()
		{
			ConfirmAction ();
		}

		/// <summary>
		/// Fires by the prefab "Lottery_Button_Off", which has collider and button script assigned for YES and NO 
		/// </summary>
		public void OnLotteryClicked (tk2dUIItem item)
		{
			// Only the first click is taken. The flag is cleared after ConfirmAction, so a handler
			// that calls StartLotery right away still sees the same end state.
			if (lotteryEnabled) {
				lastClickedItem = item.gameObject;
				ConfirmAction ();
				lotteryEnabled = false;
			}
		}

		public override void OnCloseClicked()
		{            
			// While a pick is still open, closing counts as cancelling. After a draw, the popup
			// hides with wasCanceled set to false.
			if (lotteryEnabled)
			{
				OnCancelClicked();
			}
			else
			{	
				wasCanceled = false;
				HidePopup ();
			}
		}

		protected override void PrepareReferences ()
		{
			base.PrepareReferences ();
			cancelButton = gameObject.transform.Find ("Popup/CancelButton").gameObject;
			closeButton = gameObject.transform.Find ("Popup/CloseButton").gameObject;
			closeButtonDisabler = closeButton.GetComponentInChildren<ButtonDisableComponent>();
		}

		private void AnimateUncover (int amount, bool closeOnComplete)
		{         
			// When no button was clicked, the first button in the shuffled array whose collider is
			// still enabled is used, which means the first one still covered.
			if(lastClickedItem == null) {
				for (int i = 0; i < lotteryButtons.Length && lastClickedItem == null; i++) {
					if (lotteryButtons[i].GetComponent<Collider>().enabled) {
						lastClickedItem = lotteryButtons[i];
					}
				}
			}

			// The amount is swapped in by the callback between the two halves, while the button is
			// at zero scale. The spins use relative rotations of +360 and then -360.
			Sequence s = new Sequence();
			s.Append(HOTween.To(lastClickedItem.transform, GameUIProperties.GenericPopupShowTime, new TweenParms()
				.Prop("localScale", new Vector3(0f, 0f, 0f))
				.Prop("rotation", new Vector3(0f, 0f, 360f), true)
				.Ease(EaseType.EaseInOutQuad)));
			s.AppendCallback(delegate {
				Uncover(amount);
			});
			s.Append(HOTween.To(lastClickedItem.transform, GameUIProperties.GenericPopupShowTime, new TweenParms()
				.Prop("localScale", new Vector3(1f, 1f, 1f))
				.Prop("rotation", new Vector3(0f, 0f, -360f), true)
				.Ease(EaseType.EaseInOutQuad)));
			// In auto-close mode, a two-second pause keeps the revealed amount on screen before
			// the popup closes.
			if (closeOnComplete)
				s.AppendInterval(2f);
			s.AppendCallback(delegate {
				LotteryAnimationComplete(closeOnComplete);
			});
			s.Play();
		}

		private void CoverAll ()
		{
			foreach (GameObject lotteryButton in lotteryButtons) {
				Cover(lotteryButton);
			}
		}

		private void Cover(GameObject lotteryButton)
		{
			// Enabling the collider makes the button clickable again and marks it as covered for
			// the fallback search in AnimateUncover.
			lotteryButton.GetComponent<Collider>().enabled = true;
			tk2dTextMesh coveredText = lotteryButton.transform.Find("Button/CoveredText").GetComponent<tk2dTextMesh>();
			tk2dTextMesh uncoveredText = lotteryButton.transform.Find("Button/UncoveredText").GetComponent<tk2dTextMesh>();
			uncoveredText.text = "?";
			uncoveredText.color = GameUIProperties.TransparentColor;
			coveredText.color = GameUIProperties.NormalTextColor;
		}

		private void Uncover (int amount)
		{
			Uncover(amount, lastClickedItem);
			// Clearing the reference means the next draw falls back to a covered button unless the
			// player clicks one.
			lastClickedItem = null;
		}

		private void Uncover (int amount, GameObject lotteryButton)
		{
			// Disabling the collider stops this button from being clicked or chosen by the
			// fallback again.
			lotteryButton.GetComponent<Collider>().enabled = false;
			tk2dTextMesh coveredText = lotteryButton.transform.Find("Button/CoveredText").GetComponent<tk2dTextMesh>();
			tk2dTextMesh uncoveredText = lotteryButton.transform.Find("Button/UncoveredText").GetComponent<tk2dTextMesh>();
			uncoveredText.text = amount.ToString();
			coveredText.color = GameUIProperties.TransparentColor;
			uncoveredText.color = GameUIProperties.NormalTextColor;
		}

		/// <summary>
		/// When the popup closes on its own, OnCloseClicked runs while lotteryEnabled is false, so
		/// it takes the hide branch.
		/// </summary>
		private void LotteryAnimationComplete (bool closeOnComplete)
		{
			if (!closeOnComplete) {
				if (closeButtonDisabler != null) {
					closeButtonDisabler.EnableButton(true);
				}
			} else
				OnCloseClicked ();
		}

		/// <summary>
		/// Discarded cards fill buttons in order: card i goes to button i of the shuffled array.
		/// During a turn replay the newest card is left covered. For example, with 3 discarded
		/// cards and IsTurnReplay true, only buttons 0 and 1 are uncovered, showing the Change of
		/// the first two cards.
		/// </summary>
		private void RecoverGameState()
		{
			CoverAll();
			
			int discardedCardForLoteryPopup = 0;
			int loopCount = BrassInternals.GameState.Instance.DiscardedDMCards.Count;
			if(GameplayPresenter.IsTurnReplay){
				loopCount -= 1;
			}
			
			for(int i = 0; i < loopCount; i++) {
				BrassInternals.DistantMarketCard discardedCard = BrassInternals.GameState.Instance.DiscardedDMCards.ElementAt(i);
				Uncover(discardedCard.Change, lotteryButtons[discardedCardForLoteryPopup]);
				discardedCardForLoteryPopup++;
			}
		}

		// after a while all the ammounts are the same and looks weird because so are the button positions
		private void ShuffleLotteryButtons()
		{
			// Fisher–Yates shuffle. The integer Random.Range excludes its upper bound, so rand
			// falls in i through Length-1 and every ordering is reachable.
			for (int i = 0; i < lotteryButtons.Length; i++) {
				// exchange the buttons in their positions
				int rand = UnityEngine.Random.Range (i, lotteryButtons.Length);
				GameObject temp = lotteryButtons [rand];
				lotteryButtons [rand] = lotteryButtons [i];
				lotteryButtons [i] = temp;
			}
		}
	}
}

/*
 * Controls the main menu's offline-game popup. Before showing it, the popup enables or disables
 * its continue button from the caller's flag, and close clicks are sent back to the main menu.
 */
using UnityEngine;

namespace BrassUnity
{
	public class OfflineGameView : GenericPopupController
	{
		private GameObject ContinueGameButton;

		private MainMenuView MainMenuView;

		/// <summary>
		/// ShowPopup and HidePopup both restore this start position, so each plain show and hide
		/// begins from (-300, 110).
		/// </summary>
		private Vector3 defaultStartLocation = new Vector3(-300f, 110f, 0f);

		private void Awake()
		{
			this.PrepareReferences();
		}

		public void ShowPopup(bool isResumeGameActive)
		{
			this.EnableResumeButton(isResumeGameActive);
			base.StartLocation = this.defaultStartLocation;
			this.ShowPopup();
		}

		public override void HidePopup()
		{
			base.StartLocation = this.defaultStartLocation;
			base.HidePopup();
		}

		public void ShowPopupBySlidingFromLeft(bool isResumeGameActive)
		{
			this.EnableResumeButton(isResumeGameActive);
			this.ShowPopupBySlidingFromLeft();
		}

		protected override void PrepareReferences()
		{
			base.PrepareReferences();
			this.MainMenuView = GameObject.Find("01_UI").GetComponent<MainMenuView>();
			base.CloseClicked += delegate
			{
				this.MainMenuView.OnBackClicked();
			};
			this.ContinueGameButton = base.gameObject.transform.Find("Popup/Buttons/ContinueGameButton").gameObject;
		}

		/// <summary>
		/// Switches every ButtonDisableComponent under the continue button and leaves the button
		/// object itself active.
		/// </summary>
		private void EnableResumeButton(bool isEnabled)
		{
			if (isEnabled)
			{
				ButtonDisableComponent[] componentsInChildren = this.ContinueGameButton.GetComponentsInChildren<ButtonDisableComponent>();
				foreach (ButtonDisableComponent buttonDisableComponent in componentsInChildren)
				{
					buttonDisableComponent.EnableButton(true);
				}
			}
			else
			{
				ButtonDisableComponent[] componentsInChildren = this.ContinueGameButton.GetComponentsInChildren<ButtonDisableComponent>();
				foreach (ButtonDisableComponent buttonDisableComponent2 in componentsInChildren)
				{
					buttonDisableComponent2.DisableButton();
				}
			}
		}
	}
}

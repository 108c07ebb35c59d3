/*
 * Shows the help and tutorial popup from a fixed start location and sends its close button to the
 * main menu's back handler.
 */
using UnityEngine;

namespace BrassUnity
{
	public class HelpAndTutorialView : GenericPopupController
	{
		MainMenuView MainMenuView;
		private Vector3 defaultStartLocation = new Vector3(-300, -110, 0);

		void Awake()
		{
			PrepareReferences();
		}

		public override void ShowPopup()
		{
			StartLocation = defaultStartLocation;
			base.ShowPopup();
		}

		public override void HidePopup()
		{
			// Reset on hide as well, so a location changed while the popup was open does not carry
			// over to the next show.
			StartLocation = defaultStartLocation;
			base.HidePopup();
		}

		protected override void PrepareReferences()
		{
			MainMenuView = GameObject.Find("01_UI").GetComponent<MainMenuView>();
			CloseClicked += delegate {
				MainMenuView.OnBackClicked();
			};
			base.PrepareReferences();
		}
	}
}

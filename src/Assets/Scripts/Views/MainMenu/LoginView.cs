/*
 * Shows the login popup with the email and password boxes filled from the caller's values, and
 * routes its close button to the main menu's back handler.
 */
using UnityEngine;

namespace BrassUnity
{
	public class LoginView : GenericPopupController
	{
		public tk2dUITextInput EmailEditBox;
		public tk2dUITextInput PasswordEditBox;
		private Vector3 defaultStartLocation = new Vector3(-300, 0, 0);

		MainMenuView MainMenuView;

		void Awake()
		{
			PrepareReferences();
		}

		public void ShowPopup(string login, string password, System.Action onComplete)
		{
			EmailEditBox.emptyDisplayText = Language.Get("EMAIL", "MainMenu");
			// Both boxes are cleared first, so a null or empty login or password leaves that box
			// empty with its localized placeholder instead of keeping text from an earlier show.
			EmailEditBox.Text = string.Empty;
			PasswordEditBox.emptyDisplayText = Language.Get("PASSWORD", "MainMenu");
			PasswordEditBox.Text = string.Empty;
			if (login != null && !login.Equals(string.Empty))
			{
				EmailEditBox.Text = login;
			}
			if (password != null && !password.Equals(string.Empty))
			{
				PasswordEditBox.Text = password;
			}
			StartLocation = defaultStartLocation;
			ShowPopup(onComplete);


		}

		protected override void PrepareReferences()
		{
			base.PrepareReferences();

			MainMenuView = GameObject.Find("01_UI").GetComponent<MainMenuView>();
			CloseClicked += delegate {
				MainMenuView.OnBackClicked();
			};

			// These lookups replace whatever the public fields held, so the child paths must match
			// the popup's hierarchy.
			EmailEditBox = gameObject.transform.Find("Popup/Buttons/EmailEditBox").GetComponent<tk2dUITextInput>();
			PasswordEditBox = gameObject.transform.Find("Popup/Buttons/PasswordEditBox").GetComponent<tk2dUITextInput>();

		}

	}
}

/*
 * Shows the credits popup and scrolls its content upward on its own once the popup has appeared;
 * two buttons pause and resume the scrolling. ShowPopup registers the scrollable area with the
 * keyboard input manager and HidePopup removes it, so the two calls must stay paired. The close
 * button is routed to the main menu's back handler.
 */
using UnityEngine;
using System.Collections;

namespace BrassUnity
{
	public class CreditsView : GenericPopupController
	{
		[SerializeField]
		private ScrollableAreaComponent ScrollableAreaComponent;

		MainMenuView MainMenuView;
		KeyboardInputManager GlobalMenusController { get { return KeyboardInputManager; } }

		private const float speed = 0.02f;
		private bool autoscroll = false;

		void Awake()
		{
			PrepareReferences();
		}

		public override void ShowPopup()
		{
			GlobalMenusController.PushScrollableAreaComponentToStack(ScrollableAreaComponent);

			StartLocation = new Vector3(-170, -290, 0);
			// Reset to a y value of -0.5 on every show, so the credits restart from the same place
			// each time the popup opens.
			ScrollableAreaComponent.ValueWithClamp = new Vector2(0, -0.5f);
			base.ShowPopup(() => {
				// The callback given to the base ShowPopup starts the coroutine, which turns
				// autoscroll on after its one-second wait.
				StartCoroutine(StartScrollingCoroutine());
			});
		}

		public override void HidePopup()
		{
			GlobalMenusController.PopScrollableAreaComponentFromStack(ScrollableAreaComponent);

			autoscroll = false;
			base.HidePopup();
		}

		void Update()
		{
			if (autoscroll)
			{
				// Each frame adds deltaTime * 0.02 to y; at that rate y climbs by 0.2 in ten
				// seconds, for example from -0.5 to -0.3.
				ScrollableAreaComponent.ValueWithClamp = new Vector2(ScrollableAreaComponent.ValueWithClamp.x, ScrollableAreaComponent.ValueWithClamp.y + Time.deltaTime * speed);
			}
		}

		IEnumerator StartScrollingCoroutine()
		{
			// wait until popup finish sliding from left 
			yield return new WaitForSeconds(1f);
			autoscroll = true;
		}

		public void ContentDownClick()
		{
			autoscroll = false;
		}

		public void ContentUpClick()
		{
			autoscroll = true;
		}

		protected void PrepareReferences()
		{
			MainMenuView = GameObject.Find("01_UI").GetComponent<MainMenuView>();
			CloseClicked += delegate {
				MainMenuView.OnBackClicked();
			};
			base.PrepareReferences();
		}
	}
}

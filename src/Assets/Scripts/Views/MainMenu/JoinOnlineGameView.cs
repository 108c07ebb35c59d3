/*
 * Lists open online games for joining. Awake instantiates the list prefab under a placeholder and
 * subscribes to the list's join event, which this view raises again as its own OnlineGameJoined.
 * Every show variant pushes the list's scrollable area onto the keyboard input manager's stack and
 * HidePopup pops it. Only ShowPopup and SetOnlineGameList put the list into join mode, and
 * HidePopup takes it out.
 */
using UnityEngine;
using System.Collections.Generic;
using BrassInternals;

namespace BrassUnity
{
	public class JoinOnlineGameView : GenericPopupController
	{
		public GameObject OnlineGameListPrefab;
		MainMenuView MainMenuView;
		KeyboardInputManager GlobalMenusController { get { return KeyboardInputManager; } }

		private GameObject OnlinePlayerGamesListPlaceholder;
		private OnlineGameListController OnlineGameListController;

		public delegate void OnlineGameJoinedHandler(GameObject onlineGameListItem);
		/// <summary>
		/// Starts with an empty handler, so raising the event with no subscribers does not throw on
		/// null.
		/// </summary>
		public event OnlineGameJoinedHandler OnlineGameJoined = delegate {};

		void Awake()
		{
			// PrepareReferences must run first because it finds the placeholder the list is
			// parented to, and the list must exist before EnableUIDelegates subscribes to its
			// controller.
			PrepareReferences();
			CreateOnlinePlayerGamesList();

			EnableUIDelegates();
		}

		void OnDestroy()
		{
			// Removes the handler that Awake added to the list controller.
			DisableUIDelegates();
		}

		public override void ShowPopup()
		{
			OnlineGameListController.EnterGameJoinMode();
			GlobalMenusController.PushScrollableAreaComponentToStack(OnlineGameListController.ScrollableAreaComponent);
			base.ShowPopup();
		}

		public override void ShowPopupBySlidingFromRight()
		{
			GlobalMenusController.PushScrollableAreaComponentToStack(OnlineGameListController.ScrollableAreaComponent);
			base.ShowPopupBySlidingFromRight();
		}

		public override void ShowPopupBySlidingFromLeft()
		{
			GlobalMenusController.PushScrollableAreaComponentToStack(OnlineGameListController.ScrollableAreaComponent);
			base.ShowPopupBySlidingFromLeft();
		}

		public override void HidePopup()
		{
			OnlineGameListController.ExitGameJoinMode();
			GlobalMenusController.PopScrollableAreaComponentFromStack(OnlineGameListController.ScrollableAreaComponent);
			base.HidePopup();
		}

		public void SetOnlineGameList(List<OnlineGame> openGames)
		{
			OnlineGameListController.SetOnlineGameList(openGames);
			OnlineGameListController.EnterGameJoinMode();
		}

		protected override void PrepareReferences()
		{
			base.PrepareReferences();

			OnlinePlayerGamesListPlaceholder = gameObject.transform.Find("Popup/OnlinePlayerGamesListPlaceholder").gameObject;

			MainMenuView = GameObject.Find("01_UI").GetComponent<MainMenuView>();
			CloseClicked += delegate {
				MainMenuView.OnBackClicked();
			};
		}

		private void CreateOnlinePlayerGamesList()
		{
			GameObject onlinePlayerGameListGameObject = Object.Instantiate(OnlineGameListPrefab);
			onlinePlayerGameListGameObject.name = "OnlinePlayerGameList";
			onlinePlayerGameListGameObject.transform.parent = OnlinePlayerGamesListPlaceholder.transform;
			onlinePlayerGameListGameObject.transform.localPosition = Vector3.zero;
			onlinePlayerGameListGameObject.transform.localScale = Vector3.one;

			// The controller is found by a path that uses the name set above, so renaming the
			// instance breaks this lookup.
			OnlineGameListController = gameObject.transform.Find("Popup/OnlinePlayerGamesListPlaceholder/OnlinePlayerGameList").GetComponent<OnlineGameListController>();
		}

		public void GameJoinedHandler(GameObject onlineGameListItem)
		{
			OnlineGameJoined(onlineGameListItem);
		}

		void EnableUIDelegates()
		{
			OnlineGameListController.OnlineGameJoined += GameJoinedHandler;
		}

		void DisableUIDelegates()
		{
			OnlineGameListController.OnlineGameJoined -= GameJoinedHandler;
		}
	}
}

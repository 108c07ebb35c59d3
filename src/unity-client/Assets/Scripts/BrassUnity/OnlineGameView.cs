/*
 * Drives the online-games popup: it shows the logged-in player's name and won/lost/withdrawn
 * counts, hosts a game list created from a prefab, and switches between the normal buttons and the
 * leave-game buttons. Awake finds the child objects, creates the list under the placeholder and
 * subscribes to the list's started and deleted events, which it raises again as its own; OnDestroy
 * unsubscribes. Each show method refreshes the player info, hides both button groups and pushes
 * the list's scroll area onto the keyboard input stack before the base slide begins. Callers then
 * pick ShowPlayerGames or ShowLeaveGame, and the latter also puts the list into delete mode.
 */
using BrassInternals;
using System;
using UnityEngine;

namespace BrassUnity
{
	public class OnlineGameView : GenericPopupController
	{
		public GameObject OnlineGameListPrefab;

		private tk2dTextMesh OnlineGameMenuPlayerName;
		private tk2dTextMesh OnlineGameMenuPlayerGames;

		private GameObject OnlinePlayerGamesListPlaceholder;

		private GameObject OnlineGameMenuNormalButtons;
		private GameObject OnlineGameMenuLeaveModeButtons;
		private GameObject LeaveGameButton;

		private OnlineGameListController OnlineGameListController;

		private MainMenuView MainMenuView;
		/// <summary>
		/// Shorter name for KeyboardInputManager.
		/// </summary>
		private KeyboardInputManager Input { get { return KeyboardInputManager; } }

		/// <summary>
		/// Restored as StartLocation on every hide, so the next show starts from here whatever
		/// location was set before.
		/// </summary>
		private Vector3 defaultStartLocation = new Vector3(-300f, 0f, 0f);

		public event OnlineGameStartedHandler OnlineGameStarted = delegate { };
		public event OnlineGameDeletedHandler OnlineGameDeleted = delegate { };

		// Unity methods
		private void Awake()
		{
			// Order matters: the placeholder must be found before the list is parented under it,
			// and the list controller must exist before its events are subscribed.
			PrepareReferences();
			CreateOnlinePlayerGamesList();
			EnableUIDelegates();
		}

		private void OnDestroy()
		{
			DisableUIDelegates();
		}

		public override void HidePopup()
		{
			StartLocation = defaultStartLocation;

			base.HidePopup();
		}

		public override void ShowPopupBySlidingFromRight()
		{
			Log.Debug("OnlineGameView Show");
			UpdatePlayerInfo();
			// Both button groups stay hidden until ShowPlayerGames or ShowLeaveGame picks one.
			DisableButtons();
			Input.PushScrollableAreaComponentToStack(OnlineGameListController.ScrollableAreaComponent);

			base.ShowPopupBySlidingFromRight();
		}

		public override void ShowPopupBySlidingFromLeft()
		{
			UpdatePlayerInfo();
			DisableButtons();
			Input.PushScrollableAreaComponentToStack(OnlineGameListController.ScrollableAreaComponent);
			base.ShowPopupBySlidingFromLeft();
		}

		public void ShowPlayerGames()
		{
			OnlineGameMenuNormalButtons.SetActive(true);
			OnlinePlayerGamesListPlaceholder.SetActive(true);
		}

		public void HidePlayerGames()
		{
			OnlineGameMenuNormalButtons.SetActive(false);
			OnlinePlayerGamesListPlaceholder.SetActive(false);
		}

		public void ShowLeaveGame()
		{
			OnlineGameMenuLeaveModeButtons.SetActive(true);
			OnlinePlayerGamesListPlaceholder.SetActive(true);

			// From here on, clicks on list items raise OnlineGameDeleted instead of
			// OnlineGameStarted.
			OnlineGameListController.EnterGameDeleteMode();
		}

		public void HideLeaveGame()
		{
			OnlineGameMenuLeaveModeButtons.SetActive(false);
			OnlinePlayerGamesListPlaceholder.SetActive(false);

			OnlineGameListController.ExitGameDeleteMode();
		}

		public void SetOnlineGameList(System.Collections.Generic.List<OnlineGame> playerGames)
		{
			OnlineGameListController.SetOnlineGameList(playerGames);

			// The leave button is usable only when at least one game is listed.
			if (playerGames.Count > 0)
			{
				EnableLeaveGameButton();
			}
			else
			{
				DisableLeaveGameButton();
			}
		}

		public void DeleteGame(OnlineGame game)
		{
			OnlineGameListController.DeleteGame(game);
		}

		protected override void PrepareReferences()
		{
			base.PrepareReferences();

			OnlineGameMenuPlayerName = gameObject.transform.Find("Popup/PlayerInfo/PlayerName").GetComponent<tk2dTextMesh>();
			OnlineGameMenuPlayerGames = gameObject.transform.Find("Popup/PlayerInfo/PlayerGames").GetComponent<tk2dTextMesh>();

			OnlinePlayerGamesListPlaceholder = gameObject.transform.Find("Popup/OnlinePlayerGamesListPlaceholder").gameObject;

			OnlineGameMenuNormalButtons = gameObject.transform.Find("Popup/Buttons/NormalButtons").gameObject;
			OnlineGameMenuLeaveModeButtons = gameObject.transform.Find("Popup/Buttons/LeaveModeButtons").gameObject;
			LeaveGameButton = gameObject.transform.Find("Popup/Buttons/NormalButtons/LeaveGameButton").gameObject;

			// Needs an active scene object named 01_UI that carries MainMenuView; closing this
			// popup hands control to its back handler.
			MainMenuView = GameObject.Find("01_UI").GetComponent<MainMenuView>();
			CloseClicked += () =>
			{
				MainMenuView.OnBackClicked();
			};
		}

		private void CreateOnlinePlayerGamesList()
		{
			GameObject onlineGameList = Instantiate(OnlineGameListPrefab);
			onlineGameList.name = "OnlinePlayerGameList";
			// Setting transform.parent keeps the world position, so local position and scale are
			// reset right after.
			onlineGameList.transform.parent = OnlinePlayerGamesListPlaceholder.transform;
			onlineGameList.transform.localPosition = Vector3.zero;
			onlineGameList.transform.localScale = Vector3.one;

			// The controller is found by path, which depends on the name assigned three lines
			// above.
			OnlineGameListController = gameObject.transform.Find("Popup/OnlinePlayerGamesListPlaceholder/OnlinePlayerGameList").GetComponent<OnlineGameListController>();
		}

		private void EnableUIDelegates()
		{
			OnlineGameListController.OnlineGameStarted += GameStartedHandler;
			OnlineGameListController.OnlineGameDeleted += GameDeletedHandler;
		}

		private void DisableUIDelegates()
		{
			OnlineGameListController.OnlineGameStarted -= GameStartedHandler;
			OnlineGameListController.OnlineGameDeleted -= GameDeletedHandler;
		}

		/// <summary>
		/// Raises the list's event again through this class's own delegate type.
		/// </summary>
		public void GameStartedHandler(GameObject onlineGameListItem)
		{
			OnlineGameStarted(onlineGameListItem);
		}

		public void GameDeletedHandler(GameObject onlineGameListItem)
		{
			OnlineGameDeleted(onlineGameListItem);
		}

		private void UpdatePlayerInfo()
		{
			OnlineGameMenuPlayerName.text = BrassBackend.Instance.LoggedPlayerInfo.PlayerName;
			// The localized template gets games won, lost and withdrawn as arguments 0, 1 and 2,
			// formatted with the invariant culture.
			OnlineGameMenuPlayerGames.text = String.Format(System.Globalization.CultureInfo.InvariantCulture,
				Language.Get("ONLINE_PLAYER_GAMES_STATS", "MainMenu"),
				BrassBackend.Instance.LoggedPlayerInfo.GamesWon,
				BrassBackend.Instance.LoggedPlayerInfo.GamesLost,
				BrassBackend.Instance.LoggedPlayerInfo.GamesWithdrawn);
		}

		private void DisableButtons()
		{
			OnlineGameMenuNormalButtons.SetActive(false);
			OnlineGameMenuLeaveModeButtons.SetActive(false);
		}

		private void DisableLeaveGameButton()
		{
			// Every ButtonDisableComponent under the button is switched, so nested parts change
			// state together.
			foreach (var buttonDisableComponent in LeaveGameButton.GetComponentsInChildren<ButtonDisableComponent>())
			{
				buttonDisableComponent.DisableButton();
			}
		}

		private void EnableLeaveGameButton()
		{
			foreach (var buttonDisableComponent in LeaveGameButton.GetComponentsInChildren<ButtonDisableComponent>())
			{
				buttonDisableComponent.EnableButton(true);
			}
		}

		public delegate void OnlineGameDeletedHandler(GameObject onlineGameListItem);
		public delegate void OnlineGameStartedHandler(GameObject onlineGameListItem);
	}
}

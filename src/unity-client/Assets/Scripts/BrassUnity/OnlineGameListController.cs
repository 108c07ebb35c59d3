/*
 * Shows a vertical list of online games and turns each click on an item into one of three events,
 * chosen by the current mode. SetOnlineGameList hides the fetching text, clears the old items and
 * creates one prefab per game, subscribing to each item's click event. DeleteGame removes items
 * one at a time by id. The delete-mode and join-mode flags are state shared with the click
 * handler. Awake must run PrepareReferences before any public method touches the list or the text
 * objects.
 */
using BrassInternals;
using System.Collections.Generic;
using UnityEngine;

namespace BrassUnity
{
	public class OnlineGameListController : MonoBehaviour
	{
		public GameObject OnlineGameListItemPrefab;
		public ScrollableAreaComponent ScrollableAreaComponent;
		/// <summary>
		/// When true, clicks raise OnlineGameDeleted; EnterGameDeleteMode and ExitGameDeleteMode
		/// keep this flag in step with the items' own delete state.
		/// </summary>
		public bool IsInGameDeleteMode { get; set; }
		public bool IsInGameJoinMode { get; set; }

		private GameObject List;

		private GameObject OnlinePlayerNoGamesText;
		private GameObject OnlinePlayerFetchingGamesText;

		/// <summary>
		/// Vertical step between item centres: its absolute value sizes the content, and its
		/// negative sign places each next item lower.
		/// </summary>
		readonly float OnlineGameListYOffset = -220f;

		public delegate void OnlineGameDeletedHandler(GameObject onlineGameListItem);
		public delegate void OnlineGameJoinedHandler(GameObject onlineGameListItem);
		public delegate void OnlineGameStartedHandler(GameObject onlineGameListItem);

		/// <summary>
		/// Each event starts with an empty delegate, so raising it needs no null check even when
		/// nothing is subscribed.
		/// </summary>
		public event OnlineGameStartedHandler OnlineGameStarted = delegate { };
		public event OnlineGameDeletedHandler OnlineGameDeleted = delegate { };
		public event OnlineGameJoinedHandler OnlineGameJoined = delegate { };

		// MonoBehaviour methods
		private void Awake()
		{
			PrepareReferences();
			IsInGameDeleteMode = false;
		}

		/// <summary>
		/// An empty list shows the no-games text and clears the items; a null list would throw on
		/// Count.
		/// </summary>
		public void SetOnlineGameList(List<OnlineGame> playerGames)
		{
			OnlinePlayerFetchingGamesText.SetActive(false);

			if (playerGames.Count == 0)
			{
				OnlinePlayerNoGamesText.SetActive(true);
				DestroyOnlineGameList();
			}
			else
			{
				OnlinePlayerNoGamesText.SetActive(false);
				DestroyOnlineGameList();
				CreateOnlineGameList(playerGames);
			}
		}

		public void EnterGameDeleteMode()
		{
			if (!IsInGameDeleteMode)
			{
				EnableDeleteMode();
				IsInGameDeleteMode = true;
			}
		}

		public void ExitGameDeleteMode()
		{
			if (IsInGameDeleteMode)
			{
				DisableDeleteMode();
				IsInGameDeleteMode = false;
			}
		}

		public void DeleteGame(OnlineGame game)
		{
			// DestroyImmediate removes the object at once, unlike Destroy, which waits until the
			// end of the frame, so the count below already leaves out deleted items. Every item
			// with a matching id is removed, so duplicates go together.
			foreach (var controller in List.GetComponentsInChildren<OnlineGameListItemController>())
			{
				if (controller.Game.Id == game.Id)
				{
					DestroyImmediate(controller.gameObject);
				}
			}

			if (List.GetComponentsInChildren<OnlineGameListItemController>().Length == 0)
			{
				OnlinePlayerNoGamesText.SetActive(true);
			}
		}

		public void EnterGameJoinMode()
		{
			if (!IsInGameJoinMode)
			{
				IsInGameJoinMode = true;
			}
		}

		public void ExitGameJoinMode()
		{
			if (IsInGameJoinMode)
			{
				IsInGameJoinMode = false;
			}
		}

		// Handlers
		private void OnOnlineGameListItemClicked(GameObject onlineGameListItem)
		{
			// Delete mode takes priority over join mode; with neither set, a click starts the
			// game.
			if (IsInGameDeleteMode)
			{
				OnlineGameDeleted(onlineGameListItem);
			}
			else if (IsInGameJoinMode)
			{
				OnlineGameJoined(onlineGameListItem);
			}
			else
			{
				OnlineGameStarted(onlineGameListItem);
			}
		}

		private void PrepareReferences()
		{
			ScrollableAreaComponent = gameObject.transform.Find("GameList").GetComponent<ScrollableAreaComponent>();
			List = gameObject.transform.Find("GameList/List").gameObject;
			OnlinePlayerNoGamesText = gameObject.transform.Find("GameList/NoGamesText").gameObject;
			OnlinePlayerFetchingGamesText = gameObject.transform.Find("GameList/FetchingGamesText").gameObject;
		}

		private void DestroyOnlineGameList()
		{
			foreach (Transform child in List.transform)
			{
				// Drops the subscription that CreateOnlineGameList added to this item.
				child.gameObject.GetComponent<OnlineGameListItemController>().OnlineGameListItemClicked -= OnOnlineGameListItemClicked;
				Destroy(child.gameObject);
			}
		}

		private void CreateOnlineGameList(List<OnlineGame> playerGames)
		{
			// Items are centred on the list's origin. For 3 games, accumulatedYOffset is 3 * 220 =
			// 660 and the first item sits at 330 - 110 = 220, then 0, then -220. The total height,
			// 660, becomes the scroll content length.
			float accumulatedYOffset = playerGames.Count * Mathf.Abs(OnlineGameListYOffset);
			float localYPosition = (accumulatedYOffset / 2) - Mathf.Abs(OnlineGameListYOffset / 2);

			for (int i = 0; i < playerGames.Count; i++)
			{
				OnlineGame game = playerGames[i];
				GameObject onlineGameListItem = Instantiate(OnlineGameListItemPrefab);
				// The index suffix keeps sibling names distinct.
				onlineGameListItem.name = "OnlineGameListItem_" + i;
				onlineGameListItem.transform.parent = List.transform;
				onlineGameListItem.transform.localScale = Vector3.one;
				onlineGameListItem.transform.localPosition = new Vector3(0f, localYPosition, 0f);
				onlineGameListItem.GetComponent<OnlineGameListItemController>().Game = game;
				onlineGameListItem.GetComponent<OnlineGameListItemController>().OnlineGameListItemClicked += OnOnlineGameListItemClicked;

				localYPosition += OnlineGameListYOffset;
			}

			ScrollableAreaComponent.ContentLength = new Vector2(ScrollableAreaComponent.ContentLength.x, Mathf.Abs(accumulatedYOffset));
			// Resets the vertical scroll value after each rebuild and keeps the horizontal one.
			ScrollableAreaComponent.Value = new Vector2(ScrollableAreaComponent.Value.x, -0.5f);
		}

		private void EnableDeleteMode()
		{
			foreach (var controller in List.GetComponentsInChildren<OnlineGameListItemController>())
			{
				controller.EnableDeleteMode();
			}
		}

		private void DisableDeleteMode()
		{
			foreach (var controller in List.GetComponentsInChildren<OnlineGameListItemController>())
			{
				controller.DisableDeleteMode();
			}
		}
	}
}

using BrassInternals;
using UnityEngine;

namespace BrassUnity
{
	/// <summary>
	/// One online game in an OnlineGameListController's list: shows the game's name and
	/// tells the list when it is tapped; in delete mode it shows its delete mark.
	/// </summary>
	public class OnlineGameListItemController : MonoBehaviour
	{
		public delegate void OnlineGameListItemClickedHandler(GameObject onlineGameListItem);
		public event OnlineGameListItemClickedHandler OnlineGameListItemClicked = delegate { };

		private OnlineGame game;
		private tk2dTextMesh GameName;
		private GameObject DeleteMark;

		public OnlineGame Game
		{
			get { return game; }
			set
			{
				game = value;
				GameName.text = game.GameName;
				GameName.Commit();
			}
		}

		private void Awake()
		{
			GameName = transform.Find("GameName").GetComponent<tk2dTextMesh>();
			DeleteMark = transform.Find("DeleteMark").gameObject;
			DeleteMark.SetActive(false);
			GetComponent<tk2dUIItem>().OnClick += OnClicked;
		}

		private void OnDestroy()
		{
			GetComponent<tk2dUIItem>().OnClick -= OnClicked;
		}

		private void OnClicked()
		{
			OnlineGameListItemClicked(gameObject);
		}

		public void EnableDeleteMode()
		{
			DeleteMark.SetActive(true);
		}

		public void DisableDeleteMode()
		{
			DeleteMark.SetActive(false);
		}
	}
}

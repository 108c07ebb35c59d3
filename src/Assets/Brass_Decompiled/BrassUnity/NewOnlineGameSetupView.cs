/*
 * Drives the popup for setting up an online game in three modes: creating a new game, joining a
 * listed game, and viewing an existing game's settings. Four PlayerConfig objects, one per colour,
 * hold each slot's state. Slot clicks, player-count changes and the join setup rewrite those
 * configs, and UpdateSlotIcon then redraws the matching sprite, tooltip and clickability. The
 * Setup methods need the widget references resolved in Awake first, and SetupForConfigureGame is
 * layered on top of SetupForJoinNetworkGame. GetGame reads the configs and widgets back into a
 * fresh OnlineGame, taking only the Id from the game held in Game.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BrassInternals;
using UnityEngine;

namespace BrassUnity
{
	public class NewOnlineGameSetupView : GenericPopupController
	{
		/// <summary>
		/// Slot states in the order SlotToggle steps through them; LAST_ITEM only marks the end,
		/// and SlotToggle wraps to LOCAL_PLAYER when it reaches it.
		/// </summary>
		private enum OnlineGamePlayerType
		{
			LOCAL_PLAYER,
			REMOTE_PLAYER,
			OPEN_SLOT,
			CLOSED_SLOT,
			LAST_ITEM
		}

		/// <summary>
		/// Mutable state of one coloured slot; playerColor is fixed at construction and is also
		/// used by UpdateSlotIcon to build the slot's path in the hierarchy.
		/// </summary>
		private class PlayerConfig
		{
			public int playerId;

			public OnlineGamePlayerType playerType = OnlineGamePlayerType.OPEN_SLOT;

			public string playerName = string.Empty;

			public string playerColor = string.Empty;

			public PlayerConfig(string playerColor_)
			{
				this.playerColor = playerColor_;
			}

			/// <summary>
			/// Open and closed slots give null, so GetPlayers and JoiningPlayer only ever carry
			/// local or remote occupants.
			/// </summary>
			public BrassNetworkPlayer GetPlayer()
			{
				BrassNetworkPlayer result = null;
				if (this.playerType != OnlineGamePlayerType.OPEN_SLOT && this.playerType != OnlineGamePlayerType.CLOSED_SLOT)
				{
					result = new BrassNetworkPlayer(this.playerId, this.playerName, this.playerColor, 0, 0, 0);
				}
				return result;
			}
		}

		/// <summary>
		/// UpdatePlayerSlots reads the player count to decide whether the green slot is closed;
		/// SetupForNewNetworkGame restores both defaults.
		/// </summary>
		private OnlineGameTotalPlayersType CurrentOnlineGameTotalPlayers = OnlineGameTotalPlayersType.TOTAL_PLAYERS_4;

		private OnlineGameDurationType CurrentOnlineGameDuration = OnlineGameDurationType.DURATION_3_DAYS;

		private GameObject NewOnlineGameButton;

		private GameObject JoinOnlineGameButton;

		private GameObject BackButton;

		private GameObject GameTotalPlayersNextButton;

		private GameObject GameTotalPlayersPrevButton;

		private GameObject GameTotalPlayersText;

		private GameObject GameDurationNextButton;

		private GameObject GameDurationPrevButton;

		private GameObject GameDurationText;

		private tk2dUITextInput GameNameEditBox;

		private tk2dTextMesh GameNameReadOnly;

		private tk2dUIToggleButton PrivateGameToggle;

		private tk2dUITextInput GamePasswordEditBox;

		private tk2dTextMesh GamePasswordReadOnly;

		private GameObject GamePasswordText;

		private tk2dSprite RedToggleSlotIcon;

		private tk2dSprite YellowToggleSlotIcon;

		private tk2dSprite VioletToggleSlotIcon;

		private tk2dSprite GreenToggleSlotIcon;

		/// <summary>
		/// One config per colour; the lowercase colour strings are matched case-insensitively
		/// against a listed game's players when joining.
		/// </summary>
		private PlayerConfig RedPlayerConfig = new PlayerConfig("red");

		private PlayerConfig YellowPlayerConfig = new PlayerConfig("yellow");

		private PlayerConfig VioletPlayerConfig = new PlayerConfig("violet");

		private PlayerConfig GreenPlayerConfig = new PlayerConfig("green");

		/// <summary>
		/// Starts null and is set whenever a slot becomes local, by SlotToggle or by
		/// UpdatePlayerSlots moving the local seat to red; GetGame passes it on as is.
		/// </summary>
		private BrassNetworkPlayer JoiningPlayer;

		private MainMenuView MainMenuView;

		/// <summary>
		/// Awake gives an empty game, SetupForJoinNetworkGame replaces it with the listed one, and
		/// GetGame copies only its Id.
		/// </summary>
		private OnlineGame Game
		{
			get;
			set;
		}

		/// <summary>
		/// References are resolved here so that every Setup method can touch the widgets.
		/// </summary>
		private void Awake()
		{
			this.PrepareReferences();
			this.Game = new OnlineGame();
		}

		/// <summary>
		/// Resets everything to an editable new-game form: all four slots open, four players, the
		/// default duration, and empty name and password. The create button stays disabled until
		/// SlotToggle claims a local slot.
		/// </summary>
		public void SetupForNewNetworkGame()
		{
			this.RedPlayerConfig.playerType = OnlineGamePlayerType.OPEN_SLOT;
			this.YellowPlayerConfig.playerType = OnlineGamePlayerType.OPEN_SLOT;
			this.VioletPlayerConfig.playerType = OnlineGamePlayerType.OPEN_SLOT;
			this.GreenPlayerConfig.playerType = OnlineGamePlayerType.OPEN_SLOT;
			// Fresh instances also drop any playerId and playerName left over from an earlier
			// join.
			this.RedPlayerConfig = new PlayerConfig("red");
			this.YellowPlayerConfig = new PlayerConfig("yellow");
			this.VioletPlayerConfig = new PlayerConfig("violet");
			this.GreenPlayerConfig = new PlayerConfig("green");
			this.CurrentOnlineGameTotalPlayers = OnlineGameTotalPlayersType.TOTAL_PLAYERS_4;
			this.CurrentOnlineGameDuration = OnlineGameDurationType.DURATION_3_DAYS;
			this.GameNameEditBox.Text = string.Empty;
			this.GameNameReadOnly.text = string.Empty;
			this.UpdateSlotIcon(this.RedPlayerConfig, this.RedToggleSlotIcon);
			this.UpdateSlotIcon(this.YellowPlayerConfig, this.YellowToggleSlotIcon);
			this.UpdateSlotIcon(this.VioletPlayerConfig, this.VioletToggleSlotIcon);
			this.UpdateSlotIcon(this.GreenPlayerConfig, this.GreenToggleSlotIcon);
			// The back button's position depends on the mode; SetupForConfigureGame moves it to x
			// = 0 because the join button is hidden there.
			this.BackButton.transform.localPosition = new Vector3(-106f, -216f, 0f);
			this.NewOnlineGameButton.SetActive(true);
			this.JoinOnlineGameButton.SetActive(false);
			this.GameTotalPlayersNextButton.SetActive(true);
			this.GameTotalPlayersPrevButton.SetActive(true);
			this.GameDurationNextButton.SetActive(true);
			this.GameDurationPrevButton.SetActive(true);
			this.GameNameEditBox.gameObject.SetActive(true);
			this.GameNameReadOnly.gameObject.SetActive(false);
			this.PrivateGameToggle.IsOn = false;
			this.GamePasswordEditBox.gameObject.SetActive(false);
			this.GamePasswordReadOnly.gameObject.SetActive(false);
			this.GamePasswordText.SetActive(false);
			// Only a new game may change its privacy; the password widgets stay hidden until
			// OnOnlineGamePrivate shows them.
			this.SetPrivateGameEnabled(true);
			this.GamePasswordEditBox.Text = string.Empty;
			this.GamePasswordReadOnly.text = string.Empty;
			this.DisableNewGameButton();
			this.UpdateTotalPlayersText(this.CurrentOnlineGameTotalPlayers, this.GameTotalPlayersText.GetComponentInChildren<tk2dTextMesh>());
			this.UpdateDurationText(this.CurrentOnlineGameDuration, this.GameDurationText.GetComponentInChildren<tk2dTextMesh>());
			this.UpdatePlayerSlots();
		}

		/// <summary>
		/// Fills the form from a listed game and makes it read-only. Slots whose colour matches one
		/// of the game's players become remote and take that player's id; every other slot stays
		/// open for the joining player to claim.
		/// </summary>
		public void SetupForJoinNetworkGame(OnlineGame onlineGame)
		{
			this.Game = onlineGame;
			this.RedPlayerConfig.playerType = OnlineGamePlayerType.OPEN_SLOT;
			this.YellowPlayerConfig.playerType = OnlineGamePlayerType.OPEN_SLOT;
			this.VioletPlayerConfig.playerType = OnlineGamePlayerType.OPEN_SLOT;
			this.GreenPlayerConfig.playerType = OnlineGamePlayerType.OPEN_SLOT;
			if (onlineGame.Players != null)
			{
				for (int i = 0; i < onlineGame.Players.Length; i++)
				{
					// The colour match ignores case, so "RED" and "red" both fill the red slot. A
					// colour outside the four is skipped, and a repeated colour keeps the id of
					// the last player with it.
					if (onlineGame.Players[i].Color.Equals("Red", StringComparison.InvariantCultureIgnoreCase))
					{
						this.RedPlayerConfig.playerType = OnlineGamePlayerType.REMOTE_PLAYER;
						this.RedPlayerConfig.playerId = onlineGame.Players[i].PlayerId;
					}
					else if (onlineGame.Players[i].Color.Equals("Yellow", StringComparison.InvariantCultureIgnoreCase))
					{
						this.YellowPlayerConfig.playerType = OnlineGamePlayerType.REMOTE_PLAYER;
						this.YellowPlayerConfig.playerId = onlineGame.Players[i].PlayerId;
					}
					else if (onlineGame.Players[i].Color.Equals("Violet", StringComparison.InvariantCultureIgnoreCase))
					{
						this.VioletPlayerConfig.playerType = OnlineGamePlayerType.REMOTE_PLAYER;
						this.VioletPlayerConfig.playerId = onlineGame.Players[i].PlayerId;
					}
					else if (onlineGame.Players[i].Color.Equals("Green", StringComparison.InvariantCultureIgnoreCase))
					{
						this.GreenPlayerConfig.playerType = OnlineGamePlayerType.REMOTE_PLAYER;
						this.GreenPlayerConfig.playerId = onlineGame.Players[i].PlayerId;
					}
				}
			}
			this.UpdateSlotIcon(this.RedPlayerConfig, this.RedToggleSlotIcon);
			this.UpdateSlotIcon(this.YellowPlayerConfig, this.YellowToggleSlotIcon);
			this.UpdateSlotIcon(this.VioletPlayerConfig, this.VioletToggleSlotIcon);
			this.UpdateSlotIcon(this.GreenPlayerConfig, this.GreenToggleSlotIcon);
			this.BackButton.transform.localPosition = new Vector3(-106f, -216f, 0f);
			this.NewOnlineGameButton.SetActive(false);
			this.JoinOnlineGameButton.SetActive(true);
			this.GameTotalPlayersNextButton.SetActive(false);
			this.GameTotalPlayersPrevButton.SetActive(false);
			this.GameDurationNextButton.SetActive(false);
			this.GameDurationPrevButton.SetActive(false);
			this.GameNameEditBox.gameObject.SetActive(false);
			this.GameNameReadOnly.gameObject.SetActive(true);
			// Only a private game shows the password box, because joining it needs the password
			// typed in; the read-only password stays hidden in both cases.
			if (onlineGame.IsPrivate)
			{
				this.GamePasswordEditBox.gameObject.SetActive(true);
				this.GamePasswordReadOnly.gameObject.SetActive(false);
				this.GamePasswordText.SetActive(true);
			}
			else
			{
				this.GamePasswordEditBox.gameObject.SetActive(false);
				this.GamePasswordReadOnly.gameObject.SetActive(false);
				this.GamePasswordText.SetActive(false);
			}
			this.PrivateGameToggle.IsOn = onlineGame.IsPrivate;
			this.SetPrivateGameEnabled(false);
			this.GamePasswordEditBox.Text = string.Empty;
			this.GamePasswordReadOnly.text = string.Empty;
			// Join stays disabled until SlotToggle claims an open slot.
			this.DisableJoinOnlineGameButton();
			this.CurrentOnlineGameTotalPlayers = onlineGame.NumberOfPlayers;
			this.CurrentOnlineGameDuration = onlineGame.Duration;
			// The edit box gets the name too, because GetGame reads GameName from the edit box and
			// not from the read-only label.
			this.GameNameEditBox.Text = onlineGame.GameName;
			this.GameNameReadOnly.text = onlineGame.GameName;
			this.UpdateTotalPlayersText(onlineGame.NumberOfPlayers, this.GameTotalPlayersText.GetComponentInChildren<tk2dTextMesh>());
			this.UpdateDurationText(onlineGame.Duration, this.GameDurationText.GetComponentInChildren<tk2dTextMesh>());
			// With three players this closes green; with four, green is reopened unless a remote
			// player holds it.
			this.UpdatePlayerSlots();
		}

		/// <summary>
		/// Shows an existing game for viewing. It reuses the join layout, swaps in the read-only
		/// password, hides the join button and turns off all four slot colliders. The colliders
		/// must be turned off after SetupForJoinNetworkGame, because its UpdateSlotIcon calls
		/// re-enable every slot that is not closed.
		/// </summary>
		public void SetupForConfigureGame(OnlineGame onlineGame)
		{
			this.SetupForJoinNetworkGame(onlineGame);
			this.GamePasswordEditBox.gameObject.SetActive(false);
			this.GamePasswordReadOnly.gameObject.SetActive(true);
			this.GamePasswordReadOnly.text = onlineGame.Password;
			this.JoinOnlineGameButton.SetActive(false);
			this.BackButton.transform.localPosition = new Vector3(0f, -216f, 0f);
			this.RedToggleSlotIcon.gameObject.GetComponentInParent<Collider>().enabled = false;
			this.YellowToggleSlotIcon.gameObject.GetComponentInParent<Collider>().enabled = false;
			this.VioletToggleSlotIcon.gameObject.GetComponentInParent<Collider>().enabled = false;
			this.GreenToggleSlotIcon.gameObject.GetComponentInParent<Collider>().enabled = false;
		}

		/// <summary>
		/// Builds a new OnlineGame from the widgets and configs as they stand at call time. Players
		/// lists only local and remote slots, in the order red, yellow, violet, green.
		/// </summary>
		public OnlineGame GetGame()
		{
			return new OnlineGame
			{
				Id = this.Game.Id,
				GameName = this.GameNameEditBox.Text,
				Players = this.GetPlayers(),
				JoiningPlayer = this.JoiningPlayer,
				NumberOfPlayers = this.CurrentOnlineGameTotalPlayers,
				Duration = this.CurrentOnlineGameDuration,
				IsPrivate = this.PrivateGameToggle.IsOn,
				Password = this.GamePasswordEditBox.Text
			};
		}

		/// <summary>
		/// SlotToggle redraws only the slots it reopens, so the clicked slot's icon is redrawn
		/// here; the other three colour handlers follow the same pattern.
		/// </summary>
		public void OnRedSlotToggle()
		{
			this.SlotToggle(this.RedPlayerConfig);
			this.UpdateSlotIcon(this.RedPlayerConfig, this.RedToggleSlotIcon);
		}

		public void OnYellowSlotToggle()
		{
			this.SlotToggle(this.YellowPlayerConfig);
			this.UpdateSlotIcon(this.YellowPlayerConfig, this.YellowToggleSlotIcon);
		}

		public void OnVioletSlotToggle()
		{
			this.SlotToggle(this.VioletPlayerConfig);
			this.UpdateSlotIcon(this.VioletPlayerConfig, this.VioletToggleSlotIcon);
		}

		public void OnGreenSlotToggle()
		{
			this.SlotToggle(this.GreenPlayerConfig);
			this.UpdateSlotIcon(this.GreenPlayerConfig, this.GreenToggleSlotIcon);
		}

		/// <summary>
		/// A typed name is stored on the config and reaches a network player only when GetPlayer
		/// next runs, so a JoiningPlayer built earlier keeps the old name.
		/// </summary>
		public void OnRedSlotTextChange(tk2dUITextInput source)
		{
			this.RedPlayerConfig.playerName = source.Text;
		}

		public void OnYellowSlotTextChange(tk2dUITextInput source)
		{
			this.YellowPlayerConfig.playerName = source.Text;
		}

		public void OnVioletSlotTextChange(tk2dUITextInput source)
		{
			this.VioletPlayerConfig.playerName = source.Text;
		}

		public void OnGreenSlotTextChange(tk2dUITextInput source)
		{
			this.GreenPlayerConfig.playerName = source.Text;
		}

		/// <summary>
		/// After stepping the player count, UpdatePlayerSlots reruns so the green slot closes or
		/// reopens to match.
		/// </summary>
		public void OnOnlineGameTotalPlayersNext()
		{
			this.CurrentOnlineGameTotalPlayers = this.CurrentOnlineGameTotalPlayers.Next<OnlineGameTotalPlayersType>();
			this.UpdateTotalPlayersText(this.CurrentOnlineGameTotalPlayers, this.GameTotalPlayersText.GetComponentInChildren<tk2dTextMesh>());
			this.UpdatePlayerSlots();
		}

		public void OnOnlineGameTotalPlayersPrev()
		{
			this.CurrentOnlineGameTotalPlayers = this.CurrentOnlineGameTotalPlayers.Prev<OnlineGameTotalPlayersType>();
			this.UpdateTotalPlayersText(this.CurrentOnlineGameTotalPlayers, this.GameTotalPlayersText.GetComponentInChildren<tk2dTextMesh>());
			this.UpdatePlayerSlots();
		}

		/// <summary>
		/// Duration only changes its label; no slot state depends on it.
		/// </summary>
		public void OnOnlineGameDurationNext()
		{
			this.CurrentOnlineGameDuration = this.CurrentOnlineGameDuration.Next<OnlineGameDurationType>();
			this.UpdateDurationText(this.CurrentOnlineGameDuration, this.GameDurationText.GetComponentInChildren<tk2dTextMesh>());
		}

		public void OnOnlineGameDurationPrev()
		{
			this.CurrentOnlineGameDuration = this.CurrentOnlineGameDuration.Prev<OnlineGameDurationType>();
			this.UpdateDurationText(this.CurrentOnlineGameDuration, this.GameDurationText.GetComponentInChildren<tk2dTextMesh>());
		}

		/// <summary>
		/// Shows or hides the password widgets to follow the private toggle's current state.
		/// </summary>
		public void OnOnlineGamePrivate()
		{
			if (this.PrivateGameToggle.IsOn)
			{
				this.GamePasswordEditBox.gameObject.SetActive(true);
				this.GamePasswordReadOnly.gameObject.SetActive(true);
				this.GamePasswordText.SetActive(true);
			}
			else
			{
				this.GamePasswordEditBox.gameObject.SetActive(false);
				this.GamePasswordReadOnly.gameObject.SetActive(false);
				this.GamePasswordText.SetActive(false);
			}
		}

		/// <summary>
		/// Resolves each widget by its path under this popup. Transform.Find returns null for a
		/// path that doesn't exist, so a renamed object makes the GetComponent or gameObject access
		/// that follows it throw.
		/// </summary>
		protected override void PrepareReferences()
		{
			base.PrepareReferences();
			this.RedToggleSlotIcon = base.gameObject.transform.Find("Popup/PlayerSlots/RedSlot/ToggleButton/ButtonSmallBackgroundGraphic/SlotIcon").GetComponent<tk2dSprite>();
			this.YellowToggleSlotIcon = base.gameObject.transform.Find("Popup/PlayerSlots/YellowSlot/ToggleButton/ButtonSmallBackgroundGraphic/SlotIcon").GetComponent<tk2dSprite>();
			this.VioletToggleSlotIcon = base.gameObject.transform.Find("Popup/PlayerSlots/VioletSlot/ToggleButton/ButtonSmallBackgroundGraphic/SlotIcon").GetComponent<tk2dSprite>();
			this.GreenToggleSlotIcon = base.gameObject.transform.Find("Popup/PlayerSlots/GreenSlot/ToggleButton/ButtonSmallBackgroundGraphic/SlotIcon").GetComponent<tk2dSprite>();
			this.NewOnlineGameButton = base.gameObject.transform.Find("Popup/NewOnlineGameButton").gameObject;
			this.JoinOnlineGameButton = base.gameObject.transform.Find("Popup/JoinOnlineGameButton").gameObject;
			this.BackButton = base.gameObject.transform.Find("Popup/BackButton").gameObject;
			this.GameTotalPlayersNextButton = base.gameObject.transform.Find("Popup/GameTotalPlayers/GameTotalPlayersNextButton").gameObject;
			this.GameTotalPlayersPrevButton = base.gameObject.transform.Find("Popup/GameTotalPlayers/GameTotalPlayersPrevButton").gameObject;
			this.GameTotalPlayersText = base.gameObject.transform.Find("Popup/GameTotalPlayers/GameTotalPlayersText").gameObject;
			this.GameDurationNextButton = base.gameObject.transform.Find("Popup/GameDuration/GameDurationNextButton").gameObject;
			this.GameDurationPrevButton = base.gameObject.transform.Find("Popup/GameDuration/GameDurationPrevButton").gameObject;
			this.GameDurationText = base.gameObject.transform.Find("Popup/GameDuration/GameDurationText").gameObject;
			this.GameNameEditBox = base.gameObject.transform.Find("Popup/GameNameEditBox").GetComponent<tk2dUITextInput>();
			this.GameNameReadOnly = base.gameObject.transform.Find("Popup/GameNameReadOnly").GetComponent<tk2dTextMesh>();
			this.PrivateGameToggle = base.gameObject.transform.Find("Popup/GamePrivate").GetComponent<tk2dUIToggleButton>();
			this.GamePasswordEditBox = base.gameObject.transform.Find("Popup/GamePasswordEditBox").GetComponent<tk2dUITextInput>();
			this.GamePasswordReadOnly = base.gameObject.transform.Find("Popup/GamePasswordReadOnly").GetComponent<tk2dTextMesh>();
			this.GamePasswordText = base.gameObject.transform.Find("Popup/GamePasswordText").gameObject;
			// The main menu is found by the scene object name "01_UI", and a close click on this
			// popup is routed to its OnBackClicked.
			this.MainMenuView = GameObject.Find("01_UI").GetComponent<MainMenuView>();
			base.CloseClicked += delegate
			{
				this.MainMenuView.OnBackClicked();
			};
		}

		/// <summary>
		/// Claims an open slot for the local player. Only an open slot has an allowed type, so a
		/// local, remote or closed slot returns at once and can't be changed by clicking. Example:
		/// red is local and yellow, still open, is clicked. Red is reset to open, then yellow steps
		/// OPEN_SLOT(2) → CLOSED_SLOT(3) → LAST_ITEM(4), wraps to LOCAL_PLAYER(0) and stops there.
		/// </summary>
		private void SlotToggle(PlayerConfig playerConfig)
		{
			List<OnlineGamePlayerType> allowedPlayerTypes = this.GetAllowedPlayerTypes(playerConfig);
			if (allowedPlayerTypes.Count == 0)
			{
				return;
			}
			// Only one slot may be local, so any slot that is already local is reopened before the
			// new one is set.
			if (this.RedPlayerConfig.playerType.Equals(OnlineGamePlayerType.LOCAL_PLAYER))
			{
				this.RedPlayerConfig.playerType = OnlineGamePlayerType.OPEN_SLOT;
				this.UpdateSlotIcon(this.RedPlayerConfig, this.RedToggleSlotIcon);
			}
			if (this.YellowPlayerConfig.playerType.Equals(OnlineGamePlayerType.LOCAL_PLAYER))
			{
				this.YellowPlayerConfig.playerType = OnlineGamePlayerType.OPEN_SLOT;
				this.UpdateSlotIcon(this.YellowPlayerConfig, this.YellowToggleSlotIcon);
			}
			if (this.VioletPlayerConfig.playerType.Equals(OnlineGamePlayerType.LOCAL_PLAYER))
			{
				this.VioletPlayerConfig.playerType = OnlineGamePlayerType.OPEN_SLOT;
				this.UpdateSlotIcon(this.VioletPlayerConfig, this.VioletToggleSlotIcon);
			}
			if (this.GreenPlayerConfig.playerType.Equals(OnlineGamePlayerType.LOCAL_PLAYER))
			{
				this.GreenPlayerConfig.playerType = OnlineGamePlayerType.OPEN_SLOT;
				this.UpdateSlotIcon(this.GreenPlayerConfig, this.GreenToggleSlotIcon);
			}
			do
			{
				playerConfig.playerType++;
				if (playerConfig.playerType == OnlineGamePlayerType.LAST_ITEM)
				{
					playerConfig.playerType = OnlineGamePlayerType.LOCAL_PLAYER;
				}
			}
			while (!allowedPlayerTypes.Contains(playerConfig.playerType));
			// The new local player becomes JoiningPlayer, and both action buttons are enabled
			// because only one of them is active in each mode.
			this.JoiningPlayer = playerConfig.GetPlayer();
			this.EnableNewGameButton();
			this.EnableJoinOnlineGameButton();
		}

		/// <summary>
		/// Redraws a slot's sprite and tooltip from its state and makes a closed slot unclickable.
		/// The tooltip's path is built from the colour through UIHelper.FirstCharToUpper and must
		/// match the slot objects used in PrepareReferences, such as RedSlot. The tooltip key is
		/// the enum name, for example "OPEN_SLOT".
		/// </summary>
		private void UpdateSlotIcon(PlayerConfig playerConfig, tk2dSprite sprite)
		{
			sprite.SetSprite(this.GetSpriteForPlayerType(playerConfig.playerType));
			tk2dUIItemTooltip componentInChildren = base.gameObject.transform.Find("Popup/PlayerSlots/" + UIHelper.FirstCharToUpper(playerConfig.playerColor) + "Slot").GetComponentInChildren<tk2dUIItemTooltip>();
			componentInChildren.TextSheetTitle = "Tooltips";
			componentInChildren.TextKey = playerConfig.playerType.ToString();
			if (playerConfig.playerType == OnlineGamePlayerType.CLOSED_SLOT)
			{
				sprite.gameObject.GetComponentInParent<Collider>().enabled = false;
				// parent.parent climbs from SlotIcon through ButtonSmallBackgroundGraphic to the
				// slot's ToggleButton, so every ButtonDisableComponent under that button is
				// switched along with the collider.
				ButtonDisableComponent[] componentsInChildren = sprite.gameObject.transform.parent.parent.GetComponentsInChildren<ButtonDisableComponent>();
				foreach (ButtonDisableComponent buttonDisableComponent in componentsInChildren)
				{
					buttonDisableComponent.DisableButton();
				}
			}
			else
			{
				sprite.gameObject.GetComponentInParent<Collider>().enabled = true;
				ButtonDisableComponent[] componentsInChildren = sprite.gameObject.transform.parent.parent.GetComponentsInChildren<ButtonDisableComponent>();
				foreach (ButtonDisableComponent buttonDisableComponent2 in componentsInChildren)
				{
					buttonDisableComponent2.EnableButton(true);
				}
			}
		}

		/// <summary>
		/// CLOSED_SLOT falls to the default case, so a closed slot draws as transparent.
		/// </summary>
		private string GetSpriteForPlayerType(OnlineGamePlayerType playerType)
		{
			switch (playerType)
			{
			case OnlineGamePlayerType.LOCAL_PLAYER:
				return "PlayerSlotHuman";
			case OnlineGamePlayerType.REMOTE_PLAYER:
				return "PlayerSlotRemoteHuman";
			case OnlineGamePlayerType.OPEN_SLOT:
				return "PlayerSlotOpen";
			default:
				return "Transparent";
			}
		}

		/// <summary>
		/// Only an open slot can change, and only to LOCAL_PLAYER; an empty list tells SlotToggle
		/// to do nothing.
		/// </summary>
		private List<OnlineGamePlayerType> GetAllowedPlayerTypes(PlayerConfig playerConfig)
		{
			List<OnlineGamePlayerType> list = new List<OnlineGamePlayerType>();
			if (playerConfig.playerType.Equals(OnlineGamePlayerType.OPEN_SLOT))
			{
				list.Add(OnlineGamePlayerType.LOCAL_PLAYER);
			}
			return list;
		}

		private void UpdateTotalPlayersText(OnlineGameTotalPlayersType totalPlayers, tk2dTextMesh textMesh)
		{
			textMesh.text = UIHelper.GetTotalPlayersText(totalPlayers);
		}

		private void UpdateDurationText(OnlineGameDurationType duration, tk2dTextMesh textMesh)
		{
			textMesh.text = UIHelper.GetOnlineGameDurationText(duration);
		}

		/// <summary>
		/// Keeps the green slot in line with the player count, since green is the slot dropped in a
		/// three-player game. If the local player was on green when the count drops to three, the
		/// local seat moves to red and JoiningPlayer is rebuilt from red's config. Any other count
		/// leaves the slots unchanged.
		/// </summary>
		private void UpdatePlayerSlots()
		{
			if (this.CurrentOnlineGameTotalPlayers.Equals(OnlineGameTotalPlayersType.TOTAL_PLAYERS_3))
			{
				if (this.GreenPlayerConfig.playerType == OnlineGamePlayerType.LOCAL_PLAYER)
				{
					this.RedPlayerConfig.playerType = OnlineGamePlayerType.LOCAL_PLAYER;
					this.JoiningPlayer = this.RedPlayerConfig.GetPlayer();
					this.UpdateSlotIcon(this.RedPlayerConfig, this.RedToggleSlotIcon);
				}
				this.GreenPlayerConfig.playerType = OnlineGamePlayerType.CLOSED_SLOT;
				this.UpdateSlotIcon(this.GreenPlayerConfig, this.GreenToggleSlotIcon);
			}
			else if (this.CurrentOnlineGameTotalPlayers.Equals(OnlineGameTotalPlayersType.TOTAL_PLAYERS_4) && this.GreenPlayerConfig.playerType != OnlineGamePlayerType.REMOTE_PLAYER)
			{
				this.GreenPlayerConfig.playerType = OnlineGamePlayerType.OPEN_SLOT;
				this.UpdateSlotIcon(this.GreenPlayerConfig, this.GreenToggleSlotIcon);
			}
		}

		/// <summary>
		/// Collects the occupied slots in a fixed colour order; GetPlayer returns null for open and
		/// closed slots, so those are skipped and the array's length varies.
		/// </summary>
		private BrassNetworkPlayer[] GetPlayers()
		{
			List<BrassNetworkPlayer> list = new List<BrassNetworkPlayer>();
			BrassNetworkPlayer player = this.RedPlayerConfig.GetPlayer();
			if (player != null)
			{
				list.Add(player);
			}
			player = this.YellowPlayerConfig.GetPlayer();
			if (player != null)
			{
				list.Add(player);
			}
			player = this.VioletPlayerConfig.GetPlayer();
			if (player != null)
			{
				list.Add(player);
			}
			player = this.GreenPlayerConfig.GetPlayer();
			if (player != null)
			{
				list.Add(player);
			}
			return list.ToArray();
		}

		/// <summary>
		/// These four helpers switch every ButtonDisableComponent under the button instead of
		/// deactivating the button object, so the object stays active in the hierarchy.
		/// </summary>
		private void EnableNewGameButton()
		{
			ButtonDisableComponent[] componentsInChildren = this.NewOnlineGameButton.GetComponentsInChildren<ButtonDisableComponent>();
			foreach (ButtonDisableComponent buttonDisableComponent in componentsInChildren)
			{
				buttonDisableComponent.EnableButton(true);
			}
		}

		private void DisableNewGameButton()
		{
			ButtonDisableComponent[] componentsInChildren = this.NewOnlineGameButton.GetComponentsInChildren<ButtonDisableComponent>();
			foreach (ButtonDisableComponent buttonDisableComponent in componentsInChildren)
			{
				buttonDisableComponent.DisableButton();
			}
		}

		private void EnableJoinOnlineGameButton()
		{
			ButtonDisableComponent[] componentsInChildren = this.JoinOnlineGameButton.GetComponentsInChildren<ButtonDisableComponent>();
			foreach (ButtonDisableComponent buttonDisableComponent in componentsInChildren)
			{
				buttonDisableComponent.EnableButton(true);
			}
		}

		private void DisableJoinOnlineGameButton()
		{
			ButtonDisableComponent[] componentsInChildren = this.JoinOnlineGameButton.GetComponentsInChildren<ButtonDisableComponent>();
			foreach (ButtonDisableComponent buttonDisableComponent in componentsInChildren)
			{
				buttonDisableComponent.DisableButton();
			}
		}

		/// <summary>
		/// Enabled only for a new game; the join and configure modes lock the private toggle so the
		/// listed game's privacy is shown but can't be changed.
		/// </summary>
		private void SetPrivateGameEnabled(bool isEnabled)
		{
			ButtonDisableComponent[] componentsInChildren = this.PrivateGameToggle.gameObject.GetComponentsInChildren<ButtonDisableComponent>();
			if (isEnabled)
			{
				ButtonDisableComponent[] array = componentsInChildren;
				foreach (ButtonDisableComponent buttonDisableComponent in array)
				{
					buttonDisableComponent.EnableButton(true);
				}
				return;
			}
			ButtonDisableComponent[] array2 = componentsInChildren;
			foreach (ButtonDisableComponent buttonDisableComponent2 in array2)
			{
				buttonDisableComponent2.DisableButton();
			}
		}
	}
}

/*
 * Drives the setup popup for an offline game with four coloured seats: red, yellow, violet and
 * green. Each seat keeps a PlayerConfig whose type is cycled by its toggle button and whose name
 * is set by its text input, and each change is redrawn with UpdateSlotIcon. Awake must run
 * PrepareReferences before Setup, because Setup draws into the sprites and text mesh that
 * PrepareReferences finds. The player-count buttons close or reopen the green seat. GetPlayers
 * turns the current configs into Player objects for the game.
 */
namespace BrassUnity
{
	using UnityEngine;
	using System.Collections.Generic;
	using BrassInternals;

	public class NewOfflineGameSetupView : GenericPopupController
	{
		/// <summary>
		/// Scene references filled by PrepareReferences from fixed child paths; they stay null
		/// until Awake has run.
		/// </summary>
		GameObject GameTotalPlayersNextButton;
		GameObject GameTotalPlayersPrevButton;
		GameObject GameTotalPlayersText;
        tk2dSprite RedToggleSlotIcon;
        tk2dSprite YellowToggleSlotIcon;
        tk2dSprite VioletToggleSlotIcon;
        tk2dSprite GreenToggleSlotIcon;

        MainMenuView MainMenuView;


        /// <summary>
        /// Chosen seat count; Setup resets it to four seats, so this starting value only matters
        /// before Awake.
        /// </summary>
        OnlineGameTotalPlayersType CurrentGameTotalPlayers = OnlineGameTotalPlayersType.TOTAL_PLAYERS_4;


        /// <summary>
        /// Per-seat settings. Only the type and name change after construction; the colour is fixed
        /// when the config is made.
        /// </summary>
        class PlayerConfig
        {
            /// <summary>
            /// New seats start as OPEN_SLOT, so GetPlayer returns null for them until a type is
            /// assigned.
            /// </summary>
            public OfflineGamePlayerType playerType = OfflineGamePlayerType.OPEN_SLOT;
            public string playerName = string.Empty;
            public string playerColor = string.Empty;

            public PlayerConfig(string playerColor_)
            {
                playerColor = playerColor_;
            }

            /// <summary>
            /// Builds a Player from the seat's type. LOCAL_PLAYER gets no AI, the two AI levels get
            /// NormalAI or HardAI, and OPEN_SLOT, CLOSED_SLOT or LAST_ITEM return null so the seat
            /// is left out.
            /// </summary>
            public Player GetPlayer()
            {
                Player player = null;
                if (playerType == OfflineGamePlayerType.LOCAL_PLAYER)
                {
                    player = new Player(playerName, playerColor);
                }
                else if (playerType == OfflineGamePlayerType.AI_LEVEL_1)
                {
                    player = new Player(playerName, playerColor);
                    player.ControllingAI = new BrassInternals.NormalAI();
                }
                else if (playerType == OfflineGamePlayerType.AI_LEVEL_2)
                {
                    player = new Player(playerName, playerColor);
                    player.ControllingAI = new BrassInternals.HardAI();
                }
                
                return player;
            }
        }
        /// <summary>
        /// One config per seat, each tied to a colour string that UpdateSlotIcon also uses to find
        /// the seat's object in the scene.
        /// </summary>
        PlayerConfig RedPlayerConfig = new PlayerConfig("red");
        PlayerConfig YellowPlayerConfig = new PlayerConfig("yellow");
        PlayerConfig VioletPlayerConfig = new PlayerConfig("violet");
        PlayerConfig GreenPlayerConfig = new PlayerConfig("green");

        /// <summary>
        /// The numeric order matters: SlotToggle steps through these values by incrementing, and
        /// LAST_ITEM is the point where it wraps back to LOCAL_PLAYER.
        /// </summary>
        enum OfflineGamePlayerType
        {
            LOCAL_PLAYER = 0,
            AI_LEVEL_1 = 1,
            AI_LEVEL_2 = 2,
            OPEN_SLOT = 3,
            CLOSED_SLOT = 4,
            LAST_ITEM = 5,
        }




		void Awake()
		{
			PrepareReferences();
            Setup();
        }

        /// <summary>
        /// Collects players in seat order red, yellow, violet, green, skipping seats whose
        /// GetPlayer returns null. With green closed and the other three filled, the array has
        /// three entries.
        /// </summary>
        public Player[] GetPlayers()
        {
            List<Player> players = new List<Player>();

            Player player = RedPlayerConfig.GetPlayer();
            if (player != null)
                players.Add(player);

            player = YellowPlayerConfig.GetPlayer();
            if (player != null)
                players.Add(player);

            player = VioletPlayerConfig.GetPlayer();
            if (player != null)
                players.Add(player);

            player = GreenPlayerConfig.GetPlayer();
            if (player != null)
                players.Add(player);

            return players.ToArray();
        }


        /// <summary>
        /// Button handler that moves to the next count, shows its label, then lets
        /// UpdatePlayerSlots close or reopen the green seat.
        /// </summary>
        public void OnGameTotalPlayersNext()
		{
            CurrentGameTotalPlayers = CurrentGameTotalPlayers.Next();
            UpdateTotalPlayersText(CurrentGameTotalPlayers, GameTotalPlayersText.GetComponentInChildren<tk2dTextMesh>());
            UpdatePlayerSlots();
		}

		public void OnGameTotalPlayersPrev()
		{
            CurrentGameTotalPlayers = CurrentGameTotalPlayers.Prev();
            UpdateTotalPlayersText(CurrentGameTotalPlayers, GameTotalPlayersText.GetComponentInChildren<tk2dTextMesh>());
            UpdatePlayerSlots();
        }

        /// <summary>
        /// Cycles the seat's type first and then redraws it, so the icon and tooltip always show
        /// the new type.
        /// </summary>
        public void OnRedSlotToggle()
        {
            SlotToggle(RedPlayerConfig);
            UpdateSlotIcon(RedPlayerConfig, RedToggleSlotIcon);
        }

        public void OnYellowSlotToggle()
        {
            SlotToggle(YellowPlayerConfig);
            UpdateSlotIcon(YellowPlayerConfig, YellowToggleSlotIcon);
        }

        public void OnVioletSlotToggle()
        {
            SlotToggle(VioletPlayerConfig);
            UpdateSlotIcon(VioletPlayerConfig, VioletToggleSlotIcon);
        }

        public void OnGreenSlotToggle()
        {
            SlotToggle(GreenPlayerConfig);
            UpdateSlotIcon(GreenPlayerConfig, GreenToggleSlotIcon);
        }

        /// <summary>
        /// Stores the typed name; it only reaches a Player when GetPlayers is next called.
        /// </summary>
        public void OnRedSlotTextChange(tk2dUITextInput source)
        {
            RedPlayerConfig.playerName = source.Text;
        }

        public void OnYellowSlotTextChange(tk2dUITextInput source)
        {
            YellowPlayerConfig.playerName = source.Text;
        }

        public void OnVioletSlotTextChange(tk2dUITextInput source)
        {
            VioletPlayerConfig.playerName = source.Text;
        }

        public void OnGreenSlotTextChange(tk2dUITextInput source)
        {
            GreenPlayerConfig.playerName = source.Text;
        }

        /// <summary>
        /// Each Find uses a hard-coded hierarchy path. If a path is missing, Find returns null and
        /// the following member access throws, so renaming scene objects breaks this method.
        /// </summary>
        protected override void PrepareReferences()
		{
			base.PrepareReferences();
            
			GameTotalPlayersNextButton = gameObject.transform.Find("Popup/GameTotalPlayers/GameTotalPlayersNextButton").gameObject;
			GameTotalPlayersPrevButton = gameObject.transform.Find("Popup/GameTotalPlayers/GameTotalPlayersPrevButton").gameObject;
			GameTotalPlayersText = gameObject.transform.Find("Popup/GameTotalPlayers/GameTotalPlayersText").gameObject;

            RedToggleSlotIcon = gameObject.transform.Find("Popup/PlayerSlots/RedSlot/ToggleButton/ButtonSmallBackgroundGraphic/SlotIcon").GetComponent<tk2dSprite>();
            YellowToggleSlotIcon = gameObject.transform.Find("Popup/PlayerSlots/YellowSlot/ToggleButton/ButtonSmallBackgroundGraphic/SlotIcon").GetComponent<tk2dSprite>();
            VioletToggleSlotIcon = gameObject.transform.Find("Popup/PlayerSlots/VioletSlot/ToggleButton/ButtonSmallBackgroundGraphic/SlotIcon").GetComponent<tk2dSprite>();
            GreenToggleSlotIcon = gameObject.transform.Find("Popup/PlayerSlots/GreenSlot/ToggleButton/ButtonSmallBackgroundGraphic/SlotIcon").GetComponent<tk2dSprite>();

            // Looks up the main menu by a global object name, so closing this popup goes back
            // through the main menu's back action.
            MainMenuView = GameObject.Find("01_UI").GetComponent<MainMenuView>();

            CloseClicked += () => MainMenuView.OnBackClicked();
        }

        /// <summary>
        /// Default table: red is the only local player and the other three seats are HardAI
        /// players, with all four seats redrawn to match.
        /// </summary>
        void Setup()
        {
            CurrentGameTotalPlayers = OnlineGameTotalPlayersType.TOTAL_PLAYERS_4;
            UpdateTotalPlayersText(CurrentGameTotalPlayers, GameTotalPlayersText.GetComponentInChildren<tk2dTextMesh>());

            RedPlayerConfig.playerType = OfflineGamePlayerType.LOCAL_PLAYER;
            YellowPlayerConfig.playerType = OfflineGamePlayerType.AI_LEVEL_2;
            VioletPlayerConfig.playerType = OfflineGamePlayerType.AI_LEVEL_2;
            GreenPlayerConfig.playerType = OfflineGamePlayerType.AI_LEVEL_2;

            UpdateSlotIcon(RedPlayerConfig, RedToggleSlotIcon);
            UpdateSlotIcon(YellowPlayerConfig, YellowToggleSlotIcon);
            UpdateSlotIcon(VioletPlayerConfig, VioletToggleSlotIcon);
            UpdateSlotIcon(GreenPlayerConfig, GreenToggleSlotIcon);
        }

        void UpdateTotalPlayersText(OnlineGameTotalPlayersType totalPlayers, tk2dTextMesh textMesh)
        {
            textMesh.text = UIHelper.GetTotalPlayersText(totalPlayers);
        }

        /// <summary>
        /// Steps the type forward until it lands on an allowed value. For example, AI_LEVEL_2 (2)
        /// goes to 3 and 4, which are not allowed, then 5, which is LAST_ITEM and wraps to
        /// LOCAL_PLAYER (0). Toggling therefore never produces OPEN_SLOT or CLOSED_SLOT.
        /// </summary>
        void SlotToggle(PlayerConfig playerConfig)
        {
            List<OfflineGamePlayerType> allowedPlayerTypes = GetAllowedPlayerTypes(playerConfig);

            // An empty list means the seat is the only local player. Returning here keeps the
            // value as it is, and also prevents the loop below from running forever.
            if (allowedPlayerTypes.Count == 0)
                return;

            do
            {
                playerConfig.playerType++;
                if (playerConfig.playerType == OfflineGamePlayerType.LAST_ITEM)
                    playerConfig.playerType = OfflineGamePlayerType.LOCAL_PLAYER;
            }
            while (!allowedPlayerTypes.Contains(playerConfig.playerType));
        }

        /// <summary>
        /// Only the three-seat and four-seat counts change anything; any other count leaves all
        /// seats as they are.
        /// </summary>
        void UpdatePlayerSlots()
        {
            if (CurrentGameTotalPlayers.Equals(OnlineGameTotalPlayersType.TOTAL_PLAYERS_3))
            {
                GreenPlayerConfig.playerType = OfflineGamePlayerType.CLOSED_SLOT;
                UpdateSlotIcon(GreenPlayerConfig, GreenToggleSlotIcon);

                // If green held the only local player, closing it leaves no local player, so red
                // is made local to keep at least one.
                if (GetNumberOfLocalPlayers() == 0)
                {
                    RedPlayerConfig.playerType = OfflineGamePlayerType.LOCAL_PLAYER;
                    UpdateSlotIcon(RedPlayerConfig, RedToggleSlotIcon);
                }
            }
            else if (CurrentGameTotalPlayers.Equals(OnlineGameTotalPlayersType.TOTAL_PLAYERS_4))
            {
                // Reopening green always makes it a HardAI player, whatever it was before it was
                // closed.
                GreenPlayerConfig.playerType = OfflineGamePlayerType.AI_LEVEL_2;
                UpdateSlotIcon(GreenPlayerConfig, GreenToggleSlotIcon);
            }
        }

        /// <summary>
        /// Redraws one seat: the sprite, the tooltip and whether the seat's buttons can be used.
        /// </summary>
        void UpdateSlotIcon(PlayerConfig playerConfig, tk2dSprite sprite)
        {
            sprite.SetSprite(GetSpriteForPlayerType(playerConfig.playerType));

            // The seat object is found by turning the colour into a "<Colour>Slot" name under
            // PlayerSlots. The tooltip text comes from the "Tooltips" sheet, keyed by the enum
            // name such as AI_LEVEL_2.
            var tooltip = gameObject.transform.Find("Popup/PlayerSlots/" + UIHelper.FirstCharToUpper(playerConfig.playerColor) + "Slot").GetComponentInChildren<tk2dUIItemTooltip>();
            tooltip.TextSheetTitle = "Tooltips";
            tooltip.TextKey = playerConfig.playerType.ToString();

            if (playerConfig.playerType == OfflineGamePlayerType.CLOSED_SLOT)
            {
                // A closed seat loses the collider on the icon or its nearest ancestor that has
                // one. The ButtonDisableComponents are searched from the icon's grandparent, the
                // ToggleButton object in the paths used above.
                sprite.gameObject.GetComponentInParent<Collider>().enabled = false;
                foreach (ButtonDisableComponent button in sprite.gameObject.transform.parent.parent.GetComponentsInChildren<ButtonDisableComponent>())
                {
                    button.DisableButton();
                }
            }
            else
            {
                sprite.gameObject.GetComponentInParent<Collider>().enabled = true;
                foreach (ButtonDisableComponent button in sprite.gameObject.transform.parent.parent.GetComponentsInChildren<ButtonDisableComponent>())
                {
                    button.EnableButton(true);
                }
            }
        }

        /// <summary>
        /// Maps each type to a sprite name. CLOSED_SLOT and any unlisted value such as LAST_ITEM
        /// fall back to "Transparent".
        /// </summary>
        string GetSpriteForPlayerType(OfflineGamePlayerType playerType)
        {
            switch (playerType)
            {
                case OfflineGamePlayerType.OPEN_SLOT:
                    return "PlayerSlotOpen";
 
                case OfflineGamePlayerType.CLOSED_SLOT:
                    return "Transparent";
 
                case OfflineGamePlayerType.LOCAL_PLAYER:
                    return "PlayerSlotHuman";

                case OfflineGamePlayerType.AI_LEVEL_1:
                    return "PlayerSlotAI01";

                case OfflineGamePlayerType.AI_LEVEL_2:
                    return "PlayerSlotAI02";
            }

            return "Transparent";
        }

        /// <summary>
        /// Gives the three types a toggle may land on: local, AI level 1 and AI level 2.
        /// </summary>
        List<OfflineGamePlayerType> GetAllowedPlayerTypes(PlayerConfig playerConfig)
        {
            List<OfflineGamePlayerType> allowedPlayerTypes = new List<OfflineGamePlayerType>();

            int localPlayerCount = GetNumberOfLocalPlayers();

            // If this seat holds the only local player, the list stays empty so the table cannot
            // lose its last local player.
            if (localPlayerCount == 1 && playerConfig.playerType == OfflineGamePlayerType.LOCAL_PLAYER)
            {
                // One option, can't change;
            }
            else
            {
                allowedPlayerTypes.Add(OfflineGamePlayerType.LOCAL_PLAYER);
                allowedPlayerTypes.Add(OfflineGamePlayerType.AI_LEVEL_1);
                allowedPlayerTypes.Add(OfflineGamePlayerType.AI_LEVEL_2);
            }

            return allowedPlayerTypes;
        }

        /// <summary>
        /// Counts seats whose type is LOCAL_PLAYER, from 0 to 4, including closed and open seats
        /// only if they are somehow local.
        /// </summary>
        int GetNumberOfLocalPlayers()
        {
            int humanPlayers = 0;
            if (RedPlayerConfig.playerType == OfflineGamePlayerType.LOCAL_PLAYER)
                humanPlayers++;

            if (YellowPlayerConfig.playerType == OfflineGamePlayerType.LOCAL_PLAYER)
                humanPlayers++;

            if (VioletPlayerConfig.playerType == OfflineGamePlayerType.LOCAL_PLAYER)
                humanPlayers++;

            if (GreenPlayerConfig.playerType == OfflineGamePlayerType.LOCAL_PLAYER)
                humanPlayers++;

            return humanPlayers;
        }


    }
}

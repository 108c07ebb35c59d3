/*
 * Places one icon per player colour, found under PlayersTokens, in a horizontal row ordered by
 * player index. There are three layouts: the in-game bar, which is tweened, and a newspaper popup
 * and a network game view, which are both set at once. Awake finds the four icons, places the ones
 * in use, then zeroes every icon's scale, so the first UpdateTurnOrder grows them where they
 * stand. Each layout takes a start x chosen by player count plus a fixed step per index. The
 * active player's icon is scaled up, and in the bar it also pops and wobbles.
 */
using System;
using BrassInternals;
using Holoville.HOTween;
using Holoville.HOTween.Core;
using Holoville.HOTween.Plugins.Core;
using Holoville.HOTween.Plugins;
using UnityEngine;

namespace BrassUnity
{
	public class TurnOrderController : MonoBehaviour
	{
		private GameObject PlayerIconGreen;
		private GameObject PlayerIconRed;
		private GameObject PlayerIconViolet;
		private GameObject PlayerIconYellow;
		private int ActivePlayerIcon = -1;

		/// <summary>
		/// Start x and step for the in-game bar: with four players the slots are -28, -4, 20 and
		/// 44, and with three they are -8, 16 and 40.
		/// </summary>
		private float TurnOrderPlayerTokenStartPosition3Players = -8f;
		private float TurnOrderPlayerTokenStartPosition4Players = -28f;
		private float TurnOrderPlayerTokenOffset = 24f;

		/// <summary>
		/// Newspaper layout: four players sit at -196, -106, -16 and 74, and three at -136, -46 and
		/// 44.
		/// </summary>
		private float TurnOrderPlayerTokenStartPosition3PlayersNewTurnPopup = -136f;
		private float TurnOrderPlayerTokenStartPosition4PlayersNewTurnPopup = -196f;
		private float TurnOrderPlayerTokenOffsetNewTurnPopup = 90f;

		/// <summary>
		/// The network layout is symmetric around zero: -180, -60, 60 and 180 for four players, and
		/// -120, 0 and 120 for three.
		/// </summary>
		private float TurnOrderPlayerTokenStartPosition3PlayersForNetworkGame = -120f;
		private float TurnOrderPlayerTokenStartPosition4PlayersForNetworkGame = -180f;
		private float TurnOrderPlayerTokenOffsetForNetworkGame = 120f;

		void Awake()
		{
			// CreatePlayerTokens sets the inactive scale, so the zeroing below has to come after
			// it.
			PrepareReferences();
			CreatePlayerTokens();

			// This way player icons will not be visible when starting the game, we want to avoid them sliding in from the center.
			PlayerIconGreen.transform.localScale = Vector3.zero;
			PlayerIconRed.transform.localScale = Vector3.zero;
			PlayerIconViolet.transform.localScale = Vector3.zero;
			PlayerIconYellow.transform.localScale = Vector3.zero;
		}

		public void UpdateTurnOrder()
		{	
			for (int i = 0; i < GameState.Instance.Players.Length; i++)
			{
				GameObject playerIcon = GetPlayerIcon(GameState.Instance.Players[i].Color);
				
				if (i != GameState.Instance.PlayerTurn)
				{
					// Inactive icons go back to depth 0, slide to their slot over 30 frames and
					// shrink to the inactive scale over 10; the false argument makes these targets
					// absolute.
					playerIcon.transform.localPosition = new Vector3(playerIcon.transform.localPosition.x, playerIcon.transform.localPosition.y, 0f);
					HOTween.To(playerIcon.transform, GameUIProperties.FrameDuration * 30f, new TweenParms().Prop("localPosition", new Vector3(GetOffsetForPlayer(i), playerIcon.transform.localPosition.y, playerIcon.transform.localPosition.z), false).Ease(EaseType.EaseInOutQuad));
					HOTween.To(playerIcon.transform, GameUIProperties.FrameDuration * 10f, new TweenParms().Prop("localScale", GameUIProperties.PlayerIconInactiveScale, false).Ease(EaseType.EaseOutCubic));

					continue;
				}

				// The active icon gets z -1, which sets it apart in depth from the others at 0.
				// The slide target is built after this, so the icon keeps the new z.
				playerIcon.transform.localPosition = new Vector3(playerIcon.transform.localPosition.x, playerIcon.transform.localPosition.y, -1f);
				HOTween.To(playerIcon.transform, GameUIProperties.FrameDuration * 30f, new TweenParms().Prop("localPosition", new Vector3(GetOffsetForPlayer(i), playerIcon.transform.localPosition.y, playerIcon.transform.localPosition.z), false).Ease(EaseType.EaseInOutQuad));
				
				// This is an exact Vector3 comparison. An icon already at the active scale only
				// slides, while any other scale, including one partway through a pop, starts a new
				// pop.
				if (playerIcon.transform.localScale.Equals(GameUIProperties.PlayerIconActiveScale))
				{
					continue;
				}
				
				// Pop sequence: shrink to 0.5 over 3 frames, grow to 1.5 over 6, hold for 11, drop
				// to 0.8 over 3, then settle at the active scale over 3, for 26 frames in all.
				Sequence mySequence = new Sequence();	
				mySequence.Append(HOTween.To(playerIcon.transform, GameUIProperties.FrameDuration * 3f, new TweenParms().Prop("localScale", new Vector3(0.5f, 0.5f, 0.5f), false).Ease(EaseType.EaseInCubic)));
						  mySequence.Append(HOTween.To(playerIcon.transform, GameUIProperties.FrameDuration * 6f, new TweenParms().Prop("localScale", new Vector3(1.5f, 1.5f, 1.5f), false).Ease(EaseType.EaseInCubic)));
						  mySequence.AppendInterval(GameUIProperties.FrameDuration * 11f);
						  mySequence.Append(HOTween.To(playerIcon.transform, GameUIProperties.FrameDuration * 3f, new TweenParms().Prop("localScale", new Vector3(0.8f, 0.8f, 0.8f), false).Ease(EaseType.Linear)));
						  mySequence.Append(HOTween.To(playerIcon.transform, GameUIProperties.FrameDuration * 3f, new TweenParms().Prop("localScale", GameUIProperties.PlayerIconActiveScale, false).Ease(EaseType.Linear)));
						  mySequence.Play();

				// Runs alongside the pop. After 9 frames, when the icon reaches 1.5, it snaps to
				// 16 degrees, then swings through 6, 18, 8 and 16 to 0 at two frames each. It
				// finishes at frame 19, inside the 11-frame hold.
				Sequence mySequence2 = new Sequence();
				mySequence2.AppendInterval(GameUIProperties.FrameDuration * 9f);
				mySequence2.Append(HOTween.To(playerIcon.transform, GameUIProperties.FrameDuration * 0f, new TweenParms().Prop("localEulerAngles", new Vector3(0f,0f,16f), false).Ease(EaseType.EaseOutSine)));
				mySequence2.Append(HOTween.To(playerIcon.transform, GameUIProperties.FrameDuration * 2f, new TweenParms().Prop("localEulerAngles", new Vector3(0f,0f,6f), false).Ease(EaseType.EaseOutSine)));
				mySequence2.Append(HOTween.To(playerIcon.transform, GameUIProperties.FrameDuration * 2f, new TweenParms().Prop("localEulerAngles", new Vector3(0f,0f,18f), false).Ease(EaseType.EaseOutSine)));
				mySequence2.Append(HOTween.To(playerIcon.transform, GameUIProperties.FrameDuration * 2f, new TweenParms().Prop("localEulerAngles", new Vector3(0f,0f,8f), false).Ease(EaseType.EaseOutSine)));
				mySequence2.Append(HOTween.To(playerIcon.transform, GameUIProperties.FrameDuration * 2f, new TweenParms().Prop("localEulerAngles", new Vector3(0f,0f,16f), false).Ease(EaseType.EaseOutSine)));
				mySequence2.Append(HOTween.To(playerIcon.transform, GameUIProperties.FrameDuration * 2f, new TweenParms().Prop("localEulerAngles", new Vector3(0f,0f,0f), false).Ease(EaseType.EaseOutSine)));
				mySequence2.Play();
			}
		}

		/// <summary>
		/// Lays out the icons in the order of the given array rather than GameState, with no
		/// tweens: scale 0.9, or 1.4 for currentPlayer.
		/// </summary>
		public void UpdateTurnOrderForNewspaper(Player[] players, Player currentPlayer)
		{
			for (int i = 0; i < players.Length; i++)
			{
				GameObject playerIcon = GetPlayerIcon(players[i].Color);
				playerIcon.SetActive(true);
				playerIcon.transform.localPosition = new Vector3(GetOffsetForNewspaper(i, players), playerIcon.transform.localPosition.y, playerIcon.transform.localPosition.z);
				playerIcon.transform.localScale = new Vector3(0.9f, 0.9f, 0.9f);
				
				if (players[i].Equals(currentPlayer))
				{
					playerIcon.transform.localScale = new Vector3(1.4f, 1.4f, 1.4f);
				}
			}
		}

		public void UpdateTurnOrderForNetworkGame(BrassNetworkPlayer[] players, BrassNetworkPlayer currentPlayer, BrassNetworkPlayer localPlayer)
		{
			for (int i = 0; i < players.Length; i++)
			{
				GameObject playerIconContainer = GetPlayerIcon(players[i].Color);
				GameObject playerIcon = playerIconContainer.transform.Find("Icon").gameObject;

				playerIconContainer.SetActive(true);
				playerIconContainer.transform.localPosition = new Vector3(GetOffsetForPlayerForNetworkGame(i, players), playerIconContainer.transform.localPosition.y, playerIconContainer.transform.localPosition.z);
				// The container is reset to scale one and its Icon child is set to 0.7, or to 1
				// for the current player; then the name and remaining-time labels are filled in.
				playerIconContainer.transform.localScale = Vector3.one;
				playerIcon.transform.localScale = new Vector3(0.7f, 0.7f, 0.7f);

				tk2dTextMesh playerNameText = playerIconContainer.transform.Find("PlayerNameText").GetComponent<tk2dTextMesh>();
				tk2dTextMesh timeRemainingText = playerIconContainer.transform.Find("TimeRemainingText").GetComponent<tk2dTextMesh>();

				playerNameText.text = players[i].PlayerName;
				timeRemainingText.text = UIHelper.GetRemainingGameTimeLeftText(players[i].RemainingGameTime);

				if (players[i].Equals(currentPlayer))
				{
					playerIcon.transform.localScale = new Vector3(1f, 1f, 1f);
				}
				
				// LocalPlayerIcon sits under Icon and is shown only for localPlayer.
				GameObject localIconObject = playerIcon.transform.Find("LocalPlayerIcon").gameObject;

				if (players[i].Equals(localPlayer))
				{
					localIconObject.SetActive(true);
				}
				else
				{
					localIconObject.SetActive(false);
				}
			}
		}

		private void PrepareReferences()
		{
			// Paths are relative to this object. Find returns null for a missing child, and
			// .gameObject then throws here.
			PlayerIconGreen = this.gameObject.transform.Find("PlayersTokens/PlayerIconGreen").gameObject;
			PlayerIconRed = this.gameObject.transform.Find("PlayersTokens/PlayerIconRed").gameObject;
			PlayerIconViolet = this.gameObject.transform.Find("PlayersTokens/PlayerIconViolet").gameObject;
			PlayerIconYellow = this.gameObject.transform.Find("PlayersTokens/PlayerIconYellow").gameObject;
		}

		private GameObject GetPlayerIcon(string color)
		{
			// Matches the four colour names case-insensitively; any other string yields null.
			if (color.Equals("Green", StringComparison.InvariantCultureIgnoreCase))
			{
				return this.PlayerIconGreen;
			}
			 
			if (color.Equals("Red", StringComparison.InvariantCultureIgnoreCase))
			{
				return this.PlayerIconRed;
			}
			 
			if (color.Equals("Violet", StringComparison.InvariantCultureIgnoreCase))
			{
				return this.PlayerIconViolet;
			}
			 
			if (color.Equals("Yellow", StringComparison.InvariantCultureIgnoreCase))
			{
				return this.PlayerIconYellow;
			}
			
			return null;
		}

		private float GetOffsetForPlayer(int playerIndex)
		{
			// Uses the start value for 4 or 3 players, or 0 otherwise, then adds one step per
			// index below playerIndex, capped at the player count. With four players, index 2
			// gives -28 + 24 + 24 = 20, and index 6 stops after four steps at 68.
			float offsetForPlayer = 0f;

			if (GameState.Instance.Players.Length == 4)
			{
				offsetForPlayer = TurnOrderPlayerTokenStartPosition4Players;
			}
			else if (GameState.Instance.Players.Length == 3)
			{
				offsetForPlayer = TurnOrderPlayerTokenStartPosition3Players;
			}

			for (int i = 0; i < Math.Min(playerIndex, GameState.Instance.Players.Length); i++)
			{
				offsetForPlayer += TurnOrderPlayerTokenOffset;
			}

			return offsetForPlayer;
		}

		private float GetOffsetForNewspaper(int playerIndex, Player[] players)
		{
			// Same scheme over the given array with the newspaper values; for example, with three
			// players index 1 gives -136 + 90 = -46.
			float offsetForPlayer = 0f;

			if (players.Length == 4)
			{
				offsetForPlayer = TurnOrderPlayerTokenStartPosition4PlayersNewTurnPopup;
			}
			else if (players.Length == 3)
			{
				offsetForPlayer = TurnOrderPlayerTokenStartPosition3PlayersNewTurnPopup;
			}

			for (int i = 0; i < Math.Min(playerIndex, players.Length); i++)
			{
				offsetForPlayer += TurnOrderPlayerTokenOffsetNewTurnPopup;
			}

			return offsetForPlayer;
		}

		private float GetOffsetForPlayerForNetworkGame(int playerIndex, Player[] players)
		{
			// Same scheme with the network values; for example, with four players index 3 gives
			// -180 + 3 × 120 = 180.
			float offsetForPlayer = 0f;

			if (players.Length == 4)
			{
				offsetForPlayer = TurnOrderPlayerTokenStartPosition4PlayersForNetworkGame;
			}
			else if (players.Length == 3)
			{
				offsetForPlayer = TurnOrderPlayerTokenStartPosition3PlayersForNetworkGame;
			}

			for (int i = 0; i < Math.Min(playerIndex, players.Length); i++)
			{
				offsetForPlayer += TurnOrderPlayerTokenOffsetForNetworkGame;
			}

			return offsetForPlayer;
		}

		private void CreatePlayerTokens()
		{
			// Touches only icons whose colours appear among GameState's players, activating each
			// one at its slot with y and z at 0 and the inactive scale.
			for (int i = 0; i < GameState.Instance.Players.Length; i++)
			{
				GameObject playerIcon = GetPlayerIcon(GameState.Instance.Players[i].Color);
				playerIcon.SetActive(true);
				playerIcon.transform.localPosition = new Vector3(GetOffsetForPlayer(i), 0f, 0f);
				playerIcon.transform.localScale = GameUIProperties.PlayerIconInactiveScale;
			}
		}
	}
}

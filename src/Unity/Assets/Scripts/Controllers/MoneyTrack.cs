/*
 * Draws the income track as rows of numbered fields, one row per run of equal income values, and
 * places one avatar token per player on the field at that player's IncomeTrackPosition. Awake
 * builds the fields and tokens, then subscribes to the static GameStateEvents so that income
 * changes and turn starts re-place the tokens; OnDestroy unsubscribes. Tokens sharing a field are
 * stacked in turn order, starting from the current player. The controller also scrolls to the
 * current player and previews a loan with a sliding ghost token.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Holoville.HOTween;
using Holoville.HOTween.Core;
using Holoville.HOTween.Plugins.Core;
using BrassInternals;

namespace BrassUnity {
	public class MoneyTrackController : MonoBehaviour {
		public GameObject playerTokenPrefab;
		public GameObject trackFieldPrefab;
		public GameObject trackTitlePrefab;
		public ScrollableAreaComponent ScrollableAreaComponent;

		private Transform track;
		/// <summary>
		/// Indexed like GameState.incomeTrack: entry i is the field for track position i.
		/// </summary>
		private Transform[] trackFields;

		public Vector3 startingPosition = new Vector3(0f, 0f, 0f);
		public float trackFieldDimension = 50f;

		/// <summary>
		/// Keyed by UIHelper.GetPlayerTokenName, so a duplicate name makes Add in
		/// CreatePlayerTokens throw.
		/// </summary>
		private Dictionary<string, Transform> playerTokens;
		public Vector3 playerTokenOffset = new Vector3(0f, 0f, -0.05f);
		public Vector3 stackTokenOffset = new Vector3(10f, 0f, 0.01f);
		public float stackRescale = 0.8f;

		private GameObject loanEffectToken;

		public float currentPlayerOffset = -100f;

		#region unity lifecycle

		void Awake () {
			this.trackFields = new Transform[GameState.incomeTrack.Length];
			this.playerTokens = new Dictionary<string, Transform>();

			// PrepareReferences must run before BuildTrack and CreatePlayerTokens so that the new
			// objects have a Track parent to attach to.
			this.PrepareReferences();
			this.BuildTrack();
			this.CreatePlayerTokens();

			this.EnableDelegates();
		}

		void OnDestroy() {
			// The events are static, so without this they would keep invoking this destroyed
			// controller.
			this.DisableDelegates();
		}
		#endregion

		#region public interface

		public void UpdateTrack() {
			this.UpdatePlayerTokens();
		}

		public void ScrollToCurrentPlayer() {
			float minValue = this.trackFields[0].localPosition.y;
			float maxValue = this.trackFields[this.trackFields.Length - 1].localPosition.y;

			Player player = GameState.Instance.Players[GameState.Instance.PlayerTurn];
			float currentValue = this.trackFields[player.IncomeTrackPosition].localPosition.y + this.currentPlayerOffset;

			// Normalizes the player's field height, shifted by currentPlayerOffset, between the
			// first and last field heights, then subtracts 0.5. Example with the first field at 0
			// and the last at 1000: a field at 600 gives 500 / 1000 - 0.5 = 0, so Value is (0, 0);
			// a field at 100 gives -0.5, so Value is (0, 0.5).
			float value = (currentValue - minValue) / (maxValue - minValue) - 0.5f;
			this.ScrollableAreaComponent.Value = new Vector2(0f, -value);
		}

		public void ShowLoanEffect(int amount) {
			this.ClearLoanEffect();
			this.loanEffectToken = GameObject.Instantiate(this.playerTokenPrefab, Vector3.zero, Quaternion.identity) as GameObject;
			this.loanEffectToken.transform.parent = this.track;

			Player activePlayer = GameState.Instance.Players[GameState.Instance.PlayerTurn];

			this.loanEffectToken.name = UIHelper.GetPlayerTokenName(activePlayer) + "LoanEffectToken";

			// Set player avatar sprite and opacity
			tk2dSprite sprite = this.loanEffectToken.GetComponent<tk2dSprite>();
			sprite.SetSprite(UIHelper.GetPlayerAvatarImageName(activePlayer));
			Color c = sprite.color;
			c.a = 0.5f;
			sprite.color = c;
			
			// Walks downward from the player's index until the income equals Income - amount, so
			// the first hit is the highest index of that income below the player. For example,
			// income 5 with amount 3 stops on the last income-2 field.
			int loanEffectPosition = -1;
			int targetIncome = activePlayer.Income - amount;
			
			for(int i = activePlayer.IncomeTrackPosition; loanEffectPosition < 0; i--)
			{
				if (GameState.incomeTrack[i] == targetIncome)
				{
					loanEffectPosition = i;
				}
			}
			 
			Vector3 startPos = this.trackFields[activePlayer.IncomeTrackPosition].localPosition + this.playerTokenOffset;
			Vector3 endPos = this.trackFields[loanEffectPosition].localPosition + this.playerTokenOffset;
			this.loanEffectToken.transform.localPosition = startPos;
			HOTween.To(this.loanEffectToken.transform, GameUIProperties.GenericPopupShowTime, 
				new TweenParms().
					Prop("localPosition", endPos)
				);
			
			return;
		}

		public void ClearLoanEffect() {
			GameObject.Destroy(this.loanEffectToken);
		}
		#endregion

		#region private interface

		#region setup
		/// <summary>
		/// Both handlers ignore their arguments and simply re-place every token.
		/// </summary>
		private void PlayerIncomeTrackPositionChangedHandler(Player player, int amount) {
			this.UpdateTrack();
		}

		private void PlayerTurnStartedHandler(Player player) {
			this.UpdateTrack();
		}

		private void EnableDelegates() {
			GameStateEvents.PlayerIncomeTrackPositionChanged += this.PlayerIncomeTrackPositionChangedHandler;
			GameStateEvents.PlayerTurnStart += this.PlayerTurnStartedHandler;
		}

		private void DisableDelegates() {
			GameStateEvents.PlayerIncomeTrackPositionChanged -= this.PlayerIncomeTrackPositionChangedHandler;
			GameStateEvents.PlayerTurnStart -= this.PlayerTurnStartedHandler;
		}

		private void PrepareReferences() {
			this.track = this.transform.Find("Track");
			// Overwrites any inspector-assigned ScrollableAreaComponent with the one on this
			// object.
			this.ScrollableAreaComponent = this.GetComponent<ScrollableAreaComponent>();
		}

		private void BuildTrack() {

			int trackFieldPosition = 0;

			for(int i = 0; i < GameState.incomeTrack.Length; i++)
			{
				int y = GameState.incomeTrack[i];
				
				// A new row starts whenever the income differs from the previous entry. Its title
				// sits at startingPosition.x, at height income × trackFieldDimension, and
				// trackFieldPosition resets so the row's fields begin one step to the right of the
				// title.
				if (i == 0 || y != GameState.incomeTrack[i-1])
				{
					trackFieldPosition = 0;
					Vector3 titlePosition = this.startingPosition;
					titlePosition.y += y * this.trackFieldDimension;

					// Creating field
					
					GameObject titleField = GameObject.Instantiate(trackTitlePrefab, Vector3.zero, Quaternion.identity) as GameObject;
					
					// Adding field to the track
					
					titleField.transform.parent = track;
					titleField.transform.localPosition = titlePosition;
					string fieldText = string.Empty;
					
					// Zero gets no sign: 0 reads "£0", 3 reads "+£3", and -3 reads "-£3".
					if (y != 0)
					{
						fieldText += y > 0 ? "+" : "-";
					}
					
					fieldText += "£";
					fieldText += Mathf.Abs(y).ToString();

					titleField.GetComponent<tk2dTextMesh>().text = fieldText;
				}

				
				Vector3 position = this.startingPosition;
				position.x += (trackFieldPosition+1) * this.trackFieldDimension;
				position.y += y * this.trackFieldDimension;

				// Creating field
				
				GameObject field = GameObject.Instantiate(trackFieldPrefab, Vector3.zero, Quaternion.identity) as GameObject;
				tk2dTextMesh textMesh = field.transform.Find("Number").GetComponent<tk2dTextMesh>();
				// Labels are 1-based track positions; only the label reading 100 gets tighter
				// spacing.
				textMesh.text = string.Empty + (i + 1);

				if(i+1 == 100) {
					textMesh.Spacing = -10f;
				}

				tk2dSlicedSprite arrow = field.transform.Find("Arrow").GetComponent<tk2dSlicedSprite>();
				// The first field in each row hides its arrow, and later fields show it.
				if (trackFieldPosition == 0)
				{
					arrow.gameObject.SetActive(false);
				}
				else
				{
					arrow.gameObject.SetActive(true);
				}
				
				// Adding field to the track
				
				this.trackFields[i] = field.transform;
				this.trackFields[i].parent = track;
				this.trackFields[i].localPosition = position;
				
				trackFieldPosition++;
			}
		}

		private void CreatePlayerTokens() {
			for (int i = 0; i < GameState.Instance.Players.Length; i++) {
				Player player = GameState.Instance.Players[i];

				GameObject playerToken = GameObject.Instantiate(this.playerTokenPrefab, Vector3.zero, Quaternion.identity) as GameObject;

				string playerTokenName = UIHelper.GetPlayerTokenName(player);
				playerToken.name = playerTokenName;
				playerToken.transform.parent = track;

				tk2dSprite sprite = playerToken.GetComponent<tk2dSprite>();
				sprite.SetSprite(UIHelper.GetPlayerAvatarImageName(player));
				this.playerTokens.Add(playerTokenName, playerToken.transform);
			}
		}

		private void UpdatePlayerTokens() {

			// Tokens are first moved back under Track so that tokens left on fields by the last
			// update aren't counted as siblings below.
			foreach (Transform playerToken in this.playerTokens.Values) {
				playerToken.parent = this.track;
			}

			// Visits players starting from the one whose turn it is and wraps modulo the player
			// count, so the current player is placed first on its field.
			int currentPlayer = GameState.Instance.PlayerTurn;
			for (int i = 0; i < GameState.Instance.Players.Length; i++) {
				Player player = GameState.Instance.Players[currentPlayer];
				string playerTokenName = UIHelper.GetPlayerTokenName(player);
				Transform playerToken = this.playerTokens[playerTokenName];
				playerToken.parent = this.trackFields[player.IncomeTrackPosition];
				// Counts every child of the field except Number and Arrow. The token itself is
				// already a child, so the first token on a field gets 0 and the second gets 1.
				int siblingIndex = -1;
				foreach(Transform sibling in playerToken.parent) {
					if (sibling.gameObject.name.Equals("Number") || sibling.gameObject.name.Equals("Arrow"))
						continue;
					siblingIndex++;
				}
				// For example, stack level 1 adds (10, 0, 0.01) to playerTokenOffset and scales by
				// 0.8, while level 2 adds (20, 0, 0.02) and scales by 0.64.
				playerToken.localPosition = this.playerTokenOffset + siblingIndex * this.stackTokenOffset;
				playerToken.localScale = Mathf.Pow(this.stackRescale, siblingIndex) * Vector3.one;
				currentPlayer = (currentPlayer + 1) % GameState.Instance.Players.Length;
			}
		}
		#endregion

		#endregion
	}
}

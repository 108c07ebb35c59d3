/*
 * Shows a player's money, income and victory points, and animates changes to them with sprite
 * digit spinners and tweened movement along an income track built at runtime. UpdateMoneySummary
 * writes the values straight away and fills three caches. The Animate methods measure their
 * changes against those caches. Each animation hands control on through an onComplete callback
 * instead of returning when it is done, so steps such as "income first, then VP" are chained
 * inside nested delegates. The income track, its field sprites and the token are shared by every
 * income animation, which reparent and move them as they play.
 */
using System;
using BrassInternals;
using Holoville.HOTween.Core;
using Holoville.HOTween;
using UnityEngine;
using Action = System.Action;

namespace BrassUnity
{
	/// <summary>
	/// Awake must run before any public method, because it resolves the child references and
	/// creates the track fields that the other methods index into.
	/// </summary>
	public class MoneySummaryController : MonoBehaviour
	{
		/// <summary>
		/// Horizontal spacing between created track fields, in local units. With 35, field 3 sits
		/// at x = 105.
		/// </summary>
		public float trackFieldDimension = 35;
		/// <summary>
		/// Sets the length of trackFields and trackFieldSprites. Every loop over fields and every
		/// token index must stay below this count.
		/// </summary>
		public int trackFieldCount = 4;
		public Vector3 incomeTokenOffset = new Vector3(0f, 0f, -0.2f);
		/// <summary>
		/// Field sprites up to the current level's step count get activeFieldColor. The rest get
		/// inactiveFieldColor, whose alpha of 0.25 dims them.
		/// </summary>
		public Color activeFieldColor = new Color(1f, 1f, 1f, 1f);
		public Color inactiveFieldColor = new Color(1f, 1f, 1f, 0.25f);
		public GameObject trackFieldPrefab = null;
		public AudioClip spinner = null;
		public AudioClip incomeTokenHop = null;

		/// <summary>
		/// Resolved by path in PrepareReferences. The numbered animators are spinners shown in
		/// place of the static text during a change, and 01 is the leading (highest) digit.
		/// </summary>
		private tk2dTextMesh Money;
		private tk2dSpriteAnimator MoneyAnimated01;
		private tk2dSpriteAnimator MoneyAnimated02;
		private tk2dSpriteAnimator MoneyAnimated03;
		private tk2dTextMesh Income;
		private tk2dTextMesh VP;
		private tk2dSpriteAnimator VPAnimated01;
		private tk2dSpriteAnimator VPAnimated02;
		private tk2dSpriteAnimator VPAnimated03;

		/// <summary>
		/// trackFields and trackFieldSprites run in parallel by index. Both are filled once in
		/// BuildIncomeTrack and hold the originals even while a clone of the track is being
		/// animated.
		/// </summary>
		private Transform incomeTrack;
		private tk2dSprite incomeToken;
		private Transform[] trackFields;
		private tk2dBaseSprite[] trackFieldSprites;
		private tk2dUIItemTooltip incomeTooltip;

		/// <summary>
		/// Baselines set by UpdateMoneySummary. The animate methods compute their deltas from
		/// these.
		/// </summary>
		private int moneyCache;
		private int trackPositionCache;
		private int victoryPointsCache;

		/// <summary>
		/// PrepareReferences has to come before BuildIncomeTrack, because the new fields are
		/// parented to incomeTrack. The spinners start hidden and are only shown while a change is
		/// animating.
		/// </summary>
		private void Awake()
		{
			PrepareReferences();
			BuildIncomeTrack();
			MoneyAnimated01.gameObject.SetActive(false);
			MoneyAnimated02.gameObject.SetActive(false);
			MoneyAnimated03.gameObject.SetActive(false);
			VPAnimated01.gameObject.SetActive(false);
			VPAnimated02.gameObject.SetActive(false);
			VPAnimated03.gameObject.SetActive(false);
		}

		private void Start()
		{

		}

		/// <summary>
		/// Sets all three displays at once with no animation and refreshes the caches that the next
		/// animated change is measured against.
		/// </summary>
		public void UpdateMoneySummary(Player player)
		{
			UpdateMoney(player);
			UpdateIncome(player);
			UpdateVP(player);
		}

		/// <summary>
		/// Income animates before VP, and onComplete runs exactly once on each branch. Example:
		/// with a track cache of 4 and VP cache of 10, the call (6, 12) hops the token first and
		/// then spins the VP. The call (4, 12) skips straight to the VP spin, and (4, 10) calls
		/// onComplete at once.
		/// </summary>
		public void AnimateIncomeAndVPChange(int trackPosition, int victoryPoints, Action onComplete)
		{
			int trackPositionDelta = trackPosition - trackPositionCache;
			int victoryPointsDelta = victoryPoints - victoryPointsCache;
			if (trackPositionDelta == 0 && victoryPointsDelta == 0)
			{
				onComplete();
			}
			else if (trackPositionDelta != 0)
			{
				// victoryPointsDelta is captured by this delegate, so the VP step is decided by
				// the values at call time, not when the income animation ends.
				AnimateIncomeUpdate(trackPosition, delegate
				{
					if (victoryPointsDelta != 0)
					{
						AnimateVPUpdate(victoryPoints, onComplete);
					}
					else
					{
						onComplete();
					}
				});
			}
			else
			{
				AnimateVPUpdate(victoryPoints, onComplete);
			}
		}

		/// <summary>
		/// Adds moneyChange to moneyCache instead of reading a player, so the shown money stays in
		/// step with later relative changes. Only MoneyAnimated01's completion is hooked. Because
		/// it is assigned with "=", it replaces whatever handler an earlier call left.
		/// </summary>
		public void AnimateMoneyUpdate(int moneyChange, Action onComplete)
		{
			moneyCache += moneyChange;
			// The static text is updated and hidden first, so it already holds the new value when
			// it is moved back in after the spin.
			Money.text = string.Empty + moneyCache;
			Money.gameObject.SetActive(false);
			World.Instance.AudioController.PlaySound(spinner);
			// The text length picks how many spinners run. For example, 7 uses one, 27 uses two
			// and 127 uses three. A length outside one to three, which can include a minus sign,
			// starts no spinner and does not reach onComplete.
			int numberOfDigits = Money.text.Length;
			if (numberOfDigits == 1)
			{
				MoneyAnimated01.gameObject.SetActive(true);
				MoneyAnimated01.Play("NumberSpinx1");
				MoneyAnimated01.AnimationCompleted = delegate
				{
					MoneyAnimated01.gameObject.SetActive(false);
					AnimationController.StartMoveObjectDownAnimation(Money.gameObject, onComplete);
				};
			}
			else if (numberOfDigits == 2)
			{
				MoneyAnimated01.gameObject.SetActive(true);
				MoneyAnimated02.gameObject.SetActive(true);
				MoneyAnimated01.Play("NumberSpinx10");
				MoneyAnimated02.Play("NumberSpinx1");
				MoneyAnimated01.AnimationCompleted = delegate
				{
					MoneyAnimated01.gameObject.SetActive(false);
					MoneyAnimated02.gameObject.SetActive(false);
					AnimationController.StartMoveObjectDownAnimation(Money.gameObject, onComplete);
				};
			}
			else if (numberOfDigits == 3)
			{
				MoneyAnimated01.gameObject.SetActive(true);
				MoneyAnimated02.gameObject.SetActive(true);
				MoneyAnimated03.gameObject.SetActive(true);
				MoneyAnimated01.Play("NumberSpinx100");
				MoneyAnimated02.Play("NumberSpinx10");
				MoneyAnimated03.Play("NumberSpinx1");
				MoneyAnimated01.AnimationCompleted = delegate
				{
					MoneyAnimated01.gameObject.SetActive(false);
					MoneyAnimated02.gameObject.SetActive(false);
					MoneyAnimated03.gameObject.SetActive(false);
					AnimationController.StartMoveObjectDownAnimation(Money.gameObject, onComplete);
				};
			}
		}

		/// <summary>
		/// Token moves are split into hops within the current level, an optional level change, then
		/// hops on the new level. Each phase starts from the callback of the one before it.
		/// </summary>
		public void AnimateIncomeUpdate(int trackPosition, Action onComplete)
		{
			int trackPositionDelta = trackPosition - trackPositionCache;
			// GameState.incomeTrack maps a track position to an income level. A change of level
			// between the old and new position is what triggers the track-change animation.
			int previousIncomeLevel = GameState.incomeTrack[trackPositionCache];
			int nextIncomeLevel = GameState.incomeTrack[trackPosition];
			int numberOfIncomeSpacesOnCurrentLevel = GameLogic.GetTotalIncomeProgressSteps(trackPositionCache);
			int currentIncomeSpaceIndex = GameLogic.GetIncomeProgressStep(trackPositionCache);
			// Example: the current level has 3 spaces and the token is on index 1, with a delta of
			// +4. That leaves 3 - 1 - 1 = 1 space before the level ends, so one hop is made here
			// and the rest happen after the change.
			int numberOfHopsAtStart;
			if (trackPositionDelta > 0)
			{
				int numberOfIncomeSpacesUntilTrackChange = numberOfIncomeSpacesOnCurrentLevel - currentIncomeSpaceIndex - 1;
				numberOfHopsAtStart = Mathf.Min(numberOfIncomeSpacesUntilTrackChange, trackPositionDelta);
			}
			else
			{
				numberOfHopsAtStart = 0; // no associated tokenhops before track change
			}
			// With zero hops, AnimateTokenHop still waits one frame before calling back, so this
			// phase always finishes asynchronously.
			AnimateTokenHop(GameLogic.GetIncomeProgressStep(trackPositionCache), numberOfHopsAtStart, delegate
			{
				if (previousIncomeLevel != nextIncomeLevel)
				{
					int finalHops;
					int tokenDestinationSpace;
					if (trackPositionDelta > 0)
					{
						finalHops = GameLogic.GetIncomeProgressStep(trackPosition);
						tokenDestinationSpace = 0; // index = 0
					}
					else
					{
						// Moving down, the token starts on the last index of the new level, so the
						// hop count comes out zero or negative. Example: a level of 3 spaces with
						// a target step of 0 gives 0 - 3 + 1 = -2, two hops back from index 2 to
						// 0.
						finalHops = GameLogic.GetIncomeProgressStep(trackPosition) - GameLogic.GetTotalIncomeProgressSteps(trackPosition) + 1;
						tokenDestinationSpace = GameLogic.GetTotalIncomeProgressSteps(trackPosition) - 1; // index = count - 1
					}
					// tokenDestinationSpace is both where the track change drops the token and
					// where the final hops start, so the two phases agree on the index.
					AnimateTrackChange(tokenDestinationSpace, trackPosition, delegate
					{
						AnimateTokenHop(tokenDestinationSpace, finalHops, delegate
						{
							onComplete();
						});
					});
				}
				else
				{
					onComplete();
				}
			});
		}

		public void AnimateVPUpdate(int victoryPoints, Action onComplete)
		{
			VP.text = string.Empty + victoryPoints;
			VP.gameObject.SetActive(false);
			World.Instance.AudioController.PlaySound(spinner);
			int numberOfDigits = VP.text.Length;
			if (numberOfDigits == 1)
			{
				VPAnimated01.gameObject.SetActive(true);
				VPAnimated01.Play("NumberSpinx1");
				VPAnimated01.AnimationCompleted = delegate
				{
					VPAnimated01.gameObject.SetActive(false);
					AnimationController.StartMoveObjectDownAnimation(VP.gameObject, onComplete);
				};
			}
			else if (numberOfDigits == 2)
			{
				VPAnimated01.gameObject.SetActive(true);
				VPAnimated02.gameObject.SetActive(true);
				VPAnimated01.Play("NumberSpinx10");
				VPAnimated02.Play("NumberSpinx1");
				VPAnimated01.AnimationCompleted = delegate
				{
					VPAnimated01.gameObject.SetActive(false);
					VPAnimated02.gameObject.SetActive(false);
					AnimationController.StartMoveObjectDownAnimation(VP.gameObject, onComplete);
				};
			}
			else if (numberOfDigits == 3)
			{
				VPAnimated01.gameObject.SetActive(true);
				VPAnimated02.gameObject.SetActive(true);
				VPAnimated03.gameObject.SetActive(true);
				VPAnimated01.Play("NumberSpinx100");
				VPAnimated02.Play("NumberSpinx10");
				VPAnimated03.Play("NumberSpinx1");
				VPAnimated01.AnimationCompleted = delegate
				{
					VPAnimated01.gameObject.SetActive(false);
					VPAnimated02.gameObject.SetActive(false);
					VPAnimated03.gameObject.SetActive(false);
					AnimationController.StartMoveObjectDownAnimation(VP.gameObject, onComplete);
				};
			}
		}

		/// <summary>
		/// The sign of spaces gives the direction, and its absolute value the hop count. start plus
		/// or minus that count must stay inside trackFields. Every hop is appended to one Sequence,
		/// so hops play back to back and onComplete runs once after the last.
		/// </summary>
		private void AnimateTokenHop(int start, int spaces, Action onComplete)
		{
			Transform token = incomeToken.transform;
			Vector3 originalScale = Vector3.one;
			Vector3 maxScale2x = 0.8f * originalScale;
			Vector3 maxScale3x = 1.5f * originalScale;
			Sequence sequence = new Sequence();
			int numberOfSpaces = Mathf.Abs(spaces);
			int current = start;
			// destination is declared inside the loop, so each iteration's callbacks keep their
			// own field rather than the last one.
			for (int i = 0; i < numberOfSpaces; i++)
			{
				Transform destination;
				if (spaces > 0)
				{
					destination = trackFields[current + 1];
					current++;
				}
				else
				{
					destination = trackFields[current - 1];
					current--;
				}
				Vector3 destinationPos = destination.position + incomeTokenOffset;
				Vector3 peakPos = (trackFields[current].position + destination.position) / 2f + incomeTokenOffset;
				sequence.AppendInterval(2 * GameUIProperties.FrameDuration);
				// The token is detached before its position is tweened, so the world-space
				// "position" targets aren't shifted by a parent's transform.
				sequence.AppendCallback(delegate
				{
					token.parent = null;
				});
				sequence.Append(HOTween.To(token, 2 * GameUIProperties.FrameDuration,
					new TweenParms().Prop("localScale", maxScale2x).Ease(EaseType.EaseOutCubic)));
				sequence.Append(HOTween.To(token, 2 * GameUIProperties.FrameDuration,
					new TweenParms().Prop("localScale", originalScale).Ease(EaseType.EaseOutCubic)));
				sequence.Append(HOTween.To(token, 7 * GameUIProperties.FrameDuration,
					new TweenParms().Prop("localScale", maxScale3x).Prop("position", peakPos).Ease(EaseType.EaseOutCubic)));
				sequence.Append(HOTween.To(token, 7 * GameUIProperties.FrameDuration,
					new TweenParms().Prop("localScale", originalScale).Prop("position", destinationPos).Ease(EaseType.EaseInCubic)));
				sequence.Append(HOTween.To(token, 2 * GameUIProperties.FrameDuration,
					new TweenParms().Prop("localScale", maxScale2x).Ease(EaseType.EaseOutCubic)));
				sequence.Append(HOTween.To(token, 2 * GameUIProperties.FrameDuration,
					new TweenParms().Prop("localScale", originalScale).Ease(EaseType.EaseOutCubic)));
				// Reattaching to the destination field makes later track movement carry the token
				// along. Resetting the scale removes any leftover from easing.
				sequence.AppendCallback(delegate
				{
					token.parent = destination;
					token.localScale = originalScale;
					World.Instance.AudioController.PlaySound(incomeTokenHop);
				});
			}
			sequence.AppendInterval(1 * GameUIProperties.FrameDuration);
			sequence.AppendCallback(delegate
			{
				onComplete();
			});
			sequence.Play();
		}

		/// <summary>
		/// Starts four animations at the same moment, and only the token animation carries
		/// onComplete. AnimateTokenTrackChange must come first: it detaches the token at once, so
		/// the clone made in AnimateCopyTrackChange does not include it.
		/// </summary>
		private void AnimateTrackChange(int tokenDestinationSpace, int trackPosition, Action onComplete)
		{
			int income = GameState.incomeTrack[trackPosition];
			int spacesOnCurrentIncomeLevel = GameLogic.GetTotalIncomeProgressSteps(trackPosition);
			AnimateTokenTrackChange(tokenDestinationSpace, onComplete);
			AnimateCopyTrackChange(trackPosition);
			AnimateTrackTrackChange(spacesOnCurrentIncomeLevel);
			AnimateTextTrackChange(income);
		}

		/// <summary>
		/// The scale baseline is read from the token itself here, where AnimateTokenHop uses
		/// Vector3.one. It waits 6 frames, squashes to 0.7, grows to 1.5 and wobbles, then drops
		/// onto the destination field.
		/// </summary>
		private void AnimateTokenTrackChange(int tokenDestinationSpace, Action onComplete)
		{
			Transform token = incomeToken.transform;
			Vector3 originalScale = token.localScale;
			Vector3 minScale1x = 0.7f * originalScale;
			Vector3 maxScale3x = 1.5f * originalScale;
			Quaternion normalRotation = token.rotation;
			Quaternion clockwiseWobble = Quaternion.Euler(new Vector3(0f, 0f, 6f));
			// Angles are Euler z in degrees, so 342 and 351 are tilts of -18 and -9 degrees in the
			// other direction from the +6 wobble.
			Quaternion counterClockwiseWobble = Quaternion.Euler(new Vector3(0f, 0f, 342f));
			Quaternion finalWobble = Quaternion.Euler(new Vector3(0f, 0f, 351f));
			Transform destination = trackFields[tokenDestinationSpace];
			Vector3 destinationPos = destination.position + incomeTokenOffset;
			Sequence sequence = new Sequence();
			// Detached right away rather than inside the sequence, so the track copy made in the
			// same frame leaves the token out.
			token.parent = null;
			sequence.AppendInterval(6 * GameUIProperties.FrameDuration); // wait for shake start
			sequence.Append(HOTween.To(token, 3 * GameUIProperties.FrameDuration,
				new TweenParms().Prop("localScale", minScale1x).Ease(EaseType.EaseOutCubic)));
			sequence.Append(HOTween.To(token, 6 * GameUIProperties.FrameDuration,
				new TweenParms().Prop("localScale", maxScale3x).Ease(EaseType.EaseOutCubic)));
			sequence.Append(HOTween.To(token, 2 * GameUIProperties.FrameDuration,
				new TweenParms().Prop("rotation", clockwiseWobble)));
			sequence.Append(HOTween.To(token, 2 * GameUIProperties.FrameDuration,
				new TweenParms().Prop("rotation", counterClockwiseWobble)));
			sequence.Append(HOTween.To(token, 2 * GameUIProperties.FrameDuration,
				new TweenParms().Prop("rotation", normalRotation)));
			sequence.Append(HOTween.To(token, 2 * GameUIProperties.FrameDuration,
				new TweenParms().Prop("rotation", counterClockwiseWobble)));
			sequence.Append(HOTween.To(token, 2 * GameUIProperties.FrameDuration,
				new TweenParms().Prop("rotation", normalRotation)));
			sequence.Append(HOTween.To(token, 2 * GameUIProperties.FrameDuration,
				new TweenParms().Prop("rotation", clockwiseWobble)));
			sequence.Append(HOTween.To(token, 2 * GameUIProperties.FrameDuration,
				new TweenParms().Prop("rotation", counterClockwiseWobble)));
			sequence.Append(HOTween.To(token, 2 * GameUIProperties.FrameDuration,
				new TweenParms().Prop("rotation", normalRotation)));
			sequence.Append(HOTween.To(token, 2 * GameUIProperties.FrameDuration,
				new TweenParms().Prop("rotation", clockwiseWobble)));
			sequence.Append(HOTween.To(token, 2 * GameUIProperties.FrameDuration,
				new TweenParms().Prop("rotation", counterClockwiseWobble)));
			sequence.Append(HOTween.To(token, 2 * GameUIProperties.FrameDuration,
				new TweenParms().Prop("rotation", finalWobble)));
			sequence.Append(HOTween.To(token, 2 * GameUIProperties.FrameDuration,
				new TweenParms().Prop("rotation", normalRotation)));
			sequence.Append(HOTween.To(token, 2 * GameUIProperties.FrameDuration,
				new TweenParms().Prop("rotation", clockwiseWobble)));
			sequence.Append(HOTween.To(token, 2 * GameUIProperties.FrameDuration,
				new TweenParms().Prop("rotation", counterClockwiseWobble)));
			sequence.Append(HOTween.To(token, 2 * GameUIProperties.FrameDuration,
				new TweenParms().Prop("rotation", clockwiseWobble)));
			sequence.Append(HOTween.To(token, 2 * GameUIProperties.FrameDuration,
				new TweenParms().Prop("rotation", normalRotation)));
			// Scale returns to normal while the token moves onto the destination field, so it
			// arrives at normal size before the final squash.
			sequence.Append(HOTween.To(token, 4 * GameUIProperties.FrameDuration, 
				new TweenParms().Prop("localScale", originalScale).Prop("position", destinationPos).Ease(EaseType.EaseInCubic)));
			sequence.Append(HOTween.To(token, 3 * GameUIProperties.FrameDuration, 
				new TweenParms().Prop("localScale", minScale1x).Ease(EaseType.EaseOutCubic)));
			sequence.Append(HOTween.To(token, 3 * GameUIProperties.FrameDuration, 
				new TweenParms().Prop("localScale", originalScale).Ease(EaseType.EaseOutCubic)));
			// onComplete runs only after the token is reparented, so the hops that follow start
			// from a token already on the new track.
			sequence.AppendCallback(delegate()
			{
				token.parent = destination;
				World.Instance.AudioController.PlaySound(incomeTokenHop);
				onComplete();
			});
			sequence.Play();
		}

		/// <summary>
		/// The clone is taken before UpdateTrackFields runs, so it still shows the old level's
		/// field colours and position. It stands in for the old track while the real one is reset
		/// underneath.
		/// </summary>
		private void AnimateCopyTrackChange(int trackPosition)
		{
			GameObject trackObject = (GameObject)UnityEngine.Object.Instantiate(incomeTrack.gameObject, incomeTrack.position, incomeTrack.rotation);
			Transform trackCopy = trackObject.transform;
			trackCopy.transform.parent = incomeTrack.parent;
			// The real track takes the new layout and field colours. Their alpha is then set to 0,
			// hiding them until AnimateTrackTrackChange fades them to their target colours.
			UpdateTrackFields(trackPosition);
			for (int j = 0; j < trackFieldCount; j++)
			{
				tk2dBaseSprite trackFieldSprite = trackFieldSprites[j];
				Color spriteColor = trackFieldSprite.color;
				spriteColor.a = 0;
				trackFieldSprite.color = spriteColor;
			}
			// Both moves are relative, so after 15 frames the clone rises 10 units and then drops
			// 40, ending 30 below where it started before it is destroyed.
			Vector3 copyEndPos = new Vector3(0f, 10f, 0f);
			Vector3 copyDeparturePos = new Vector3(0f, -40f, 0f);
			Sequence sequence = new Sequence();
			sequence.AppendInterval(15 * GameUIProperties.FrameDuration);
			sequence.Append(HOTween.To(trackCopy, 5 * GameUIProperties.FrameDuration, new TweenParms()
				.Prop("position", copyEndPos, true).Ease(EaseType.EaseOutCubic)));
			sequence.Append(HOTween.To(trackCopy, 5 * GameUIProperties.FrameDuration, new TweenParms()
				.Prop("position", copyDeparturePos, true).Ease(EaseType.EaseInCubic)));
			// Destroying the clone at the end of its own sequence keeps every cloned track from
			// outliving the animation.
			sequence.AppendCallback(delegate
			{
				UnityEngine.Object.Destroy(trackCopy.gameObject);
			});
			sequence.Play();
		}

		/// <summary>
		/// All offsets are relative: 80 up, then 90 down, then 10 up back to the start, since -(80
		/// + -90) = +10. The field colour fades start from a callback, so they run alongside the
		/// downward move and are not part of the sequence timing.
		/// </summary>
		private void AnimateTrackTrackChange(int spacesOnCurrentIncomeLevel)
		{
			Sequence sequence = new Sequence();
			Vector3 waitPos = new Vector3(0f, 80f, 0f);
			Vector3 departurePos = new Vector3(0f, -90f, 0f);
			sequence.AppendInterval(15 * GameUIProperties.FrameDuration);
			sequence.Append(HOTween.To(incomeTrack, 5 * GameUIProperties.FrameDuration, new TweenParms()
				.Prop("position", waitPos, true)));
			// Fields below spacesOnCurrentIncomeLevel fade to the active colour and the rest to
			// the inactive one. For example, with 2 spaces, indexes 0 and 1 become active.
			sequence.AppendCallback(delegate()
			{
				for (int index = 0; index < trackFieldCount; index++)
				{
					tk2dBaseSprite fieldSprite = trackFieldSprites[index];
					Color color;
					if (spacesOnCurrentIncomeLevel > index)
					{
						color = activeFieldColor;
					}
					else
					{
						color = inactiveFieldColor;	
					}
					HOTween.To(fieldSprite, 6 * GameUIProperties.FrameDuration, new TweenParms()
						.Prop("color", color));
				}
			});
			sequence.Append(HOTween.To(incomeTrack, 6 * GameUIProperties.FrameDuration, new TweenParms()
				.Prop("position", departurePos, true)));
			sequence.Append(HOTween.To(incomeTrack, 2 * GameUIProperties.FrameDuration, new TweenParms()
				.Prop("position", -(waitPos + departurePos), true)));
			sequence.Play();
		}

		/// <summary>
		/// Two sequences run side by side. One moves and pops the income text: +10 and -40
		/// relative, then -(10 + -40) = +30 back. The other fades the text out and back in with its
		/// new value.
		/// </summary>
		private void AnimateTextTrackChange(int income)
		{
			Vector3 originalScale = Income.transform.localScale;
			Vector3 maxScale1 = 2.7f * originalScale;
			Vector3 maxScale2 = 2.6f * originalScale;
			Vector3 minScale = 0.7f * originalScale;
			Vector3 earlierArrivalPos = new Vector3(0f, 10f, 0f);
			Vector3 destinationPos = new Vector3(0f, -40f, 0f);
			Sequence sequence = new Sequence();
			sequence.AppendInterval(15 * GameUIProperties.FrameDuration);
			sequence.Append(HOTween.To(Income.transform, 5 * GameUIProperties.FrameDuration, new TweenParms()
				.Prop("position", earlierArrivalPos, true).Ease(EaseType.EaseOutCubic)));
			sequence.Append(HOTween.To(Income.transform, 6 * GameUIProperties.FrameDuration, new TweenParms()
				.Prop("position", destinationPos, true).Ease(EaseType.EaseInCubic)));
			// The text snaps back to its start here while growing to 2.7 times its scale. That is
			// at frame 15 + 5 + 6 = 26, the same frame the text sequence swaps in the new value.
			sequence.Append(HOTween.To(Income.transform, 1 * GameUIProperties.FrameDuration, new TweenParms()
				.Prop("position", -(earlierArrivalPos + destinationPos), true).Prop("localScale", maxScale1)));
			sequence.AppendInterval(3 * GameUIProperties.FrameDuration);
			sequence.Append(HOTween.To(Income.transform, 6 * GameUIProperties.FrameDuration, new TweenParms()
				.Prop("localScale", maxScale2)));
			sequence.Append(HOTween.To(Income.transform, 2 * GameUIProperties.FrameDuration, new TweenParms()
				.Prop("localScale", originalScale)));
			sequence.Append(HOTween.To(Income.transform, 1 * GameUIProperties.FrameDuration, new TweenParms()
				.Prop("localScale", minScale)));
			sequence.Append(HOTween.To(Income.transform, 1 * GameUIProperties.FrameDuration, new TweenParms()
				.Prop("localScale", originalScale)));
			sequence.Play();

			// originalColor is read before any fade. A second call while this one still runs would
			// read a faded colour as its original.
			Color originalColor = Income.color;
			Color fadeOutColor = originalColor;
			fadeOutColor.a = 0;
			Sequence sequenceTextTransition = new Sequence();
			sequenceTextTransition.AppendInterval(20 * GameUIProperties.FrameDuration);
			sequenceTextTransition.Append(HOTween.To(Income, 6 * GameUIProperties.FrameDuration, new TweenParms().Prop("color", fadeOutColor)));
			// The new income text is set while fully transparent, at frame 20 + 6 = 26. It then
			// flashes white for 3 frames plus 6 held before returning to its own colour.
			sequenceTextTransition.AppendCallback(delegate()
			{	
				UpdateTrackText(income);
			});
			sequenceTextTransition.AppendInterval(1 * GameUIProperties.FrameDuration);
			sequenceTextTransition.Append(HOTween.To(Income, 3 * GameUIProperties.FrameDuration, new TweenParms().Prop("color", Color.white)
				.Ease(EaseType.EaseOutCubic)));

			sequenceTextTransition.AppendInterval(6 * GameUIProperties.FrameDuration);
			sequenceTextTransition.Append(HOTween.To(Income, 2 * GameUIProperties.FrameDuration, new TweenParms().Prop("color", originalColor)
				.Ease(EaseType.EaseOutCubic)));
			sequenceTextTransition.Play();
		}

		/// <summary>
		/// Paths are relative to this object. If any child is missing, Find returns null and the
		/// GetComponent call throws. incomeToken is found under IncomeTrack, its starting parent.
		/// </summary>
		private void PrepareReferences()
		{
			Money = base.gameObject.transform.Find("MoneyAmount").GetComponent<tk2dTextMesh>();
			MoneyAnimated01 = base.gameObject.transform.Find("MoneyAmountAnimated/NumberSpin01").GetComponent<tk2dSpriteAnimator>();
			MoneyAnimated02 = base.gameObject.transform.Find("MoneyAmountAnimated/NumberSpin02").GetComponent<tk2dSpriteAnimator>();
			MoneyAnimated03 = base.gameObject.transform.Find("MoneyAmountAnimated/NumberSpin03").GetComponent<tk2dSpriteAnimator>();
			Income = base.gameObject.transform.Find("IncomeAmount").GetComponent<tk2dTextMesh>();
			incomeTrack = base.gameObject.transform.Find("IncomeTrack").transform;
			incomeToken = incomeTrack.Find("IncomeToken").GetComponent<tk2dSprite>();
			VP = base.gameObject.transform.Find("VPAmount").GetComponent<tk2dTextMesh>();
			VPAnimated01 = base.gameObject.transform.Find("VPAmountAnimated/NumberSpin01").GetComponent<tk2dSpriteAnimator>();
			VPAnimated02 = base.gameObject.transform.Find("VPAmountAnimated/NumberSpin02").GetComponent<tk2dSpriteAnimator>();
			VPAnimated03 = base.gameObject.transform.Find("VPAmountAnimated/NumberSpin03").GetComponent<tk2dSpriteAnimator>();
            incomeTooltip = base.gameObject.transform.Find("IncomeIcon").GetComponent<tk2dUIItemTooltip>();
		}

		/// <summary>
		/// Creates trackFieldCount fields from trackFieldPrefab, lays them in a row along local x
		/// under incomeTrack, and caches their sprites for colour changes.
		/// </summary>
		private void BuildIncomeTrack()
		{
			trackFields = new Transform[trackFieldCount];
			trackFieldSprites = new tk2dBaseSprite[trackFieldCount];
			for (int index = 0; index < trackFieldCount; index++)
			{
				Transform trackField = ((GameObject)UnityEngine.Object.Instantiate(trackFieldPrefab, Vector3.zero, Quaternion.identity)).transform;
				trackFields[index] = trackField;
				trackField.transform.parent = incomeTrack;
				// The local position is set after parenting, so spacing is measured from
				// incomeTrack's origin and not from world zero.
				trackField.transform.localPosition = new Vector3(index * trackFieldDimension, 0f, 0f);
				trackFieldSprites[index] = trackField.GetComponent<tk2dBaseSprite>();
			}
		}

		/// <summary>
		/// Takes the absolute cash value. Later AnimateMoneyUpdate calls add to this cache.
		/// </summary>
		private void UpdateMoney(Player player)
		{
			moneyCache = player.Cash;
			Money.text = string.Empty + moneyCache;
		}

		/// <summary>
		/// Places the token on the field for the player's step within the current level. The step
		/// must be below trackFieldCount.
		/// </summary>
		private void UpdateIncome(Player player)
		{
			trackPositionCache = player.IncomeTrackPosition;
			int income = player.Income;
			int currentIncomeSpaceIndex = GameLogic.GetIncomeProgressStep(player.IncomeTrackPosition);
			UpdateTrackText(income);
			UpdateTrackFields(player.IncomeTrackPosition);
			// Parenting to the field and then setting the local offset ties the token's position
			// to the field, so moving the track moves the token too.
			incomeToken.transform.parent = trackFields[currentIncomeSpaceIndex];
			incomeToken.transform.localPosition = incomeTokenOffset;
			incomeToken.SetSprite(UIHelper.GetPlayerAvatarImageName(player));
			// The format gets trackPositionCache + 1 and trackPositionCache plus the level's step
			// count. For example, position 5 in a 3-step level gives 6 and 8.
			incomeTooltip.Text = String.Format(Language.Get("INCOME_DETAILS", "Tooltips"), trackPositionCache + 1, trackPositionCache + GameLogic.GetTotalIncomeProgressSteps(player.IncomeTrackPosition));
		}

		/// <summary>
		/// Positive income gets a leading "+". Zero shows as "0", and negative values keep their
		/// own minus sign: 3 gives "+3", -2 gives "-2".
		/// </summary>
		private void UpdateTrackText(int income)
		{
			string text = string.Empty;
			if (income != 0)
			{
				text += (income <= 0) ? string.Empty : "+";
			}
			text += income;
			Income.text = text;
		}

		/// <summary>
		/// The active field count comes from the level's step count at the given position. The
		/// remaining fields are dimmed.
		/// </summary>
		private void UpdateTrackFields(int trackPosition)
		{
			int totalIncomeSpaces = GameLogic.GetTotalIncomeProgressSteps(trackPosition);
			for (int index = 0; index < trackFieldCount; index++)
			{
				if (index < totalIncomeSpaces)
				{
					trackFieldSprites[index].color = activeFieldColor;
				}
				else
				{
					trackFieldSprites[index].color = inactiveFieldColor;
				}
			}
			// Fewer active fields shift the track right by 15 each. Example: 4 fields with 2
			// active give x = 45 + 2 * 15 = 75, and y and z stay as they are.
			incomeTrack.localPosition = new Vector3(45 + (trackFieldCount - totalIncomeSpaces) * 15, incomeTrack.localPosition.y, incomeTrack.localPosition.z);
		}

		/// <summary>
		/// The shown and cached VP is the player's VP plus GameLogic.CalculatePredictedVPs.
		/// AnimateIncomeAndVPChange compares against this sum, so callers should pass a total built
		/// the same way.
		/// </summary>
		private void UpdateVP(Player player)
		{
			victoryPointsCache = player.VP + GameLogic.CalculatePredictedVPs(player, true, true, false);
			VP.text = string.Empty + victoryPointsCache;
		}
	}
}

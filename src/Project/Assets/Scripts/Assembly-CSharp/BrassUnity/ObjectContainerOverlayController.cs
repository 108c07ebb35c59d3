/*
 * Drives an overlay that shows build progress, lock state and availability notices for an object
 * container. Awake looks up every child object once, callers then call HideAll and switch
 * individual panels on with the Show methods. Animated reveals are built by appending steps to a
 * HOTween Sequence the caller supplies, and nothing moves until that sequence plays. Fade-outs
 * animate a clone while hiding the real object, so the original stays reusable.
 */
using System;
using UnityEngine;
using Holoville.HOTween;

namespace BrassUnity
{
	public class ObjectContainerOverlayController : MonoBehaviour
	{
		public AudioClip NumberFallSound;
		public AudioClip ProgressBarSound;
		public AudioClip UnlockKeySound;
		
		private GameObject noMoreAvailableText;
		private GameObject techProgress;
		private tk2dUIProgressBar progressBar;
		private tk2dTextMesh techProgressText;
		private tk2dTextMesh techProgressUsedText;
		private tk2dTextMesh techProgressTotalText;
		private GameObject techProgressMark;
		private GameObject techProgressBarMarkContainer;
		private GameObject techLevelLocked;
		private GameObject lockIcon;
		private GameObject lockIconBroken;
		private GameObject onlyInChannelPeriod;
		private GameObject onlyInRailPeriod;
		private GameObject developItFirst;
		private GameObject functionTooltip;
		private tk2dUIItemTooltip Tooltip;
		
		/// <summary>
		/// Local x span over which progress marks are spread; with 4 buildings the step is 172/4 =
		/// 43, giving marks at 43, 86 and 129.
		/// </summary>
		private readonly int TotalProgressLength = 172;
		
		/// <summary>
		/// Every other method reads fields filled by PrepareReferences, so none can work before
		/// Awake has run.
		/// </summary>
		private void Awake()
		{
			PrepareReferences();
		}
		
		/// <summary>
		/// The progress text children and the two lock icons are not reset here; hiding their
		/// parents hides them, and ShowLock and the Show/HideProgressText helpers set them
		/// explicitly.
		/// </summary>
		public void HideAll()
		{
			noMoreAvailableText.SetActive(false);
			techProgress.SetActive(false);
			techLevelLocked.SetActive(false);
			progressBar.gameObject.SetActive(false);
			onlyInChannelPeriod.SetActive(false);
			onlyInRailPeriod.SetActive(false);
			developItFirst.SetActive(false);
			functionTooltip.SetActive(false);
		}
		
		public void ShowNoMoreAvailable()
		{
			noMoreAvailableText.SetActive(true);
		}
		
		/// <summary>
		/// Fills values, marks and tooltip without activating anything, and expects a positive
		/// total; for 3 of 4 built the bar value is 3/4 = 0.75.
		/// </summary>
		public void SetupProgressBar(int numberOfBuildingsBuilt, int totalNumberOfBuildings)
		{
			RecreateProgressMarks(totalNumberOfBuildings);
			
			techProgressUsedText.text = numberOfBuildingsBuilt.ToString();
			techProgressTotalText.text = totalNumberOfBuildings.ToString();
			
			progressBar.Value = (float)numberOfBuildingsBuilt / (float)totalNumberOfBuildings;
			
			// The localized tooltip template receives the built count as {0} and the total as {1}.
			Tooltip.Text = String.Format(Language.Get("INDUSTRY_PROGRESS_BAR", "Tooltips"), numberOfBuildingsBuilt, totalNumberOfBuildings);
		}
		
		/// <summary>
		/// Unlike SetupProgressBar this activates the panel and its text but leaves the marks and
		/// tooltip untouched.
		/// </summary>
		public void ShowProgressBar(int numberOfBuildingsBuilt, int totalNumberOfBuildings)
		{
			techProgress.SetActive(true);
			progressBar.gameObject.SetActive(true);
			ShowProgressText();
			
			techProgressUsedText.text = numberOfBuildingsBuilt.ToString();
			techProgressTotalText.text = totalNumberOfBuildings.ToString();
			
			progressBar.Value = (float)numberOfBuildingsBuilt / (float)totalNumberOfBuildings;
		}
		
		/// <summary>
		/// Only the bar is activated; the techProgress panel and its counts keep whatever
		/// visibility they had.
		/// </summary>
		public void ShowProgressBarWithoutText(int numberOfBuildingsBuilt, int totalNumberOfBuildings)
		{
			progressBar.gameObject.SetActive(true);
			progressBar.Value = (float)numberOfBuildingsBuilt / (float)totalNumberOfBuildings;
		}
		
		/// <summary>
		/// Both icons are reset each time, so a broken lock left by an earlier AppendUnlockSequence
		/// does not carry over.
		/// </summary>
		public void ShowLock(int techLevelToBuild)
		{
			techLevelLocked.SetActive(true);
			lockIcon.SetActive(true);
			lockIconBroken.SetActive(false);
			tk2dTextMesh techLevelLockedText = techLevelLocked.transform.Find("TechLevelLockedText").GetComponent<tk2dTextMesh>();
			// Invariant culture with "D" writes the level as plain digits, with no group
			// separators, whatever the player's locale.
			techLevelLockedText.text = String.Format(System.Globalization.CultureInfo.InvariantCulture, Language.Get("INDUSTRY_CONTAINER_OVERLAY_LEVEL_LOCKED", "Game"), techLevelToBuild.ToString("D", System.Globalization.CultureInfo.InvariantCulture));
		}
		
		public void ShowOnlyInRailPeriod()
		{
			onlyInRailPeriod.SetActive(true);
		}
		
		/// <summary>
		/// The counts text stays hidden until ShowProgressBar turns it on again.
		/// </summary>
		public void ShowOnlyInChannelPeriod()
		{
			onlyInChannelPeriod.SetActive(true);
			HideProgressText();
		}
		
		public void ShowDevelopItFirst()
		{
			developItFirst.SetActive(true);
			HideProgressText();
		}
		
		public void ShowFunctionTooltip(String functionTooltipText)
		{
			functionTooltip.SetActive(true);
			// The label is found by child name on every call rather than cached.
			tk2dTextMesh functionTooltipLabel = functionTooltip.transform.Find("FunctionTooltipText").GetComponent<tk2dTextMesh>();
			functionTooltipLabel.text = functionTooltipText;
		}
		
		/// <summary>
		/// The bar flashes white while it fills: the callback starts a 16-frame colour tween
		/// alongside the 16-frame value tween, then a 35-frame fade back starts once the fill ends.
		/// </summary>
		public void AppendProgressBarSequence(Sequence sequence, float targetValue)
		{
			tk2dClippedSprite barFill = progressBar.clippedSpriteBar;
			// The colour to return to is captured when the step is appended, not when it plays.
			Color originalFillColor = barFill.color;
			Color highlightFillColor = Color.white;
			
			// Tweens started inside callbacks add no time to the sequence, so the colour fades run
			// beside later steps.
			sequence.AppendCallback(() => {
				BrassInternals.World.Instance.AudioController.PlaySound(ProgressBarSound);
				HOTween.To(barFill, 16f * GameUIProperties.FrameDuration, new TweenParms().Prop("color", highlightFillColor));
			});
			sequence.Append(HOTween.To(progressBar, 16f * GameUIProperties.FrameDuration, new TweenParms().Prop("Value", targetValue).Ease(EaseType.EaseOutCubic)));
			sequence.AppendCallback(() => {
				HOTween.To(barFill, 35f * GameUIProperties.FrameDuration, new TweenParms().Prop("color", originalFillColor).Ease(EaseType.EaseOutCubic));
			});
		}
		
		/// <summary>
		/// The count drops in: it appears instantly transparent at 5.5x scale, shrinks to 0.8x over
		/// 29 frames while fading in, plays the landing sound, then bounces through 1.2x, 0.9x and
		/// back to 1x over 3 frames each.
		/// </summary>
		public void AppendBuildingsUsedSequence(Sequence sequence, int buildingsUsedCount)
		{
			// Colour and scale are captured at append time, so appending while another animation
			// has altered them makes those values the final resting state.
			Color originalColor = techProgressUsedText.color;
			Color transparentColor = originalColor;
			transparentColor.a = 0f;
			Vector3 originalScale = techProgressUsedText.scale;
			Vector3 scaleEnlarged = originalScale * 5.5f;
			Vector3 scaleCompressed = originalScale * 0.8f;
			Vector3 scaleBeforeFinal = originalScale * 0.9f;
			Vector3 scaleGrow = originalScale * 1.2f;
			
			sequence.AppendCallback(() => {
				// The new count is written as this step plays, so earlier steps still show the old
				// number.
				techProgressUsedText.text = buildingsUsedCount.ToString();
			});
			sequence.Append(HOTween.To(techProgressUsedText, 0.01f, new TweenParms().Prop("color", transparentColor).Prop("scale", scaleEnlarged)));
			sequence.Append(HOTween.To(techProgressUsedText, 29f * GameUIProperties.FrameDuration, new TweenParms().Prop("color", originalColor).Prop("scale", scaleCompressed).Ease(EaseType.EaseInCubic)));
			sequence.AppendCallback(() => {
				BrassInternals.World.Instance.AudioController.PlaySound(NumberFallSound);
			});
			sequence.Append(HOTween.To(techProgressUsedText, 3f * GameUIProperties.FrameDuration, new TweenParms().Prop("scale", scaleGrow)));
			sequence.Append(HOTween.To(techProgressUsedText, 3f * GameUIProperties.FrameDuration, new TweenParms().Prop("scale", scaleBeforeFinal)));
			sequence.Append(HOTween.To(techProgressUsedText, 3f * GameUIProperties.FrameDuration, new TweenParms().Prop("scale", originalScale)));
		}
		
		/// <summary>
		/// Swaps the intact lock for the broken one and plays the sound at this point of the
		/// sequence.
		/// </summary>
		public void AppendUnlockSequence(Sequence sequence)
		{
			sequence.AppendCallback(() => {
				lockIcon.SetActive(false);
				lockIconBroken.SetActive(true);
				BrassInternals.World.Instance.AudioController.PlaySound(UnlockKeySound);
			});
		}
		
		/// <summary>
		/// The clone is made at once but stays inactive until the callback runs; its fades take no
		/// sequence time, so later steps proceed while it fades.
		/// </summary>
		public void AppendProgressBarFadeOutSequenceParallel(Sequence sequence)
		{
			GameObject progressBarCopy = Instantiate(progressBar.gameObject, progressBar.transform.position, progressBar.transform.rotation) as GameObject;
			// Sharing the original's parent keeps the clone in the same place in the hierarchy as
			// the bar it replaces on screen.
			progressBarCopy.transform.parent = progressBar.transform.parent;
			progressBarCopy.SetActive(false);
			
			sequence.AppendCallback(() => {
				progressBar.gameObject.SetActive(false);
				progressBarCopy.SetActive(true);
				Color transparentColor = new Color(0f, 0f, 0f, 0f);
				foreach (tk2dSprite sprite in progressBarCopy.GetComponentsInChildren<tk2dSprite>()) {
					// Every sprite gets the same 13-frame fade, and the clone is destroyed when a
					// fade completes.
					HOTween.To(sprite, 13f * GameUIProperties.FrameDuration, new TweenParms().Prop("color", transparentColor).OnComplete(() => {
						Destroy(progressBarCopy);
					}));
				}
				foreach (tk2dSlicedSprite sprite in progressBarCopy.GetComponentsInChildren<tk2dSlicedSprite>()) {
					HOTween.To(sprite, 13f * GameUIProperties.FrameDuration, new TweenParms().Prop("color", transparentColor).OnComplete(() => {
						Destroy(progressBarCopy);
					}));
				}
				foreach (tk2dClippedSprite sprite in progressBarCopy.GetComponentsInChildren<tk2dClippedSprite>()) {
					HOTween.To(sprite, 13f * GameUIProperties.FrameDuration, new TweenParms().Prop("color", transparentColor).OnComplete(() => {
						Destroy(progressBarCopy);
					}));
				}
			});
		}
		
		public void AppendLockIconBrokenFadeOutSequenceParallel(Sequence sequence)
		{
			// Same clone-and-fade scheme as the progress bar, applied to the broken lock icon.
			GameObject lockCopy = Instantiate(lockIconBroken, lockIconBroken.transform.position, lockIconBroken.transform.rotation) as GameObject;
			lockCopy.transform.parent = lockIconBroken.transform.parent;
			lockCopy.SetActive(false);
			
			sequence.AppendCallback(() => {
				lockIconBroken.SetActive(false);
				lockCopy.SetActive(true);
				Color transparentColor = new Color(0f, 0f, 0f, 0f);
				foreach (tk2dSprite sprite in lockCopy.GetComponentsInChildren<tk2dSprite>()) {
					HOTween.To(sprite, 13f * GameUIProperties.FrameDuration, new TweenParms().Prop("color", transparentColor).OnComplete(() => {
						Destroy(lockCopy);
					}));
				}
			});
		}

		/// <summary>
		/// Each sprite's current colour becomes its fade target after being zeroed, and the
		/// appended interval makes the sequence wait the full 7 frames, unlike the fade-outs.
		/// </summary>
		public void AppendProgressBarFadeInSequence(Sequence sequence)
		{
			sequence.AppendCallback(() => {
				progressBar.gameObject.SetActive(true);
				Color transparentColor = new Color(0f, 0f, 0f, 0f);
				foreach (tk2dSprite sprite in progressBar.GetComponentsInChildren<tk2dSprite>()) {
					Color originalColor = sprite.color;
					sprite.color = transparentColor;
					HOTween.To(sprite, 7f * GameUIProperties.FrameDuration, new TweenParms().Prop("color", originalColor));
				}
				foreach (tk2dSlicedSprite sprite in progressBar.GetComponentsInChildren<tk2dSlicedSprite>()) {
					Color originalColor = sprite.color;
					sprite.color = transparentColor;
					HOTween.To(sprite, 7f * GameUIProperties.FrameDuration, new TweenParms().Prop("color", originalColor));
				}
				foreach (tk2dClippedSprite sprite in progressBar.GetComponentsInChildren<tk2dClippedSprite>()) {
					Color originalColor = sprite.color;
					sprite.color = transparentColor;
					HOTween.To(sprite, 7f * GameUIProperties.FrameDuration, new TweenParms().Prop("color", originalColor));
				}				
			});
			sequence.AppendInterval(7f * GameUIProperties.FrameDuration);
		}
		
		/// <summary>
		/// Children are found by name; if one is missing, Transform.Find returns null and the
		/// following member access throws here.
		/// </summary>
		private void PrepareReferences()
		{
			noMoreAvailableText = transform.Find("NoMoreAvailableText").gameObject;
			techProgress = transform.Find("TechProgress").gameObject;
			// Takes the first progress bar found among the children.
			progressBar = GetComponentInChildren<tk2dUIProgressBar>();
			techProgressText = transform.Find("TechProgress/Text").GetComponent<tk2dTextMesh>();
			techProgressUsedText = transform.Find("TechProgress/UsedText").GetComponent<tk2dTextMesh>();
			techProgressTotalText = transform.Find("TechProgress/TotalText").GetComponent<tk2dTextMesh>();
			// The mark is only a template that RecreateProgressMarks clones.
			techProgressMark = transform.Find("IncomeProgressBar/TechProgressBarMark").gameObject;
			techProgressBarMarkContainer = transform.Find("IncomeProgressBar/TechProgressBarMarkContainer").gameObject;
			techLevelLocked = transform.Find("TechLevelLocked").gameObject;
			lockIcon = techLevelLocked.transform.Find("LockIcon").gameObject;
			lockIconBroken = techLevelLocked.transform.Find("LockIconBroken").gameObject;
			onlyInChannelPeriod = transform.Find("OnlyInChannelPeriod").gameObject;
			onlyInRailPeriod = transform.Find("OnlyInRailPeriod").gameObject;
			developItFirst = transform.Find("DevelopItFirst").gameObject;
			functionTooltip = transform.Find("FunctionTooltip").gameObject;
			Tooltip = transform.Find("IncomeProgressBar").GetComponent<tk2dUIItemTooltip>();
		}
		
		private void ShowProgressText()
		{
			techProgressText.gameObject.SetActive(true);
			techProgressUsedText.gameObject.SetActive(true);
			techProgressTotalText.gameObject.SetActive(true);
		}
		
		private void HideProgressText()
		{
			techProgressText.gameObject.SetActive(false);
			techProgressUsedText.gameObject.SetActive(false);
			techProgressTotalText.gameObject.SetActive(false);
		}
		
		private void RecreateProgressMarks(int totalNumberOfBuildings)
		{
			// Computed before the old marks are cleared; each mark sits one step further along.
			float stepLength = (float)TotalProgressLength / totalNumberOfBuildings;

            foreach (Transform child in techProgressBarMarkContainer.transform)
			{
				// Destroy is deferred to the end of the frame, so the children being iterated stay
				// valid during the loop.
				Destroy(child.gameObject);
			}
			
			// One fewer mark than buildings splits the bar into equal segments; a total of 1 gives
			// no marks.
			for (int i = 0; i < totalNumberOfBuildings - 1; i++) {
				GameObject newMark = Instantiate(techProgressMark) as GameObject;
				newMark.transform.parent = techProgressBarMarkContainer.transform;
				newMark.transform.localPosition = new Vector3((i + 1) * stepLength, 0, 0);
				// Setting transform.parent keeps world scale, which can change local scale under a
				// scaled container, so it is reset to 1.
				newMark.transform.localScale = new Vector3(1, 1, 1);
			}
		}
	}
}

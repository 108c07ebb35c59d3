/*
 * Combines a press animation and a color highlight for a tk2d button: on press the sprite slides
 * by HighlightPositionDiff and fades to HighlightColor, and on release it slides back and fades to
 * its starting color. The slide is a hand-written coroutine guarded by internalTweenInProgress,
 * while colors use HOTween tweens. Hover tints are skipped while a slide runs or while the sprite
 * already shows the highlight color. Awake records the rest position and color, and every OnEnable
 * snaps back to them.
 */
using System;
using System.Collections;
using UnityEngine;

namespace BrassUnity
{
	public class ButtonDownPressComponent: tk2dUIBaseItemControl
	{
		// Runtime
		Vector3 onUpPosition;
		Vector3 onDownPosition;
    
		/// <summary>
		/// OnEnable and OnDisable both read this to choose between OnRelease and OnUp, so change it
		/// only while disabled or the wrong handlers get removed.
		/// </summary>
		bool useOnReleaseInsteadOfOnUp = false;
		bool buttonUpHappened = false;
		
		bool internalTweenInProgress = false;
		float tweenTimeElapsed = 0.0f;
		/// <summary>
		/// A duration of zero or less makes press and release jump instantly instead of sliding.
		/// </summary>
		float tweenDuration = GameUIProperties.HighlightMoveDownTime;
		
		bool canButtonBeHeldDown = true;	
		Vector3 tweenTargetPosition = Vector3.zero;
		Vector3 tweenStartingPosition = Vector3.zero;

		Color startingColor;
		
		tk2dBaseSprite sprite;
		
		Holoville.HOTween.Tweener highlightBlinkingTweener;
		Holoville.HOTween.Tweener highlightTweener;
		
		// Use this for initialization
		private void Awake()
		{
			onUpPosition = transform.localPosition;
			onDownPosition = transform.localPosition + GameUIProperties.HighlightPositionDiff;
			sprite = GetComponent<tk2dBaseSprite>();
			startingColor = sprite.color;
		}
		
		private void OnEnable()
		{
			if (uiItem)
			{
				uiItem.OnHoverOverUIItem += HoverEnable;
				uiItem.OnHoverOutUIItem += HoverDisable;
				uiItem.OnDown += ButtonDown;
				uiItem.OnDown += HighlightEnable;
				if (canButtonBeHeldDown)
				{
					if (useOnReleaseInsteadOfOnUp)
					{
						uiItem.OnRelease += ButtonUp;
						uiItem.OnRelease += HighlightDisable;
					}
					else
					{
						uiItem.OnUp += ButtonUp;
						uiItem.OnUp += HighlightDisable;
					}
				}
			}
			
			internalTweenInProgress = false;
			tweenTimeElapsed = 0.0f;
			transform.localPosition = onUpPosition;
			sprite.color = startingColor;
		}
		
		private void OnDisable()
		{
			if (uiItem)
			{
				uiItem.OnHoverOverUIItem -= HoverEnable;
				uiItem.OnHoverOutUIItem -= HoverDisable;
				uiItem.OnDown -= ButtonDown;
				uiItem.OnDown -= HighlightEnable;
				if (canButtonBeHeldDown)
				{
					if (useOnReleaseInsteadOfOnUp)
					{
						uiItem.OnRelease -= ButtonUp;
						uiItem.OnRelease -= HighlightDisable;
					}
					else
					{
						uiItem.OnUp -= ButtonUp;
						uiItem.OnUp -= HighlightDisable;
					}
				}
			}
		}
		
		public void HoverEnable(tk2dUIItem item)
		{
			if (!internalTweenInProgress)
			{
				// Exact color compare: a sprite that reached HighlightColor keeps it, but one
				// midway through the highlight fade is not equal and can still be retinted.
				if (!sprite.color.Equals(GameUIProperties.HighlightColor))
				{
					Holoville.HOTween.HOTween.To(sprite, GameUIProperties.HoverColorTime,
					                             new Holoville.HOTween.TweenParms().Prop ("color", GameUIProperties.HoverColor).Ease (Holoville.HOTween.EaseType.Linear));
				}
			}
		}
		
		public void HoverDisable(tk2dUIItem item)
		{
			if (!internalTweenInProgress)
			{
				if (!sprite.color.Equals(GameUIProperties.HighlightColor))
				{
					Holoville.HOTween.HOTween.To(sprite, GameUIProperties.HoverColorTime,
					                             new Holoville.HOTween.TweenParms().Prop ("color", startingColor).Ease (Holoville.HOTween.EaseType.Linear));
				}
			}
		}
		
		public void ButtonDown()
		{
			buttonUpHappened = false;
			
			if (tweenDuration <= 0)
			{
				// No tween
				transform.localPosition = onDownPosition;
			}
			else
			{
				// Tween
				transform.localPosition = onUpPosition;
				// The slide always restarts from the up position; if a slide is already running,
				// its coroutine reads the new start and target on its next frame rather than a
				// second coroutine being started.
				tweenTargetPosition = onDownPosition;
				tweenStartingPosition = transform.localPosition;
				if (!internalTweenInProgress)
				{
					StartCoroutine (MoveTween());
					internalTweenInProgress = true;
				}
			}
		}
		    
		void ButtonUp()
		{
			buttonUpHappened = true;
			if (tweenDuration <= 0)
			{
				// No tween
				transform.localPosition = onUpPosition;
			}
			else
			{
				// A release during a running slide only sets buttonUpHappened; no return slide is
				// started here.
				if (!internalTweenInProgress)
				{
					tweenTargetPosition = onUpPosition;
					tweenStartingPosition = transform.localPosition;
					StartCoroutine (MoveTween());
					internalTweenInProgress = true;
				}
			}
		}
		
		IEnumerator MoveTween()
		{
			tweenTimeElapsed = 0.0f;
			// Example: with a duration of 0.1 and 0.05 seconds elapsed, Lerp gets t = 0.5 and
			// places the button halfway; time advances by tk2dUITime.deltaTime after each frame's
			// yield.
			while (tweenTimeElapsed < tweenDuration)
			{
				transform.localPosition = Vector3.Lerp (tweenStartingPosition, tweenTargetPosition, tweenTimeElapsed / tweenDuration);
				yield return null;
				tweenTimeElapsed += tk2dUITime.deltaTime;
			}
			// Snaps exactly onto the target, since the loop can exit before t reaches 1.
			transform.localPosition = tweenTargetPosition;
			internalTweenInProgress = false;			
		}

		public void HighlightEnable()
		{
			buttonUpHappened = false;
			
			if (highlightTweener == null ||	highlightTweener.isComplete)
			{
				highlightTweener = Holoville.HOTween.HOTween.To(sprite, GameUIProperties.HighlightColorTime, new Holoville.HOTween.TweenParms().Prop ("color", GameUIProperties.HighlightColor).Ease (Holoville.HOTween.EaseType.Linear));
			}
		}
		
		public void HighlightDisable()
		{
			buttonUpHappened = true;
			
			// Releasing before the highlight fade completes skips this fade-back.
			if (highlightTweener != null && highlightTweener.isComplete)
			{
				Holoville.HOTween.HOTween.To(sprite, GameUIProperties.HighlightColorTime, new Holoville.HOTween.TweenParms().Prop ("color", startingColor).Ease (Holoville.HOTween.EaseType.Linear));
			}
		}
		
		public void StartBlinking()
		{
			if (highlightBlinkingTweener == null || highlightBlinkingTweener.isComplete)
			{
				highlightBlinkingTweener = Holoville.HOTween.HOTween.To(sprite, GameUIProperties.BlinkingTime, new Holoville.HOTween.TweenParms().Prop ("color", GameUIProperties.HighlightColor).Ease (Holoville.HOTween.EaseType.Linear).Loops (-1, Holoville.HOTween.LoopType.Yoyo));
			}
		}
		
		public void StopBlinking()
		{
			if (highlightBlinkingTweener != null)
			{		
				// Replaces the endless loop count with 2 so the yoyo tween ends by itself instead
				// of looping forever.
				highlightBlinkingTweener.loops = 2;
			}
		}

		public void FadeToColor(Color color)
		{
			// Updating startingColor first makes later hover-outs, releases and OnEnable restore
			// this color.
			startingColor = color;
			Holoville.HOTween.HOTween.To(sprite, GameUIProperties.HighlightColorTime, new Holoville.HOTween.TweenParms().Prop ("color", color).Ease (Holoville.HOTween.EaseType.Linear));				
		}
		
		void HighlightComplete()
		{
			// Reverts only when the button may not be held or has already been released.
			if (!canButtonBeHeldDown || buttonUpHappened)
			{
				Holoville.HOTween.HOTween.To(sprite, GameUIProperties.HighlightColorTime, new Holoville.HOTween.TweenParms().Prop ("color", startingColor).Ease (Holoville.HOTween.EaseType.Linear));				
			}
		}
		
		void PressComplete()
		{
			if (!canButtonBeHeldDown || buttonUpHappened)
			{
				if (tweenDuration <= 0)
				{
					// No tween
					transform.localPosition = onUpPosition;
				}
				else
				{
					tweenTargetPosition = onUpPosition;
					tweenStartingPosition = transform.localPosition;
					StartCoroutine (MoveTween());
					internalTweenInProgress = true;
				}
			}
		}
		
		public void ResetButton()
		{
			// Order matters: HighlightDisable and ButtonUp set buttonUpHappened, so PressComplete
			// then always sends the button back up, while HighlightComplete, called first, still
			// sees the flag as it was before the reset.
			HighlightComplete();
			HighlightDisable();
			ButtonUp();
			PressComplete();
		}
		
		public void InternalSetUseOnReleaseInsteadOfOnUp(bool state)
		{
			useOnReleaseInsteadOfOnUp = state;
		}	
	}	
}

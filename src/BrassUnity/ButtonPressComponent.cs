/*
 * Animates a tk2d button sinking by HighlightPositionDiff while pressed and rising back on
 * release, using a coroutine that lerps the local position each frame. Only one slide runs at a
 * time; events during a slide just update the target or the released flag. When a down slide
 * finishes and the button was released meanwhile, MoveTween starts the upward slide itself.
 */
using UnityEngine;
using System.Collections;

namespace BrassUnity
{
	public class ButtonPressComponent: tk2dUIBaseItemControl
	{
		// Runtime
		Vector3 onUpPosition;
		Vector3 onDownPosition;
		
		/// <summary>
		/// OnEnable and OnDisable both read this to choose OnRelease or OnUp, so set it only while
		/// disabled.
		/// </summary>
		bool useOnReleaseInsteadOfOnUp = false;
		bool buttonUpHappened = false;
		
		bool internalTweenInProgress = false;
		float tweenTimeElapsed = 0.0f;
		float tweenDuration = GameUIProperties.HighlightMoveDownTime;
		
		bool canButtonBeHeldDown = true;	
		Vector3 tweenTargetPosition = Vector3.zero;
		Vector3 tweenStartingPosition = Vector3.zero;
		
		// Use this for initialization
		private void Awake()
		{
			onUpPosition = transform.localPosition;
			onDownPosition = transform.localPosition + GameUIProperties.HighlightPositionDiff;
		}
		
		private void OnEnable()
		{
			if (uiItem)
			{
				uiItem.OnDown += ButtonDown;
				if (canButtonBeHeldDown)
				{
					if (useOnReleaseInsteadOfOnUp)
					{
						uiItem.OnRelease += ButtonUp;
					}
					else
					{
						uiItem.OnUp += ButtonUp;
					}
				}
			}
			
			internalTweenInProgress = false;
			tweenTimeElapsed = 0.0f;
			// Clears any half-finished slide state so the button always starts enabled at rest.
			transform.localPosition = onUpPosition;
		}
		
		private void OnDisable()
		{
			if (uiItem)
			{
				uiItem.OnDown -= ButtonDown;
				if (canButtonBeHeldDown)
				{
					if (useOnReleaseInsteadOfOnUp)
					{
						uiItem.OnRelease -= ButtonUp;
					}
					else
					{
						uiItem.OnUp -= ButtonUp;
					}
				}
			}
		}
		
		void ButtonDown()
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
				// A release mid-slide is not lost: buttonUpHappened stays set and MoveTween starts
				// the return trip once the down slide ends.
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
			while (tweenTimeElapsed < tweenDuration)
			{
				transform.localPosition = Vector3.Lerp (tweenStartingPosition, tweenTargetPosition, tweenTimeElapsed / tweenDuration);
				yield return null;
				tweenTimeElapsed += tk2dUITime.deltaTime;
			}
			transform.localPosition = tweenTargetPosition;
			internalTweenInProgress = false;
			
			// Example: press and release within tweenDuration; ButtonUp sees a slide running, so
			// this check, with the target still at the down position, starts the rise. Comparing
			// the target with onUpPosition ends the chain after the return slide.
			if ((!canButtonBeHeldDown || buttonUpHappened) && tweenTargetPosition != onUpPosition)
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
		
		public void InternalSetUseOnReleaseInsteadOfOnUp(bool state)
		{
			useOnReleaseInsteadOfOnUp = state;
		}	
	}
}

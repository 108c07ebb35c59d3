/*
 * Tweens the black colour of a tk2dSlicedSprite to a chosen alpha with HOTween and switches the
 * object's collider on or off as it does so. Every public overload leads into one of two private
 * animation methods. FadeIn variants default to alpha 0 and FadeOut variants to alpha 1. Callers
 * that pass no callback get an empty delegate, so onComplete can always be invoked.
 */
using System;
using BrassInternals;
using Holoville.HOTween;
using Holoville.HOTween.Core;
using Holoville.HOTween.Plugins.Core;
using UnityEngine;
using Action = System.Action;

namespace BrassUnity
{
	public class FadeController : MonoBehaviour
	{
		private float FadeInDuration = GameUIProperties.FadeInDurationBetweenScenes;
		private float FadeOutDuration = GameUIProperties.FadeOutDurationBetweenScenes;
		
		void Awake()
		{
			// The collider starts disabled, and only FadeInAnimation turns it back on.
			gameObject.GetComponent<Collider>().enabled = false;
		}

		public void SetColor(Color color)
		{
			GetComponent<tk2dSlicedSprite>().color = color;
		}
		
		public void FadeIn()
		{
			FadeIn (delegate {});
		}
		
		public void FadeIn(Action onComplete)
		{
			FadeInAnimation(new Color(0, 0, 0, 0), onComplete);
		}
		
		public void FadeOut()
		{
			FadeOut (delegate {});
		}
		
		public void FadeOut(Action onComplete)
		{
			FadeOutAnimation(new Color(0, 0, 0, 1), onComplete);
		}
		
		public void FadeIn(float alpha)
		{
			FadeIn (alpha, delegate {});
		}
		
		public void FadeIn(float alpha, Action onComplete)
		{
			FadeInAnimation(new Color(0, 0, 0, alpha), onComplete);
		}
		
		public void FadeOut (float alpha)
		{
			FadeOut (alpha, delegate {});
		}
		
		public void FadeOut(float alpha, Action onComplete)
		{
			FadeOutAnimation(new Color(0, 0, 0, alpha), onComplete);
		}

		private void FadeInAnimation(Color color, Action onComplete)
		{
			// The collider is switched on before the tween starts, so it is already on while the
			// sprite moves toward the target colour over FadeInDuration.
			gameObject.GetComponent<Collider>().enabled = true;
			
			HOTween.To (GetComponent<tk2dSlicedSprite>(), FadeInDuration, new TweenParms()
			.Prop("color", color)
			.Ease(EaseType.EaseInOutQuad)
			.OnStepComplete(
				delegate
				{
					// Runs when the tween finishes its step; the internal hook runs before the
					// caller's callback.
					FadeInAnimationOnComplete();
					onComplete();
				}
			)
			);
		}

		private void FadeOutAnimation(Color color, Action onComplete)
		{
			gameObject.GetComponent<Collider>().enabled = false;

			HOTween.To (GetComponent<tk2dSlicedSprite>(), FadeOutDuration, new TweenParms()
			.Prop("color", color)
			.Ease(EaseType.EaseInOutQuad)
			.OnStepComplete(
				delegate
				{
					FadeOutAnimationOnComplete();
					onComplete();
				}
			)
			);
		}

		private void FadeInAnimationOnComplete()
		{
		}

		private void FadeOutAnimationOnComplete()
		{
		}
	}
}

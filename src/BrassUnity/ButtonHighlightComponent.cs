/*
 * Tints a tk2d sprite on hover and highlights it while pressed, tweening colors with HOTween.
 * Pressing starts a fade to HighlightColor whose completion callback fades back if the button was
 * already released, so a quick tap still shows the full highlight; releasing after the fade has
 * finished fades back at once. Hover-out leaves the color alone while the item is pressed.
 * StartBlinking and StopBlinking run a separate looping tween.
 */
using UnityEngine;

namespace BrassUnity
{
	public class ButtonHighlightComponent: tk2dUIBaseItemControl
	{
		Color startingColor;
		/// <summary>
		/// Chooses OnRelease or OnUp when enabled; OnDisable reads it again to unsubscribe, so
		/// change it only while disabled.
		/// </summary>
		bool useOnReleaseInsteadOfOnUp = false;
		bool buttonUpHappened = false;
		
		tk2dBaseSprite sprite;	
		Holoville.HOTween.Tweener highlightBlinkingTweener;
		Holoville.HOTween.Tweener highlightTweener;
		
		bool canButtonBeHeldDown = true;
		
		public void Awake()
		{
			sprite = GetComponent<tk2dBaseSprite>();
			startingColor = sprite.color;
		}
		
		private void OnEnable()
		{
			if (uiItem)
			{
				// HoverEnable hooks the parameterless OnHoverOver event, while HoverDisable takes
				// the item from OnHoverOutUIItem so it can check the pressed state.
				uiItem.OnHoverOver += HoverEnable;
				uiItem.OnHoverOutUIItem += HoverDisable;
				uiItem.OnDown += HighlightEnable;
				if (canButtonBeHeldDown)
				{
					if (useOnReleaseInsteadOfOnUp)
					{
						uiItem.OnRelease += HighlightDisable;
					}
					else
					{
						uiItem.OnUp += HighlightDisable;
					}
				}
			}
			sprite.color = startingColor;
		}
		
		private void OnDisable()
		{
			if (uiItem)
			{
				uiItem.OnHoverOver -= HoverEnable;
				uiItem.OnHoverOutUIItem -= HoverDisable;
				uiItem.OnDown -= HighlightEnable;
				if (canButtonBeHeldDown)
				{
					if (useOnReleaseInsteadOfOnUp)
					{
						uiItem.OnRelease -= HighlightDisable;
					}
					else
					{
						uiItem.OnUp -= HighlightDisable;
					}
				}
			}
		}
		
		public void HoverEnable()
		{
			Holoville.HOTween.HOTween.To(sprite, GameUIProperties.HoverColorTime,
			                             new Holoville.HOTween.TweenParms().Prop ("color", GameUIProperties.HoverColor).Ease (Holoville.HOTween.EaseType.Linear));
		}
		
		public void HoverDisable(tk2dUIItem item)
		{
			if (!item.IsPressed)
			{
				Holoville.HOTween.HOTween.To(sprite, GameUIProperties.HoverColorTime,
				                             new Holoville.HOTween.TweenParms().Prop ("color", startingColor).Ease (Holoville.HOTween.EaseType.Linear));
			}
		}
		
		public void HighlightEnable()
		{
			buttonUpHappened = false;
			
			// A new highlight tween starts only when none exists or the last one completed, so
			// repeated presses during a fade don't stack tweens.
			if (highlightTweener == null ||	highlightTweener.isComplete)
			{
				highlightTweener = Holoville.HOTween.HOTween.To(sprite, GameUIProperties.HighlightColorTime,
				                                                new Holoville.HOTween.TweenParms().Prop ("color", GameUIProperties.HighlightColor).Ease (Holoville.HOTween.EaseType.Linear).OnComplete (HighlightComplete));
			}
		}
		
		public void HighlightDisable()
		{
			buttonUpHappened = true;
			
			// If the highlight is still fading in, nothing happens here; HighlightComplete does
			// the fade-back when it ends, reading the buttonUpHappened set just above.
			if (highlightTweener != null && highlightTweener.isComplete)
			{
				Holoville.HOTween.HOTween.To(sprite, GameUIProperties.HighlightColorTime,
				                             new Holoville.HOTween.TweenParms().Prop ("color", startingColor).Ease (Holoville.HOTween.EaseType.Linear));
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
				// Caps the endless yoyo at two loops so the blink ends by itself.
				highlightBlinkingTweener.loops = 2;
			}
		}
		
		public void FadeToColor(Color color)
		{
			// startingColor is what hover-out, release and OnEnable later restore.
			startingColor = color;
			Holoville.HOTween.HOTween.To(sprite, GameUIProperties.HighlightColorTime, new Holoville.HOTween.TweenParms().Prop ("color", color).Ease (Holoville.HOTween.EaseType.Linear));
		}
		
		void HighlightComplete()
		{
			if (!canButtonBeHeldDown || buttonUpHappened)
			{
				Holoville.HOTween.HOTween.To(sprite, GameUIProperties.HighlightColorTime,
				                             new Holoville.HOTween.TweenParms().Prop ("color", startingColor).Ease (Holoville.HOTween.EaseType.Linear));
			}
		}
		
		public void InternalSetUseOnReleaseInsteadOfOnUp(bool state)
		{
			useOnReleaseInsteadOfOnUp = state;
		}
	}
}

/*
 * Tints a tk2d sprite to HoverColor when the pointer enters and fades it back to the color
 * captured in Awake when it leaves, unless the item is pressed at that moment. OnEnable resets the
 * sprite to that captured color.
 */
using UnityEngine;

namespace BrassUnity
{
	public class ButtonHoverComponent: tk2dUIBaseItemControl
	{
		Color startingColor;
		
		tk2dBaseSprite sprite;
		
		// Use this for initialization
		private void Awake()
		{
			sprite = GetComponent<tk2dBaseSprite>();
			startingColor = sprite.color;
		}
		
		private void OnEnable()
		{
			if (uiItem)
			{
				uiItem.OnHoverOver += HoverEnable;
				uiItem.OnHoverOutUIItem += HoverDisable;
			}
			sprite.color = startingColor;
		}
		
		private void OnDisable()
		{
			if (uiItem)
			{
				uiItem.OnHoverOver -= HoverEnable;
				uiItem.OnHoverOutUIItem -= HoverDisable;
			}
		}
		
		public void HoverEnable()
		{
			Holoville.HOTween.HOTween.To(sprite, GameUIProperties.HoverColorTime,
			                             new Holoville.HOTween.TweenParms().Prop ("color", GameUIProperties.HoverColor).Ease (Holoville.HOTween.EaseType.Linear));
		}
		
		public void HoverDisable(tk2dUIItem item)
		{
			// Skipping while pressed keeps the pressed color instead of reverting it.
			if (!item.IsPressed)
			{
				Holoville.HOTween.HOTween.To(sprite, GameUIProperties.HoverColorTime,
				                             new Holoville.HOTween.TweenParms().Prop ("color", startingColor).Ease (Holoville.HOTween.EaseType.Linear));
			}
		}
	}
}

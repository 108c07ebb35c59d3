/*
 * Greys a tk2d button out or restores it by tweening its sprite and text colors linearly over
 * DisableButtonDuration, and by toggling the collider on the UI item's object, which is what lets
 * it receive clicks. Each method skips a missing sprite, text mesh or collider instead of failing.
 * Sprites from the "GameSceneHighlightable" collection always return to their own normal color,
 * whatever color the caller asks for.
 */
using UnityEngine;

namespace BrassUnity
{
	public class ButtonDisableComponent : tk2dUIBaseItemControl
	{
		/// <summary>
		/// Restores the default colors; passing false leaves the collider off, so the button looks
		/// enabled while still ignoring input.
		/// </summary>
		public void EnableButton(bool enableCollider = true)
		{
			tk2dBaseSprite sprite = GetComponent<tk2dBaseSprite>();
			if (sprite != null)
			{
				Color normalColor;
				// An ordinal compare on the sprite collection's name picks a dedicated normal
				// color for highlightable sprites instead of the shared one.
				if (sprite.Collection.name.Equals("GameSceneHighlightable", System.StringComparison.Ordinal))
				{
					normalColor = GameUIProperties.NormalColorForHighlightableSprites;
				}
				else
				{
					normalColor = GameUIProperties.NormalColor;
				}
				
				Holoville.HOTween.HOTween.To(sprite, GameUIProperties.DisableButtonDuration,
				                             new Holoville.HOTween.TweenParms().Prop ("color", normalColor).Ease (Holoville.HOTween.EaseType.Linear));
			}
			
			tk2dTextMesh textMesh = GetComponent<tk2dTextMesh>();
			if (textMesh != null)
			{
				Holoville.HOTween.HOTween.To(textMesh, GameUIProperties.DisableButtonDuration,
				                             new Holoville.HOTween.TweenParms().Prop ("color", GameUIProperties.NormalTextColor).Ease (Holoville.HOTween.EaseType.Linear));
			}
			
			if (enableCollider && uiItem.gameObject.GetComponent<Collider>() != null)
			{
				uiItem.gameObject.GetComponent<Collider>().enabled = true;
			}
		}
		
		public void DisableButton()
		{
			tk2dBaseSprite sprite = GetComponent<tk2dBaseSprite>();
			if (sprite != null)
			{
				Holoville.HOTween.HOTween.To(sprite, GameUIProperties.DisableButtonDuration,
				                             new Holoville.HOTween.TweenParms().Prop ("color", GameUIProperties.DisableColor).Ease (Holoville.HOTween.EaseType.Linear));
			}
			
			tk2dTextMesh textMesh = GetComponent<tk2dTextMesh>();
			if (textMesh != null)
			{
				Holoville.HOTween.HOTween.To(textMesh, GameUIProperties.DisableButtonDuration,
				                             new Holoville.HOTween.TweenParms().Prop ("color", GameUIProperties.DisableTextColor).Ease (Holoville.HOTween.EaseType.Linear));
			}
			
			// Turning off the collider is what stops clicks; the color tween alone is only visual.
			if (uiItem.gameObject.GetComponent<Collider>() != null)
			{
				uiItem.gameObject.GetComponent<Collider>().enabled = false;
			}
		}	
		
		/// <summary>
		/// Works like the other overload but fades to the given color and always re-enables the
		/// collider; the text mesh also gets the given color, not NormalTextColor.
		/// </summary>
		public void EnableButton(Color normaColor)
		{
			tk2dBaseSprite sprite = GetComponent<tk2dBaseSprite>();
			if (sprite != null)
			{
				Color normalColor;
				if (sprite.Collection.name.Equals("GameSceneHighlightable", System.StringComparison.Ordinal))
				{
					normalColor = GameUIProperties.NormalColorForHighlightableSprites;
				}
				else
				{
					normalColor = normaColor;
				}
				
				Holoville.HOTween.HOTween.To(sprite, GameUIProperties.DisableButtonDuration,
				                             new Holoville.HOTween.TweenParms().Prop ("color", normalColor).Ease (Holoville.HOTween.EaseType.Linear));
			}
			
			tk2dTextMesh textMesh = GetComponent<tk2dTextMesh>();
			if (textMesh != null)
			{
				Holoville.HOTween.HOTween.To(textMesh, GameUIProperties.DisableButtonDuration,
				                             new Holoville.HOTween.TweenParms().Prop ("color", normaColor).Ease (Holoville.HOTween.EaseType.Linear));
			}
			
			if (uiItem.gameObject.GetComponent<Collider>() != null)
			{
				uiItem.gameObject.GetComponent<Collider>().enabled = true;
			}
		}
	}	
}

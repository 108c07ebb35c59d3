/*
 * Captures a tk2d sprite's colour once in Awake, then fades the sprite between that colour and a
 * fully transparent copy of it. The fade is either tweened with HOTween over
 * GameUIProperties.FadeAmountForPopups or applied at once. Awake must run before any fade call,
 * because every method reads sprite and originalColor.
 */
using UnityEngine;
using Holoville.HOTween;
using Holoville.HOTween.Plugins;

namespace BrassUnity
{
	/// <summary>
	/// Controls the fading in and out of a sprite.
	/// </summary>
	public class SpriteFader : MonoBehaviour
	{
		///////////////////////////////////////////////////////////////////////////////
		// Attributes                                                                //
		///////////////////////////////////////////////////////////////////////////////
		
		tk2dBaseSprite sprite;
		/// <summary>
		/// The two fade targets are derived from this colour. Any colour set on the sprite later is
		/// replaced by the next fade.
		/// </summary>
		Color originalColor;

		
		///////////////////////////////////////////////////////////////////////////////
		// Public Methods                                                            //
		///////////////////////////////////////////////////////////////////////////////
		
		/// <summary>
		/// Initialize
		/// </summary>
		void Awake()
		{
			// The 'as' cast gives null when no tk2dBaseSprite is attached, and the next line would
			// then throw.
			sprite = this.GetComponent( typeof( tk2dBaseSprite ) ) as tk2dBaseSprite;
			originalColor = sprite.color;
		}
		
		public void FadeOut()
		{
			Color col = originalColor;
			// Only alpha is zeroed, so RGB stays fixed during the tween; e.g. (1, 0.5, 0.2, 1)
			// fades to (1, 0.5, 0.2, 0).
			col.a = 0.0f;			
			HOTween.To( sprite, GameUIProperties.FadeAmountForPopups, "color", col );
		}
		
		public void FadeIn()
		{
			// The fade returns to the captured colour, not to full opacity. If the sprite started
			// at alpha 0.5, FadeIn stops at 0.5.
			HOTween.To( sprite, GameUIProperties.FadeAmountForPopups, "color", originalColor );
		}
		
		/// <summary>
		/// FadeOut without animation
		/// </summary>
		public void FadeOutInstant()
		{
			Color col = originalColor;
			col.a = 0.0f;
			sprite.color = col;
		}
		
		/// <summary>
		/// FadeIn without animation
		/// </summary>
		public void FadeInInstant()
		{
			sprite.color = originalColor;
		}		
	}
}

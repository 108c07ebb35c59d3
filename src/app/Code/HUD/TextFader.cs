/*
 * Fades a tk2d text mesh between its colour at Awake and a transparent copy of that colour. The
 * fade is either tweened with HOTween over GameUIProperties.FadeAmountForPopups or set at once,
 * mirroring SpriteFader for text. Awake must run before any fade call, since every method uses
 * text and originalColor.
 */
using UnityEngine;
using Holoville.HOTween;
using Holoville.HOTween.Plugins;

namespace BrassUnity
{
	/// <summary>
	/// Controls the fading in and out of a text mesh.
	/// </summary>
	public class TextFader : MonoBehaviour
	{
		///////////////////////////////////////////////////////////////////////////////
		// Attributes                                                                //
		///////////////////////////////////////////////////////////////////////////////
		
		tk2dTextMesh text;
		/// <summary>
		/// This colour is captured once, so text colour set by other code later is replaced by the
		/// next fade.
		/// </summary>
		Color originalColor;

		
		///////////////////////////////////////////////////////////////////////////////
		// Public Methods                                                            //
		///////////////////////////////////////////////////////////////////////////////
		
		void Awake()
		{
			// The 'as' cast gives null when no tk2dTextMesh is attached, and the next line would
			// then throw.
			text = this.GetComponent( typeof( tk2dTextMesh ) ) as tk2dTextMesh;
			originalColor = text.color;
		}
		
		public void FadeOut()
		{
			Color col = originalColor;
			// Only alpha changes, so the text keeps its hue while it fades.
			col.a = 0.0f;			
			HOTween.To( text, GameUIProperties.FadeAmountForPopups, "color", col );
		}
		
		public void FadeIn()
		{
			// The fade returns to the captured colour, so text that started at alpha 0.5 fades
			// back to 0.5, not to 1.
			HOTween.To( text, GameUIProperties.FadeAmountForPopups, "color", originalColor );
		}
		
		/// <summary>
		/// FadeOut without animation
		/// </summary>
		public void FadeOutInstant()
		{
			Color col = originalColor;
			col.a = 0.0f;
			text.color = col;
		}
		
		/// <summary>
		/// FadeIn without animation
		/// </summary>
		public void FadeInInstant()
		{
			text.color = originalColor;
		}
	}
}

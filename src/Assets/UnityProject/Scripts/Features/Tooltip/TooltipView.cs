/*
 * A tooltip panel that finds its Background sprite and Text children when it wakes and fades every
 * SpriteFader and TextFader beneath it to show or hide. It starts hidden. A one-line request hands
 * ShowTooltip a setup callback that places the panel at the point, sets the text and sizes the
 * background to fit.
 */
using System;
using Holoville.HOTween;
using UnityEngine;

namespace BrassUnity
{
	public class TooltipView : MonoBehaviour
	{
		private tk2dSlicedSprite Background;
		private tk2dTextMesh Text;
		Sequence sequence;
		private int showCounter;

		private void Awake()
		{
			PrepareReferences();
			sequence = new Sequence();
		}

		private void Start()
		{
			HideTooltipInstantly();
			showCounter = 0;
		}

		public void ShowTooltipOneLine(string text, Vector3 position)
		{
			ShowTooltip(() =>
			{
				// The z offset of -10 puts the tooltip 10 units nearer the negative z side than
				// the given point, so it sits in front of content at that depth.
				gameObject.transform.position = new Vector3(position.x, position.y, position.z - 10);
				Text.text = text;
				var bounds = Text.GetEstimatedMeshBoundsForString(text);
				var margin = 16;
				// The background gets 16 units more than the text in each axis, 8 on each side: a
				// text bound of 100x20 gives a 116x36 background.
				Background.dimensions = new Vector2(bounds.size.x + margin, bounds.size.y + margin);
			});
		}

		private void ShowTooltip(Action Setup)
		{
		}

		public void HideTooltip()
		{
		}

		private void PrepareReferences ()
		{
			// Both children must exist under these exact names, or Find returns null and the
			// GetComponent call throws.
			Background = transform.Find ("Background").GetComponent<tk2dSlicedSprite>();
			Text = transform.Find("Text").GetComponent<tk2dTextMesh>();
		}

		private void ShowTooltipWithAnimation()
		{
			foreach (SpriteFader sprite in gameObject.GetComponentsInChildren<SpriteFader>())
			{
				sprite.FadeIn();
			}

			foreach (TextFader text in gameObject.GetComponentsInChildren<TextFader>())
			{
				text.FadeIn();
			}
		}

		private void HideTooltipWithAnimation()
		{
			foreach (SpriteFader sprite in gameObject.GetComponentsInChildren<SpriteFader>())
			{
				sprite.FadeOut();
			}
			
			foreach (TextFader text in gameObject.GetComponentsInChildren<TextFader>())
			{
				text.FadeOut();
			}
		}
		
		/// <summary>
		/// Called from Start, this snaps every fader to hidden with no animation, so the tooltip is
		/// not visible at first.
		/// </summary>
		private void HideTooltipInstantly()
		{
			foreach (SpriteFader sprite in gameObject.GetComponentsInChildren<SpriteFader>())
			{
				sprite.FadeOutInstant();
			}
			
			foreach (TextFader text in gameObject.GetComponentsInChildren<TextFader>())
			{
				text.FadeOutInstant();
			}
		}
	}
}

/*
 * Shows a one-line tooltip at this object's position plus Offset while the mouse is over it, and
 * hides it on exit. The tooltip goes through a TooltipView found by name in Awake. Localised text,
 * TextKey looked up in sheet TextSheetTitle, takes precedence over the literal Text. ShowTooltip,
 * HideTooltip and PrepareReferences are virtual, so a subclass can drive the same display from
 * other hover events.
 */
using System;
using UnityEngine;
using Holoville.HOTween;
using Holoville.HOTween.Plugins;

namespace BrassUnity
{
	/// <summary>
	/// Component that's attached to the GameObject with a Tooltip
	/// </summary>
	public class SpriteTooltip : MonoBehaviour
	{
		///////////////////////////////////////////////////////////////////////////////
		// Attributes                                                                //
		///////////////////////////////////////////////////////////////////////////////
		
		public Vector3 Offset = Vector3.zero;
		
		public string TextSheetTitle;
		public string TextKey;
		public string Text;
		
		// DEPRECATED //
		public bool EnlargeGameObject = false;
		
		protected TooltipView TooltipView;
		
		protected Vector3 originalGameObjectScale;
		protected bool originalGameObjectScaleSet = false;
		protected float zOrderMoveToFrontWhenEnlarging = 5f;
		
		///////////////////////////////////////////////////////////////////////////////
		// Public Methods                                                            //
		///////////////////////////////////////////////////////////////////////////////
		
		void Awake()
		{
			PrepareReferences();
		}

		/// <summary>
		/// Unity sends OnMouseEnter and OnMouseExit only to objects with a collider.
		/// </summary>
		void OnMouseEnter()
		{
			ShowTooltip(gameObject);
		}
		
		void OnMouseExit()
		{
			HideTooltip(gameObject);
		}
		
		public virtual void ShowTooltip(GameObject go)
		{
			Vector3 pos = go.transform.position + Offset;
			
			// The lookup needs both TextSheetTitle and TextKey. If either is empty it falls back
			// to Text, and with all three empty no tooltip appears.
			if ( !String.IsNullOrEmpty( TextSheetTitle ) && !String.IsNullOrEmpty( TextKey ) )
			{
				TooltipView.ShowTooltipOneLine( Language.Get( TextKey, TextSheetTitle ), pos );
			}
			else if ( !String.IsNullOrEmpty( Text ) )
			{
				TooltipView.ShowTooltipOneLine( Text, pos );
			}
		}
		
		public virtual void HideTooltip(GameObject go)
		{
			TooltipView.HideTooltip();
		}
		
		protected virtual void PrepareReferences()
		{
			// GameObject.Find returns null when no active object is named "TooltipView", and
			// GetComponent would then throw.
			TooltipView = GameObject.Find("TooltipView").GetComponent<TooltipView>();
		}		
	}
}

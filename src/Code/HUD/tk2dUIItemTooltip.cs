using UnityEngine;
using Holoville.HOTween;
using Holoville.HOTween.Plugins;

namespace BrassUnity
{
	/// <summary>
	/// Manage the hovering for tk2dUIItems
	/// </summary>
	public class tk2dUIItemTooltip : SpriteTooltip
	{
		/// <summary>
		/// Reference to the UIItem this tooltip has to manage
		/// </summary>
		private tk2dUIItem UIItem;
		
		/// <summary>
		/// Unity calls Awake before OnEnable, so UIItem is already assigned when the first OnEnable
		/// subscribes.
		/// </summary>
		void Awake()
		{
			PrepareReferences();
		}
		
		void OnEnable()
		{
			// Without a tk2dUIItem on this object, no hover events are hooked.
			if ( UIItem )
			{
				UIItem.OnHoverOverUIItem += HoverEnable;
				UIItem.OnHoverOutUIItem += HoverDisable;
			}
		}
		
		/// <summary>
		/// Removing the same handlers on disable keeps re-enabling from subscribing them twice.
		/// </summary>
		void OnDisable()
		{
			if ( UIItem )
			{
				UIItem.OnHoverOverUIItem -= HoverEnable;
				UIItem.OnHoverOutUIItem -= HoverDisable;
			}
		}

		/// <summary>
		/// Activated when the UIItem is hovered over
		/// </summary>
		public void HoverEnable( tk2dUIItem item )
		{
			base.ShowTooltip( item.gameObject );
		}
		
		/// <summary>
		/// Activated when the UIItem stops being hovered over
		/// </summary>
		public void HoverDisable( tk2dUIItem item )
		{
			base.HideTooltip( item.gameObject );
		}
		
		protected override void PrepareReferences()
		{
			base.PrepareReferences();
			UIItem = this.GetComponent( typeof( tk2dUIItem ) ) as tk2dUIItem;
		}
	}
}

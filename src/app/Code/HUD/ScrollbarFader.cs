using UnityEngine;

namespace BrassUnity
{
	/// <summary>
	/// Fades the objects in and out when they move
	/// </summary>
	public class ScrollbarFader : MonoBehaviour
	{
		///////////////////////////////////////////////////////////////////////////////
		// Attributes                                                                //
		///////////////////////////////////////////////////////////////////////////////
		
		public float fadeDelay = 1.0f; // in seconds
		
		private bool isVisible;
		private float timer;		
		private SpriteFader[] faders;
		private tk2dUIScrollbar scrollbar;
		private float previousValue;
		
		
		///////////////////////////////////////////////////////////////////////////////
		// Public Methods                                                            //
		///////////////////////////////////////////////////////////////////////////////
		
		private void Start()
		{
			isVisible = true;
			timer = 0.0f;
			// Starting from 0 means a scrollbar that does not start at 0 counts as moved on the
			// first frame.
			previousValue = 0.0f;
			// Faders are collected once. Children added later are not faded.
			faders = this.GetComponentsInChildren<SpriteFader>();
			
			scrollbar = this.GetComponent( typeof(tk2dUIScrollbar) ) as tk2dUIScrollbar;
		}
		
		/// <summary>
		/// Every frame check if the widget moved
		/// </summary>
		private void Update()
		{
			// The value is polled every frame. Any change shows the widget and restarts the idle
			// timer.
			float val = scrollbar.Value;
			
			if ( val != previousValue )
			{
				FadeIn();
				timer = 0.0f;
			}
			else
			{
				// The timer is checked before it is advanced, so fading starts on the first idle
				// frame after more than fadeDelay seconds. Later idle calls are no-ops because of
				// isVisible.
				if ( timer > fadeDelay )
				{
					FadeOut();
				}
				timer += Time.deltaTime;
			}
			
			previousValue = val;
		}
		
		/// <summary>
		/// Fade out the elements of this widget
		/// </summary>
		private void FadeOut()
		{
			// The guard stops a new tween from starting on every idle frame.
			if ( isVisible )
			{
				foreach ( SpriteFader f in faders )
				{
					f.FadeOut();
				}				
				isVisible = false;
			}
		}
		
		/// <summary>
		/// Once the widget has moved, fade it in
		/// </summary>
		private void FadeIn()
		{
			if ( !isVisible )
			{
				foreach ( SpriteFader f in faders )
				{
					f.FadeIn();
				}		
				isVisible = true;
			}
		}
		
		/// <summary>
		/// External method to show
		/// </summary>
		public void ShowScrollbar()
		{
			FadeIn();
			// Resetting the timer keeps the widget visible for a full fadeDelay before it fades
			// again.
			timer = 0.0f;
		}
	}
}

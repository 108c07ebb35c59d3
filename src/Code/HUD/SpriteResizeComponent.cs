using System;
using UnityEngine;

namespace BrassUnity
{
	/// <summary>
	/// Scales the object depending on the screen resolution, because tk2dSprites looks different than Unity2d Sprites
	/// </summary>
	public class SpriteResizeComponent : MonoBehaviour
	{

		/// <summary>
		/// On Start scale the sprite
		/// </summary>
		private void Start ()
		{

			// A higher tk2d platform gets a smaller scale. "4x" gives 50, "2x" gives 100, and any
			// other platform gives 200, so the scale halves each time the resolution doubles.
			if(tk2dSystem.CurrentPlatform.Equals("4x"))
			{
				gameObject.transform.localScale = new Vector3(50, 50, 50);
			}
			else if(tk2dSystem.CurrentPlatform.Equals("2x"))
			{
				gameObject.transform.localScale = new Vector3(100, 100, 100);
			}
			else
			{
				gameObject.transform.localScale = new Vector3(200, 200, 200);
			}
		
		}
	}
}

/*
 * Once at Start, sets this object's X and Y local scale to 1 and keeps its current Z scale.
 */
using UnityEngine;

namespace BrassUnity
{
	/// <summary>
	/// Scales the game UI
	/// </summary>
	public class UIScaller : MonoBehaviour
	{
		///////////////////////////////////////////////////////////////////////////////
		// Public Methods                                                            //
		///////////////////////////////////////////////////////////////////////////////
		
		private void Start()
		{
			ScaleUI();
		}
		
		private void ScaleUI()
		{
			// Fixed at (1, 1), so the result does not depend on the screen.
			Vector2 screenSize = new Vector2( 1, 1 );
			
			transform.localScale = new Vector3( screenSize.x, screenSize.y, transform.localScale.z );
		}
	}
}

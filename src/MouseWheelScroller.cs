/*
 * Each frame subtracts the mouse wheel axis from the scroll area's clamped value, so wheeling up
 * lowers Y.
 */
using UnityEngine;
using BrassUnity;

public class MouseWheelScroller: MonoBehaviour
{
	// Fields
	readonly Vector2 SCROLL_DIFF = new Vector2(0.0f, 0.01f);
	
	public ScrollableAreaComponent scrollableArea;
	
	private void Update()
	{
		float diffX = 0.0f;
		float diffY = Input.GetAxis ("Mouse ScrollWheel");
		scrollableArea.ValueWithClamp -= new Vector2(diffX, diffY);	
	}
}

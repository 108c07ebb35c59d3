// Stand-in for EasyTouch (global EasyTouch component and Gesture): the host has no touch screen, so no gesture is ever
// raised; the events are there to be subscribed to.
using UnityEngine;

public class Gesture
{
	public Vector2 position;
	public Vector2 deltaPosition;
	public float deltaPinch;
	public GameObject pickObject;
	public EasyTouch.SwipeType swipe;

	// The touch's screen position on the tk2d camera's screen, at depth z.
	public Vector3 GetTouchToWordlPoint(float z, bool worldZ = false)
	{
		Rect screen = tk2dCamera.Instance.ScreenExtents;
		return new Vector3(screen.xMin + position.x, screen.yMin + position.y, z);
	}
}

public class EasyTouch : MonoBehaviour
{
	public enum SwipeType
	{
		None,
		Left,
		Right
	}

	public delegate void TouchStartHandler(Gesture gesture);
	public delegate void TouchUpHandler(Gesture gesture);
	public delegate void TouchStart2FingersHandler(Gesture gesture);
	public delegate void TouchUp2FingersHandler(Gesture gesture);
	public delegate void DragStartHandler(Gesture gesture);
	public delegate void DragHandler(Gesture gesture);
	public delegate void DragEndHandler(Gesture gesture);
	public delegate void PinchInHandler(Gesture gesture);
	public delegate void PinchOutHandler(Gesture gesture);
	public delegate void PinchEndHandler(Gesture gesture);

	public static event TouchStartHandler On_TouchStart;
	public static event TouchUpHandler On_TouchUp;
	public static event TouchStart2FingersHandler On_TouchStart2Fingers;
	public static event TouchUp2FingersHandler On_TouchUp2Fingers;
	public static event DragStartHandler On_DragStart;
	public static event DragHandler On_Drag;
	public static event DragEndHandler On_DragEnd;
	public static event PinchInHandler On_PinchIn;
	public static event PinchOutHandler On_PinchOut;
	public static event PinchEndHandler On_PinchEnd;
}

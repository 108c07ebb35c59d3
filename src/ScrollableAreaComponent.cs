/*
 * Scrolls and pinch-zooms a content GameObject inside a fixed visible box, driven by EasyTouch
 * gestures and optional tk2d scrollbars. Touch handlers record a press, then turn drags and
 * pinches into a destination offset for the content. Each frame, Update either rubber-bands that
 * offset while the finger is down or runs inertia and snap-back after release, converts it to a
 * scroll percent, moves the container and syncs the scrollbars. Changes to content length, visible
 * size or scale all go through ContentLengthOrVisibleAreaLengthChange, which keeps the content's
 * offset and repositions it through Value. The flags isAnimationStarted, isBackgroundButtonDown
 * and the swipe and pinch flags are shared state that decides which branch Update runs.
 */
using System;
using System.Linq;
using BrassUnity;
using UnityEngine;

/// <summary>
/// Reacts to touches only when EasyTouch picks this GameObject, so it needs a collider that the
/// gesture system can pick; ResizeMapToFitWidth resizes a BoxCollider if one is present.
/// </summary>
public class ScrollableAreaComponent : MonoBehaviour {
	/// <summary>
	/// Scrolling menu.
	/// </summary>
	public GameObject contentContainer;
	/// <summary>
	/// Scrollbars receive 0.5 + percent, so a scrollbar range of 0..1 maps to this component's
	/// percent range of -0.5..0.5 on each axis.
	/// </summary>
	public tk2dUIScrollbar scrollBarX;
	public tk2dUIScrollbar scrollBarY;

	/// <summary>
	/// When true, ResizeMapToFitWidth (run from Awake) replaces the visible area with the camera
	/// bounds and scales the content to fill the width.
	/// </summary>
	public bool allowVisibleAreaLengthRescaleBasedOnCamera = false;

	/// <summary>
	/// Assigning it through ContentLayoutContainer moves the OnChangeContent subscription to the
	/// new container, so layout changes rewrite ContentLength.
	/// </summary>
	[SerializeField]
    [HideInInspector]
    private tk2dUILayoutContainer contentLayoutContainer = null;

	/// <summary>
	/// Unscaled content size; every scroll range below uses it multiplied by contentScale, as
	/// ContentLengthWithScale.
	/// </summary>
	[SerializeField]
	private Vector2 contentLength = new Vector2(1, 1);
	/// <summary>
	/// The scroll math reads only the size of these Bounds; LayoutReshaped keeps the center
	/// unchanged when it resizes.
	/// </summary>
	[SerializeField]
	private Bounds visibleAreaLength = new Bounds(new Vector3(0, 0), new Vector3(1, 1));
	[SerializeField]
	private Vector2 contentScale = new Vector2(1, 1);

	/// <summary>
	/// Lower bound that the ContentScale setter applies after the upper bound, so if min exceeds
	/// max, min wins.
	/// </summary>
	[SerializeField]
	private float minContentScaleFactor = 1f;
	[SerializeField]
	private float maxContentScaleFactor = 1f;

	/// <summary>
	/// True from BackgroundButtonDown until BackgroundButtonRelease; Update uses it to choose
	/// between following the finger and running inertia.
	/// </summary>
	private bool isBackgroundButtonDown = false;
	private bool isBackgroundButtonOver = false;
	/// <summary>
	/// Master gate for Update; nothing moves per frame unless this is set and a swipe or pinch is
	/// in progress.
	/// </summary>
	private bool isAnimationStarted = false;

	public bool allowSwipeScrolling = true;
	public bool allowScrollWheel = true;
	/// <summary>
	/// Set only once a drag passes SWIPE_SCROLLING_FIRST_SCROLL_THRESHOLD, so small finger jitter
	/// on a tap does not scroll.
	/// </summary>
	private bool isSwipeScrollingInProgress = false;
	private bool isPinchZoomingInProgress = false;
	/// <summary>
	/// Press position in this transform's local space; GetDragSlowDownIfOutsideOfBounds shifts it
	/// to build up edge resistance.
	/// </summary>
	private Vector3 swipeScrollingPressDownStartLocalPos = Vector3.zero;
	/// <summary>
	/// Content offsets are in ContentContainerOffset space, where x is the negated local x of the
	/// container.
	/// </summary>
	private Vector3 swipeScrollingContentStartLocalPos = Vector3.zero;
	private Vector3 swipeScrollingContentDestLocalPos = Vector3.zero;
	/// <summary>
	/// Touch position from the last handled drag event; used for velocity and as the pinch drag
	/// reference.
	/// </summary>
	private Vector3 swipePrevScrollingContentPressLocalPos = Vector3.zero;
	/// <summary>
	/// Per-event drag displacement, with x negated like the offsets; after release, Update reuses
	/// it as the inertia velocity.
	/// </summary>
	private Vector2 swipeCurrVelocity = Vector2.zero;
	/// <summary>
	/// SmoothDamp's ref velocity for the snap-back to the edge; it persists across frames until the
	/// axis settles.
	/// </summary>
	private Vector2 snapBackVelocity = Vector2.zero;

	/// <summary>
	/// Pinch center offset captured at press time; UpdatePinch subtracts it so only the change
	/// since the press moves the content.
	/// </summary>
	private Vector3 pinchZoomPreviousCenterOffset = Vector3.zero;
	/// <summary>
	/// In this transform's local units, measured per axis from the press point.
	/// </summary>
	private const float SWIPE_SCROLLING_FIRST_SCROLL_THRESHOLD = 0.02f;
	private const float WITHOUT_SCROLLBAR_FIXED_SCROLL_WHEEL_PERCENT = 0.1f; //注!ScrollableArea単独の使用時、ScrollWheel度に移動される数値

	public event Action<ScrollableAreaComponent> OnScroll;

	/// <summary>
	/// The eight sign combinations of a unit box's corners; multiplying them by a mesh's extents
	/// gives the corners of its bounds.
	/// </summary>
	private static readonly Vector3[] boxExtents = new Vector3[] { new Vector3(-1f, -1f, -1f), new Vector3(1f, -1f, -1f), new Vector3(-1f, 1f, -1f), new Vector3(1f, 1f, -1f), new Vector3(-1f, -1f, 1f), new Vector3(1f, -1f, 1f), new Vector3(-1f, 1f, 1f), new Vector3(1f, 1f, 1f) };

	public string SendMessageOnScrollMethodName = string.Empty;
	/// <summary>
	/// Scroll position per axis, centered: 0 shows the middle of the content, and ±0.5 puts an edge
	/// of the content at the edge of the visible area.
	/// </summary>
	private Vector2 percent = Vector2.zero;

	/// <summary>
	/// Gets or sets the content length.
	/// </summary>
	/// <value>
	/// The length of the content.
	/// </value>
	public Vector2 ContentLength {
		// Reads the raw field; the setter routes through ContentLengthOrVisibleAreaLengthChange so
		// the on-screen offset survives the resize.
		get { return this.contentLength; }
		set {
			ContentLengthOrVisibleAreaLengthChange(this.contentLength, value, this.visibleAreaLength, this.visibleAreaLength,
												   this.contentScale, this.contentScale);
		}
	}

	/// <summary>
	/// Gets or sets the length of the VisibleArea.
	/// </summary>
	/// <value>
	/// The length of the VisibleArea.
	/// </value>
	public Bounds VisibleAreaLength {
		get { return this.visibleAreaLength; }
		set {
			ContentLengthOrVisibleAreaLengthChange(this.contentLength, this.contentLength, this.visibleAreaLength,
												   value, this.contentScale, this.contentScale);
		}
	}

	/// <summary>
	/// Gets or sets the content scale.
	/// </summary>
	/// <value>
	/// The content scale.
	/// </value>
	public Vector2 ContentScale {
		get { return this.contentScale; }
		set {
			// The max bound is applied first and the min bound second, so the result always
			// satisfies the min bound. For example, with min 0.5 and max 2, an input of (3, 0.2)
			// becomes (2, 0.5).
			if (value.x > this.MaxContentScaleFactor)
				value.x = this.MaxContentScaleFactor;
			if (value.y > this.MaxContentScaleFactor) {
				value.y = this.MaxContentScaleFactor;
			}
			if (value.x < this.MinContentScaleFactor) {
				value.x = this.MinContentScaleFactor;
			}
			if (value.y < this.MinContentScaleFactor) {
				value.y = this.MinContentScaleFactor;
			}
			// The transform is scaled before the length change is computed, and the old
			// contentScale is passed as the previous value so the offset can be preserved.
			this.contentContainer.transform.localScale = new Vector3(value.x, value.y, this.contentContainer.transform.localScale.z);
			ContentLengthOrVisibleAreaLengthChange(this.contentLength, this.contentLength,
			                                       this.visibleAreaLength, this.visibleAreaLength, this.contentScale,
												   value);
		}
	}

	/// <summary>
	/// Gets the content length with scale.
	/// </summary>
	/// <value>
	/// The content length with scale.
	/// </value>
	public Vector2 ContentLengthWithScale {
		// Example: contentLength (40, 20) with scale (0.5, 0.5) gives (20, 10).
		get { return new Vector2(this.contentLength.x * this.contentScale.x, this.contentLength.y * this.contentScale.y); }
	}

	public float MinContentScaleFactor {
		get {
			return this.minContentScaleFactor;
		}
		set {
			this.minContentScaleFactor = value;
		}
	}

	public float MaxContentScaleFactor {
		get {
			return this.maxContentScaleFactor;
		}
		set {
			this.maxContentScaleFactor = value;
		}
	}
	/// <summary>
	/// Gets or sets the content layout container,
	/// The script to calculate content length, if you connect to this GameObject
	/// </summary>
	/// <value>
	/// The content layout container.
	/// </value>
	public tk2dUILayoutContainer ContentLayoutContainer {
		get { return contentLayoutContainer; }
		set {
			if (contentLayoutContainer != value) {
				if (contentLayoutContainer != null) {
					contentLayoutContainer.OnChangeContent -= ContentLayoutChangeCallback;
				}
				contentLayoutContainer = value;
				if (contentLayoutContainer != null) {
					contentLayoutContainer.OnChangeContent += ContentLayoutChangeCallback;
				}
			}
		}
	}

	/// <summary>
	/// Gets or sets the send message target.
	/// </summary>
	/// <value>
	/// The send message target.
	/// </value>
	public GameObject SendMessageTarget {
		// The getter ignores any stored target.
		get { return null; }
		set {}
	}

	/// <summary>
	/// Gets or sets the value of the Scrollable
	/// </summary>
	/// <value>The value of the Scrollable</value>
	public Vector2 Value {
		get {
			return new Vector2(this.percent.x, this.percent.y);
		}
		set {
			// OnScroll and the SendMessage callback fire only when the value actually changes, but
			// the scrollbars and the content position are refreshed on every assignment. No
			// clamping is done here, so values beyond ±0.5 place the content past its edge.
			if(value != this.percent) {
				UnpressAllUIItemChildren();

				this.percent = value;
				if(OnScroll != null) {
					OnScroll(this);
				}
				TargetOnScrollCallback();
			}

			if(scrollBarX != null) {
				scrollBarX.SetScrollPercentWithoutEvent(0.5f + this.percent.x );
			}
			if(scrollBarY != null) {
				scrollBarY.SetScrollPercentWithoutEvent(0.5f + this.percent.y );
			}

			// Offset = (scaled content - visible size) × percent. With content 30 and visible 10,
			// a value of 0.25 puts the content at 5.
			SetContentPosition();
		}
	}

	/// <summary>
	/// Gets or sets the value of the Scrollable.
	/// </summary>
	/// <value>The value of the Scrollable</value>
	public Vector2 ValueWithClamp {
		get {
			// Clamps on read as well, so the getter never shows an overscroll that Update or Value
			// stored.
			return new Vector2(Mathf.Clamp(this.percent.x, -0.5f, 0.5f), Mathf.Clamp(this.percent.y, -0.5f, 0.5f));
		}
		set {
			// Clamps before the change test, so assigning 0.9 when percent is already 0.5 raises
			// no event.
			value.x = Mathf.Clamp(value.x, -0.5f, 0.5f);
			value.y = Mathf.Clamp(value.y, -0.5f, 0.5f);

			if(value != this.percent) {
				UnpressAllUIItemChildren();

				this.percent = value;
				if(OnScroll != null) {
					OnScroll(this);
				}
				TargetOnScrollCallback();
			}

			if(scrollBarX != null) {
				scrollBarX.SetScrollPercentWithoutEvent(0.5f + this.percent.x );
			}
			if(scrollBarY != null) {
				scrollBarY.SetScrollPercentWithoutEvent(0.5f + this.percent.y );
			}

			SetContentPosition();
		}
	}

	/// <summary>
	/// Just change the value, don't fire event, don't check Content length etc.
	/// </summary>
	/// <param name="newScrollPercent">New scroll percent.</param>
	public void SetScrollPercentWithoutEvent(Vector2 newScrollPercent) {
		// Clamps to ±0.5 and skips both OnScroll and the SendMessage callback, but still moves the
		// scrollbars and the content.
		this.percent = new Vector2(Mathf.Clamp(newScrollPercent.x, -0.5f, 0.5f), Mathf.Clamp(newScrollPercent.y, -0.5f, 0.5f));
		UnpressAllUIItemChildren();

		if(scrollBarX != null) {
			scrollBarX.SetScrollPercentWithoutEvent(0.5f + this.percent.x );
		}
		if(scrollBarY != null) {
			scrollBarY.SetScrollPercentWithoutEvent(0.5f + this.percent.y );
		}

		SetContentPosition();
	}

	/// <summary>
	/// Scroll view size when there is no Scroll bars
	/// </summary>
	/// <returns>The content length.</returns>
	public Vector2 MeasureContentLength() {

		// minMax[0] collects the minimum and starts at MaxValue, and minMax[1] collects the
		// maximum and starts at MinValue; if no mesh is found, both keep their start values.
		var minInitial = new Vector3(float.MinValue, float.MinValue, float.MinValue );
		var maxInitial = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
		var minMax = new[]{ maxInitial, minInitial };

		Transform m_Trans = contentContainer.transform;

		GetRendererBoundsInChildren( m_Trans.worldToLocalMatrix, minMax, m_Trans );

		// The origin is folded into the box, so content that lies entirely to one side still
		// measures from 0. For example, x bounds of 1..6 become 0..6, a width of 6.
		if (minMax[0] != maxInitial && minMax[1] != minInitial) {
			minMax[0] = Vector3.Min( minMax[0], Vector3.zero);
			minMax[1] = Vector3.Max( minMax[1], Vector3.zero);

			return new Vector2(minMax[1].x - minMax[0].x, minMax[1].y - minMax[0].y);
		} else {
			// With no measurable mesh, the result is 90% of the visible size, which keeps the
			// content smaller than the view on both axes so it does not scroll.
			Debug.LogError("Unable to measure content length");
			//Internal参照がない場合は面倒なのでVisibleAreaよりほんのりちいさい値を返しておいて、スクロールしないことにする

			return new Vector2(VisibleAreaLength.size.x * 0.9f, VisibleAreaLength.size.y * 0.9f);
		}
	}

	/// <summary>
	/// Calls when UI is active
	/// </summary>
	void OnEnable() {
		// Scrollbar, layout and EasyTouch subscriptions are paired one for one with the removals
		// in OnDisable.
		if(scrollBarX != null) {
			scrollBarX.OnScroll += ScrollBarMoveX;
		}
		if(scrollBarY != null) {
			scrollBarY.OnScroll += ScrollBarMoveY;
		}

		if(contentLayoutContainer != null) {
			contentLayoutContainer.OnChangeContent += ContentLayoutChangeCallback;
		}

		Subscribe();
	}

	/// <summary>
	/// Call when UI is inactive
	/// </summary>
	void OnDisable() {
		if(scrollBarX != null) {
			scrollBarX.OnScroll -= ScrollBarMoveX;
		}
		if(scrollBarY != null) {
			scrollBarY.OnScroll -= ScrollBarMoveY;
		}
		// Resets press and gesture state so a touch that was interrupted by disabling cannot leave
		// a stale drag or pinch running on the next enable.
		if(isBackgroundButtonOver) {
			isBackgroundButtonOver = false;
		}
		if(this.isBackgroundButtonDown || isSwipeScrollingInProgress || isPinchZoomingInProgress) {
			// isAnimationStarted is cleared here only while the tk2d UI manager instance already
			// exists.
			if(tk2dUIManager.Instance__NoCreate != null) {
					isAnimationStarted = false;
			}
			this.isBackgroundButtonDown = false;
			isSwipeScrollingInProgress = false;
			isPinchZoomingInProgress = false;
		}
		if(contentLayoutContainer != null) {
			contentLayoutContainer.OnChangeContent -= ContentLayoutChangeCallback;
		}

		Unsubscribe();

		// Drops any inertia, so re-enabling starts at rest.
		swipeCurrVelocity = Vector2.zero;
	}

	void Subscribe() {
		// Every handler filters on gesture.pickObject, so gestures that pick another object are
		// ignored.
		EasyTouch.On_TouchStart += On_TouchStart;
		EasyTouch.On_TouchUp += On_TouchUp;

		EasyTouch.On_DragStart += On_DragStart;
		EasyTouch.On_Drag += On_Drag;
		EasyTouch.On_DragEnd += On_DragEnd;

		EasyTouch.On_TouchStart2Fingers += On_TouchStart2Fingers;
		EasyTouch.On_TouchUp2Fingers += On_TouchUp2Fingers;

		EasyTouch.On_PinchIn += On_PinchIn;
		EasyTouch.On_PinchOut += On_PinchOut;
		EasyTouch.On_PinchEnd += On_PinchEnd;
	}

	void Unsubscribe()
	{
		EasyTouch.On_TouchStart -= On_TouchStart;
		EasyTouch.On_TouchUp -= On_TouchUp;

		EasyTouch.On_DragStart -= On_DragStart;
		EasyTouch.On_Drag -= On_Drag;
		EasyTouch.On_DragEnd -= On_DragEnd;

		EasyTouch.On_TouchStart2Fingers -= On_TouchStart2Fingers;
		EasyTouch.On_TouchUp2Fingers -= On_TouchUp2Fingers;

		EasyTouch.On_PinchIn -= On_PinchIn;
		EasyTouch.On_PinchOut -= On_PinchOut;
		EasyTouch.On_PinchEnd -= On_PinchEnd;
	}

	#region Event Registration

	/// <summary>
	/// A plain touch and the start of a drag both call BackgroundButtonDown; the second call resets
	/// the press origin to the drag start.
	/// </summary>
	void On_TouchStart(Gesture gesture)
	{		
		if (gesture.pickObject == gameObject)
		{
			Log.Debug("On_TouchStart");
			BackgroundButtonDown(gesture);
		}
	}

	void On_TouchUp(Gesture gesture)
	{
		if (gesture.pickObject == gameObject)
		{
			BackgroundButtonRelease();
		}
	}

	void On_DragStart(Gesture gesture)
	{
		if (gesture.pickObject == gameObject)
		{
			Log.Debug("On_DragStart");
			BackgroundButtonDown(gesture);
			// Clears the UI manager's pressed item, so whatever was registered as pressed before
			// the drag began is no longer held as pressed.
			tk2dUIManager.Instance.PressedUIItem = null;
		}
	}

	void On_Drag(Gesture gesture)
	{
		if (gesture.pickObject == gameObject)
		{
			// Ignores drags that arrive without a recorded press, for example when the content
			// fits the view and BackgroundButtonDown skipped setup.
			if (isBackgroundButtonDown)
			{
				Log.Debug("On_Drag");
				UpdateSwipeScrollDestintationPosition(gesture);
			}
		}
	}

	void On_DragEnd(Gesture gesture)
	{
		if (gesture.pickObject == gameObject)
		{
			Log.Debug("On_DragEnd");
			BackgroundButtonRelease();
		}
	}

	void On_TouchStart2Fingers(Gesture gesture)
	{	
		if (gesture.pickObject == gameObject)
		{
			Log.Debug("On_TouchStart2Fingers");

			// While two fingers are down, the single-finger handlers are detached so a one-finger
			// drag does not compete with the pinch.
			EasyTouch.On_TouchStart -= On_TouchStart;
			EasyTouch.On_TouchUp -= On_TouchUp;

			EasyTouch.On_DragStart -= On_DragStart;
			EasyTouch.On_Drag -= On_Drag;
			EasyTouch.On_DragEnd -= On_DragEnd;

			// Records a fresh press so the pinch math starts from the current content offset and
			// the current touch center.
			BackgroundButtonDown(gesture);
			tk2dUIManager.Instance.PressedUIItem = null;

			isPinchZoomingInProgress = true;
		}
	}

	void On_TouchUp2Fingers(Gesture gesture)
	{
		if (gesture.pickObject == gameObject)
		{
			Debug.Log("On_TouchUp2Fingers");
			// Reattaches the single-finger handlers only when the release is picked on this
			// object; otherwise they stay detached until OnDisable and OnEnable run again.
			EasyTouch.On_TouchStart += On_TouchStart;
			EasyTouch.On_TouchUp += On_TouchUp;

			EasyTouch.On_DragStart += On_DragStart;
			EasyTouch.On_Drag += On_Drag;
			EasyTouch.On_DragEnd += On_DragEnd;

			BackgroundButtonRelease();
		}
	}

	void On_PinchIn(Gesture gesture)
	{
		if (gesture.pickObject == gameObject)
		{
			Debug.Log("On_PinchIn");
			// Scale change is 0.003 per unit of deltaPinch; a deltaPinch of 50 gives -0.15 here
			// and +0.15 in On_PinchOut.
			float zoom = gesture.deltaPinch * -0.003f;
			UpdatePinch(gesture, zoom);
			tk2dUIManager.Instance.PressedUIItem = null;
		}
	}

	void On_PinchOut(Gesture gesture)
	{
		if (gesture.pickObject == gameObject)
		{
			Debug.Log("On_PinchOut");
			float zoom = gesture.deltaPinch * 0.003f;
			UpdatePinch(gesture, zoom);
			tk2dUIManager.Instance.PressedUIItem = null;
		}
	}

	void On_PinchEnd(Gesture gesture)
	{
		if (gesture.pickObject == gameObject)
		{
			Debug.Log("On_PinchEnd");
		}
	}
	#endregion

	void Awake() {
		// Order matters: the camera fit must set scale and length before scrollbar visibility is
		// decided from them.
		ResizeMapToFitWidth();
		UpdateScrollbarActiveState();
		SetupSwipeScrolling();
	}

	public void ResizeMapToFitWidth() {
		if (allowVisibleAreaLengthRescaleBasedOnCamera) {
			//Resize Map to Screen Width
			VisibleAreaLength = UIHelper.GetCameraBounds();
			// Scale that makes the scaled content width equal the visible width; it also becomes
			// the minimum, so pinching cannot zoom out below a full-width fit.
			var desiredContentScale = VisibleAreaLength.size.x / ContentLength.x;
			
			//Prevents Map from going Smaller than Screen Width
			this.MinContentScaleFactor = desiredContentScale;
			
			//Set this map to fit the width of its container bounds
			ContentScale = new Vector2(MinContentScaleFactor, MinContentScaleFactor);
			// If the fitted content is shorter than the view, the gap is added to ContentLength.y,
			// which runs the length-change path again.
			if (ContentLengthWithScale.y < VisibleAreaLength.size.y) {
				this.ContentLength = ContentLength + new Vector2(0,VisibleAreaLength.size.y - ContentLengthWithScale.y);
			}
		
			var boxCollider = this.gameObject.GetComponent<BoxCollider>();
			if (boxCollider) {
				boxCollider.center = Vector3.zero;
				// Sizes the collider to the full screen with zero depth and centers it, so touches
				// anywhere on screen can pick this object.
				boxCollider.size = new Vector3(tk2dCamera.Instance.ScreenExtents.width,tk2dCamera.Instance.ScreenExtents.height,0f);
			}
		}
	}
	
	private void SetupSwipeScrolling() {
		// Forces swipe scrolling on at Awake, whatever value was set in the inspector.
		allowSwipeScrolling = true;
	}

	private void ScrollBarMoveX(tk2dUIScrollbar scrollBar) {
		// A scrollbar drag writes the axis directly and cancels any swipe or pinch, so Update
		// stops overriding the position.
		Value = new Vector2(scrollBar.Value, Value.y);
		isSwipeScrollingInProgress = false;
		isPinchZoomingInProgress = false;
		if (isBackgroundButtonDown) {
			BackgroundButtonRelease();
		}
	}
	
	private void ScrollBarMoveY(tk2dUIScrollbar scrollBar) {
		Value = new Vector2(Value.x, scrollBar.Value);
		isSwipeScrollingInProgress = false;
		isPinchZoomingInProgress = false;

		if (isBackgroundButtonDown) {
			BackgroundButtonRelease();
		}
	}

	private Vector3 ContentContainerOffset {
		get {
			// Negates x so that a positive offset moves the container left, matching the sign
			// convention used for swipe deltas and percent.
			return Vector3.Scale(
				new Vector3(-1, 1, 1),
				contentContainer.transform.localPosition
				);
		}
		set {
			contentContainer.transform.localPosition = Vector3.Scale(new Vector3(-1, 1, 1), value);
		}
	}
	private void SetContentPosition() {
		Vector3 pos = ContentContainerOffset;
		// The previous offset read into pos is discarded; the position comes only from the scaled
		// range and Value.
		Vector2 containerOffset = new Vector2((ContentLengthWithScale.x - visibleAreaLength.size.x) * Value.x,
		                                      (ContentLengthWithScale.y - visibleAreaLength.size.y) * Value.y);
		pos = containerOffset;
		
		ContentContainerOffset = pos;
	}

	private float CheckBounds(float minDest, float maxDest, float destValue, float visibleAreaLength) {			//指定オブジェクトが指定範囲を超えているかチェック
		// Example with minDest -5 and a visible size of 10: a destValue of -8 gains 8 / 10 / 2 =
		// 0.4, giving -7.6. With maxDest 5, a destValue of 8 loses 3 / 10 / 2 = 0.15, giving 7.85.
		// If a step crosses the bound, the result is clamped to it.
		if (destValue < minDest) {
			destValue += -destValue / visibleAreaLength / 2;
			if (destValue > minDest) {
				destValue = minDest;
			}
		} else if (destValue > maxDest) {
			destValue -= (destValue - maxDest) / visibleAreaLength / 2;
			if (destValue < maxDest) {
				destValue = maxDest;
			}
		} else if (minDest == maxDest) {
			destValue = 0;
		}

		return destValue;
	}

	void Update() {
		if (isAnimationStarted) {
			if (isSwipeScrollingInProgress || isPinchZoomingInProgress) {
				Vector2 tmpPercent = this.percent;

				Vector2 tmpDestLocalPos = Vector2.zero;
				tmpDestLocalPos = swipeScrollingContentDestLocalPos;
				// The legal offsets are ±half of (scaled content - visible). With content 30 and
				// visible 10 that is -10..10, which maps to percent ±0.5.
				Vector2 minDest = new Vector2((visibleAreaLength.size.x - ContentLengthWithScale.x) / 2, (visibleAreaLength.size.y - ContentLengthWithScale.y) / 2);
				Vector2 maxDest = new Vector2((ContentLengthWithScale.x - visibleAreaLength.size.x) / 2, (ContentLengthWithScale.y - visibleAreaLength.size.y) / 2);

				// While the finger is down, the destination from the drag handlers is pulled back
				// toward the bounds and then converted to percent.
				if (isBackgroundButtonDown) {

					tmpDestLocalPos.x = CheckBounds(minDest.x, maxDest.x, tmpDestLocalPos.x, visibleAreaLength.size.x);
					tmpDestLocalPos.y = CheckBounds(minDest.y, maxDest.y, tmpDestLocalPos.y, visibleAreaLength.size.y);

					Vector3 destLocalPos = tmpDestLocalPos;

					swipeScrollingContentDestLocalPos = destLocalPos;
					// When the scaled content equals the visible size, the divisor would be zero,
					// so the content length is used instead.
					tmpPercent = new Vector2(ContentLengthWithScale.x - visibleAreaLength.size.x == 0 
					                         ? destLocalPos.x / ContentLengthWithScale.x 
					                         : destLocalPos.x / (ContentLengthWithScale.x - visibleAreaLength.size.x),
					                    ContentLengthWithScale.y - visibleAreaLength.size.y == 0 
					                         ? destLocalPos.y / ContentLengthWithScale.y 
					                         : destLocalPos.y / (ContentLengthWithScale.y - visibleAreaLength.size.y));
				} else {
					bool isPositionStabilizeX = true;
					bool isVelocityStabilizeX = true;
					bool isPositionStabilizeY = true;
					bool isVelocityStabilizeY = true;

					// Velocities below 0.1% of the visible size count as stopped; for a width of
					// 10 that is 0.01.
					Vector2 stabilizeThreshold = new Vector2(visibleAreaLength.size.x * 0.001f, visibleAreaLength.size.y * 0.001f);
					Vector2 velocity = new Vector2(Mathf.Abs(swipeCurrVelocity.x * 1), Mathf.Abs(swipeCurrVelocity.y * 1));

					// Past the bounds by more than the current speed: ease back to the nearest
					// edge with SmoothDamp, snap exactly onto it once the damp speed falls under
					// the threshold, and drop inertia.
					if (tmpDestLocalPos.x < minDest.x - velocity.x || tmpDestLocalPos.x > maxDest.x + velocity.x) {
						float destValue = tmpDestLocalPos.x < minDest.x ? minDest.x : maxDest.x;
							tmpDestLocalPos.x = Mathf.SmoothDamp(tmpDestLocalPos.x, destValue, ref snapBackVelocity.x, GameUIProperties.BoardScrollBounceBackTime, Mathf.Infinity, tk2dUITime.deltaTime);
							if (Mathf.Abs(snapBackVelocity.x) < stabilizeThreshold.x) {
								tmpDestLocalPos.x = destValue;
								snapBackVelocity.x = 0;
							}

						swipeCurrVelocity.x = 0;
					} else if (swipeCurrVelocity.x != 0) {
						// Inertia step: position advances by velocity × deltaTime × 20, then the
						// velocity decays toward 0 by Lerp at BoardScrollDecelerationSpeedFactor
						// per second.
						tmpDestLocalPos.x += swipeCurrVelocity.x * tk2dUITime.deltaTime * 20;

						if (swipeCurrVelocity.x > stabilizeThreshold.x || swipeCurrVelocity.x < -stabilizeThreshold.x) {
							swipeCurrVelocity.x = Mathf.Lerp(swipeCurrVelocity.x, 0, tk2dUITime.deltaTime * GameUIProperties.BoardScrollDecelerationSpeedFactor);
						} else {
							swipeCurrVelocity.x = 0;
						}
					} else {
						// An axis with no snap-back and no velocity is idle; the animation ends
						// only when both axes are idle.
						isPositionStabilizeX = false;
						isVelocityStabilizeX = false;					
					}

					if (tmpDestLocalPos.y < minDest.y - velocity.y || tmpDestLocalPos.y > maxDest.y + velocity.y) {
						float destValue = tmpDestLocalPos.y < minDest.y ? minDest.y : maxDest.y;
						tmpDestLocalPos.y = Mathf.SmoothDamp(tmpDestLocalPos.y, destValue, ref snapBackVelocity.y, GameUIProperties.BoardScrollBounceBackTime, Mathf.Infinity, tk2dUITime.deltaTime);
						if (Mathf.Abs(snapBackVelocity.y) < stabilizeThreshold.y) {
							tmpDestLocalPos.y = destValue;
							snapBackVelocity.y = 0;
						}

						swipeCurrVelocity.y = 0;
					} else if (swipeCurrVelocity.y != 0) {
						tmpDestLocalPos.y += swipeCurrVelocity.y * tk2dUITime.deltaTime * 20;

						if (swipeCurrVelocity.y > stabilizeThreshold.y || swipeCurrVelocity.y < -stabilizeThreshold.y) {
							swipeCurrVelocity.y = Mathf.Lerp(swipeCurrVelocity.y, 0, tk2dUITime.deltaTime * GameUIProperties.BoardScrollDecelerationSpeedFactor);
						} else {
							swipeCurrVelocity.y = 0;
						}
					} else {
						isPositionStabilizeY = false;
						isVelocityStabilizeY = false;					
					}

					// The position and velocity flags are always set together, so both of these
					// checks trip in the same frame.
					if (!isPositionStabilizeX && !isPositionStabilizeY) {
						isSwipeScrollingInProgress= false;
						isPinchZoomingInProgress = false;
					}
					if (!isVelocityStabilizeX && !isVelocityStabilizeY) {
						isAnimationStarted = false;
					}

				Vector3 destLocalPos = tmpDestLocalPos;
					swipeScrollingContentDestLocalPos = destLocalPos;
					tmpPercent = new Vector2(ContentLengthWithScale.x - visibleAreaLength.size.x == 0 
					                         ? destLocalPos.x / ContentLengthWithScale.x
					                         : destLocalPos.x / (ContentLengthWithScale.x - visibleAreaLength.size.x),
					                         ContentLengthWithScale.y - visibleAreaLength.size.y == 0 
					                         ? destLocalPos.y / ContentLengthWithScale.y
					                         : destLocalPos.y / (ContentLengthWithScale.y - visibleAreaLength.size.y));
				}

				// The container moves and events fire only when percent changes, so a settled
				// frame does no work.
				if (tmpPercent != this.percent) {
					this.percent = tmpPercent;
					ContentContainerOffset = swipeScrollingContentDestLocalPos;

					if (OnScroll != null) {
						OnScroll(this);
					}
					TargetOnScrollCallback();
				}

				if(scrollBarX != null) {
					var tmp = this.percent.x;
					// The scrollbar position is computed from the container's actual offset, not
					// from percent.
					tmp = 0.5f + ContentContainerOffset.x / (ContentLengthWithScale.x - visibleAreaLength.size.x);
					scrollBarX.SetScrollPercentWithoutEvent(tmp);
				}
				if(scrollBarY != null) {
					var tmp = this.percent.y;
					tmp = 0.5f + ContentContainerOffset.y / (ContentLengthWithScale.y - visibleAreaLength.size.y);
					scrollBarY.SetScrollPercentWithoutEvent(tmp);
				}

			}
		}
	}

	/// <summary>
	/// Update in swipe scroll
	/// </summary>
	/// <param name="gesture">Touch info.</param>
	void UpdateSwipeScrollDestintationPosition(Gesture gesture) {

		// Events with no movement are ignored, so velocity is not reset to zero while the finger
		// is still.
		if ( gesture.deltaPosition.Equals(Vector2.zero) )
			return;

		Vector3 currTouchPosLocal = this.transform.InverseTransformPoint(CalculateClickWorldPos(gesture));
		Vector3 containerContentToTouchDeltaVector = currTouchPosLocal - swipeScrollingPressDownStartLocalPos;
		// x is negated to match ContentContainerOffset, so dragging right produces a negative
		// offset.
		containerContentToTouchDeltaVector.x *= -1;
		Vector2 tmp = new Vector2(containerContentToTouchDeltaVector.x, containerContentToTouchDeltaVector.y);

		swipeCurrVelocity = new Vector2(-(currTouchPosLocal.x - swipePrevScrollingContentPressLocalPos.x), (currTouchPosLocal.y - swipePrevScrollingContentPressLocalPos.y));

		// On an axis where the content fits, the delta and velocity are zeroed, so the content can
		// neither move nor fling along it.
		if (ContentLengthWithScale.x <= VisibleAreaLength.size.x) {
			containerContentToTouchDeltaVector.x = 0;
			tmp.x = 0f;
			swipeCurrVelocity.x = 0f;
		}
		if (ContentLengthWithScale.y <= VisibleAreaLength.size.y) {
			containerContentToTouchDeltaVector.y = 0;
			tmp.y = 0f;
			swipeCurrVelocity.y = 0f;
		}

		if (!isSwipeScrollingInProgress) {
			if (Mathf.Abs(tmp.x) > SWIPE_SCROLLING_FIRST_SCROLL_THRESHOLD || Mathf.Abs(tmp.y) > SWIPE_SCROLLING_FIRST_SCROLL_THRESHOLD) {
				isSwipeScrollingInProgress = true;
			}
		}
		if (isSwipeScrollingInProgress) {
			// Past an edge, part of the finger motion is taken back, and the press origin is
			// shifted by the same amount. That makes the resistance cumulative over the drag
			// instead of recomputed from the original press.
			Vector2 slowDownDelta = GetDragSlowDownIfOutsideOfBounds(currTouchPosLocal);
			containerContentToTouchDeltaVector.x -= slowDownDelta.x;
			containerContentToTouchDeltaVector.y += slowDownDelta.y;

			swipeScrollingPressDownStartLocalPos.x -= slowDownDelta.x;
			swipeScrollingPressDownStartLocalPos.y -= slowDownDelta.y;

			swipeScrollingContentDestLocalPos = swipeScrollingContentStartLocalPos + containerContentToTouchDeltaVector;
			swipePrevScrollingContentPressLocalPos = currTouchPosLocal;
		}
	}

	/// <summary>
	/// When button is pressed under scroll view
	/// </summary>
	private void BackgroundButtonDown(Gesture gesture) {

		if (allowSwipeScrolling) {
			// Presses are ignored unless the scaled content is larger than the view on at least
			// one axis.
			if (ContentLengthWithScale.x > visibleAreaLength.size.x || ContentLengthWithScale.y > visibleAreaLength.size.y) {
				isAnimationStarted = true;
				swipeScrollingPressDownStartLocalPos = this.transform.InverseTransformPoint(CalculateClickWorldPos(gesture));
				swipePrevScrollingContentPressLocalPos = swipeScrollingPressDownStartLocalPos;
				// The drag starts from the current container offset, so a press during inertia
				// picks up where the content currently is.
				swipeScrollingContentStartLocalPos = ContentContainerOffset;
				swipeScrollingContentDestLocalPos = swipeScrollingContentStartLocalPos;

				isBackgroundButtonDown = true;
				swipeCurrVelocity = Vector2.zero;

				Vector3 contentContainerPositionLocal = contentContainer.transform.InverseTransformPoint(CalculateClickWorldPos(gesture));
				// The content-local press point is stored as the pinch baseline for UpdatePinch.
				pinchZoomPreviousCenterOffset = GetPinchZoomCenterOffset(gesture, contentContainerPositionLocal);
			}
		}
	}

	/// <summary>
	/// When released from inside of scroll view
	/// </summary>
	private void BackgroundButtonRelease() {

		if (allowSwipeScrolling) {
			// A tap with no swipe or pinch stops the animation. After a real swipe,
			// isAnimationStarted stays set so Update runs inertia and snap-back.
			if(this.isBackgroundButtonDown && !isSwipeScrollingInProgress && !isPinchZoomingInProgress) {
				isAnimationStarted = false;
			}
			this.isBackgroundButtonDown = false;
		}



	}

	/// <summary>
	/// Zoom in/out the scroll view with pinch
	/// </summary>
	/// <param name="zoom">Zoom.</param>
	private void UpdatePinch(Gesture gesture, float zoom) {

		// Both touch points are read before the scale changes, so the content-local point is taken
		// in the old scale.
		Vector3 currTouchPosLocal = this.transform.InverseTransformPoint(CalculateClickWorldPos(gesture));
		Vector3 containerContentPositionLocal = contentContainer.transform.InverseTransformPoint(CalculateClickWorldPos(gesture));
		// Goes through the ContentScale setter, which clamps the scale and repositions the content
		// immediately.
		ContentScale = new Vector2(ContentScale.x + zoom, ContentScale.y + zoom);
		Vector3 pinchZoomCenterOffset = GetPinchZoomCenterOffset(gesture, containerContentPositionLocal);

		Vector3 containerContentToTouchDeltaVector = currTouchPosLocal - swipePrevScrollingContentPressLocalPos;
		containerContentToTouchDeltaVector.x *= -1;

		// The destination combines the start offset, the change in zoom-center offset since the
		// press, and the finger drift since the last recorded press position.
		swipeScrollingContentDestLocalPos
			= swipeScrollingContentStartLocalPos + pinchZoomCenterOffset - pinchZoomPreviousCenterOffset + containerContentToTouchDeltaVector;
	}

	/// <summary>
	/// 「スクリーン外のコンテンツを滑らかにパンできないと使い勝手が悪い」という日本人の要求をさばくためのメソッド
	/// </summary>
	/// <returns>正しい呼び出しをしておくと必要なdragOffsetを返す</returns>
	private Vector2 GetDragSlowDownIfOutsideOfBounds(Vector3 currTouchPosLocal) {
		// The same bounds as in Update; minDest equals maxDest exactly when the content fits the
		// view on that axis.
		Vector2 minDest = new Vector2((visibleAreaLength.size.x - ContentLengthWithScale.x) / 2, (visibleAreaLength.size.y - ContentLengthWithScale.y) / 2);
		Vector2 maxDest = new Vector2((ContentLengthWithScale.x - visibleAreaLength.size.x) / 2, (ContentLengthWithScale.y - visibleAreaLength.size.y) / 2);

		// The finger motion since the last event, reversed; this is the amount that resistance can
		// take back.
		Vector3 offset = swipePrevScrollingContentPressLocalPos - currTouchPosLocal;

		Vector2 outOfBoundsAmount = Vector2.zero;
		Vector2 dragResistanceScaleFactorNormalized = Vector2.zero;
		Vector2 resultantDragOffset = Vector2.zero;

		// Inside the bounds the overshoot stays 0.
		if (swipeScrollingContentDestLocalPos.x < minDest.x)
			outOfBoundsAmount.x = minDest.x - swipeScrollingContentDestLocalPos.x;
		else if (swipeScrollingContentDestLocalPos.x > maxDest.x)
			outOfBoundsAmount.x = swipeScrollingContentDestLocalPos.x - maxDest.x;
		else if (minDest.x == maxDest.x)
		{ /*コンテンツがスクロールビューのサイズよりも小さい*/ }

		if (swipeScrollingContentDestLocalPos.y < minDest.y)
			outOfBoundsAmount.y = minDest.y - swipeScrollingContentDestLocalPos.y;
		else if (swipeScrollingContentDestLocalPos.y > maxDest.y)
			outOfBoundsAmount.y = swipeScrollingContentDestLocalPos.y - maxDest.y;
		else if (minDest.y == maxDest.y)
		{ /*コンテンツがスクロールビューのサイズよりも小さい*/ }

		// The overshoot is normalized by BoardScrollEdgeResistanceMaxDistance before easing, so
		// that distance sets the scale of the resistance curve.
		dragResistanceScaleFactorNormalized.x = outOfBoundsAmount.x / GameUIProperties.BoardScrollEdgeResistanceMaxDistance;
		dragResistanceScaleFactorNormalized.y = outOfBoundsAmount.y / GameUIProperties.BoardScrollEdgeResistanceMaxDistance;

		// The share of motion taken back per axis is Easing.EaseOutQuad of the normalized
		// overshoot.
		resultantDragOffset.x = offset.x * Easing.EaseOutQuad(dragResistanceScaleFactorNormalized.x, 0f, 1.0f, 1.0f);
		resultantDragOffset.y = offset.y * Easing.EaseOutQuad(dragResistanceScaleFactorNormalized.y, 0f, 1.0f, 1.0f);
		return (resultantDragOffset);
	}

	private Vector3 CalculateClickWorldPos(Gesture gesture)
	{
		// Projects the touch at this object's world z.
		return gesture.GetTouchToWordlPoint(this.transform.position.z, false);
	}

	private Vector3 GetPinchZoomCenterOffset(Gesture gesture, Vector3 contentContainerPositionLocal) {
		// centralOffset is zero, so the result reduces to (1 - scale) × point on x and y, with x
		// negated. Example: at scale 1.5, a point x of 4 gives -2, which becomes 2.
		Vector3 centralOffset = new Vector2(0f, 0f);
		Vector3 result = new Vector3(ContentScale.x * centralOffset.x + (1- ContentScale.x) * contentContainerPositionLocal.x,
		                             ContentScale.y * centralOffset.y + (1- ContentScale.y) * contentContainerPositionLocal.y,
		                             centralOffset.z);
		result.x *= -1;
		return result;
	}

	private void UpdateScrollbarActiveState() {
		// A scrollbar is shown only when the scaled content exceeds the view on its axis, and it
		// is toggled only when its state differs.
		bool xConstraintFlag = ContentLengthWithScale.x > visibleAreaLength.size.x;
		bool yConstraintFlag = ContentLengthWithScale.y > visibleAreaLength.size.y;

		if(scrollBarX != null && scrollBarX.gameObject.activeSelf != xConstraintFlag) {
			tk2dUIBaseItemControl.ChangeGameObjectActiveState(scrollBarX.gameObject, xConstraintFlag);
		}
		if(scrollBarY != null && scrollBarY.gameObject.activeSelf != yConstraintFlag) {
			tk2dUIBaseItemControl.ChangeGameObjectActiveState(scrollBarY.gameObject, yConstraintFlag);
		}
	}

	private void ContentLengthOrVisibleAreaLengthChange(Vector2 prevContentLength, Vector2 newContentLength,
														Bounds prevVisibleAreaLength, Bounds newVisibleAreaLength,
														Vector2 prevContentScale, Vector2 newContentScale) {
		// Keeps the content's absolute offset fixed: newValue = oldRange × oldValue / newRange.
		// Example: an old range of 20 at value 0.25 (offset 5) with a new range of 40 gives 0.125,
		// still offset 5.
		Vector2 prevContentLenghWithScale = new Vector2(prevContentLength.x * prevContentScale.x, prevContentLength.y * prevContentScale.y);
		Vector2 newContentLengthWithScale = new Vector2(newContentLength.x * newContentScale.x, newContentLength.y * newContentScale.y);

		// calculate new value, x value
		Vector2 newStartPosition;
		// If the new range is zero the content fits, so the value is set to 0 instead of dividing.
		if(newContentLengthWithScale.x - newVisibleAreaLength.size.x != 0)
			newStartPosition.x = (prevContentLenghWithScale.x - prevVisibleAreaLength.size.x) * Value.x / (newContentLengthWithScale.x - newVisibleAreaLength.size.x);
		else
			newStartPosition.x = 0;

		// calculate new value, y value
		if(newContentLengthWithScale.y - newVisibleAreaLength.size.y != 0)
			newStartPosition.y = (prevContentLenghWithScale.y - prevVisibleAreaLength.size.y) * Value.y / (newContentLengthWithScale.y - newVisibleAreaLength.size.y);
		else
			newStartPosition.y = 0;

		// assinging
		this.contentLength = newContentLength;
		// Fields are written only after both the old and new ranges have been computed from the
		// arguments.
		this.visibleAreaLength = newVisibleAreaLength;
		this.contentScale = newContentScale;

		UpdateScrollbarActiveState();
		// Assigning Value fires OnScroll if the value changed and always moves the content and the
		// scrollbars.
		Value = newStartPosition;
	}

	private void UnpressAllUIItemChildren() {
	}

	private void TargetOnScrollCallback() {
		// RequireReceiver makes Unity report an error when no component on the target has the
		// named method.
		if(SendMessageTarget != null && SendMessageOnScrollMethodName.Length > 0) {
			SendMessageTarget.SendMessage(SendMessageOnScrollMethodName, this, SendMessageOptions.RequireReceiver);
		}
	}


	// Calculate the content bounds used for scrolling by enumerating all renderer's bounds
	static void GetRendererBoundsInChildren(Matrix4x4 rootWorldToLocal, Vector3[] minMax, Transform t) {

		// Only MeshFilter meshes are measured; other renderers add nothing to the bounds.
		MeshFilter mesh = t.GetComponent<MeshFilter>();

		if (mesh != null && mesh.sharedMesh != null) {

			Bounds meshBounds = mesh.sharedMesh.bounds;
			// Maps mesh-local corners into the root's local space, so nested scales and rotations
			// are included.
			Matrix4x4 toLocal = (rootWorldToLocal) * t.localToWorldMatrix;

			for (int i = 0; i < 8; ++i) {
				Vector3 a = meshBounds.center + Vector3.Scale(meshBounds.extents, boxExtents[i]);
				Vector3 b = toLocal.MultiplyPoint(a);

				minMax[0] = Vector3.Min(minMax[0], b);
				minMax[1] = Vector3.Max(minMax[1], b);
			}
		}

		for (int i = 0, imax = t.childCount; i < imax; ++i) {
			Transform child = t.GetChild(i);

			// Descends into the children only while the current transform's GameObject is
			// activeSelf.
			if (t.gameObject.activeSelf) {
				GetRendererBoundsInChildren(rootWorldToLocal, minMax, child);
			}
		}
	}

	void LayoutReshaped(Vector3 dMin, Vector3 dMax) {
		// Grows the visible size by the change in layout extents; for example, dMin.x of -1 and
		// dMax.x of 1 widen it by 2. This goes through the setter, which keeps the offset.
		VisibleAreaLength = new Bounds(VisibleAreaLength.center, new Vector3(VisibleAreaLength.size.x + (dMax.x - dMin.x), VisibleAreaLength.size.y + (dMax.y - dMin.y), VisibleAreaLength.size.z));
	}

	void ContentLayoutChangeCallback() {
		if (contentLayoutContainer != null) {
			// The layout's inner size replaces ContentLength through its setter, preserving the
			// current offset.
			Vector2 layoutInnerSize = contentLayoutContainer.GetInnerSize();
			this.ContentLength = layoutInnerSize;
		}
	}
}

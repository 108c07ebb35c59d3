/*
 * Shows, lays out and removes popovers over resource-producing industries on a scrolling board.
 * Each Show method creates one popover per industry of one kind, links it to that industry, can
 * start it blinking, and then runs a layout pass. A per-kind flag blocks a repeat call from adding
 * duplicates until HideAllPopovers clears every flag. While any flag is set, Update re-runs the
 * layout every frame. The pass parents popovers whose slot is inside the margin-shrunk visible
 * area to that slot, stacks the rest along the nearest edge, and tweens scale and position with
 * HOTween. Clicks from any popover are re-raised through one event.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using Holoville.HOTween.Core;
using Holoville.HOTween;

namespace BrassUnity {

public class ResourcePopoversController : MonoBehaviour {

    /// <summary>
    /// None is only the starting value in GetPopoverOverflow; every branch there replaces it, so no
    /// popover is ever classified as None.
    /// </summary>
    private enum PopoverOverflow {
        None = 0,
        Visible,
        Left,
        Right,
        Top,
        Bottom
    };

    public GameObject popoverPrefab;
    public float popoverDimension;
    public float marginTop;
    public float marginBottom;
    public float marginLeft;
    public float marginRight;

    /// <summary>
    /// The visible offset is the local position under the industry slot, and its y also shifts the
    /// point tested for visibility; the overflow offset is added to the computed edge position.
    /// </summary>
    public Vector3 visiblePopoverOffset = new Vector3(0, 0, 0);
    public Vector3 overflowPopoverOffset = new Vector3(0, 0, 0);

    public Vector3 visiblePopoverScale = new Vector3(1, 1, 1);
    public Vector3 overflowPopoverScale = new Vector3(1, 1, 1);
    /// <summary>
    /// New popovers start at this scale and hidden ones shrink to it before being destroyed, so
    /// popovers grow in and shrink out.
    /// </summary>
    public Vector3 fadePopoverScale = new Vector3(0, 0, 0);

    public float popoverAnimationTime = 0.5f;

    public bool IsCoalPopoversVisible { get; private set; }
    public bool IsIronPopoversVisible { get; private set; }
    public bool IsCottonPopoversVisible { get; private set; }
    public bool IsPortPopoversVisible { get; private set; }

    /// <summary>
    /// The empty default delegate lets the event be raised with no subscribers without a null
    /// check.
    /// </summary>
    public event Action<ResourcePopoverController> ResourcePopoverClicked = delegate {};

    /// <summary>
    /// Holds every popover created since the last HideAllPopovers, of all resource kinds mixed
    /// together.
    /// </summary>
    List<ResourcePopoverController> activePopovers;
    /// <summary>
    /// Recomputed at the start of every layout pass from the scrollable area, minus the margins.
    /// </summary>
    Bounds visibleArea;

    ScrollableAreaComponent scrollableArea;
    Transform board;
    
    void Awake() {
        IsCoalPopoversVisible = false;
        IsIronPopoversVisible = false;
        IsCottonPopoversVisible = false;
        IsPortPopoversVisible = false;

        activePopovers = new List<ResourcePopoverController>();
    }

    void Start() {
        // Expects a GameObject named "GameWindow" carrying a ScrollableAreaComponent; the layout
        // reads its visible area.
        scrollableArea = GameObject.Find("GameWindow").GetComponent<ScrollableAreaComponent>();
        board = scrollableArea.contentContainer.transform;
    }

    void Update() {
        // The layout runs every frame with animated positions, so popovers follow the board while
        // it scrolls.
        if (IsPopoversVisible()) {
            AdjustPopovers(true);
        }
    }

    public bool IsPopoversVisible() {
        return IsCoalPopoversVisible || IsIronPopoversVisible || IsCottonPopoversVisible || IsPortPopoversVisible;
    }

    public void ShowAvailableCoalPopovers(List<BrassInternals.CoalMine> activeCoalMines, bool shouldPopoversBlink) {
        // A second call while this kind is shown does nothing, which prevents duplicate popovers
        // for the same industries.
        if (!IsCoalPopoversVisible) {
            foreach (BrassInternals.CoalMine coalMine in activeCoalMines) {
                ResourcePopoverController popover = CreatePopover();

                popover.CoalMine = coalMine;

                if (shouldPopoversBlink) {
                    popover.StartBlinking();
                }
            }

            // The first layout snaps positions and tweens only the scale up from the fade scale.
            AdjustPopovers(false);

            IsCoalPopoversVisible = true;
        }
    }

    public void ShowAvailableIronPopovers(List<BrassInternals.IronWorks> activeIronWorks, bool shouldPopoversBlink) {
        if (!IsIronPopoversVisible) {
            foreach (BrassInternals.IronWorks ironWorks in activeIronWorks) {
                ResourcePopoverController popover = CreatePopover();

                popover.IronWorks = ironWorks;

                if (shouldPopoversBlink) {
                    popover.StartBlinking();
                }
            }

            AdjustPopovers(false);

            IsIronPopoversVisible = true;
        }
    }

    public void ShowAvailableCottonPopovers(List<BrassInternals.CottonMill> activeCottonMills, bool shouldPopoversBlink) {
        if (!IsCottonPopoversVisible) {
            foreach (BrassInternals.CottonMill cottonMill in activeCottonMills) {
                ResourcePopoverController popover = CreatePopover();

                popover.CottonMill = cottonMill;
                if (shouldPopoversBlink) {
                    popover.StartBlinking();
                }
            }

            AdjustPopovers(false);

            IsCottonPopoversVisible = true;
        }
    }

    public void ShowAvailablePortPopovers(List<BrassInternals.Port> activePorts, bool shouldPopoversBlink) {
        if (!IsPortPopoversVisible) {
            foreach (BrassInternals.Port port in activePorts) {
                ResourcePopoverController popover = CreatePopover();

                popover.Port = port;

                if (shouldPopoversBlink) {
                    popover.StartBlinking();
                }
            }

            AdjustPopovers(false);

            IsPortPopoversVisible = true;
        }
    }

    public void HideAllPopovers() {
        // A fresh list is swapped in before fading, so later layout passes and Show calls never
        // touch popovers that are shrinking; each one is destroyed when its shrink tween
        // completes.
        List<ResourcePopoverController> popoversCopy = activePopovers;
        activePopovers = new List<ResourcePopoverController>();
        foreach (ResourcePopoverController popover in popoversCopy) {
            //Make sure it is not blinking any more
            popover.StopBlinking();

            HOTween.To(popover.transform, popoverAnimationTime, new TweenParms().Prop("localScale", fadePopoverScale).OnComplete(() => Destroy(popover.gameObject)));
        }

        IsCoalPopoversVisible = false;
        IsIronPopoversVisible = false;
        IsCottonPopoversVisible = false;
        IsPortPopoversVisible = false;
    }

    void OnResourcePopoverClicked(ResourcePopoverController popover) {
        ResourcePopoverClicked(popover);
    }

    private ResourcePopoverController CreatePopover() {
        GameObject popoverGO = Instantiate(popoverPrefab);

        // Popovers start under this controller; the layout may later move them under their
        // industry slot.
        popoverGO.transform.parent = transform;
        popoverGO.transform.localScale = fadePopoverScale;

        ResourcePopoverController popover = popoverGO.GetComponent<ResourcePopoverController>();

        popover.ResourcePopoverClicked += OnResourcePopoverClicked;
        activePopovers.Add(popover);

        return popover;
    }

    /// <summary>
    /// Sorts every active popover into visible or one of four edge groups, orders each edge group,
    /// then places each group.
    /// </summary>
    private void AdjustPopovers(bool animatePosition) {
        RefreshVisibleArea();

        List<ResourcePopoverController> visiblePopovers = new List<ResourcePopoverController>();
        List<ResourcePopoverController> leftOverflowPopovers = new List<ResourcePopoverController>();
        List<ResourcePopoverController> rightOverflowPopovers = new List<ResourcePopoverController>();
        List<ResourcePopoverController> topOverflowPopovers = new List<ResourcePopoverController>();
        List<ResourcePopoverController> bottomOverflowPopovers = new List<ResourcePopoverController>();

        foreach (ResourcePopoverController popover in activePopovers) {
            switch (GetPopoverOverflow(popover)) {
                case PopoverOverflow.Visible: {
                    visiblePopovers.Add(popover);
                    break;
                }
                case PopoverOverflow.Left: {
                    leftOverflowPopovers.Add(popover);
                    break;
                }
                case PopoverOverflow.Right: {
                    rightOverflowPopovers.Add(popover);
                    break;
                }
                case PopoverOverflow.Top: {
                    topOverflowPopovers.Add(popover);
                    break;
                }
                case PopoverOverflow.Bottom: {
                    bottomOverflowPopovers.Add(popover);
                    break;
                }
            }
        }

        // The sort keeps the stacking order the same as the order of the slots, so a slot higher
        // up (left/right) or further left (top/bottom) gets the higher or further-left place in
        // the stack.
        leftOverflowPopovers = SortOverflowList(leftOverflowPopovers, PopoverOverflow.Left);
        rightOverflowPopovers = SortOverflowList(rightOverflowPopovers, PopoverOverflow.Right);
        topOverflowPopovers = SortOverflowList(topOverflowPopovers, PopoverOverflow.Top);
        bottomOverflowPopovers = SortOverflowList(bottomOverflowPopovers, PopoverOverflow.Bottom);

        AdjustPopovers(visiblePopovers, PopoverOverflow.Visible, animatePosition);
        AdjustPopovers(leftOverflowPopovers, PopoverOverflow.Left, animatePosition);
        AdjustPopovers(rightOverflowPopovers, PopoverOverflow.Right, animatePosition);
        AdjustPopovers(topOverflowPopovers, PopoverOverflow.Top, animatePosition);
        AdjustPopovers(bottomOverflowPopovers, PopoverOverflow.Bottom, animatePosition);
    }

    private PopoverOverflow GetPopoverOverflow(ResourcePopoverController popover) {
        PopoverOverflow overflow = PopoverOverflow.None;

        // The slot position is shifted by the visible offset's y, so the test checks where the
        // popover would sit above the slot.
        Vector3 industrySlotPosition = popover.IndustrySlot.position;
        industrySlotPosition.y += visiblePopoverOffset.y;
        industrySlotPosition.z = 0f;

        if (visibleArea.Contains(industrySlotPosition)) {
            overflow = PopoverOverflow.Visible;
        }
        else {
            // Absolute coordinates minus the extents give how far past each half-size the point
            // lies. For example, with extents (10,5) a slot at (-14,6) gives (4,1); x is larger,
            // so it is Left. A slot at (3,-9) gives (-7,4); y wins and y is negative, so it is
            // Bottom. Ties go to Top or Bottom.
            Vector3 industrySlotPositionAbsolute = new Vector3(
                Mathf.Abs(industrySlotPosition.x),
                Mathf.Abs(industrySlotPosition.y),
                Mathf.Abs(industrySlotPosition.z)
            );
            Vector3 overflowVector = industrySlotPositionAbsolute - visibleArea.extents;

            if (overflowVector.x > overflowVector.y) {
                if (industrySlotPosition.x < 0f) {
                    overflow = PopoverOverflow.Left;
                }
                else {
                    overflow = PopoverOverflow.Right;
                }
            }
            else {
                if (industrySlotPosition.y > 0f) {
                    overflow = PopoverOverflow.Top;
                }
                else {
                    overflow = PopoverOverflow.Bottom;
                }
            }
        }

        return overflow;
    }

    /// <summary>
    /// Sorts the given list in place and returns that same list: Left and Right by descending slot
    /// y, Top and Bottom by ascending slot x.
    /// </summary>
    private List<ResourcePopoverController> SortOverflowList(List<ResourcePopoverController> overflowList, PopoverOverflow overflow) {
        switch (overflow) {
            case PopoverOverflow.Left: {
                overflowList.Sort((first, second) => -first.IndustrySlot.position.y.CompareTo(second.IndustrySlot.position.y));
                break;
            }
            case PopoverOverflow.Right: {
                overflowList.Sort((first, second) => -first.IndustrySlot.position.y.CompareTo(second.IndustrySlot.position.y));
                break;
            }
            case PopoverOverflow.Top: {
                overflowList.Sort((first, second) => first.IndustrySlot.position.x.CompareTo(second.IndustrySlot.position.x));
                break;
            }
            case PopoverOverflow.Bottom: {
                overflowList.Sort((first, second) => first.IndustrySlot.position.x.CompareTo(second.IndustrySlot.position.x));
                break;
            }
        }
        return overflowList;
    }

    private void AdjustPopovers(List<ResourcePopoverController> popovers, PopoverOverflow overflow, bool animatePosition) {
        for (int popoversCounter = 0; popoversCounter < popovers.Count; popoversCounter++) {
            ResourcePopoverController popover = popovers[popoversCounter];

            Vector3 newPosition = new Vector3(0, 0, 0);
            Vector3 newScale = new Vector3(1, 1, 1);

            if (overflow == PopoverOverflow.Visible) {
                popover.IsVisible = true;

                // Parenting to the slot makes the visible offset relative to the slot, so the
                // popover moves with the board.
                popover.transform.parent = popover.IndustrySlot;

                newPosition = visiblePopoverOffset;
                newScale = visiblePopoverScale;
            }
            else {
                popover.IsVisible = false;

                // Spreads the group evenly around zero, one popoverDimension apart. For example,
                // with 3 popovers and a dimension of 1, the indexes 0, 1 and 2 give -1, 0 and 1.
                // For Left and Right this is negated, so the first (highest) slot is placed at the
                // top.
                float offsetValue = (-popovers.Count + (2 * popoversCounter) + 1) * popoverDimension / 2;
                switch (overflow) {
                    case PopoverOverflow.Left: {
                        // The edge coordinate is the center plus or minus the extents of the
                        // margin-adjusted area; the other coordinate is the stack offset.
                        newPosition = new Vector3(
                            -visibleArea.extents.x + visibleArea.center.x,
                            -offsetValue,
                            0);
                        break;
                    }
                    case PopoverOverflow.Right: {
                        newPosition = new Vector3(
                            +visibleArea.extents.x + visibleArea.center.x,
                            -offsetValue,
                            0);
                        break;
                    }

                    case PopoverOverflow.Top: {
                        newPosition = new Vector3(
                            offsetValue,
                            +visibleArea.extents.y + visibleArea.center.y,
                            0);
                        break;
                    }

                    case PopoverOverflow.Bottom: {
                        newPosition = new Vector3(
                            offsetValue,
                            -visibleArea.extents.y + visibleArea.center.y,
                            0);
                        break;
                    }

                    // Only reached for None, which the caller never passes here.
                    default: {
                        newPosition = Vector3.zero;
                        break;
                    }
                }

                // Moving the popover back under this controller puts the edge positions in the
                // controller's local space.
                popover.transform.parent = transform;

                newPosition += overflowPopoverOffset;
                newScale = overflowPopoverScale;
            }

            // The arrow uses the popover's current world position, which during a tween is a
            // midway position; the next frame's pass updates it.
            AnimatePopover(popover, newPosition, newScale, animatePosition);
            DetermineArrowRotation(popover);
        }
    }


    private void AnimatePopover(ResourcePopoverController popover, Vector3 position, Vector3 scale, bool animatePosition) {
        // Killing earlier tweens first keeps the per-frame calls from stacking competing tweens on
        // the same transform.
        HOTween.Kill(popover.transform);

        HOTween.To(popover.transform, popoverAnimationTime, "localScale", scale);
        if (animatePosition) {
            HOTween.To(popover.transform, popoverAnimationTime, "localPosition", position);
        }
        else {
            // Without animation, the position snaps at once while the scale still tweens.
            popover.transform.localPosition = position;
        }
    }

    private void DetermineArrowRotation(ResourcePopoverController popover) {
        Vector3 direction = popover.IndustrySlot.position - popover.transform.position;
        // Converts the direction to degrees and adds 90. For example, a slot straight below gives
        // a direction of (0,-1), so -90+90 = 0; a slot to the right gives (1,0), so 0+90 = 90.
        float angle = (Mathf.Atan2(direction.y, direction.x) * 180f / (float)Math.PI) + 90f;
        popover.SetArrowRotation(angle);
    }

    /// <summary>
    /// Shrinks the area by the margins and shifts its center so that each edge moves inward by its
    /// own margin. For example, size (20,10) at (0,0) with a left margin of 2, a top margin of 1
    /// and a bottom margin of 3 gives size (18,6) at (1,1): the left edge moves from -10 to -8 and
    /// the top edge from 5 to 4.
    /// </summary>
    private void RefreshVisibleArea() {
        visibleArea = scrollableArea.VisibleAreaLength;
        
        var visibleAreaSize = visibleArea.size;
        visibleAreaSize.x = visibleAreaSize.x - marginLeft - marginRight;
        visibleAreaSize.y = visibleAreaSize.y - marginTop - marginBottom;
        visibleArea.size = visibleAreaSize;

        var visibleAreaCenter = visibleArea.center;
        visibleAreaCenter.x = visibleAreaCenter.x + (marginLeft - marginRight) / 2f;
        visibleAreaCenter.y = visibleAreaCenter.y + (marginBottom - marginTop) / 2f;
        visibleArea.center = visibleAreaCenter;
    }
}

}

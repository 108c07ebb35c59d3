/*
 * Scrolls the board's scrollable area to bring a region, a connection or any transform into view,
 * and manages spotlight overlays on regions. Every scroll goes through GetScrollingSequence, which
 * tweens the area's Value to a position worked out by GetLocationValue. The sequence raises
 * ScrollingMapCompleted when it finishes. Callers append their own steps and callbacks before
 * playing it. Awake caches scene references found by fixed paths and seeds a rotation index for
 * each building type. ScrollMapToPlaceOnCard uses that index to cycle through regions with empty
 * slots on successive calls.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using BrassInternals;
using Holoville.HOTween.Core;
using Holoville.HOTween;
using Action = System.Action;


namespace BrassUnity
{
    public class BoardScrollController : MonoBehaviour
    {

        public GameObject SpotlightPrefab;

        public ScrollableAreaComponent scrollableAreaComponent;


        public delegate void ScrollingMapCompletedHandler();

        public event ScrollingMapCompletedHandler ScrollingMapCompleted = delegate { };

        private Transform board;

        private Transform UI;

        private KeyboardInputManager KeyboardInputManager;

        /// <summary>
        /// Holds the last position used in the list of regions with empty slots, one entry per
        /// building type. Only the five types seeded in Awake have entries, and GetTargetRegion
        /// reads the entry before writing it.
        /// </summary>
        Dictionary<Type, int> lastRegionIndex = new Dictionary<Type, int>();

        void Awake()
        {
            PrepareReferences();


            lastRegionIndex[typeof(CottonMill)] =  0;
            lastRegionIndex[typeof(CoalMine)] = 0;
            lastRegionIndex[typeof(IronWorks)] = 0;
            lastRegionIndex[typeof(Port)] = 0;
            lastRegionIndex[typeof(Shipyard)] = 0;
        }

        // Use this for initialization
        void Start()
        {
            KeyboardInputManager.PushScrollableAreaComponentToStack(scrollableAreaComponent);
        }


        public void ScrollMapToPlaceOnCard(string cardName)
        {
            Region targetRegion;

            Card c = GameLogic.GetCard(cardName);
            // Region cards name their region directly. Any other card is cast to BuildingCard, so
            // a card of a third type would throw here.
            if (c is RegionCard)
            {
                targetRegion = ((RegionCard)c).TargetRegion;
            }
            else
            {
                // BuildingCard
                Type buildingType = ((BuildingCard)c).BuildingType;
                // This can be null when no region has a free slot for that type, and
                // ScrollMapToRegion then does nothing.
                targetRegion = GetTargetRegion(buildingType);
            }

            ScrollMapToRegion(targetRegion, delegate { }, false);

        }


        public void ScrollMapToRegion(Region region)
        {
            ScrollMapToRegion(region, delegate { }, false);
        }

        public void ScrollMapToRegion(Region region, Action onComplete)
        {
            ScrollMapToRegion(region, delegate { onComplete(); }, false);
        }

        public void ScrollMapToRegion(Region region, Action onComplete, bool enableSpotlight)
        {
            // A null region leaves the map where it is and never calls onComplete.
            if (region != null)
            {
                if (enableSpotlight)
                {
                    ShowSpotlight(region);
                }
                Sequence sequence = GetScrollingSequence(GetRegionValue(region));
                // The ribbon flash runs after the scroll. The region's RegionName child grows to
                // RegionRibbonFlashScale and returns to unit scale, each half taking
                // RegionRibbonFlashTime, and only then is onComplete called.
                GameObject regionName = gameObject.transform.Find("Board/IndustrySlots/" + region.Name + "/RegionName").gameObject;
                sequence.Append(HOTween.To(regionName.transform, (float)GameUIProperties.RegionRibbonFlashTime, new TweenParms().Prop("localScale", GameUIProperties.RegionRibbonFlashScale, false).Ease(EaseType.EaseInOutQuad)));
                sequence.Append(HOTween.To(regionName.transform, (float)GameUIProperties.RegionRibbonFlashTime, new TweenParms().Prop("localScale", Vector3.one, false).Ease(EaseType.EaseInOutQuad)));

                sequence.AppendCallback(delegate { onComplete(); });

                sequence.Play();
            }
        }





        public void ScrollMapToConnection(Region r1, Region r2)
        {
            ScrollMapToConnection(r1, r2, delegate { });
        }

        public void ScrollMapToConnection(Region r1, Region r2, Action onComplete)
        {
            // The connection object is looked up as R1_R2 in that order, so swapping the regions
            // looks for a different name.
            Sequence sequence = GetScrollingSequence(GetConnectionValue(r1, r2));
            sequence.AppendCallback(delegate { onComplete(); });
            sequence.Play();
        }


        public void ScrollMapToLocation(Transform transform)
        {
            ScrollMapToLocation(transform, delegate { });
        }

        public void ScrollMapToLocation(Transform transform, Action onComplete)
        {
            Sequence sequence = GetScrollingSequence(GetLocationValue(transform));
            sequence.AppendCallback(delegate { onComplete(); });
            sequence.Play();
        }


        public void ShowSpotlight(Region region)
        {
            Transform spotlightExisting = gameObject.transform.Find("Board/IndustrySlots/" + region.Name + "/Spotlight");
            GameObject spotlight = null;
            // A region that already has a Spotlight child keeps it, and no other spotlight is
            // hidden.
            if (spotlightExisting != null && spotlightExisting.gameObject != null)
            {
                return;
            }

            // HideAllSpotlights also starts a scroll to the area's clamped value.
            HideAllSpotlights();


            spotlight = Instantiate(SpotlightPrefab) as GameObject;
            GameObject parent = gameObject.transform.Find("Board/IndustrySlots/" + region.Name).gameObject;
            // Both the early-return check above and HideAllSpotlights search for this name.
            spotlight.name = "Spotlight";
            spotlight.transform.parent = parent.transform;
            spotlight.transform.localPosition = new Vector3(0, 0, -110);
            spotlight.transform.localScale = Vector3.one;


            tk2dSprite spotlightImage = spotlight.transform.Find("SpotlightImage").GetComponent<tk2dSprite>();
            tk2dSlicedSprite coverImage = spotlight.transform.Find("CoverImage").GetComponent<tk2dSlicedSprite>();

            // The spotlight image fades from faint black to white at FadeAmountForPopups alpha.
            // The cover goes from black at that alpha to TransparentColor. Both take
            // SpotlightAppearTime.
            spotlightImage.color = new Color(0, 0, 0, 0.2f);
            coverImage.color = new Color(0, 0, 0, (float)GameUIProperties.FadeAmountForPopups);

            HOTween.To(spotlightImage, (float)GameUIProperties.SpotlightAppearTime, new TweenParms().Prop("color", new Color(1.0f, 1f, 1f, (float)GameUIProperties.FadeAmountForPopups), false).Ease(EaseType.Linear));
            HOTween.To(coverImage, (float)GameUIProperties.SpotlightAppearTime, new TweenParms().Prop("color", GameUIProperties.TransparentColor, false).Ease(EaseType.Linear));
        }

        public void HideAllSpotlights()
        {
            // Without includeInactive this returns only active objects, so an inactive spotlight
            // is left in place.
            Transform[] transforms = gameObject.GetComponentsInChildren<Transform>();

            foreach (Transform t in transforms)
            {
                if (t.gameObject.name.Equals("Spotlight"))
                {
                    GameObject spotlight = t.gameObject;
                    tk2dSprite spotlightImage = spotlight.transform.Find("SpotlightImage").GetComponent<tk2dSprite>();
                    tk2dSlicedSprite coverImage = spotlight.transform.Find("CoverImage").GetComponent<tk2dSlicedSprite>();

                    HOTween.To(spotlightImage, (float)GameUIProperties.SpotlightAppearTime, new TweenParms().Prop("color", GameUIProperties.TransparentColor, false).Ease(EaseType.Linear));
                    HOTween.To(coverImage, (float)GameUIProperties.SpotlightAppearTime, new TweenParms().Prop("color", new Color(0, 0, 0, (float)GameUIProperties.FadeAmountForPopups), false).Ease(EaseType.Linear));


                    Destroy(t.gameObject);
                }
            }

            // Tweens Value to ValueWithClamp, and as with every scroll it raises
            // ScrollingMapCompleted when done.
            Sequence sequence = GetScrollingSequence(scrollableAreaComponent.ValueWithClamp);
            sequence.Play();
        }


        private void PrepareReferences()
        {
            scrollableAreaComponent = gameObject.GetComponent<ScrollableAreaComponent>();
            board = transform.Find("Board");
            UI = GameObject.Find("02_UI").transform;
            KeyboardInputManager = GameObject.Find("00_Scene/KeyboardInputManager").GetComponent<KeyboardInputManager>();
        }


        private Vector2 GetRegionValue(Region region)
        {
            Transform t = GameObject.Find("Board/IndustrySlots/" + region.Name + "/RegionName").transform;
            return GetLocationValue(t);
        }

        private Vector2 GetConnectionValue(Region r1, Region r2)
        {
            Transform t = GameObject.Find("Board/Connections/" + String.Format("{0}_{1}", r1.Name, r2.Name)).transform; ;
            return GetLocationValue(t);
        }

        private Vector2 GetLocationValue(Transform target)
        {
            Vector3 visibleAreaSize = scrollableAreaComponent.VisibleAreaLength.extents;

            Vector3 contentAreaSize = (Vector3)scrollableAreaComponent.ContentLengthWithScale;

            Vector2 scrollValue = new Vector2( );

            // We have to correct transform by local offset component
            Vector3 transformLocalPositionOffset = board.transform.InverseTransformPoint(target.position);
            // This is the target's position in board space multiplied by the board's own scale,
            // with z dropped.
            transformLocalPositionOffset = new Vector3(transformLocalPositionOffset.x * board.transform.localScale.x, transformLocalPositionOffset.y * board.transform.localScale.y, 0f);

            // The denominator is half the content length minus the visible extent, which is
            // already a half size. When it is zero there is no room to scroll on that axis, so the
            // value is 0 rather than a division by zero.
            if ((contentAreaSize.x / 2f - visibleAreaSize.x) == 0f)
            {
                scrollValue.x = 0f;
            }
            else
            {
                // Example: a content width of 4000 and a visible extent of 500 give a denominator
                // of 1500. A target at x 600 then yields 300 / 1500 = 0.2.
                scrollValue.x = (transformLocalPositionOffset.x * 0.5f) / (contentAreaSize.x / 2f - visibleAreaSize.x);
            }

            if ((contentAreaSize.y / 2f - visibleAreaSize.y) == 0f)
            {
                scrollValue.y = 0f;
            }
            else
            {
                // The sign is flipped compared with the x formula, so a target at positive board y
                // gives a negative value.
                scrollValue.y = -(transformLocalPositionOffset.y * 0.5f) / (contentAreaSize.y / 2f - visibleAreaSize.y);
            }

            return scrollValue;
        }


        private Region GetTargetRegion(Type targetBuildingType)
        {
            List<Region> emptyBuildingSlots = GameLogic.GetRegionsWithEmptyBuildingSlots(targetBuildingType);

            if (emptyBuildingSlots.Count > 0)
            {
                // The index is advanced before use and wraps to 0 once it reaches the list length.
                // With two or more regions, the first call for a type returns index 1. A list of
                // one always yields index 0.
                lastRegionIndex[targetBuildingType]++;

                if (lastRegionIndex[targetBuildingType] >= emptyBuildingSlots.Count)
                {
                    lastRegionIndex[targetBuildingType] = 0;
                }

                return emptyBuildingSlots[lastRegionIndex[targetBuildingType]];
            }


            return null;
        }

        private Sequence GetScrollingSequence(Vector2 value)
        {
            // OnComplete is set on the whole sequence, so the event fires after any steps that
            // callers append, not just after the scroll tween.
            Sequence sequence = new Sequence(new SequenceParms().OnComplete(ScrollMapToPlaceOnCardComplete));
            // HOTween finds the property by the name Value. Renaming that property on
            // ScrollableAreaComponent breaks the scroll without a compile error.
            sequence.Append(HOTween.To(scrollableAreaComponent, (float)GameUIProperties.ScrollMapToPlaceOnCardTime, new TweenParms().Prop("Value", value, false).Ease(EaseType.EaseInOutQuad)));
            return sequence;
        }

        private void ScrollMapToPlaceOnCardComplete()
        {
            ScrollingMapCompleted();
        }

    }
}

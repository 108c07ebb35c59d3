/*
 * Builds a vertical list of preview rows, one for each building slot of every non-border region,
 * and slides the panel in or out. Regions are taken from GameState and sorted by name, so rows
 * keep the same order whatever order GameState holds them in. Showing always rebuilds the rows
 * first, then tweens the panel to x = -256. Hiding tweens it back to x = 0. The visibility flag
 * changes only in the tween completion callbacks, so while a slide is running it still reports the
 * state of the last finished slide.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using BrassInternals;
using Holoville.HOTween;

namespace BrassUnity
{
    public class FullBoardPreviewIndustrySlotsController : MonoBehaviour
    {
        public bool IsFullBoardPreviewIndustrySlotsVisible { get; set; }

        public GameObject FullBoardPreviewIndustrySlotPrefab;

        /// <summary>
        /// Vertical spacing between rows in local units; each new row is placed this far below the
        /// previous one.
        /// </summary>
        readonly float yOffset = 17.8f;

        void Awake()
        {
            PrepareReferences();
        }

        void OnDestroy()
        {
            DestroyIndustrySlots();
        }

        void Start()
        {
           
        }

        /// <summary>
        /// Rows are rebuilt before the slide starts, so the panel shows current slot data as it
        /// appears.
        /// </summary>
        public void ShowFullBoardPreviewIndustrySlots()
        {
            if (!IsFullBoardPreviewIndustrySlotsVisible)
            {
                UpdateIndustries();
                
                HOTween.To(gameObject.transform, GameUIProperties.CardsSlideTime, new TweenParms().Prop("localPosition", new Vector3(-256, gameObject.transform.localPosition.y, gameObject.transform.localPosition.z)).Ease(EaseType.EaseInOutQuad).OnComplete(ShowFullBoardPreviewIndustrySlotsComplete));
            }
        }

        public void HideFullBoardPreviewIndustrySlots()
        {
            if (IsFullBoardPreviewIndustrySlotsVisible)
            {
                HOTween.To(gameObject.transform, GameUIProperties.CardsSlideTime, new TweenParms().Prop("localPosition", new Vector3(0, gameObject.transform.localPosition.y, gameObject.transform.localPosition.z)).Ease(EaseType.EaseInOutQuad).OnComplete(HideFullBoardPreviewIndustrySlotsComplete));
            }
        }

        public void UpdateIndustries()
        {
            // Unity's Destroy is deferred until the end of the frame, so the old rows still exist
            // as children while the new ones are created in this call.
            DestroyIndustrySlots();
            CreateIndustrySlots();
        }

        private void PrepareReferences()
        {
            
        }

        private void CreateIndustrySlots()
        {
            // The first row's centre sits just below the top edge: 384 - 17.8 / 2 - 2 = 373.1. The
            // second row goes at 355.3, and so on.
            float y = 384 - (yOffset / 2) - 2;

            // The list is copied so that sorting does not reorder GameState's own region
            // collection.
            List<Region> sortedRegions = new List<Region>(GameState.Instance.Regions);
            sortedRegions.Sort(delegate(Region r1, Region r2) {
                return r1.Name.CompareTo(r2.Name);
            });  
            

            foreach (Region currentRegion in sortedRegions)
            {
                // Border regions get no preview rows.
                if (currentRegion is BorderRegion)
                {
                    continue;
                }
                
                foreach (BuildingSlot buildingSlot in currentRegion.Slots)
                {
                    GameObject industrySlot = GameObject.Instantiate(FullBoardPreviewIndustrySlotPrefab) as GameObject;
                    industrySlot.name = "FullBoardPreviewIndustrySlot";

                    industrySlot.transform.parent = gameObject.transform;

                    industrySlot.transform.localScale = Vector3.one;

                    industrySlot.transform.localPosition = new Vector3(0, y);

                    industrySlot.GetComponent<FullBoardPreviewIndustrySlotController>().SetSlot(buildingSlot);

                    // This runs once per slot across all regions, so the column keeps growing
                    // downward with no reset between regions.
                    y = y - yOffset;
                }
            }
        }

        private void DestroyIndustrySlots()
        {
            // This destroys every child of the panel, not only the rows, and the removal is
            // deferred to the end of the frame.
            foreach (Transform child in gameObject.transform)
            {
                GameObject.Destroy(child.gameObject);
            }
        }


        /// <summary>
        /// This is the tween completion callback; the flag only becomes true once the slide-in has
        /// finished.
        /// </summary>
        void ShowFullBoardPreviewIndustrySlotsComplete()
        {
            IsFullBoardPreviewIndustrySlotsVisible = true;
        }

        void HideFullBoardPreviewIndustrySlotsComplete()
        {
            IsFullBoardPreviewIndustrySlotsVisible = false;
        }
    }
}

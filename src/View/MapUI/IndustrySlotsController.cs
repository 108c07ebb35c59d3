/*
 * Binds every building slot of every GameState region to the IndustrySlotController found at a
 * UIHelper path under this transform, redraws it, and relays its clicks. A region with no slots is
 * instead bound to a SmallCityController, found by the region name anywhere in the scene. Both
 * kinds of click are re-raised through this class's own two events, so subscribers only need to
 * listen here. Start runs the first full update and then sets the Midlands, Yorkshire and Scotland
 * connection graphics from the current Period.
 */
using System;
using UnityEngine;
using BrassInternals;
using Holoville.HOTween;

namespace BrassUnity
{
    public class IndustrySlotsController : MonoBehaviour
    {
        /// <summary>
        /// Both events start with empty delegates, so raising them without subscribers does not
        /// throw.
        /// </summary>
        public event Action<GameObject> IndustrySlotClicked = delegate { };
        public event Action<GameObject> SmallCityClicked = delegate { };

        void Start()
        {                 
            UpdateIndustries();
            UpdateBorderRegionGraphics();
        }

        /// <summary>
        /// The default of true is passed on to every SetSlot call, which forces each slot to redraw
        /// even if its building has not changed.
        /// </summary>
        public void UpdateIndustries(bool autoFlipIndustries = true)
        {
            foreach (Region region in GameState.Instance.Regions)
            {
                foreach (BuildingSlot buildingSlot in region.Slots)
                {
					IndustrySlotController industrySlotController = GetIndustrySlotController(buildingSlot);
                    
                    industrySlotController.SetSlot(buildingSlot, autoFlipIndustries);

                    // Removing before adding keeps exactly one handler per controller across
                    // repeated updates. Removing a handler that was never added does nothing in
                    // C#.
                    industrySlotController.IndustrySlotClicked -= new IndustrySlotController.IndustrySlotClickedHandler(OnIndustrySlotClicked);
                    industrySlotController.IndustrySlotClicked += new IndustrySlotController.IndustrySlotClickedHandler(OnIndustrySlotClicked);
                }

                // A slotless region has no industry controllers, so its clicks come from the
                // small-city object instead.
                if (region.Slots.Length == 0)
                {
                    SmallCityController smallCityController = GetSmallCityController(region);

                    smallCityController.SmallCityClicked -= new Action<GameObject>(OnSmallCityClicked);
                    smallCityController.SmallCityClicked += new Action<GameObject>(OnSmallCityClicked);
                }
            }
        }

		public IndustrySlotController GetIndustrySlotController(BuildingSlot buildingSlot)
        {
            // If no child exists at the path, Find returns null and GetComponent throws.
            return transform.Find(UIHelper.GetGameObjectSearchPathForBuildingSlot(buildingSlot)).GetComponent<IndustrySlotController>();
        }

		public SmallCityController GetSmallCityController(Region region)
		{
			// GameObject.Find searches the whole active scene, not just this transform, and
			// returns the first object whose name equals the region name.
			return GameObject.Find(region.Name).GetComponent<SmallCityController>();
		}

        public void UpdateBorderRegionGraphics()
        {
            GameObject ConnectionGraphicsRiver = gameObject.transform.Find("The Midlands/ConnectionGraphicsRiver").gameObject;
            GameObject ConnectionGraphicsRoad = gameObject.transform.Find("The Midlands/ConnectionGraphicsRoad").gameObject;

            GameObject ConnectionGraphicsRiver2 = gameObject.transform.Find("Yorkshire/ConnectionGraphicsRiver").gameObject;
            GameObject ConnectionGraphicsRoad2 = gameObject.transform.Find("Yorkshire/ConnectionGraphicsRoad").gameObject;

            GameObject ConnectionGraphicsRoad3 = gameObject.transform.Find("Scotland/ConnectionGraphicsRoad").gameObject;

            // In the Channel period only the Yorkshire river connection is shown. In any other
            // period only the Yorkshire road is shown. The Midlands and Scotland connections are
            // hidden in both cases.
            if (GameState.Instance.Period.Equals(Periods.Channel))
            {
                ConnectionGraphicsRiver.SetActive(false);
                ConnectionGraphicsRoad.SetActive(false);

                ConnectionGraphicsRiver2.SetActive(true);
                ConnectionGraphicsRoad2.SetActive(false);

                ConnectionGraphicsRoad3.SetActive(false);
            }
            else
            {
                ConnectionGraphicsRiver.SetActive(false);
                ConnectionGraphicsRoad.SetActive(false);

                ConnectionGraphicsRiver2.SetActive(false);
                ConnectionGraphicsRoad2.SetActive(true);

                ConnectionGraphicsRoad3.SetActive(false);
            }
        }

        void OnIndustrySlotClicked(GameObject industrySlot)
        {
            IndustrySlotClicked(industrySlot);
        }

        void OnSmallCityClicked(GameObject smallCity)
        {
            SmallCityClicked(smallCity);
        }
    }
}

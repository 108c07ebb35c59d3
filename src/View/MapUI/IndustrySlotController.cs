/*
 * Drives one building slot on the map. On Awake it instantiates the slot visual from a prefab as a
 * child and caches references to that child's parts. Every cached path starts with
 * "IndustrySlot/", so creation must happen before the references are looked up. SetSlot chooses
 * the sprites, owner shield, tech-level dots and tooltip text for one of three cases: a border
 * region, a built slot or an empty slot. Callers toggle the highlight, outline and
 * construction-site overlay separately. A click is re-raised as IndustrySlotClicked with this
 * GameObject, which IndustrySlotsController relays onward.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using BrassInternals;
using Holoville.HOTween;

namespace BrassUnity
{
    public class IndustrySlotController : MonoBehaviour
    {
        /// <summary>
        /// The event starts with an empty delegate, so raising it without subscribers does not
        /// throw.
        /// </summary>
        public event IndustrySlotClickedHandler IndustrySlotClicked = delegate { };
		public delegate void IndustrySlotClickedHandler(GameObject industrySlot);

        public GameObject IndustrySlotPrefab;
		public GameObject ConstructionSitePrefab;

        private GameObject IndustrySlot;
        private GameObject IndustryGraphics;
        private GameObject IndustryGraphicsOutline;
        private GameObject Highlight;
        private GameObject Ground;
        private GameObject Shield;
        private tk2dTextMesh Level;
        private tk2dSprite Icon;

        private tk2dUIItemTooltip Tooltip;

        /// <summary>
        /// Holds the building last drawn by SetSlot and is compared by reference to skip redundant
        /// redraws.
        /// </summary>
        private Building buildingCache;

        void Awake()
        {
            // The order matters: PrepareReferences looks up paths under the child that
            // CreateIndustrySlot instantiates.
            CreateIndustrySlot();
            PrepareReferences();
        }

       void OnDestroy()
        {
            DestroyIndustrySlot();
        }

        void Start()
        {
            DisableHighlight();
        }

        public void SetSlot(BuildingSlot buildingSlot, bool autoFlipIndustry)
        {
            // Any construction-site overlay is removed on every call, even when the redraw below
            // is skipped.
            DisableConstructionSite();

            // Redraws when nothing is cached, when the slot now holds a different Building object,
            // or when autoFlipIndustry is set. For an empty slot the cache stays null, so it
            // redraws every time. When the same building is cached and autoFlipIndustry is false,
            // the visuals and tooltip are left as they were.
            if (buildingCache == null || (buildingCache != null && !ReferenceEquals(buildingCache, buildingSlot.Building)) || autoFlipIndustry)
            {
                buildingCache = buildingSlot.Building;

                tk2dSprite IndustryGraphicsSprite = IndustryGraphics.GetComponent<tk2dSprite>();
                tk2dSprite IndustryGraphicsOutlineSprite = IndustryGraphicsOutline.GetComponent<tk2dSprite>();
                tk2dSprite HighlightSprite = Highlight.GetComponent<tk2dSprite>();

                // These defaults are used by the empty-slot case, which has no outline art and
                // keeps the standard highlight sprite.
                string IndustryGraphicsName = "Transparent";
                string IndustryGraphicsOutlineName = "Transparent";
                string HighlightName = "IndustrySlotHighlight";

                // A border region shows the region's own art and outline, a transparent highlight
                // and no owner shield.
                if (buildingSlot.GetRegion() is BorderRegion)
                {
                    IndustryGraphicsName = UIHelper.GetRegionImageName(buildingSlot.GetRegion());
                    IndustryGraphicsOutlineName = UIHelper.GetRegionHighlightImageName(buildingSlot.GetRegion());
                    HighlightName = "Transparent";
                    Shield.SetActive(false);
                }
                else if (buildingSlot.Building != null)
                {                    
                    IndustryGraphicsName = UIHelper.GetIndustryImageNameForBuildingOnMap(buildingSlot.Building, autoFlipIndustry);
                    IndustryGraphicsOutlineName = UIHelper.GetIndustryOutlineImageNameForBuildingOnMap(buildingSlot.Building);
             
                    Shield.SetActive(true);
                    Level.text = string.Empty;
                    // Draws one dot per tech level, so techLvl 3 gives "...". The text is cleared
                    // first so that earlier dots do not accumulate.
                    for (int levelIndex = 0; levelIndex < buildingSlot.Building.techLvl; levelIndex++)
                    {
                        Level.text += ".";
                    }
                    Icon.SetSprite(UIHelper.GetPlayerAvatarImageName(buildingSlot.Building.owner));

                }
                else
                {
                    IndustryGraphicsName = UIHelper.GetIndustrySlotImageNameForBuildingSlot(buildingSlot);
                    Shield.SetActive(false);
                }

				// The ground background is set in all three cases, based on the slot alone.
				Ground.GetComponent<tk2dSprite>().SetSprite(UIHelper.GetIndustrySlotBackgroundImageName(buildingSlot));
                IndustryGraphicsSprite.SetSprite(IndustryGraphicsName);
                IndustryGraphicsOutlineSprite.SetSprite(IndustryGraphicsOutlineName);
                // The outline always starts invisible after a redraw, and EnableOutline makes it
                // visible again.
                IndustryGraphicsOutlineSprite.color = GameUIProperties.TransparentColor;
                HighlightSprite.SetSprite(HighlightName);

                SetTooltip(buildingSlot);
            }
        }

        public void EnableHighlight()
        {
            Highlight.SetActive(true);
        }

        public void DisableHighlight()
        {
            Highlight.SetActive(false);
        }

        public void EnableOutline()
        {
            // The outline is shown or hidden by its colour rather than by its active state, so the
            // GameObject stays active either way.
            IndustryGraphicsOutline.GetComponent<tk2dSprite>().color = GameUIProperties.NormalColor;
        }

        public void DisableOutline()
        {
            IndustryGraphicsOutline.GetComponent<tk2dSprite>().color = GameUIProperties.TransparentColor;
        }

		/// <summary>
		/// Adds an overlay child named "ConstructionSite" just in front of the slot (world z offset
		/// -0.1) and blanks the industry graphic. Each call adds another such child. The industry
		/// graphic comes back only when SetSlot's redraw condition holds.
		/// </summary>
		public void EnableConstructionSite()
		{
			GameObject ConstructionSite = GameObject.Instantiate(ConstructionSitePrefab) as GameObject;
			ConstructionSite.name = "ConstructionSite";
			
			ConstructionSite.transform.parent = gameObject.transform;
			ConstructionSite.transform.position = gameObject.transform.position + new Vector3(0, 0, -0.1f);			

            tk2dSprite IndustryGraphicsSprite = IndustryGraphics.GetComponent<tk2dSprite>();
            IndustryGraphicsSprite.SetSprite("Transparent");
		}

		public void DisableConstructionSite()
		{
			// Transform.Find matches a direct child by name, so this removes at most one overlay
			// per call, and the Destroy is deferred to the end of the frame.
			var ConstructionSite = gameObject.transform.Find("ConstructionSite");

			if (ConstructionSite != null)
			{
                GameObject ConstructionSiteGameObject = ConstructionSite.gameObject;
				GameObject.Destroy(ConstructionSiteGameObject);
			}
		}

        void OnIndustrySlotClicked()
        {
            // Sends this slot's GameObject, not the controller, to subscribers.
            IndustrySlotClicked(gameObject);
        }

        private void PrepareReferences()
        {
            // If a path is missing, Find returns null and reading .gameObject throws, so the
            // prefab must contain every named part.
            IndustryGraphics = gameObject.transform.Find("IndustrySlot/IndustryGraphics").gameObject;
            IndustryGraphicsOutline = gameObject.transform.Find("IndustrySlot/IndustryGraphicsOutline").gameObject;
            Highlight = gameObject.transform.Find("IndustrySlot/Highlight").gameObject;
            Ground = gameObject.transform.Find("IndustrySlot/Ground").gameObject;           

            Shield = gameObject.transform.Find("IndustrySlot/Shield").gameObject;
            Level = gameObject.transform.Find("IndustrySlot/Shield/Level").GetComponent<tk2dTextMesh>();
            Icon = gameObject.transform.Find("IndustrySlot/Shield/Icon").GetComponent<tk2dSprite>();

			// The tooltip component sits on this GameObject itself, not on the instantiated child.
			Tooltip = GetComponent<tk2dUIItemTooltip>();
        }

        private void CreateIndustrySlot()
        {
            IndustrySlot = GameObject.Instantiate(IndustrySlotPrefab) as GameObject;
            IndustrySlot.name = "IndustrySlot";
            IndustrySlot.transform.parent = gameObject.transform;
            IndustrySlot.transform.localScale = Vector3.one;

            IndustrySlot.transform.localPosition = Vector3.zero;

            // Instantiate has already run the component's Awake before uiItem was assigned.
            // Calling Awake again lets it start up with this object's tk2dUIItem.
            IndustrySlot.GetComponentInChildren<ButtonHighlightComponent>().uiItem = gameObject.GetComponent<tk2dUIItem>();
            IndustrySlot.GetComponentInChildren<ButtonHighlightComponent>().Awake();

        }



        private void DestroyIndustrySlot()
        {
            GameObject.Destroy(IndustrySlot);
        }

        private IEnumerator DisableFullBoardPreviewModeCoroutine()
        {
            yield return new WaitForSeconds(0.1f);
            gameObject.GetComponent<Collider>().enabled = true;
        }

        /// <summary>
        /// A border region leaves the tooltip text unchanged. A built slot fills a localized
        /// template chosen by exact runtime type, and a subclass of these types matches none of the
        /// branches. Arguments in order: tooltip name, tech level, colour tag, VP text, a
        /// type-specific value, then owner colour tag plus colour name. Shipyard has no
        /// type-specific value, so the owner comes fourth. For a building with VP 5, flipped gives
        /// a gold tag, "5", then a white tag; unflipped gives a white tag and "0/ 5".
        /// </summary>
        void SetTooltip(BuildingSlot buildingSlot)
        {
            if (buildingSlot.GetRegion() is BorderRegion)
            {
            }
            else if (buildingSlot.Building != null)
            {
                Type buildingType = buildingSlot.Building.GetType();

                if(typeof(CottonMill).Equals(buildingType))
                {
                    // For a mill and a port, the type-specific value is NO when flipped and YES
                    // otherwise.
                    Tooltip.Text = string.Format(Language.Get("BUILDING_COTTON_MILL_SLOT", "Tooltips"),
                        UIHelper.GetIndustryTooltipForBuildingOnMap(buildingSlot.Building),
                        buildingSlot.Building.techLvl,

                        buildingSlot.Building.Flipped ? UIHelper.tk2dTextMeshGold : UIHelper.tk2dTextMeshWhite,
                        buildingSlot.Building.Flipped ? string.Empty + buildingSlot.Building.VP + UIHelper.tk2dTextMeshWhite : "0/ " + buildingSlot.Building.VP,

                        buildingSlot.Building.Flipped ? Language.Get("NO", "General") : Language.Get("YES", "General"),

                        UIHelper.Gettk2dTextMeshPlayerColor(buildingSlot.Building.owner.Color) + UIHelper.GetTranslatedPlayerColorText(buildingSlot.Building.owner.Color)
                        );
                }
               	else if(typeof(Port).Equals(buildingType))
                {
                    Tooltip.Text = string.Format(Language.Get("BUILDING_PORT_SLOT", "Tooltips"),
						UIHelper.GetIndustryTooltipForBuildingOnMap(buildingSlot.Building),
						buildingSlot.Building.techLvl,

                        buildingSlot.Building.Flipped ? UIHelper.tk2dTextMeshGold : UIHelper.tk2dTextMeshWhite,
                        buildingSlot.Building.Flipped ? string.Empty + buildingSlot.Building.VP + UIHelper.tk2dTextMeshWhite : "0/ " + buildingSlot.Building.VP,

                        buildingSlot.Building.Flipped ? Language.Get("NO", "General") : Language.Get("YES", "General"),

                        UIHelper.Gettk2dTextMeshPlayerColor(buildingSlot.Building.owner.Color) + UIHelper.GetTranslatedPlayerColorText(buildingSlot.Building.owner.Color)
                        );
                }
               	else if(typeof(CoalMine).Equals(buildingType))
                {
                    // For a coal mine, the type-specific value is the mine's remaining coal count.
                    Tooltip.Text = string.Format(Language.Get("BUILDING_COAL_MINE_SLOT", "Tooltips"),
						UIHelper.GetIndustryTooltipForBuildingOnMap(buildingSlot.Building),
						buildingSlot.Building.techLvl,

                        buildingSlot.Building.Flipped ? UIHelper.tk2dTextMeshGold : UIHelper.tk2dTextMeshWhite,
                        buildingSlot.Building.Flipped ? string.Empty + buildingSlot.Building.VP + UIHelper.tk2dTextMeshWhite : "0/ " + buildingSlot.Building.VP,

                        ((CoalMine)buildingSlot.Building).AvailableCoal,

                        UIHelper.Gettk2dTextMeshPlayerColor(buildingSlot.Building.owner.Color) + UIHelper.GetTranslatedPlayerColorText(buildingSlot.Building.owner.Color)
                        );

                }
               	else if(typeof(IronWorks).Equals(buildingType))
                {
                    // For iron works, the type-specific value is the remaining iron count.
                    Tooltip.Text = string.Format(Language.Get("BUILDING_IRON_WORKS_SLOT", "Tooltips"),
						UIHelper.GetIndustryTooltipForBuildingOnMap(buildingSlot.Building),
						buildingSlot.Building.techLvl,

                        buildingSlot.Building.Flipped ? UIHelper.tk2dTextMeshGold : UIHelper.tk2dTextMeshWhite,
                        buildingSlot.Building.Flipped ? string.Empty + buildingSlot.Building.VP + UIHelper.tk2dTextMeshWhite : "0/ " + buildingSlot.Building.VP,

                        ((IronWorks)buildingSlot.Building).AvailableIron,

                        UIHelper.Gettk2dTextMeshPlayerColor(buildingSlot.Building.owner.Color) + UIHelper.GetTranslatedPlayerColorText(buildingSlot.Building.owner.Color)
                        );
                }
               	else if(typeof(Shipyard).Equals(buildingType))
                {
                    Tooltip.Text = string.Format(Language.Get("BUILDING_SHIPYARD_SLOT", "Tooltips"),
						UIHelper.GetIndustryTooltipForBuildingOnMap(buildingSlot.Building),
						buildingSlot.Building.techLvl,

                        buildingSlot.Building.Flipped ? UIHelper.tk2dTextMeshGold : UIHelper.tk2dTextMeshWhite,
                        buildingSlot.Building.Flipped ? string.Empty + buildingSlot.Building.VP + UIHelper.tk2dTextMeshWhite : "0/ " + buildingSlot.Building.VP,

                        UIHelper.Gettk2dTextMeshPlayerColor(buildingSlot.Building.owner.Color) + UIHelper.GetTranslatedPlayerColorText(buildingSlot.Building.owner.Color)
                        );
                }
            }
            else
            {
                // An empty slot only describes the slot itself through its translated slot text.
                Tooltip.Text = string.Format(Language.Get("BUILDING_EMPTY_SLOT", "Tooltips"), UIHelper.GetTranslatedBuildingSlotText(buildingSlot));
            }            
        }
    }
}

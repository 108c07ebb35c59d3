/*
 * Fills one row of a full-board preview for a building slot: a label with the region and slot
 * text, plus three indicators switched by the slot's state. Awake hides the indicators so nothing
 * shows before SetSlot runs. Each SetSlot call sets all of them again, so a reused row carries no
 * old state.
 */
using System;
using UnityEngine;
using BrassInternals;

namespace BrassUnity
{
    public class FullBoardPreviewIndustrySlotController : MonoBehaviour
    {
        /*
         * Generic properties
         * */
        private tk2dTextMesh Text;
        private GameObject Card;
        private GameObject Shield;
        private tk2dTextMesh BuildingLevel;
        private GameObject VP;
        private tk2dTextMesh VPAmount;



        void Awake()
        {
            PrepareReferences();

            Card.SetActive(false);
            Shield.SetActive(false);
            VP.SetActive(false);

        }

        public void SetSlot(BuildingSlot buildingSlot)
        {
            Text.text = buildingSlot.GetRegion().Name + ": " + UIHelper.GetTranslatedBuildingSlotText(buildingSlot);

            // The card marker shows only when the slot is among those the build action currently
            // accepts.
            if (GameLogic.GetValidBuildingSlotsForBuildAction().Contains(buildingSlot))
            {
                Card.SetActive(true);
            }
            else
            {
                Card.SetActive(false);

            }

            if (buildingSlot.Building != null)
            {
                Shield.SetActive(true);
                BuildingLevel.text = String.Empty + buildingSlot.Building.techLvl;

            }
            else
            {
                Shield.SetActive(false);

            }

            // The VP badge needs a building that is flipped, while the shield needs only a
            // building and shows its tech level.
            if (buildingSlot.Building != null && buildingSlot.Building.Flipped)
            {
                VP.SetActive(true);
                VPAmount.text = String.Empty + buildingSlot.Building.VP;
            }
            else
            {
                VP.SetActive(false);
            }
            
        }

        private void PrepareReferences()
        {
            Text = gameObject.transform.Find("Text").GetComponent<tk2dTextMesh>();
            Card = gameObject.transform.Find("Card").gameObject;
            Shield = gameObject.transform.Find("Shield").gameObject;
            BuildingLevel = gameObject.transform.Find("Shield/Level").GetComponent<tk2dTextMesh>();
            VP = gameObject.transform.Find("VP").gameObject;
            VPAmount = gameObject.transform.Find("VP/Amount").GetComponent<tk2dTextMesh>();
            
        }

    }
}

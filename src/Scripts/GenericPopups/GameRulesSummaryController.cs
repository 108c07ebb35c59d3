/*
 * Shows the rules summary popup, whose four text groups are placed against screen anchors found by
 * name. Awake resolves the groups. SwitchOrientation moves each group to a fixed offset from its
 * anchor's current local position, so it has to be called again after the anchors move.
 */
using UnityEngine;

namespace BrassUnity
{
    /// <summary>
    /// Controls the Game Rules Summary Popup.
    /// </summary>
	public class GameRulesSummaryController : GenericPopupController
	{
        // References.
        private GameObject TopBarTexts;
        private GameObject MarketsTexts;
        private GameObject CardsIndustriesTexts;
        private GameObject ActionsTexts;

        // ----------------------------------------------------------------------
        /// <summary>
        /// Awake.
        /// </summary>
        void Awake()
        {
            PrepareReferences();
        }

        /// <summary>
        /// Switch orientation.
        /// </summary>
        public void SwitchOrientation()
        {
            // Top bar.
            GameObject upperCenter = GameObject.Find("02. Anchor (UpperCenter)").gameObject;
            // Centered horizontally, 100 units below the upper-center anchor.
            TopBarTexts.transform.localPosition = new Vector3(
                0,
                upperCenter.transform.localPosition.y - 100,
                0
            );

            // Markets.
            GameObject middleLeft = GameObject.Find("04. Anchor (MiddleLeft)").gameObject;
            // 100 units right of the middle-left anchor, at vertical center.
            MarketsTexts.transform.localPosition = new Vector3(
                middleLeft.transform.localPosition.x + 100,
                0,
                0
            );

            // Cards and industries.
            GameObject lowerLeft = GameObject.Find("07. Anchor (LowerLeft)").gameObject;
            // Worked example: with the lower-left anchor at (-500, -300), the group lands at
            // (-430, -180).
            CardsIndustriesTexts.transform.localPosition = new Vector3(
                lowerLeft.transform.localPosition.x + 70,
                lowerLeft.transform.localPosition.y + 120,
                0
            );

            // Actions.
            GameObject lowerRight = GameObject.Find("09. Anchor (LowerRight)").gameObject;
            // Mirrors the cards group: 70 units left of the lower-right anchor and 120 units up.
            ActionsTexts.transform.localPosition = new Vector3(
                lowerRight.transform.localPosition.x - 70,
                lowerRight.transform.localPosition.y + 120,
                0
            );
        }

        // ----------------------------------------------------------------------
        /// <summary>
        /// Prepare object references.
        /// </summary>
        protected override void PrepareReferences()
        {
            base.PrepareReferences();

            // The child names, including their numbered prefixes, must match the prefab exactly,
            // or the lookup fails during Awake.
            TopBarTexts = gameObject.transform.Find("Popup/01. TopBarTexts").gameObject;
            MarketsTexts = gameObject.transform.Find("Popup/02. MarketsTexts").gameObject;
            CardsIndustriesTexts = gameObject.transform.Find("Popup/03. CardsIndustriesTexts").gameObject;
            ActionsTexts = gameObject.transform.Find("Popup/04. ActionsTexts").gameObject;
        }
    }
}

/*
 * A checklist step holding both a slot ID and a building ID, which the build checklist resolves
 * with GetBuildingSlot and GetBuilding.
 */
namespace BrassUnity
{
    public class SelectBuildLocationStep : ActionChecklistStep
    {
        public SelectBuildLocationStep()
            : base(Language.Get("ACTION_CHECKLIST_SELECT_BUILD_LOCATION", "Game"), Language.Get("ACTION_CHECKLIST_SELECT_BUILD_LOCATION_HELP", "Game")) {}

        public string BuildingSlotUnityID { get; set; }
        public string BuildingUnityID { get; set; }
    }
}

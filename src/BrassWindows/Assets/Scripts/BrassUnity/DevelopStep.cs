/*
 * A checklist step holding one building ID, with its name and help text taken from Language.Get
 * lookups.
 */
namespace BrassUnity
{
    public class DevelopStep : ActionChecklistStep
    {
        public DevelopStep()
            : base(Language.Get("ACTION_CHECKLIST_DEVELOP_INDUSTRY", "Game"), Language.Get("ACTION_CHECKLIST_DEVELOP_INDUSTRY_HELP", "Game")) {}

        public string BuildingUnityID { get; set; }
    }
}

/*
 * A checklist step storing two region IDs, with its name and help text taken from Language.Get
 * lookups.
 */
namespace BrassUnity
{
    public class SelectConnectLocationStep : ActionChecklistStep
    {
        public SelectConnectLocationStep()
            : base(Language.Get("ACTION_CHECKLIST_SELECT_CONNECT_LOCATION", "Game"), Language.Get("ACTION_CHECKLIST_SELECT_CONNECT_LOCATION_HELP", "Game")) {}

        public string Region1UnityID { get; set; }
        public string Region2UnityID { get; set; }
    }
}

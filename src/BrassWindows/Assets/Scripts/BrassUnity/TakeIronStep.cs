/*
 * A checklist step holding the iron source's ID; the double action build checklist turns a null ID
 * into no iron source.
 */
namespace BrassUnity
{
    public class TakeIronStep : ActionChecklistStep
    {
        public TakeIronStep()
            : base(Language.Get("ACTION_CHECKLIST_TAKE_IRON", "Game"), Language.Get("ACTION_CHECKLIST_TAKE_IRON_HELP", "Game")) {}

        public string IronSourceUnityID { get; set; }
    }
}

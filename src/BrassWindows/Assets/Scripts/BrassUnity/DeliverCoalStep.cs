/*
 * A checklist step holding the coal source's ID; the double action build checklist turns a null ID
 * into no coal source.
 */
namespace BrassUnity
{
    public class DeliverCoalStep : ActionChecklistStep
    {
        public DeliverCoalStep()
            : base(Language.Get("ACTION_CHECKLIST_DELIVER_COAL", "Game"), Language.Get("ACTION_CHECKLIST_DELIVER_COAL_HELP", "Game")) {}

        public string CoalSourceUnityID { get; set; }
    }
}

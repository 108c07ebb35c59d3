/*
 * A checklist step with no data of its own, placed last in each checklist.
 */
namespace BrassUnity
{
    public class ConfirmActionStep : ActionChecklistStep
    {
        public ConfirmActionStep()
            : base(Language.Get("ACTION_CHECKLIST_CONFIRM_ACTION", "Game"), Language.Get("ACTION_CHECKLIST_CONFIRM_ACTION_HELP", "Game")) {}
    }
}

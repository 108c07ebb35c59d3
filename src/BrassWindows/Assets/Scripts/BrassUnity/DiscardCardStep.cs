/*
 * A checklist step holding the ID of the single card to discard; the loan, pass and sell cotton
 * checklists read it.
 */
namespace BrassUnity
{
    public class DiscardCardStep : ActionChecklistStep
    {
        public DiscardCardStep()
            : base(Language.Get("ACTION_CHECKLIST_DISCARD_CARD", "Game"), Language.Get("ACTION_CHECKLIST_DISCARD_CARD_HELP", "Game")) {}

        public string CardUnityID { get; set; }
    }
}

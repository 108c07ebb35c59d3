/*
 * A checklist step holding the IDs of the two cards to discard; the double action build checklist
 * looks up each one with GameLogic.GetCard.
 */
namespace BrassUnity
{
    public class DiscardTwoCardsStep : ActionChecklistStep
    {
        public DiscardTwoCardsStep()
            : base(Language.Get("ACTION_CHECKLIST_DISCARD_TWO_CARDS", "Game"), Language.Get("ACTION_CHECKLIST_DISCARD_TWO_CARDS_HELP", "Game")) {}

        public string Card1UnityID { get; set; }
        public string Card2UnityID { get; set; }
    }
}

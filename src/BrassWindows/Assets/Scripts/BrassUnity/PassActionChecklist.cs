/*
 * Defines the pass checklist: a discard step, then confirmation. CreateAction creates a PassAction
 * for the current player from the discarded card's ID.
 */
namespace BrassUnity
{
    public class PassActionChecklist : ActionChecklist
    {
        public PassActionChecklist()
        {
            ActionName = Language.Get("ACTION_NAME_PASS", "Game");
            Steps = new ActionChecklistStep[]
            {
                new DiscardCardStep(),
                new ConfirmActionStep(),
            };
        }

        public override BrassInternals.Action CreateAction()
        {
            DiscardCardStep discardCardStep = GetStep<DiscardCardStep>();
            BrassInternals.Card card = BrassInternals.GameLogic.GetCard(discardCardStep.CardUnityID);
            // As in the loan checklist, this log line reads card.UnityID, so a card must already
            // have been resolved.
            Log.Debug("[ActionChecklist] Pass action: card = " + card.UnityID);

            return new BrassInternals.PassAction(card, BrassInternals.GameLogic.CurrentPlayer());
        }
    }
}

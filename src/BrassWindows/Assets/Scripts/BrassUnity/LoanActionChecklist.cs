/*
 * Defines the take-loan checklist: discard one card, choose the amount, then confirm. CreateAction
 * turns the stored card ID and amount into a TakeLoanAction for the current player.
 */
namespace BrassUnity
{
    public class LoanActionChecklist : ActionChecklist
    {
        public LoanActionChecklist()
        {
            ActionName = Language.Get("ACTION_NAME_TAKE_LOAN", "Game");
            Steps = new ActionChecklistStep[]
            {
                new DiscardCardStep(),
                new LoanStep(),
                new ConfirmActionStep(),
            };
        }

        public override BrassInternals.Action CreateAction()
        {
            DiscardCardStep discardCardStep = GetStep<DiscardCardStep>();
            LoanStep loanStep = GetStep<LoanStep>();

            BrassInternals.Card card = BrassInternals.GameLogic.GetCard(discardCardStep.CardUnityID);
            int loanAmount = loanStep.LoanAmount;
            // The log line reads card.UnityID, so the discard step must hold an ID that GetCard
            // resolves to a card.
            Log.Debug("[ActionChecklist] Loan action: card = " + card.UnityID + ", loanAmount = " + loanAmount);

            return new BrassInternals.TakeLoanAction(card, BrassInternals.GameLogic.CurrentPlayer(), loanAmount);
        }
    }
}

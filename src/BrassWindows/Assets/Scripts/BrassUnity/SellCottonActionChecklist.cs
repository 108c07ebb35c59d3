/*
 * Defines the sell cotton checklist and turns its stored IDs into a SellCottonAction for the
 * current player. IsEndActionNeeded returns true for this checklist, and CreateEndAction returns
 * an EndComplexAction for the current player. SetupFor2ndAction marks the discard step complete
 * and the source, destination and confirmation steps incomplete, so only those three are open
 * again.
 */
namespace BrassUnity
{
    public class SellCottonActionChecklist : ActionChecklist
    {
        public SellCottonActionChecklist(bool isActionStartedFromBoard)
        {
            ActionName = Language.Get("ACTION_NAME_SELL_COTTON", "Game");
            Steps = new ActionChecklistStep[]
            {
                new DiscardCardStep(),
                new SelectSellCottonSourceStep(),
                new SelectSellCottonDestinationStep(),
                new ConfirmActionStep(),
            };

            // When the action starts from the board, the source step comes first. Swapping indexes
            // 0 and 1 gives the order source, discard, destination, confirm.
            if (isActionStartedFromBoard)
            {
                ActionChecklistStep step = Steps[0];
                Steps[0] = Steps[1];
                Steps[1] = step;
            }
        }

        public override BrassInternals.Action CreateAction()
        {
            DiscardCardStep discardCardStep = GetStep<DiscardCardStep>();
            SelectSellCottonSourceStep selectSellCottonSourceStep = GetStep<SelectSellCottonSourceStep>();
            SelectSellCottonDestinationStep selectSellCottonDestinationStep = GetStep<SelectSellCottonDestinationStep>();

            BrassInternals.Card card = BrassInternals.GameLogic.GetCard(discardCardStep.CardUnityID);
            // The as casts give null when the ID resolves to a building of another type.
            BrassInternals.CottonMill cottonMill = BrassInternals.GameLogic.GetBuilding(selectSellCottonSourceStep.CottonMillUnityID) as BrassInternals.CottonMill;
            BrassInternals.Port port = BrassInternals.GameLogic.GetBuilding(selectSellCottonDestinationStep.PortUnityID) as BrassInternals.Port;
            bool toDistantMarket = selectSellCottonDestinationStep.IsToDistantMarket;
            // The card and mill IDs are cleared after being read, but the port and flag are kept.
            // A later call therefore sees null for these two IDs unless they are set again.
            discardCardStep.CardUnityID = null;
            selectSellCottonSourceStep.CottonMillUnityID = null;
            Log.Debug("[ActionChecklist] Sell cotton action: card = " + card + ", cottonMill = " + cottonMill + ", port = " + port + ", toDistantMarket = " + toDistantMarket);

            return new BrassInternals.SellCottonAction(card, BrassInternals.GameLogic.CurrentPlayer(), cottonMill, port, toDistantMarket);
        }

        public override BrassInternals.Action CreateEndAction()
        {
            Log.Debug("[ActionChecklist] End sell cotton action");
            return new BrassInternals.EndComplexAction(BrassInternals.GameLogic.CurrentPlayer());
        }

        public override bool IsEndActionNeeded()
        {
            return true;
        }

        public override void SetupFor2ndAction()
        {
            MarkStepAsComplete(typeof(DiscardCardStep));
            MarkStepAsIncomplete(typeof(SelectSellCottonSourceStep));
            MarkStepAsIncomplete(typeof(SelectSellCottonDestinationStep));
            MarkStepAsIncomplete(typeof(ConfirmActionStep));
        }
    }
}

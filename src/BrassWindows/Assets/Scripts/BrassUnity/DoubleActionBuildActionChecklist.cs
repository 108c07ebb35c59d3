/*
 * Defines the build checklist that discards two cards: choose a location, discard two cards,
 * deliver coal, take iron, then confirm. CreateAction reads the IDs stored on those steps, looks
 * each one up through GameLogic, and returns a DoubleActionBuildAction for the current player.
 */
namespace BrassUnity
{
    public class DoubleActionBuildActionChecklist : ActionChecklist
    {
        public DoubleActionBuildActionChecklist()
        {
            ActionName = Language.Get("ACTION_NAME_BUILD_INDUSTRY", "Game");
            Steps = new ActionChecklistStep[]
            {
                new SelectBuildLocationStep(),
                new DiscardTwoCardsStep(),
                new DeliverCoalStep(),
                new TakeIronStep(),
                new ConfirmActionStep(),
            };
        }

        public override BrassInternals.Action CreateAction()
        {
            DiscardTwoCardsStep discardTwoCardsStep = GetStep<DiscardTwoCardsStep>();
            SelectBuildLocationStep selectBuildLocationStep = GetStep<SelectBuildLocationStep>();
            DeliverCoalStep deliverCoalStep = GetStep<DeliverCoalStep>();
            TakeIronStep takeIronStep = GetStep<TakeIronStep>();

            BrassInternals.Card card1 = BrassInternals.GameLogic.GetCard(discardTwoCardsStep.Card1UnityID);
            BrassInternals.Card card2 = BrassInternals.GameLogic.GetCard(discardTwoCardsStep.Card2UnityID);
            BrassInternals.BuildingSlot buildingSlot = BrassInternals.GameLogic.GetBuildingSlot(selectBuildLocationStep.BuildingSlotUnityID);
            BrassInternals.Building building = BrassInternals.GameLogic.GetBuilding(selectBuildLocationStep.BuildingUnityID);
            // Coal and iron are optional. A null ID gives a null source, and a building that does
            // not implement the source interface also becomes null through the as cast.
            BrassInternals.ICoalSource coalSource = (deliverCoalStep.CoalSourceUnityID != null) ? BrassInternals.GameLogic.GetBuilding(deliverCoalStep.CoalSourceUnityID) as BrassInternals.ICoalSource : null;
            BrassInternals.IIronSource ironSource = (takeIronStep.IronSourceUnityID != null) ? BrassInternals.GameLogic.GetBuilding(takeIronStep.IronSourceUnityID) as BrassInternals.IIronSource : null;
            Log.Debug("[ActionChecklist] Double Action Build action: card1 = " + card1 + ", card2 = " + card2 + ", buildingSlot = " + buildingSlot + ", building = " + building + ", coalSource = " + coalSource + ", ironSource = " + ironSource);

            // The constructor takes the iron source before the coal source, which is the reverse
            // of the order of the steps.
            return new BrassInternals.DoubleActionBuildAction(card1, card2, BrassInternals.GameLogic.CurrentPlayer(), building, buildingSlot, ironSource, coalSource);
        }
    }
}

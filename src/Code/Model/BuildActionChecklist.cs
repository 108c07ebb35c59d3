/*
 * Defines the build-industry checklist in the order location, card, coal, iron, confirm, and
 * builds a BuildAction for the current player from the finished steps. Each stored UnityID is
 * resolved through GameLogic. The coal and iron sources stay null when their step holds no ID.
 */
using System;
using BrassInternals;
using Action = BrassInternals.Action;

namespace BrassUnity
{
	/// <summary>
	/// Contains all steps to perform an build action
	/// </summary>
	public class BuildActionChecklist : ActionChecklist
	{
		#region constructors
		
		public BuildActionChecklist()
		{
			this.ActionName = Language.Get( "ACTION_NAME_BUILD_INDUSTRY", "Game" );
			
			// This array order is the order in which steps become current, since the next step is
			// always the first needed and incomplete one.
			this.Steps = new ActionChecklistStep[]
			{
				new SelectBuildLocationStep(),
				new DiscardCardStep(),
				new DeliverCoalStep(),
				new TakeIronStep(),
				new ConfirmActionStep()
			};
		}
		
		#endregion //constructors

		#region public methods
		
		/// <summary>
		/// Creates the library Build action object
		/// </summary>
		public override Action CreateAction()
		{
			var discardStep = this.GetStep<DiscardCardStep>();
			var selectBuildLocationStep = this.GetStep<SelectBuildLocationStep>();
			var deliverCoalStep = this.GetStep<DeliverCoalStep>();
			var takeIronStep = this.GetStep<TakeIronStep>();
			
			// These lookups read whatever IDs the steps hold now, so CreateAction is meant to run
			// after the location and card steps are filled.
			var card = GameLogic.GetCard( discardStep.CardUnityID );
			var buildingSlot = GameLogic.GetBuildingSlot( selectBuildLocationStep.BuildingSlotUnityID );
			var building = GameLogic.GetBuilding( selectBuildLocationStep.BuildingUnityID );
			// The 'as' cast also gives null when the building found is not a coal source; the iron
			// lookup below works the same way.
			var coalSource = deliverCoalStep.CoalSourceUnityID != null ? 
				GameLogic.GetBuilding( deliverCoalStep.CoalSourceUnityID ) as ICoalSource:
				null;
			var ironSource = takeIronStep.IronSourceUnityID != null ? 
				GameLogic.GetBuilding( takeIronStep.IronSourceUnityID ) as IIronSource:
				null;
			
			
			Log.Debug( "[ActionChecklist] Build action: card = "+card+", buildingSlot = "+buildingSlot+", building = "+building+", coalSource = "+coalSource+", ironSource = "+ironSource );
			
			return new BuildAction (
				card,
				GameLogic.CurrentPlayer(),
				building,
				buildingSlot,
				ironSource,
				coalSource
			);
		}
		
		#endregion //public methods
	}
}

/*
 * Defines the develop checklist, in the order card, industry to develop, iron, confirm, and builds
 * a DevelopAction for the current player. The action receives the chosen building's runtime type
 * rather than the building, and a null iron source when no ID was stored. An end action is always
 * needed. SetupFor2ndAction reopens the develop, iron and confirm steps and keeps the card step
 * complete, so a second development can follow in the same checklist.
 */
using System;
using BrassInternals;
using Action = BrassInternals.Action;

namespace BrassUnity
{
	/// <summary>
	/// Contains all steps to perform an build develop
	/// </summary>
	public class DevelopActionChecklist : ActionChecklist
	{
		#region constructors
		
		public DevelopActionChecklist()
		{
			this.ActionName = Language.Get( "ACTION_NAME_DEVELOP_INDUSTRY", "Game" );
			
			this.Steps = new ActionChecklistStep[]
			{
				new DiscardCardStep(),
				new DevelopStep(),
				new TakeIronStep(),
				new ConfirmActionStep()
			};
		}
		
		#endregion //constructors
		
		#region public methods
		
		/// <summary>
		/// Creates the library Develop action object
		/// </summary>
		public override Action CreateAction()
		{
			var discardStep = this.GetStep<DiscardCardStep>();
			var developStep = this.GetStep<DevelopStep>();
			var takeIronStep = this.GetStep<TakeIronStep>();
			
			var card = GameLogic.GetCard(discardStep.CardUnityID);
			// Only the type is passed, e.g. a CoalMine building gives typeof(CoalMine). A null ID
			// gives null.
			var building = developStep.BuildingUnityID != null ? GameLogic.GetBuilding( developStep.BuildingUnityID ).GetType() : null;
			var ironSource = takeIronStep.IronSourceUnityID != null ? 
				GameLogic.GetBuilding( takeIronStep.IronSourceUnityID ) as IIronSource:
				null;
			
			// The card is logged by its UnityID, with a guard for a null card.
			Log.Debug( "[ActionChecklist] Develop action: card = " + ( card != null ? card.UnityID : null ) + ", building = " + building + ", ironSource = " + ironSource );
			
			return new DevelopAction (
				card,
				GameLogic.CurrentPlayer(),
				building,
				ironSource
			);
		}
		
		public override Action CreateEndAction()
		{
			Log.Debug( "[ActionChecklist] End develop action" );
			return new EndComplexAction( GameLogic.CurrentPlayer() );
		}
		
		/// <summary>
		/// Is an End action needed?
		/// </summary>
		public override bool IsEndActionNeeded()
		{
			return true;
		}
		
		public override void SetupFor2ndAction()
		{
			// Afterwards, with all steps needed, the current step is 1 (DevelopStep).
			// MarkStepAsIncomplete does not reset IsStepNeeded, so a TakeIronStep marked not
			// needed stays skipped.
			MarkStepAsComplete( typeof( DiscardCardStep ) );
			MarkStepAsIncomplete( typeof( DevelopStep ) );
			MarkStepAsIncomplete( typeof( TakeIronStep ) );
			MarkStepAsIncomplete( typeof( ConfirmActionStep ) );
			// Only the card ID is reset. DevelopStep and TakeIronStep keep the IDs from the first
			// action until they are chosen again.
			this.GetStep<DiscardCardStep>().CardUnityID = string.Empty;
		}
		
		#endregion //public methods
	}
}

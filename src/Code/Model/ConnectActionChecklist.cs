/*
 * Defines the build-connection checklist, whose steps depend on the period read at construction.
 * In Periods.Channel the steps are card, location and confirm; any other period adds a
 * coal-delivery step. CreateAction turns the steps into a BuildLinkAction. Outside Channel an
 * EndComplexAction is also needed, and SetupFor2ndAction reopens the location, coal and confirm
 * steps. The card step stays complete with its ID cleared, so a second link can be chosen with the
 * same checklist.
 */
using System;
using BrassInternals;
using Action = BrassInternals.Action;

namespace BrassUnity
{
	/// <summary>
	/// Contains all steps to perform a connect action
	/// </summary>
	public class ConnectActionChecklist : ActionChecklist
	{
		#region constructors
		
		public ConnectActionChecklist( bool isActionStartedFromBoard )
		{
			this.ActionName = Language.Get( "ACTION_NAME_BUILD_CONNECTION", "Game" );
			
			// The step array is fixed here, so a period change after construction does not change
			// it.
			if ( GameState.Instance.Period.Equals( Periods.Channel ) )
			{
				this.Steps = new ActionChecklistStep[]
				{
					new DiscardCardStep(),
					new SelectConnectLocationStep(),
					new ConfirmActionStep()
				};
			}
			else
			{
				this.Steps = new ActionChecklistStep[]
				{
					new DiscardCardStep(),
					new SelectConnectLocationStep(),
					new DeliverCoalStep(),
					new ConfirmActionStep()
				};
			}
			
			// When started from the board, location comes before card. E.g. [Discard, Select,
			// Confirm] becomes [Select, Discard, Confirm].
			if ( isActionStartedFromBoard )
			{
				var firstStep = this.Steps[ 0 ];
				this.Steps[ 0 ] = this.Steps[ 1 ];
				this.Steps[ 1 ] = firstStep;
			}
		}
		
		#endregion //constructors
		
		#region public methods
		
		/// <summary>
		/// Creates the library Connect action object
		/// </summary>
		public override Action CreateAction()
		{
			var discardStep = this.GetStep<DiscardCardStep>();
			var selectConnectLocationStep = this.GetStep<SelectConnectLocationStep>();
			DeliverCoalStep deliverCoalStep = null;
			
			// The coal step is read only in Periods.Rail; in any other period coalSource stays
			// null.
			if ( GameState.Instance.Period.Equals( Periods.Rail ) )
			{
				deliverCoalStep = this.GetStep<DeliverCoalStep>();
			}
			
			var card = GameLogic.GetCard( discardStep.CardUnityID );
			var region1 = GameState.Instance.GetRegion( selectConnectLocationStep.Region1UnityID );
			var region2 = GameState.Instance.GetRegion( selectConnectLocationStep.Region2UnityID );
			ICoalSource coalSource = null;
			if ( deliverCoalStep != null )
			{
				coalSource = deliverCoalStep.CoalSourceUnityID != null ?
					GameLogic.GetBuilding( deliverCoalStep.CoalSourceUnityID ) as ICoalSource:
					null;
			}
			
			// The card ID is cleared after it is read, so the checklist no longer holds that card
			// once the action is built.
			discardStep.CardUnityID = null;
			
			Log.Debug( "[ActionChecklist] Connect action: card = " + card + ", region1 = " + region1 + ", region2 = " + region2 + ", coalSource = " + coalSource );
			
			return new BuildLinkAction (
				card,
				GameLogic.CurrentPlayer(),
				region1,
				region2,
				coalSource
			);
		}
		
		public override Action CreateEndAction()
		{
			Log.Debug( "[ActionChecklist] End connect action" );
			return new EndComplexAction( GameLogic.CurrentPlayer() );
		}
		
		/// <summary>
		/// Is an End action needed?
		/// </summary>
		public override bool IsEndActionNeeded()
		{
			// Canal links need no end action; every other period does.
			if ( GameState.Instance.Period.Equals( Periods.Channel ) )
			{
				return false;
			}
			return true;
		}
		
		public override void SetupFor2ndAction()
		{
			// Each Mark call recomputes CurrentStep, so the last reopened-step calculation leaves
			// the first reopened step current. With [Discard, Select, Coal, Confirm] it ends at 1;
			// in board order [Select, Discard, Coal, Confirm] it ends at 0.
			MarkStepAsComplete( typeof( DiscardCardStep ) );
			MarkStepAsIncomplete( typeof( SelectConnectLocationStep ) );
			if ( GameState.Instance.Period.Equals( Periods.Rail ) )
			{
				MarkStepAsIncomplete( typeof( DeliverCoalStep ) );	
			}
			MarkStepAsIncomplete( typeof( ConfirmActionStep ) );
			this.GetStep<DiscardCardStep>().CardUnityID = string.Empty;
			// Both region IDs are reset, so the next link starts with no location chosen.
			this.GetStep<SelectConnectLocationStep>().Region1UnityID = string.Empty;
			this.GetStep<SelectConnectLocationStep>().Region2UnityID = string.Empty;
		}
		
		#endregion //public methods
	}
}

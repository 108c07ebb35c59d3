/*
 * Tracks a UI-driven action as an ordered array of steps, each flagged as needed and as completed,
 * plus an index of the current step. Subclasses set ActionName and Steps in their constructors and
 * build the library action from the finished steps in CreateAction. Marking a step complete or
 * incomplete moves the current step to the first step that is needed and not completed, or to -1
 * when none remain. Every change of CurrentStep raises StepEnded for the old index, then
 * StepStarted for the new one. Init must be called after Steps is set to select the first step.
 */
using System;
using BrassInternals;
using Action = BrassInternals.Action;

namespace BrassUnity
{
	/// <summary>
	/// Contains all steps to perform an action
	/// </summary>
	public abstract class ActionChecklist
	{
		public string ActionName { get; set; }
		public ActionChecklistStep[] Steps { get; set; }
		
		/// <summary>
		/// Creates the library action object
		/// </summary>
		public abstract Action CreateAction();
		
		/// <summary>
		/// -1 means no current step: before Init, and again after every needed step is completed.
		/// </summary>
		private int currentStep = -1;
		/// <summary>
		/// Runs when the current step changes
		/// This class is used by the UI to know what the current step is
		/// </summary>
		public int CurrentStep
		{
			get
			{
				return currentStep;
			}
			set
			{
				// Events fire only on a real change. StepEnded gets the old index, which is -1 on
				// the first Init, before the field is updated.
				if(currentStep != value)
				{
					StepEnded( currentStep );
					currentStep = value;
					StepStarted( currentStep );
				}
			}
		}
		
		#region public methods
		
		public void Init()
		{
			// Acts only while no step is current, so repeated calls after a step is selected do
			// nothing.
			if ( CurrentStep == -1 )
			{
				CurrentStep = GetNextStepIndex();
			}
		}
		
		/// <summary>
		/// Gets the step requested
		/// </summary>
		public T GetStep<T>() where T : ActionChecklistStep
		{
			// T must be the exact runtime type of a step. A subclass does not match, and an absent
			// type gives index -1, which throws here.
			return (T) Steps[ GetStepIndex( typeof( T ) ) ];
		}
		
		/// <summary>
		/// Creates the library end action, null if there is no end action
		/// </summary>
		public virtual Action CreateEndAction()
		{
			return null;
		}
		/// <summary>
		/// Is an End action needed?
		/// </summary>
		public virtual bool IsEndActionNeeded()
		{
			return false;
		}
		
		/// <summary>
		/// Empty by default. The connect and develop checklists override it to reopen their steps
		/// so the same checklist can run again.
		/// </summary>
		public virtual void SetupFor2ndAction()
		{
			
		}
		
		/// <summary>
		/// Mark the Deliver Coal step as not needed
		/// </summary>
		public void MarkDeliverCoalSteopAsNotNeeded()
		{
			MarkStepAsNotNeeded( typeof( DeliverCoalStep ) );
		}
		
		/// <summary>
		/// Mark the Take Iron step as not needed
		/// </summary>
		public void MarkTakeIronSteopAsNotNeeded()
		{
			MarkStepAsNotNeeded( typeof( TakeIronStep ) );
		}
		
		/// <summary>
		/// Mark the Confirm Action step as complete
		/// </summary>
		public void MarkConfirmActionStepAsComplete()
		{
			MarkStepAsComplete( typeof( ConfirmActionStep ) );
		}
		
		public void MarkDiscardCardStepAsComplete()
		{
			MarkStepAsComplete( typeof( DiscardCardStep ) );
		}
		
		public void MarkDiscardTwoCardsStepAsComplete()
		{
			MarkStepAsComplete( typeof( DiscardTwoCardsStep ) );
		}
		
		public void MarkLoanStepAsComplete()
		{
			MarkStepAsComplete( typeof( LoanStep ) );
		}
		
		public void MarkDevelopStepAsComplete()
		{
			MarkStepAsComplete( typeof( DevelopStep ) );
		}
		
		public void MarkSelectBuildLocationStepAsComplete()
		{
			MarkStepAsComplete( typeof( SelectBuildLocationStep ) );
		}
		
		public void MarkSelectConnectLocationStepAsComplete()
		{
			MarkStepAsComplete( typeof( SelectConnectLocationStep ) );
		}
		
		public void MarkSelectSellCottonDestinationStepAsComplete()
		{
			MarkStepAsComplete( typeof( SelectSellCottonDestinationStep ) );
		}
		
		public void MarkSelectSellCottonSourceStepAsComplete()
		{
			MarkStepAsComplete( typeof( SelectSellCottonSourceStep ) );
		}
		
		
		public void MarkDeliverCoalStepAsComplete()
		{
			MarkStepAsComplete( typeof( DeliverCoalStep ) );
		}
		
		public void MarkTakeIronStepAsComplete()
		{
			MarkStepAsComplete( typeof( TakeIronStep ) );
		}
		
		#endregion //public methods
		
		#region handlers and events

		/// <summary>
		/// Each event starts with an empty delegate, so raising it needs no null check when nothing
		/// is subscribed.
		/// </summary>
		public event StepStartedHandler StepStarted = delegate {};
		public event StepEndedHandler StepEnded = delegate {};
		public event StepMarkedAsNotNeededHandler StepMarkedAsNotNeeded = delegate {};
		public event StepMarkedAsCompletedHandler StepMarkedAsCompleted = delegate {};
		public event StepMarkedAsIncompletedHandler StepMarkedAsIncompleted = delegate {};
		
		public delegate void StepStartedHandler( int stepIndex );
		public delegate void StepEndedHandler( int stepIndex );
		public delegate void StepMarkedAsNotNeededHandler( int stepIndex );
		public delegate void StepMarkedAsCompletedHandler( int stepCompletedIndex, int nextStepIndex );
		public delegate void StepMarkedAsIncompletedHandler( int stepIncompletedIndex, int nextStepIndex );
		
		#endregion //handlers and events
		
		#region protected and private methods
		
		/// <summary>
		/// Only flags the step and raises the event; CurrentStep is not recomputed. The skip takes
		/// effect the next time a step is marked complete or incomplete.
		/// </summary>
		protected void MarkStepAsNotNeeded( Type stepType )
		{
			var stepIndex = GetStepIndex( stepType );
			Steps[ stepIndex ].IsStepNeeded = false;
			StepMarkedAsNotNeeded( stepIndex );
		}
		
		protected void MarkStepAsComplete( Type stepType )
		{
			var stepIndex = GetStepIndex( stepType );
			Steps[ stepIndex ].IsStepCompleted = true;
			// The flag is set before the next index is computed. CurrentStep's events fire before
			// StepMarkedAsCompleted, so its handlers already see the new step. E.g. steps
			// [Discard, Select, Confirm] with Discard completed give next index 1.
			var nextStepIndex = GetNextStepIndex();
			CurrentStep = nextStepIndex;
			StepMarkedAsCompleted( stepIndex, nextStepIndex );
		}
		
		protected void MarkStepAsIncomplete( Type stepType )
		{
			var stepIndex = GetStepIndex( stepType );
			Steps[ stepIndex ].IsStepCompleted = false;
			// This can move the current step backwards. Reopening Select while Confirm is current
			// makes Select current again.
			var nextStepIndex = GetNextStepIndex();
			CurrentStep = nextStepIndex;
			StepMarkedAsIncompleted( stepIndex, nextStepIndex );
		}
		
		private int GetStepIndex( Type stepType )
		{
			for ( var i = 0; i < Steps.Length; i++ )
			{
				var step = Steps[ i ];
				// The type must match exactly, and the first matching step wins.
				if ( step.GetType().Equals( stepType ) )
				{
					return i;
				}
			}
			return -1;
		}
		
		private int GetNextStepIndex()
		{
			var nextStepIndex = -1;
			for ( var i = 0; i < Steps.Length; i++ )
			{
				// A step that is not needed is skipped even if incomplete. If no step qualifies,
				// -1 is returned.
				if ( Steps[ i ].IsStepNeeded && !Steps[ i ].IsStepCompleted )
				{
					nextStepIndex = i;
					break;
				}
			}
			return nextStepIndex;
		}
		
		#endregion //protected and private methods
	}
}

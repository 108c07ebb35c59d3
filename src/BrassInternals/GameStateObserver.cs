/*
 * Defines the contract for anything that wants game-state notifications. A subclass implements one
 * abstract handler per event in GameStateEvents, then calls Register to subscribe all of them at
 * once and Unregister to detach them. The delegates are bound to this instance, so the static
 * events hold a reference to a registered observer. That keeps the observer alive until it
 * unregisters or GameStateEvents.RemoveAllDelegates clears every subscription. Handlers run
 * synchronously on whichever thread raised the event.
 */
using System;
namespace BrassInternals
{
	/// <summary>
	/// Every handler is abstract, so a subclass must implement all 26, giving an empty body to any
	/// event it ignores.
	/// </summary>
	public abstract class GameStateObserver
	{
		/// <summary>
		/// Each parameter list mirrors the matching GameStateEvents delegate type exactly, which is
		/// what lets Register wrap the method in that delegate. Changing a signature also means
		/// changing the delegate, the On method and the no-op lambdas in GameStateEvents.
		/// </summary>
		public abstract void PlayerCashChanged(Player p, int amount);

		public abstract void PlayerCashSpentChanged(Player p, int amount);

		public abstract void PlayerIncomeTrackPositionChanged(Player p, int amount);

		public abstract void PlayerVPChanged(Player p, int amount);

		public abstract void PlayerVPCashChanged(Player p, int amount);

		public abstract void PlayerVPIndustryChanged(Player p, int amount, Building source);

		public abstract void PlayerVPConnectionChanged(Player p, int amount, Connection source);

		public abstract void PlayerBankrupt(Player p);

		public abstract void ActionStarted(Action action);

		public abstract void ActionFinished(Action action);

		public abstract void ActionsChanged();

		public abstract void PlayerTurnStart(Player p);

		public abstract void PlayerTurnEnd(Player p, int numberOfCardsDealt);

		public abstract void GameTurnEnd();

		public abstract void GamePeriodEnd();

		public abstract void CoalDemandChanged(int amount);

		public abstract void CoalTransported(ICoalSource source, BuildingSlot dest, int amount, int cashEarned);

		public abstract void IronDemandChanged(int amount);

		public abstract void IronTransported(IIronSource source, BuildingSlot dest, int amount, int cashEarned);

		public abstract void CottonDemandChanged(int amount);

		public abstract void CardPlayed(Card c);

		public abstract void BuildingFlipped(Building b);

		public abstract void BuildingBuilt(Building b, BuildingSlot slot);

		public abstract void BuildingRetired(Building b, BuildingSlot slot);

		public abstract void ConnectionBuilt(Connection c);

		public abstract void ConnectionRetired(Connection c);

		/// <summary>
		/// Subscribes all 26 handlers, bound to this instance. A second call adds a second
		/// subscription per event, so each event would then call the handler twice until Unregister
		/// has also been called twice. The method is virtual, so a subclass can add its own wiring,
		/// but an override that skips base.Register leaves these handlers unsubscribed.
		/// </summary>
		public virtual void Register()
		{
			// The method group this.PlayerCashChanged resolves through virtual dispatch, so the
			// subclass's implementation is the one that runs.
			GameStateEvents.PlayerCashChanged += new GameStateEvents.PlayerCashChangedHandler(this.PlayerCashChanged);
			GameStateEvents.PlayerCashSpentChanged += new GameStateEvents.PlayerCashSpentChangedHandler(this.PlayerCashSpentChanged);
			GameStateEvents.PlayerIncomeTrackPositionChanged += new GameStateEvents.PlayerIncomeTrackPositionChangedHandler(this.PlayerIncomeTrackPositionChanged);
			GameStateEvents.PlayerVPChanged += new GameStateEvents.PlayerVPChangedHandler(this.PlayerVPChanged);
			GameStateEvents.PlayerVPCashChanged += new GameStateEvents.PlayerVPCashChangedHandler(this.PlayerVPCashChanged);
			GameStateEvents.PlayerVPIndustryChanged += new GameStateEvents.PlayerVPIndustryChangedHandler(this.PlayerVPIndustryChanged);
			GameStateEvents.PlayerVPConnectionChanged += new GameStateEvents.PlayerVPConnectionChangedHandler(this.PlayerVPConnectionChanged);
			GameStateEvents.PlayerBankrupt += new GameStateEvents.PlayerBankruptHandler(this.PlayerBankrupt);
			GameStateEvents.ActionStarted += new GameStateEvents.ActionStartedHandler(this.ActionStarted);
			GameStateEvents.ActionFinished += new GameStateEvents.ActionFinishedHandler(this.ActionFinished);
			GameStateEvents.ActionsChanged += new GameStateEvents.ActionsChangedHandler(this.ActionsChanged);
			GameStateEvents.PlayerTurnStart += new GameStateEvents.PlayerTurnStartHandler(this.PlayerTurnStart);
			GameStateEvents.PlayerTurnEnd += new GameStateEvents.PlayerTurnEndHandler(this.PlayerTurnEnd);
			GameStateEvents.GameTurnEnd += new GameStateEvents.GameTurnEndHandler(this.GameTurnEnd);
			GameStateEvents.GamePeriodEnd += new GameStateEvents.GamePeriodEndHandler(this.GamePeriodEnd);
			GameStateEvents.CoalDemandChanged += new GameStateEvents.CoalDemandChangedHandler(this.CoalDemandChanged);
			GameStateEvents.CoalTransported += new GameStateEvents.CoalTransportedHandler(this.CoalTransported);
			GameStateEvents.IronDemandChanged += new GameStateEvents.IronDemandChangedHandler(this.IronDemandChanged);
			GameStateEvents.IronTransported += new GameStateEvents.IronTransportedHandler(this.IronTransported);
			GameStateEvents.CottonDemandChanged += new GameStateEvents.CottonDemandChangedHandler(this.CottonDemandChanged);
			GameStateEvents.CardPlayed += new GameStateEvents.CardPlayedHandler(this.CardPlayed);
			GameStateEvents.BuildingFlipped += new GameStateEvents.BuildingFlippedHandler(this.BuildingFlipped);
			GameStateEvents.BuildingBuilt += new GameStateEvents.BuildingBuiltHandler(this.BuildingBuilt);
			GameStateEvents.BuildingRetired += new GameStateEvents.BuildingRetiredHandler(this.BuildingRetired);
			GameStateEvents.ConnectionBuilt += new GameStateEvents.ConnectionBuiltHandler(this.ConnectionBuilt);
			// Within one event, handlers fire in the order observers registered, not in the order
			// of the lines here.
			GameStateEvents.ConnectionRetired += new GameStateEvents.ConnectionRetiredHandler(this.ConnectionRetired);
		}

		/// <summary>
		/// Removes one subscription per event. Removal matches any delegate with the same target
		/// instance and method, so the new delegates built here match those Register added even
		/// though they are different objects. Calling this when not registered, or after
		/// RemoveAllDelegates, leaves the events unchanged.
		/// </summary>
		public virtual void Unregister()
		{
			// If Register ran twice, this line removes only the most recently added of the two
			// matching entries.
			GameStateEvents.PlayerCashChanged -= new GameStateEvents.PlayerCashChangedHandler(this.PlayerCashChanged);
			GameStateEvents.PlayerCashSpentChanged -= new GameStateEvents.PlayerCashSpentChangedHandler(this.PlayerCashSpentChanged);
			GameStateEvents.PlayerIncomeTrackPositionChanged -= new GameStateEvents.PlayerIncomeTrackPositionChangedHandler(this.PlayerIncomeTrackPositionChanged);
			GameStateEvents.PlayerVPChanged -= new GameStateEvents.PlayerVPChangedHandler(this.PlayerVPChanged);
			GameStateEvents.PlayerVPCashChanged -= new GameStateEvents.PlayerVPCashChangedHandler(this.PlayerVPCashChanged);
			GameStateEvents.PlayerVPIndustryChanged -= new GameStateEvents.PlayerVPIndustryChangedHandler(this.PlayerVPIndustryChanged);
			GameStateEvents.PlayerVPConnectionChanged -= new GameStateEvents.PlayerVPConnectionChangedHandler(this.PlayerVPConnectionChanged);
			GameStateEvents.PlayerBankrupt -= new GameStateEvents.PlayerBankruptHandler(this.PlayerBankrupt);
			GameStateEvents.ActionStarted -= new GameStateEvents.ActionStartedHandler(this.ActionStarted);
			GameStateEvents.ActionFinished -= new GameStateEvents.ActionFinishedHandler(this.ActionFinished);
			GameStateEvents.ActionsChanged -= new GameStateEvents.ActionsChangedHandler(this.ActionsChanged);
			GameStateEvents.PlayerTurnStart -= new GameStateEvents.PlayerTurnStartHandler(this.PlayerTurnStart);
			GameStateEvents.PlayerTurnEnd -= new GameStateEvents.PlayerTurnEndHandler(this.PlayerTurnEnd);
			GameStateEvents.GameTurnEnd -= new GameStateEvents.GameTurnEndHandler(this.GameTurnEnd);
			GameStateEvents.GamePeriodEnd -= new GameStateEvents.GamePeriodEndHandler(this.GamePeriodEnd);
			GameStateEvents.CoalDemandChanged -= new GameStateEvents.CoalDemandChangedHandler(this.CoalDemandChanged);
			GameStateEvents.CoalTransported -= new GameStateEvents.CoalTransportedHandler(this.CoalTransported);
			GameStateEvents.IronDemandChanged -= new GameStateEvents.IronDemandChangedHandler(this.IronDemandChanged);
			GameStateEvents.IronTransported -= new GameStateEvents.IronTransportedHandler(this.IronTransported);
			GameStateEvents.CottonDemandChanged -= new GameStateEvents.CottonDemandChangedHandler(this.CottonDemandChanged);
			GameStateEvents.CardPlayed -= new GameStateEvents.CardPlayedHandler(this.CardPlayed);
			GameStateEvents.BuildingFlipped -= new GameStateEvents.BuildingFlippedHandler(this.BuildingFlipped);
			GameStateEvents.BuildingBuilt -= new GameStateEvents.BuildingBuiltHandler(this.BuildingBuilt);
			GameStateEvents.BuildingRetired -= new GameStateEvents.BuildingRetiredHandler(this.BuildingRetired);
			GameStateEvents.ConnectionBuilt -= new GameStateEvents.ConnectionBuiltHandler(this.ConnectionBuilt);
			GameStateEvents.ConnectionRetired -= new GameStateEvents.ConnectionRetiredHandler(this.ConnectionRetired);
		}
	}
}

/*
 * Writes one debug log line per game-state event by overriding every GameStateObserver handler,
 * and each line is prefixed with "[GameStateEvent]". An instance receives events only after
 * Register has been called on it. Messages are built by string concatenation from the event
 * arguments, plus a few current values read from GameState.Instance.
 */
using System;
namespace BrassInternals
{
	public class GameStateLoggingObserver : GameStateObserver
	{
		public override void PlayerCashChanged(Player p, int amount)
		{
			Log.Debug("[GameStateEvent] " + p.ToString() + ": Cash changed by " + amount);
		}

		public override void PlayerCashSpentChanged(Player p, int amount)
		{
			Log.Debug("[GameStateEvent] " + p.ToString() + ": Spent cash changed by " + amount);
		}

		public override void PlayerIncomeTrackPositionChanged(Player p, int amount)
		{
			Log.Debug("[GameStateEvent] " + p.ToString() + ": Income track position changed by " + amount);
		}

		public override void PlayerVPChanged(Player p, int amount)
		{
			Log.Debug("[GameStateEvent] " + p.ToString() + ": Gained " + amount + "VP");
		}

		public override void PlayerVPCashChanged(Player p, int amount)
		{
			Log.Debug("[GameStateEvent] " + p.ToString() + ": Gained " + amount + "VP from cash");
		}

		public override void PlayerVPIndustryChanged(Player p, int amount, Building source)
		{
			// Expects a non-null source, since UnityID is read without a check.
			Log.Debug("[GameStateEvent] " + p.ToString() + ": Gained " + amount + "VP from " + source.UnityID);
		}

		public override void PlayerVPConnectionChanged(Player p, int amount, Connection source)
		{
			Log.Debug("[GameStateEvent] " + p.ToString() + ": Gained " + amount + "VP from " + source.ToString());
		}

		public override void PlayerBankrupt(Player p)
		{
			Log.Debug("[GameStateEvent] " + p.ToString() + " is bankrupt!");
		}

		public override void ActionStarted(Action action)
		{
			// Logs only the runtime type of the action, so the action passed in must be non-null.
			Log.Debug("[GameStateEvent] Action " + action.GetType() + " started");
		}

		public override void ActionFinished(Action action)
		{
			Log.Debug("[GameStateEvent] Action " + action.GetType() + " finished");
		}

		public override void ActionsChanged()
		{
			// Reads the count from GameState.Instance rather than from the event, so it logs
			// whatever the value is when this handler runs.
			Log.Debug("[GameStateEvent] Number of available actions has changed: " + GameState.Instance.Actions);
		}

		public override void PlayerTurnStart(Player p)
		{
			Log.Debug("[GameStateEvent] " + p.ToString() + " started his turn");
		}

		public override void PlayerTurnEnd(Player p, int numberOfCardsDealt)
		{
			Log.Debug("[GameStateEvent] " + p.ToString() + " finished his turn. Number of cards dealt: " + numberOfCardsDealt);
		}

		public override void GameTurnEnd()
		{
			Log.Debug("[GameStateEvent] End of game turn " + GameState.Instance.GameTurn);
		}

		public override void GamePeriodEnd()
		{
			// Logs one less than the current Period value: if Period is 2 when the event arrives,
			// the message reads "End of 1 period".
			Log.Debug("[GameStateEvent] End of " + (GameState.Instance.Period - 1).ToString() + " period");
		}

		public override void CoalDemandChanged(int amount)
		{
			Log.Debug("[GameStateEvent] Coal demand has changed by " + amount);
		}

		public override void CoalTransported(ICoalSource source, BuildingSlot dest, int amount, int cashEarned)
		{
			// The as cast yields null when source is not a Building, and reading UnityID on null
			// throws. This therefore assumes every coal source passed in is a Building. dest and
			// cashEarned are not logged.
			Log.Debug("[GameStateEvent] " + amount.ToString() + " Coal has been transported from " + (source as Building).UnityID);
		}

		public override void IronDemandChanged(int amount)
		{
			Log.Debug("[GameStateEvent] Iron demand has changed by " + amount);
		}

		public override void IronTransported(IIronSource source, BuildingSlot dest, int amount, int cashEarned)
		{
			// Makes the same Building assumption as CoalTransported, here for iron sources.
			Log.Debug("[GameStateEvent] " + amount.ToString() + " Iron has been transported from " + (source as Building).UnityID);
		}

		public override void CottonDemandChanged(int amount)
		{
			Log.Debug("[GameStateEvent] Cotton demand has changed by " + amount);
		}

		public override void CardPlayed(Card c)
		{
			Log.Debug("[GameStateEvent] Played " + c.UnityID);
		}

		public override void BuildingFlipped(Building b)
		{
			Log.Debug("[GameStateEvent] " + b.UnityID + " has been flipped");
		}

		public override void BuildingBuilt(Building b, BuildingSlot slot)
		{
			// A null building is logged as the slot being emptied, so only slot must be non-null
			// in that case.
			if (b != null)
			{
				Log.Debug("[GameStateEvent] " + b.UnityID + " has been built in " + slot.UnityID);
			}
			else
			{
				Log.Debug("[GameStateEvent] Building has been removed from " + slot.UnityID);
			}
		}

		public override void BuildingRetired(Building b, BuildingSlot slot)
		{
			// Unlike BuildingBuilt, this dereferences b without a null check, so b must be
			// non-null.
			Log.Debug("[GameStateEvent] " + b.UnityID + " has been retired in " + slot.UnityID);
		}

		public override void ConnectionBuilt(Connection c)
		{
			Log.Debug("[GameStateEvent] " + c.ToString() + " has been built");
		}

		public override void ConnectionRetired(Connection c)
		{
			Log.Debug("[GameStateEvent] " + c.ToString() + " has been retired");
		}
	}
}

/*
 * Provides one shared, static hub for game-state notifications. Game logic calls one of the static
 * On methods, and that method synchronously calls every handler subscribed to the matching static
 * event, in the order they subscribed. Each event starts out holding an empty delegate, so raising
 * an event with no subscribers does nothing instead of throwing. Subscribers attach with +=, for
 * example GameStateObserver instances through Register. They stay attached for the life of the
 * process until they detach, or until RemoveAllDelegates resets every event to a single no-op.
 * Because the events are static, all game code and all observers share one set of subscriptions.
 */
using System;
namespace BrassInternals
{
	public class GameStateEvents
	{
		/// <summary>
		/// Each event has its own delegate type, even where signatures match (several take a Player
		/// and an int), so a delegate of one type cannot be attached to another event. Adding an
		/// event means adding six things: a type here, an event field, an On method, a reset in
		/// RemoveAllDelegates, an abstract handler and a line each in Register and Unregister of
		/// GameStateObserver.
		/// </summary>
		public delegate void PlayerCashChangedHandler(Player p, int amount);

		public delegate void PlayerCashSpentChangedHandler(Player p, int amount);

		public delegate void PlayerIncomeTrackPositionChangedHandler(Player p, int amount);

		public delegate void PlayerVPChangedHandler(Player p, int amount);

		public delegate void PlayerVPCashChangedHandler(Player p, int amount);

		/// <summary>
		/// Passes the Building that produced the points along with the player and amount.
		/// GameStateLoggingObserver reads source.UnityID, so raising this with a null source throws
		/// inside that observer.
		/// </summary>
		public delegate void PlayerVPIndustryChangedHandler(Player p, int amount, Building source);

		/// <summary>
		/// Passes the Connection that produced the points. The logging observer calls
		/// source.ToString(), so it expects a non-null source.
		/// </summary>
		public delegate void PlayerVPConnectionChangedHandler(Player p, int amount, Connection source);

		public delegate void PlayerBankruptHandler(Player p);

		public delegate void ActionStartedHandler(Action action);

		public delegate void ActionFinishedHandler(Action action);

		public delegate void ActionsChangedHandler();

		public delegate void PlayerTurnStartHandler(Player p);

		/// <summary>
		/// numberOfCardsDealt is passed through unchanged, and nothing here checks its value.
		/// </summary>
		public delegate void PlayerTurnEndHandler(Player p, int numberOfCardsDealt);

		public delegate void GameTurnEndHandler();

		public delegate void GamePeriodEndHandler();

		public delegate void CoalDemandChangedHandler(int amount);

		/// <summary>
		/// Reports the source, the destination slot, the amount moved and the cash earned in one
		/// call. The logging observer casts source to Building, so a source that is not a Building
		/// makes that observer throw.
		/// </summary>
		public delegate void CoalTransportedHandler(ICoalSource source, BuildingSlot dest, int amount, int cashEarned);

		public delegate void IronDemandChangedHandler(int amount);

		public delegate void IronTransportedHandler(IIronSource source, BuildingSlot dest, int amount, int cashEarned);

		public delegate void CottonDemandChangedHandler(int amount);

		public delegate void CardPlayedHandler(Card c);

		public delegate void BuildingFlippedHandler(Building b);

		public delegate void BuildingBuiltHandler(Building b, BuildingSlot slot);

		public delegate void BuildingRetiredHandler(Building b, BuildingSlot slot);

		public delegate void ConnectionBuiltHandler(Connection c);

		public delegate void ConnectionRetiredHandler(Connection c);

		/// <summary>
		/// The initial empty anonymous delegate keeps the event non-null. That is what lets
		/// OnPlayerCashChanged invoke it without a null check, and every event below follows the
		/// same pattern.
		/// </summary>
		public static event GameStateEvents.PlayerCashChangedHandler PlayerCashChanged = delegate(Player a, int b)
		{
		};

		public static event GameStateEvents.PlayerCashSpentChangedHandler PlayerCashSpentChanged = delegate(Player a, int b)
		{
		};

		public static event GameStateEvents.PlayerIncomeTrackPositionChangedHandler PlayerIncomeTrackPositionChanged = delegate(Player a, int b)
		{
		};

		public static event GameStateEvents.PlayerVPChangedHandler PlayerVPChanged = delegate(Player a, int b)
		{
		};

		public static event GameStateEvents.PlayerVPCashChangedHandler PlayerVPCashChanged = delegate(Player a, int b)
		{
		};

		public static event GameStateEvents.PlayerVPIndustryChangedHandler PlayerVPIndustryChanged = delegate(Player a, int b, Building c)
		{
		};

		public static event GameStateEvents.PlayerVPConnectionChangedHandler PlayerVPConnectionChanged = delegate(Player a, int b, Connection c)
		{
		};

		public static event GameStateEvents.PlayerBankruptHandler PlayerBankrupt = delegate(Player a)
		{
		};

		public static event GameStateEvents.ActionStartedHandler ActionStarted = delegate(Action a)
		{
		};

		public static event GameStateEvents.ActionFinishedHandler ActionFinished = delegate(Action a)
		{
		};

		public static event GameStateEvents.ActionsChangedHandler ActionsChanged = delegate()
		{
		};

		public static event GameStateEvents.PlayerTurnStartHandler PlayerTurnStart = delegate(Player a)
		{
		};

		public static event GameStateEvents.PlayerTurnEndHandler PlayerTurnEnd = delegate(Player a, int b)
		{
		};

		public static event GameStateEvents.GameTurnEndHandler GameTurnEnd = delegate()
		{
		};

		public static event GameStateEvents.GamePeriodEndHandler GamePeriodEnd = delegate()
		{
		};

		public static event GameStateEvents.CoalDemandChangedHandler CoalDemandChanged = delegate(int a)
		{
		};

		public static event GameStateEvents.CoalTransportedHandler CoalTransported = delegate(ICoalSource a, BuildingSlot b, int c, int d)
		{
		};

		public static event GameStateEvents.IronDemandChangedHandler IronDemandChanged = delegate(int a)
		{
		};

		public static event GameStateEvents.IronTransportedHandler IronTransported = delegate(IIronSource a, BuildingSlot b, int c, int d)
		{
		};

		public static event GameStateEvents.CottonDemandChangedHandler CottonDemandChanged = delegate(int a)
		{
		};

		public static event GameStateEvents.CardPlayedHandler CardPlayed = delegate(Card a)
		{
		};

		public static event GameStateEvents.BuildingFlippedHandler BuildingFlipped = delegate(Building a)
		{
		};

		public static event GameStateEvents.BuildingBuiltHandler BuildingBuilt = delegate(Building a, BuildingSlot b)
		{
		};

		public static event GameStateEvents.BuildingRetiredHandler BuildingRetired = delegate(Building a, BuildingSlot b)
		{
		};

		public static event GameStateEvents.ConnectionBuiltHandler ConnectionBuilt = delegate(Connection a)
		{
		};

		public static event GameStateEvents.ConnectionRetiredHandler ConnectionRetired = delegate(Connection a)
		{
		};

		/// <summary>
		/// Invokes the event directly. Handlers run one after another on the calling thread before
		/// this returns, and an exception from any handler skips the remaining handlers and
		/// propagates to the caller. Every On method below works the same way.
		/// </summary>
		public static void OnPlayerCashChanged(Player p, int amount)
		{
			GameStateEvents.PlayerCashChanged(p, amount);
		}

		public static void OnPlayerCashSpentChanged(Player p, int amount)
		{
			GameStateEvents.PlayerCashSpentChanged(p, amount);
		}

		public static void OnPlayerIncomeTrackPositionChanged(Player p, int amount)
		{
			GameStateEvents.PlayerIncomeTrackPositionChanged(p, amount);
		}

		public static void OnPlayerVPChanged(Player p, int amount)
		{
			GameStateEvents.PlayerVPChanged(p, amount);
		}

		public static void OnPlayerVPCashChanged(Player p, int amount)
		{
			GameStateEvents.PlayerVPCashChanged(p, amount);
		}

		public static void OnPlayerVPIndustryChanged(Player p, int amount, Building source)
		{
			GameStateEvents.PlayerVPIndustryChanged(p, amount, source);
		}

		public static void OnPlayerVPConnectionChanged(Player p, int amount, Connection source)
		{
			GameStateEvents.PlayerVPConnectionChanged(p, amount, source);
		}

		public static void OnPlayerBankrupt(Player p)
		{
			GameStateEvents.PlayerBankrupt(p);
		}

		public static void OnActionStarted(Action action)
		{
			GameStateEvents.ActionStarted(action);
		}

		public static void OnActionFinished(Action action)
		{
			GameStateEvents.ActionFinished(action);
		}

		/// <summary>
		/// Carries no data, so subscribers that need the new state must read it themselves, as the
		/// logging observer does from GameState.Instance.Actions.
		/// </summary>
		public static void OnActionsChanged()
		{
			GameStateEvents.ActionsChanged();
		}

		public static void OnPlayerTurnStart(Player p)
		{
			GameStateEvents.PlayerTurnStart(p);
		}

		public static void OnPlayerTurnEnd(Player p, int numberOfCardsDealt)
		{
			GameStateEvents.PlayerTurnEnd(p, numberOfCardsDealt);
		}

		public static void OnGameTurnEnd()
		{
			GameStateEvents.GameTurnEnd();
		}

		/// <summary>
		/// No period number is passed; the logging observer derives one from
		/// GameState.Instance.Period.
		/// </summary>
		public static void OnGamePeriodEnd()
		{
			GameStateEvents.GamePeriodEnd();
		}

		public static void OnCoalDemandChanged(int amount)
		{
			GameStateEvents.CoalDemandChanged(amount);
		}

		public static void OnCoalTransported(ICoalSource source, BuildingSlot dest, int amount, int cashEarned)
		{
			GameStateEvents.CoalTransported(source, dest, amount, cashEarned);
		}

		public static void OnIronDemandChanged(int amount)
		{
			GameStateEvents.IronDemandChanged(amount);
		}

		public static void OnIronTransported(IIronSource source, BuildingSlot dest, int amount, int cashEarned)
		{
			GameStateEvents.IronTransported(source, dest, amount, cashEarned);
		}

		public static void OnCottonDemandChanged(int amount)
		{
			GameStateEvents.CottonDemandChanged(amount);
		}

		public static void OnCardPlayed(Card c)
		{
			GameStateEvents.CardPlayed(c);
		}

		public static void OnBuildingFlipped(Building b)
		{
			GameStateEvents.BuildingFlipped(b);
		}

		public static void OnBuildingBuilt(Building b, BuildingSlot slot)
		{
			GameStateEvents.BuildingBuilt(b, slot);
		}

		public static void OnBuildingRetired(Building b, BuildingSlot slot)
		{
			GameStateEvents.BuildingRetired(b, slot);
		}

		public static void OnConnectionBuilt(Connection c)
		{
			GameStateEvents.ConnectionBuilt(c);
		}

		public static void OnConnectionRetired(Connection c)
		{
			GameStateEvents.ConnectionRetired(c);
		}

		/// <summary>
		/// Drops every subscriber by assigning a fresh no-op delegate to each event rather than
		/// null, which keeps the invariant the On methods rely on. Observers registered before this
		/// call stop receiving events. A later Unregister on them changes nothing, because removing
		/// a delegate that is not present leaves the event as it is. Being internal, only code in
		/// this assembly can perform the reset.
		/// </summary>
		internal static void RemoveAllDelegates()
		{
			// Assigning with = is allowed only inside the declaring class; code outside can only
			// use += and -= on these events.
			GameStateEvents.PlayerCashChanged = delegate(Player a, int b)
			{
			};
			GameStateEvents.PlayerCashSpentChanged = delegate(Player a, int b)
			{
			};
			GameStateEvents.PlayerIncomeTrackPositionChanged = delegate(Player a, int b)
			{
			};
			GameStateEvents.PlayerVPChanged = delegate(Player a, int b)
			{
			};
			GameStateEvents.PlayerVPCashChanged = delegate(Player a, int b)
			{
			};
			GameStateEvents.PlayerVPIndustryChanged = delegate(Player a, int b, Building c)
			{
			};
			GameStateEvents.PlayerVPConnectionChanged = delegate(Player a, int b, Connection c)
			{
			};
			GameStateEvents.PlayerBankrupt = delegate(Player a)
			{
			};
			GameStateEvents.ActionStarted = delegate(Action a)
			{
			};
			GameStateEvents.ActionFinished = delegate(Action a)
			{
			};
			GameStateEvents.ActionsChanged = delegate()
			{
			};
			GameStateEvents.PlayerTurnStart = delegate(Player a)
			{
			};
			GameStateEvents.PlayerTurnEnd = delegate(Player a, int b)
			{
			};
			GameStateEvents.GameTurnEnd = delegate()
			{
			};
			GameStateEvents.GamePeriodEnd = delegate()
			{
			};
			GameStateEvents.CoalDemandChanged = delegate(int a)
			{
			};
			GameStateEvents.CoalTransported = delegate(ICoalSource a, BuildingSlot b, int c, int d)
			{
			};
			GameStateEvents.IronDemandChanged = delegate(int a)
			{
			};
			GameStateEvents.IronTransported = delegate(IIronSource a, BuildingSlot b, int c, int d)
			{
			};
			GameStateEvents.CottonDemandChanged = delegate(int a)
			{
			};
			GameStateEvents.CardPlayed = delegate(Card a)
			{
			};
			GameStateEvents.BuildingFlipped = delegate(Building a)
			{
			};
			GameStateEvents.BuildingBuilt = delegate(Building a, BuildingSlot b)
			{
			};
			GameStateEvents.BuildingRetired = delegate(Building a, BuildingSlot b)
			{
			};
			GameStateEvents.ConnectionBuilt = delegate(Connection a)
			{
			};
			GameStateEvents.ConnectionRetired = delegate(Connection a)
			{
			};
		}
	}
}

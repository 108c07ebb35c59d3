/*
 * Stores the events raised through the GameStateObserver overrides in plain properties and queues,
 * so that a Unity script can read them later at its own pace. ActionStarted calls ResetEvents
 * before it stores the new action, so the state read between one ActionStarted and the next
 * belongs to a single action. Single-value events, such as cash, resupply or a built building,
 * keep only the latest call. Played cards, flipped buildings, retired slots and retired
 * connections are queued in the order they arrive, for the reader to drain. The ends of game turns
 * and periods are also logged to Analytics.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using BrassInternals;

namespace BrassUnity
{
    /// <summary>
    /// This class is 'The Ears' of the Brass Game Server. It catches events the server generates and holds them until the script is ready to process.
    /// </summary>
    public class GameStateEventCatcher : GameStateObserver
    {

        /// <summary>
        /// These queues are first-in, first-out, so the reader gets events in the order the
        /// callbacks enqueued them. Within this class they are emptied only by ResetEvents.
        /// </summary>
        public Queue<Card> DiscardedCards = new Queue<Card>();
        public Queue<Building> FlippedBuildings = new Queue<Building>();
        /// <summary>
        /// This queue holds slots rather than buildings because BuildingRetired enqueues only its
        /// slot argument.
        /// </summary>
        public Queue<BuildingSlot> RetiredBuildings = new Queue<BuildingSlot>();
        public Queue<Connection> RetiredConnections = new Queue<Connection>();

        public GameStateEventCatcher()
        {
            // Clears every property, so a new catcher starts in the same empty state that
            // ActionStarted sets up before each action.
            ResetEvents();
        }

        /// <summary>
        /// Sets each caught event back to null, false, zero or an empty queue. Anything the reader
        /// has not consumed by the next ActionStarted is lost here.
        /// </summary>
        public void ResetEvents()
        {
            FinishedAction = null;
            CurrentAction = null;
            DidActionsChanged = false;

            DiscardedCards.Clear();
            DidPlayerTurnEnded = false;
            NumberOfCardsDealt = 0;

            DidGameTurnEnded = false;

            DidGamePeriodEnded = false;
            
            DidResupplyCoal = false;
            DidResupplyIron = false;
            ResupplyAmount = 0;
            ResupplyCashEarned = 0;
            ResupplySource = null;
            ResupplyDestination = null;

            DidShipToDistantMarket = false;

            FlippedBuildings.Clear();
            RetiredBuildings.Clear();
            RetiredConnections.Clear();

            CashChanged = 0;
            Cash = 0;
            
            Building = null;
            BuildingSlot = null;
            DevelopedBuilding = null;
        }

        /// <summary>
        /// ActionFinished sets FinishedAction but does not reset, so an action's results stay
        /// readable until the next ActionStarted.
        /// </summary>
        public BrassInternals.Action FinishedAction { get; set; }
        public BrassInternals.Action CurrentAction { get; set; }
        public bool DidActionsChanged { get; set; }

        public bool DidPlayerTurnEnded { get; set; }
        public int NumberOfCardsDealt { get; set; }

        public bool DidGameTurnEnded { get; set; }

        public bool DidGamePeriodEnded { get; set; }

        public bool DidResupplyCoal { get; set; }
        public bool DidResupplyIron { get; set; }
        /// <summary>
        /// Coal and iron share this value and the three below it. A later transport in the same
        /// action overwrites them, so coal of 2 followed by iron of 1 leaves ResupplyAmount at 1
        /// with both flags true.
        /// </summary>
        public int ResupplyAmount { get; set; }
        public int ResupplyCashEarned { get; set; }
        public BuildingSlot ResupplySource { get; set; }
        public BuildingSlot ResupplyDestination { get; set; }

        public bool DidShipToDistantMarket { get; set; }
        public int CottonDemandChangeAmount { get; set; }

        /// <summary>
        /// Only checks the count and removes nothing, so the reader must dequeue FlippedBuildings
        /// itself or this keeps returning true.
        /// </summary>
        public bool IsAnotherBuildingFlipQueued()
        {
            if (FlippedBuildings.Count > 0)
            {
                return true;
            }
            return false;
        }

        public int CashChanged { get; set; }
        public int Cash { get; set; }

        public Building Building { get; set; }
        public BuildingSlot BuildingSlot { get; set; }
        public Building DevelopedBuilding { get; set; }


        #region GameStateObserver

        public override void PlayerCashChanged(Player p, int amount)
        {
            // CashChanged keeps the amount passed in, and Cash reads the player's cash at the time
            // of the call. After several calls in one action, only the last pair remains.
            CashChanged = amount;
            Cash = p.Cash;
        }
        public override void PlayerCashSpentChanged(Player p, int amount)
        {
        }
        public override void PlayerIncomeTrackPositionChanged(Player p, int amount)
        {
        }
        public override void PlayerVPChanged(Player p, int amount)
        {
        }
        public override void PlayerVPCashChanged(Player p, int amount)
        {
        }
        public override void PlayerVPIndustryChanged(Player p, int amount, Building source)
        {
        }
        public override void PlayerVPConnectionChanged(Player p, int amount, Connection source)
        {
        }
        public override void PlayerBankrupt(Player p)
        {
        }

        public override void ActionStarted(BrassInternals.Action action)
        {
            ResetEvents();
            CurrentAction = action;
            
            if (action is DevelopAction)
            {
                // The building is looked up when the action starts, from the front of that
                // player's collection for the developed type. A type not handled by
                // GetPlayerBuildingOfType leaves this null.
                DevelopedBuilding = GetPlayerBuildingOfType(action.GetPlayer(), ((DevelopAction)action).GetDevelopedBuildingType());
            }
        }
        public override void ActionFinished(BrassInternals.Action action)
        {
            CurrentAction = null;
            FinishedAction = action;
        }
        public override void ActionsChanged()
        {
            DidActionsChanged = true;
        }

        public override void PlayerTurnStart(Player p)
        {
        }
        public override void PlayerTurnEnd(Player p,
                                  int numberOfCardsDealt)
        {
            DidPlayerTurnEnded = true;
            // The count comes straight from the event and stays until ResetEvents sets it to zero.
            NumberOfCardsDealt = numberOfCardsDealt;
        }

        public override void GameTurnEnd()
        {
            DidGameTurnEnded = true;
            // Logs GameTurn plus one as the value, so a GameTurn of 0 is logged as 1.
            Analytics.LogEvent("Gameplay", // category
                                 "GameTurnEnd",       // action
                                 null, // label
                                 BrassInternals.GameState.Instance.GameTurn+1); // value
        }

        public override void GamePeriodEnd()
        {
            DidGamePeriodEnded = true;
            // Period is cast to int to fill the numeric value argument.
            Analytics.LogEvent("Gameplay", // category
                                 "GamePeriodEnd",       // action
                                 null, // label
                                 (int)BrassInternals.GameState.Instance.Period); // value
        }

        public override void CoalDemandChanged(int amount)
        {
        }
        public override void CoalTransported(ICoalSource source,
                                    BuildingSlot destination,
                                    int amount,
                                    int cashEarned)
        {
            // Records only deliveries of at least one unit from a CoalMine. Zero amounts and other
            // ICoalSource kinds leave the resupply state unchanged.
            if (amount > 0 && source is CoalMine)
            {
                DidResupplyCoal = true;
                ResupplyAmount = amount;
                ResupplyCashEarned = cashEarned;
                ResupplySource = ((CoalMine)source).GetBuildingSlot();
                ResupplyDestination = destination;
            }
        }

        public override void IronDemandChanged(int amount)
        {
        }
        public override void IronTransported(IIronSource source,
                                    BuildingSlot destination,
                                    int amount,
                                    int cashEarned)
        {
            // Same filter as for coal: only deliveries of at least one unit from IronWorks are
            // recorded.
            if (amount > 0 && source is IronWorks)
            {
                DidResupplyIron = true;
                ResupplyAmount = amount;
                ResupplyCashEarned = cashEarned;
                ResupplySource = ((IronWorks)source).GetBuildingSlot();
                ResupplyDestination = destination;
            }
        }

        public override void CottonDemandChanged(int amount)
        {
            // Every cotton demand change is flagged as a distant market shipment, and the amount
            // is stored exactly as passed.
            DidShipToDistantMarket = true;
            CottonDemandChangeAmount = amount;
        }

        public override void CardPlayed(Card c)
        {
            // Each played card is queued, so several cards played in one action are all kept in
            // order.
            DiscardedCards.Enqueue(c);
        }

        public override void BuildingFlipped(Building b)
        {
            FlippedBuildings.Enqueue(b);
        }
        public override void BuildingBuilt(Building b,
                                  BuildingSlot slot)
        {
            // Only the last build reported during an action is kept, because each call overwrites
            // both properties.
            Building = b;
            BuildingSlot = slot;
        }

        public override void BuildingRetired(Building b,
                                    BuildingSlot slot)
        {
            RetiredBuildings.Enqueue(slot);
        }

        public override void ConnectionBuilt(Connection c)
        {
        }

        public override void ConnectionRetired(Connection c)
        {
            RetiredConnections.Enqueue(c);
        }


        #endregion

        /// <summary>
        /// Gets the first building of the given type belonging to the player.
        /// </summary>
        /// <param name="player">Player.</param>
        /// <param name="type">Type.</param>
        private Building GetPlayerBuildingOfType(Player player, System.Type type)
        {
            Building building = null;

            // Matches on the full type name, so typeof(BrassInternals.Port) gives
            // "BrassInternals.Port" and selects player.ports.Peek().
            switch (type.ToString())
            {
            case "BrassInternals.CottonMill":
                building = player.cottonMills.Peek();
                break;
            case "BrassInternals.CoalMine":
                building = player.coalMines.Peek();
                break;
            case "BrassInternals.IronWorks":
                building = player.ironWorks.Peek();
                break;
            case "BrassInternals.Port":
                building = player.ports.Peek();
                break;
            case "BrassInternals.Shipyard":
                building = player.shipyards.Peek();
                break;
            }

            // Returns null when the type name matches none of the five cases.
            return building;
        }
    }
}

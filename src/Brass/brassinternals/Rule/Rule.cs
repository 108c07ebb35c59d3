using System;
using System.Collections.Generic;

namespace BrassInternals
{
    /// <summary>
    /// This class defines an interface for checking whether a precondition has been met and for 
    /// applying any state change necessary for the precondition to be met.  Each rule also 
    /// has a cost attribute that represents the amount that must be paid for the rule to 
    /// apply.  This is a convenience mechanism that allows the precondition checking process
    /// to also check for the amount the player must pay for. 
    /// </summary>
    public abstract class Rule
    {
        /// <summary>
        /// The amount of cash the player must pay to play.  If non-zero this must be the
        /// value returned from an AddPaymentTo call.  If zero you should call Apply on 
        /// the OK rule just to make sure that there isn't an extra rule that we've lost
        /// track of somewhere.
        /// </summary>
        public int moneyCost;

        /// <summary>
        /// A check to see if this Rule applies.  This method must return true immediately 
        /// after the Check method of the corresponding rule class is needed.
        /// </summary>
        /// <returns></returns>
        public abstract bool Check();

        /// <summary>
        /// A method that makes state changes necessary for Check to return true.  This
        /// method must return true immediately after the Apply method of the corresponding
        /// rule is run.
        /// </summary>
        public abstract bool Apply();

        /// <summary>
        /// Yo don't get to instantiate these.
        /// </summary>
        protected Rule() {}
    }

    /// <summary>
    /// An OrRule is true if any of its subrules are true.   Its Apply method will
    /// apply the first rule in its set of subrules that is true.
    /// </summary>
    public class OrRule : Rule
    {
        private Rule[] rules;

        public OrRule(params Rule[] rules)
        {
            this.rules = rules;
        }

        public override bool Check()
        {
            foreach (Rule rule in rules)
            {
                if (rule.Check())
                    return true;
            }
            return false;
        }

        public override bool Apply()
        {
            // Only the first subrule whose Check passes is applied, so constructor argument order
            // is priority order. With no rules, or none passing, this returns false.
            foreach (Rule rule in rules)
            {
                if (rule.Check())
                    return rule.Apply();
            }
            return false;
        }
    }

    /// <summary>
    /// An AndRule is true if all of its subrules are true.  Its Apply method will
    /// apply each rule in order.
    /// </summary>
    public class AndRule : Rule
    {
        private Rule[] rules;

        public AndRule(Rule[] rules)
        {
            this.rules = rules;
        }

        public override bool Check()
        {
            foreach (Rule rule in rules)
            {
                if (!rule.Check())
                    return false;
            }
            return true;
        }

        public override bool Apply()
        {
            // All subrules are checked up front, so nothing is applied unless every one passes.
            // With an empty array Check is true and Apply does nothing.
            if (!Check())
                return false;

            foreach (Rule rule in rules)
            {
                // Check passed for every subrule against the state before any Apply ran. An
                // earlier subrule's state change can still make a later one fail. Since earlier
                // changes are already made, this throws rather than returning false.
                if (!rule.Apply())
                    throw new Exception("Failed to apply all of the rules!");
            }
            return true;
        }
    }

    /// <summary>
    /// This rule checks to see if it's a player's turn. 
    /// </summary>
    public class PlayerTurnRule : Rule
    {
        private Player player;

        public PlayerTurnRule(Player player)
        {
            this.player = player;
        }

        public override bool Check()
        {
            // Reference comparison against the player at index PlayerTurn.
            Player p = GameState.Instance.Players[GameState.Instance.PlayerTurn];
            return (p == player);
        }

        public override bool Apply()
        {
            return Check();
        }
    }

    /// <summary>
    /// This rule checks to see if a player has a given card and then moves it to the discarded pile
    /// </summary>
    public class PlayCardRule : Rule
    {
        private Card card;
        private Player player;

        public PlayCardRule(Card card, Player player)
        {
            this.player = player;
            this.card = card;
        }

        public override bool Check()
        {
            return player.hand.Contains(card);
        }

        public override bool Apply()
        {
            if (!Check())
                return false;

            // The card is removed and pushed onto the discard pile before the event fires, so
            // listeners see it discarded.
            player.hand.Remove(card);
            GameState.Instance.DiscardedCards.Push(card);
            GameStateEvents.OnCardPlayed(card);

            return true;
        }
    }

    /// <summary>
    /// This rule checks to see if a player is able to take a loan of a given amount without floating.
    /// It is also used updated the game's state with the amount of the loan.
    /// </summary>
    public class LoanRule : Rule
    {
        private Player player;
        private int amount;

        public LoanRule(Player player, int amount)
        {
            this.player = player;
            this.amount = amount;
        }

        public override bool Check()
        {
            // Only loans of exactly 10, 20 or 30 are valid; zero or negative amounts fail here.
            if (amount != 30 && amount != 20 && amount != 10)
                return false;

            // Each 10 borrowed costs one income level. Example: at income -8, a 30 loan gives -8 -
            // 3 = -11, below -10, and is refused; a 20 loan gives exactly -10 and is allowed.
            if (player.Income - (amount / 10) < -10)
                return false;

            // If no cards left to draw, the player can no longer take a loan
            if (GameState.Instance.Period == Periods.Rail && GameState.Instance.CardDeck.Count == 0)
                return false;

            return true;
        }

        public override bool Apply()
        {
            if (!Check())
                return false;

            for (int i = amount / 10; i > 0; i--)
            {
                // Make sure we keep decrementing until icome changes; this is tricky at the start of the game
                // (the income track looks like a flattish hill).
                int inc = player.Income;
                // Several neighbouring track positions can share one income value, so one step
                // back may leave Income unchanged. This loop keeps stepping until the value
                // differs from inc, so each pass lowers Income by at least one level. It only ends
                // once that happens.
                do
                {
                    player.IncomeTrackPosition--;
                }
                while (inc == player.Income);
            }

            // The cash added equals the validated loan, and the track has already moved.
            player.Cash += amount;

            return true;
        }
    }

    /// <summary>
    /// This rule checks to see if a player is able to develop a given building type
    /// It is also used when the development goes through to retire that building
    /// </summary>
    public class DevelopRule : Rule
    {
        private Player player;
        private System.Type bType;

        public DevelopRule(Player player, System.Type bType)
        {
            this.player = player;
            this.bType = bType;
        }

        public override bool Check()
        {
            // Types are matched exactly with Equals, so any other type, including a subclass,
            // gives false.
            if (bType.Equals(typeof(CoalMine)))
                return player.coalMines.Count >= 1;

            if (bType.Equals(typeof(IronWorks)))
                return player.ironWorks.Count >= 1;

            if (bType.Equals(typeof(Port)))
                return player.ports.Count >= 1;

            if (bType.Equals(typeof(Shipyard)))
                return player.shipyards.Count >= 1;

            if (bType.Equals(typeof(CottonMill)))
                return player.cottonMills.Count >= 1;

            return false;
        }

        public override bool Apply()
        {
            if (!Check())
                return false;

            Apply(bType);
            return true;
        }

        /// <summary>
        /// Removes the top building of the given type from the player's stack without checking the preconditions.
        /// </summary>
        /// <param name="b">The type of building being retired</param>
        private void Apply(System.Type b)
        {
            if (b == null)
                return;

            // Use Pop() to remove the building; this is safe as these are stacks.
            if (b.Equals(typeof(CoalMine)))
                player.coalMines.Pop();

            if (b.Equals(typeof(IronWorks)))
                player.ironWorks.Pop();

            if (b.Equals(typeof(Port)))
                player.ports.Pop();

            if (b.Equals(typeof(Shipyard)))
                player.shipyards.Pop();

            if (b.Equals(typeof(CottonMill)))
                player.cottonMills.Pop();
        }
    }

    /// <summary>
    /// This rule checks to see if the income track has been moved the right number of spaces.  This is typically
    /// a secondary rule for loans.
    /// </summary>
    public class IncreaseIncomeRule : Rule
    {
        private Player player;
        private int amount;

        public IncreaseIncomeRule(Player player, int amount)
        {
            this.player = player;
            this.amount = amount;
        }

        public override bool Check()
        {
            // A non-positive amount throws instead of returning false. A zero or negative increase
            // is treated as a programming error, not a failed precondition.
            if (amount <= 0)
                throw new Exception("WTF? Income increase amount can't be " + amount);
            return true;
        }

        public override bool Apply()
        {
            if (!Check())
                return false;

            player.IncomeTrackPosition += amount;
            return true;
        }
    }


    /// <summary>
    ///  This rule checks whether a given coal mine can supply coal to a set of regions
    ///  and makes the necessary state changes to account for the resulting coal distribution.
    /// </summary>
    public class SupplyCoalRule : Rule
    {
        private Player player;
        private Region[] destRegions;
        private ICoalSource coal1;

        /// <summary>
        /// Create a new SupplyCoalRule.
        /// </summary>
        /// <param name="player">The player supplying the coal.</param>
        /// <param name="destRegions">the region that will receive coal.</param>
        /// <param name="coal1">The coal source.</param>
        public SupplyCoalRule(Player player, Region[] destRegions, ICoalSource coal1)
        {
            this.player = player;
            this.destRegions = destRegions;
            this.coal1 = coal1;
        }

        public override bool Check()
        {
            if (!coal1.HasCoal)
                return false;

            if (!GameLogic.GetValidCoalSources(destRegions).Contains(coal1))
                return false;

            // moneyCost is set as a side effect of Check, for one unit at this source's price. It
            // is only updated once both checks above pass.
            moneyCost = coal1.CoalPrice(1);
            return true;
        }

        public override bool Apply()
        {

            if (!Check())
                return false;

            // Reduce the coal in the mine by 1.
            (coal1 as ICoalSourceInternal).BurnCoal();

            // If a mine is empty, it needs to be flipped
            FlipIfEmpty(coal1);

            // Inform the listeners if the coal is transported over a route

            foreach (Region destRegion in destRegions)
            {
                // The event fires at most once, however many destinations there are. It fires only
                // if the source's region has a route to one of them. coal1 must be a Building for
                // this cast.
                if ((coal1 as Building).GetRegion().GetRouteTo(destRegion) != null)
                {
                    GameStateEvents.OnCoalTransported(coal1, null, -1, 0);
                    break;
                }
            }

            return true;
        }

        /// <summary>
        /// Does the player need to flip their coal mine to get the associated income?
        /// </summary>
        /// <param name="coal">a coal entity</param>
        private void FlipIfEmpty(ICoalSource coal)
        {
            if (coal is CoalMine)
            {
                CoalMine mine = coal as CoalMine;
                // The Flipped guard keeps the flip income from being added more than once.
                if (!mine.HasCoal && !mine.Flipped)
                {
                    mine.owner.IncomeTrackPosition += mine.income;
                    mine.Flipped = true;
                }
            }
        }
    }

    /// <summary>
    ///  This rule checks whether a given iron works can supply iron to a tile and makes the 
    ///  necessary state changes to account for the resulting iron distribution.
    /// </summary>
    public class SupplyIronRule : Rule
    {
        private Player player;
        private IIronSource ironSource;
        private Region dest;

        public SupplyIronRule(Player player, IIronSource ironSource, Region dest)
        {
            this.player = player;
            this.ironSource = ironSource;
            this.dest = dest;
        }

        public override bool Check()
        {
            System.Collections.Generic.List<IronWorks> ironWorksList = GameLogic.GetAllActiveIronWorks();
            // When active iron works exist, the source must be one of them. When none exist, any
            // source passes this test.
            if (ironWorksList.Count > 0 && !ironWorksList.Contains(ironSource as IronWorks))
                return false;

            // The price is set before HasIron is tested, so moneyCost changes even when Check
            // returns false.
            moneyCost = ironSource.IronPrice(1);

            return ironSource.HasIron;
        }

        public override bool Apply()
        {

            if (!Check())
                return false;

            // Reduce the iron in the works by 1
            (ironSource as IIronSourceInternal).BurnIron();

            // If a works is empty, it needs to be flipped
            FlipIfEmpty(ironSource);

            GameStateEvents.OnIronTransported(ironSource, null, -1, 0);

            return true;
        }

        /// <summary>
        /// Does the player need to flip their iron works to get the associated income?
        /// </summary>
        /// <param name="iron">an iron entity</param>
        private void FlipIfEmpty(IIronSource iron)
        {
            if (iron is IronWorks)
            {
                IronWorks works = iron as IronWorks;
                // The Flipped guard keeps the flip income from being added more than once.
                if (!works.HasIron && !works.Flipped)
                {
                    works.owner.IncomeTrackPosition += works.income;
                    works.Flipped = true;
                }
            }
        }
    }

    /// <summary>
    /// This rule checks to see if the player is trying to build one of the face-up building tiles.
    /// </summary>
    public class CanBuildThisRule : Rule
    {
        private Player player;
        private Building building;

        public CanBuildThisRule(Player player, Building b)
        {
            this.player = player;
            building = b;
        }

        public override bool Check()
        {
            // Building can't be built in this era
            if (!building.CanBuildInPeriod(GameState.Instance.Period))
                return false;

            // Only the tile currently on top of the player's stack for this type may be built.
            Building topBuild = player.GetTopBuilding(building.GetType());
            return topBuild == building;
        }

        public override bool Apply()
        {
            return Check();
        }
    }

    public class CanBuildHereRule : Rule
    {
        private Player player;
        private Card card;
        private Building building;
        private BuildingSlot bSlot;

        public CanBuildHereRule(Player player, Card card, Building b, BuildingSlot slot)
        {
            this.player = player;
            this.card = card;
            this.building = b;
            this.bSlot = slot;
        }

        public override bool Check()
        {
            // The price is recorded before any test, so moneyCost is set even for refused builds.
            moneyCost = building.price;

            if (!GameLogic.CanBuild(bSlot, building.GetType()))
                return false;

            // A slightly tricky wrinkle to this is constraints imposed by cards, which are null in
            // the case of free builds.
            if (card != null)
            {
                // No building in the wrong region
                if (card is RegionCard && (card as RegionCard).TargetRegion != bSlot.GetRegion())
                    return false;

                // No developing/building without the right card. Other types counted elsewhere.
                if (card is BuildingCard && !(card as BuildingCard).BuildingType.Equals(building.GetType()))
                    return false;
            }

            return true;
        }

        public override bool Apply()
        {
            if (!Check())
                return false;

            // Then the state change goes through. Can't build a building you don't have so there are no checks on this

            bSlot.Building = building;

            // This pops the top tile of the matching stack. CanBuildThisRule is what ties that top
            // tile to building.
            if (building is CoalMine)
                player.coalMines.Pop();
            else if (building is IronWorks)
                player.ironWorks.Pop();
            else if (building is Port)
                player.ports.Pop();
            else if (building is CottonMill)
                player.cottonMills.Pop();
            else if (building is Shipyard)
                player.shipyards.Pop();
            else
                throw new System.Exception("WTF Unknown building type " + building.ToString());

            return true;
        }
    }

    /// <summary>
    /// This rule checks that both actions of the turn are still available, for card plays that spend 2 actions
    /// </summary>
    public class CanSpend2ActionsRule : Rule
    {
        public CanSpend2ActionsRule()
        {
        }

        public override bool Check()
        {
            // Passes only when no action of this turn has been used yet.
            return (GameState.Instance.Actions == 2);
        }

        public override bool Apply()
        {
            return Check();
        }
    }

    public class CanBuildInRegionRule : Rule
    {
        private Player player;
        private Region region;
        private Card card;

        public CanBuildInRegionRule(Player player, Region r, Card c)
        {
            this.player = player;
            this.region = r;
            this.card = c;
        }

        public override bool Check()
        {
            // Allow build if player has an existing building or connection here
            foreach (BuildingSlot slot in region.Slots)
            {
                if (slot.Building != null && slot.Building.owner == player)
                    return true;
            }

            foreach (Connection conn in region.Connections)
            {
                if (conn.Owner == player)
                    return true;

                // Across the ferry: allow build if a card is played and the player has a building or connection at the other end.

                if (conn.IsType(ConnectionTypes.BirkenheadFerry) && card != null)
                {
                    Region otherend = conn.GetOtherEnd(region);
                    foreach (BuildingSlot slot in otherend.Slots)
                    {
                        if (slot.Building != null && slot.Building.owner == player)
                            return true;
                    }
                    foreach (Connection conn2 in otherend.Connections)
                    {
                        if (conn2.Owner == player)
                            return true;
                    }
                }
            }

            // Allow build if a region card is played

            if (card is RegionCard)
                return true;

            // ... or a building card is played and the player hasn't yet built anywhere else in the game
            if (card is BuildingCard && player.GetOwnedBuildings().Count == 0)
            {
                return true;
            }

            return false;
        }

        public override bool Apply()
        {
            return Check();
        }
    }

    /// <summary>
    /// A rule that can be optionally hooked in to require that a player has no other buildings to perform the actions
    /// allowed by the card. Used for wild buildings etc.
    /// 
    /// If r is non-null then the rule only applies to the region in question, otherwise it propagates to the entire map.
    /// </summary>
    public class NoOwnedBuildingsRule : Rule
    {
        private Player player;
        private Region region;

        private BuildingSlot bSlot;

        public NoOwnedBuildingsRule(Player player, Region r, BuildingSlot bSlot)
        {
            this.player = player;
            this.region = r;
            this.bSlot = bSlot;
        }

        private bool Check(Region r)
        {
            foreach (BuildingSlot slot in r.Slots)
            {
                // The target slot itself is excluded, so a building already in bSlot does not
                // block the rule.
                if (slot.Building != null && slot.Building.owner == player && slot != bSlot)
                    return false;
            }

            return true;
        }

        public override bool Check()
        {
            if (region != null)
            {
                return Check(region);
            }
            foreach (Region r in GameState.Instance.Regions)
            {
                if (!Check(r))
                    return false;
            }
            return true;
        }

        public override bool Apply()
        {
            return Check();
        }
    }

    /// <summary>
    /// This rule checks whether a canal or rail link can be built between two regions 
    /// and makes the necessary state changes.
    /// </summary>
    public class BuildConnectionRule : Rule
    {
        private Player player;
        private Region r1;
        private Region r2;

        public BuildConnectionRule(Player player, Region r1, Region r2)
        {
            this.player = player;
            this.r1 = r1;
            this.r2 = r2;
        }

        public override bool Check()
        {
            // The canal period costs 3. Otherwise the cost is 5, or 10 while any complex action is
            // in progress. moneyCost is set even when Check then fails.
            if (GameState.Instance.Period == Periods.Canal)
                moneyCost = 3;
            else
                moneyCost = GameState.Instance.ComplexActionInProgress == null ? 5 : 10;

            if (player.ConnectionTokens <= 0)
                return false;

            foreach (Connection conn in r1.Connections)
            {
				// A match needs an unowned connection to r2 of the current period's type that is
				// not also a Border.
				if (conn.Owner == null && conn.GetOtherEnd(r1) == r2) 
				{
					if(conn.IsType(GameState.Instance.Period == Periods.Canal ? ConnectionTypes.Channel : ConnectionTypes.Rail) && 
						!conn.IsType(ConnectionTypes.Border))
					{
						return true;
					}
				}
            }

            return false;
        }

        public override bool Apply()
        {
            if (!Check())
                return false;

            // Now for the state change.

            foreach (Connection conn in r1.Connections)
            {
                if (conn.GetOtherEnd(r1) == r2)
                {
                    player.ConnectionTokens--;

                    conn.Owner = player;

                    // Routes are recomputed only after Owner is set, so later GetRouteTo calls
                    // include the new link.
                    Connection.UpdateCurrentRoutes();

                    return true;
                }
            }

            throw new Exception("WTF? BuildConnectionRule is broken!");
        }
    }


    /// <summary>
    /// This rule checks to see if a cotton mill can sell its cotton to port via a given set of regions, and 
    /// makes the necessary state changes.
    /// </summary>
    public class SellCottonRule : Rule
    {
        private Player player;
        private CottonMill sellFrom;
        private Port sellTo;
        private bool toDistantMarket;

        private int distantMarketCardChange;

        public SellCottonRule(Player player, CottonMill sellFrom, Port sellTo, bool toDistantMarket)
        {
            this.player = player;
            this.sellFrom = sellFrom;
            this.sellTo = sellTo;
            this.toDistantMarket = toDistantMarket;
        }

        public override bool Check()
        {
            // Mills and ports must not be null - this can happen if a card is played that allows 
            // invalid choices. Site of a very subtle bug: don't test for region in !toDM case only.
            Region from = sellFrom.GetRegion();
            Region to = sellTo.GetRegion();
            if (from == null || to == null)
                return false;

            // Mills must not be flipped and must be owned to use.
            if (sellFrom.Flipped || sellFrom.owner != player)
                return false;

            // Ports can be owned by any player.
            if (!toDistantMarket && sellTo.Flipped)
                return false;

            // Demand must be positive before a card is drawn. Demand can still drop to zero or
            // below after the draw.
            if (toDistantMarket && GameState.Instance.CottonDemand <= 0)
                return false;

            // A route must exist.
            if (from.GetRouteTo(to) == null)
                return false;

            return true;
        }

        public override bool Apply()
        {
            if (!Check())
                return false;

            // Local sales report a change of 1. Only a distant market sale overwrites this with
            // the drawn card's value.
            distantMarketCardChange = 1;

            if (toDistantMarket)
            {
                DistantMarketCard dmCard = GameState.Instance.DMCards.Pop();
                distantMarketCardChange = dmCard.Change;
                GameState.Instance.CottonDemand += dmCard.Change;
                GameState.Instance.DiscardedDMCards.Push(dmCard);

                // The sale fails if the distant market demand has run out.
                if (GameState.Instance.CottonDemand <= 0)
                    return false;

                // CottonPrice is read after the card's change has been added to demand.
                sellFrom.owner.IncomeTrackPosition += GameState.Instance.CottonPrice;
            }
            else
            {
                sellTo.owner.IncomeTrackPosition += sellTo.income;
                sellTo.Flipped = true;
            }

            // The mill is flipped and scores its income in both branches. Only local sales flip
            // the port.
            sellFrom.owner.IncomeTrackPosition += sellFrom.income;
            sellFrom.Flipped = true;

            return true;
        }

        /// <summary>
        /// Returns the demand change of the distant market card drawn by the last sale.
        /// </summary>
        public int GetDistantMarketCardChange()
        {
            return distantMarketCardChange;
        }
    }

    /// <summary>
    /// This rule is applied when a player needs cash to fill a coal market tile.
    /// </summary>
    public class FillCoalMarketRule : Rule
    {
        private CoalMine coalMine;

        public FillCoalMarketRule(CoalMine cm)
        {
            this.coalMine = cm;
        }

        public override bool Check()
        {
            return true;
        }

        public override bool Apply()
        {
            // Nothing to do if there is no demand on the market.
            if (GameState.Instance.CoalDemand == 0)
                return true;

            // Only the first of the nearest reachable ports serves as the event destination. With
            // no reachable port nothing is sold and Apply still returns true.
            Region r = coalMine.GetRegion();
            List<Port> ports = r.GetNearestReachablePorts();
            if (ports.Count > 0)
            {
                Port port = ports[0];

                // The amount never exceeds either the demand or the mine's stock.
                int amountTransferred = System.Math.Min(GameState.Instance.CoalDemand, coalMine.AvailableCoal);
                coalMine.AvailableCoal -= amountTransferred;

                // Need to check if the player needs to flip their mine.

                if (coalMine.AvailableCoal == 0)
                {
                    coalMine.Flipped = true;
                    coalMine.owner.IncomeTrackPosition += coalMine.income;
                }

                // But there's special pricing here - you take what you can get.
                int cashEarned = 0;
                for (int i = 0; i < amountTransferred; i++)
                {
                    // Each unit sells at half the remaining demand, rounded up by integer
                    // division. Demand is read before the decrement below, so that ordering sets
                    // the price. Example: demand 5, 3 units: (5+1)/2 + (4+1)/2 + (3+1)/2 = 3 + 2 +
                    // 2 = 7.
                    cashEarned += ((GameState.Instance.CoalDemand - i) + 1) / 2;
                }

                GameStateEvents.OnCoalTransported(coalMine, port.GetBuildingSlot(), amountTransferred, cashEarned);

                GameState.Instance.CoalDemand -= amountTransferred;

                // Cash goes to the current player, who need not be the mine's owner.
                GameLogic.CurrentPlayer().Cash += cashEarned;
            }

            return true;
        }
    }

    /// <summary>
    /// This rule is applied when a player needs cash to fill an iron market tile.
    /// </summary>
    public class FillIronMarketRule : Rule
    {
        private IronWorks ironworks;

        public FillIronMarketRule(IronWorks ironworks)
        {
            this.ironworks = ironworks;
        }

        public override bool Check()
        {
            return true;
        }

        public override bool Apply()
        {
            // Nothing to do if there is no demand on the market.
            if (GameState.Instance.IronDemand == 0)
                return true;

            List<Port> aports = GameLogic.GetAllPorts();
            if (aports.Count > 0)
            {
                // Any port is accepted; only the first in the list is used as the event
                // destination.
                Port port = aports[0]; // No region constraints
                int amountTransferred = System.Math.Min(GameState.Instance.IronDemand, ironworks.AvailableIron);
                ironworks.AvailableIron -= amountTransferred;

                // Need to check if the player needs to flip their iron works.

                if (ironworks.AvailableIron == 0)
                {
                    ironworks.Flipped = true;
                    ironworks.owner.IncomeTrackPosition += ironworks.income;
                }

                // But there's special pricing here - you take what you can get.
                int cashEarned = 0;
                for (int i = 0; i < amountTransferred; i++)
                {
                    // Same pricing as the coal market. Example: demand 4, 2 units: (4+1)/2 +
                    // (3+1)/2 = 2 + 2 = 4. IronDemand must still hold the pre-sale value here.
                    cashEarned += ((GameState.Instance.IronDemand - i) + 1) / 2;
                }

                GameStateEvents.OnIronTransported(ironworks, port.GetBuildingSlot(), amountTransferred, cashEarned);

                GameState.Instance.IronDemand -= amountTransferred;

                // Cash goes to the current player, who need not be the works' owner.
                GameLogic.CurrentPlayer().Cash += cashEarned;
            }

            return true;
        }
    }

    /// <summary>
    /// This rule checks whether a port may be built on a given slot. In Lancaster and Preston the 
    /// bottom slots can only be built on once the top slot has been taken.
    /// </summary>
    public class ValidPortSlotRule : Rule
    {
        private Port port; // unused so far, we don't validate building, just slots
        private BuildingSlot slot;

        public ValidPortSlotRule(Port port, BuildingSlot slot)
        {
            this.port = port;
            this.slot = slot;
        }

        public override bool Check()
        {
            string name = slot.GetRegion().Name;
            // In Preston and Lancaster the first slot must be built on before the others.
            if (name.Equals("Preston") || name.Equals("Lancaster"))
            {
                // The region's first slot must hold a building before any other slot there may be
                // used. The first slot itself is always allowed. Regions are matched by exact
                // name.
                if (slot.GetRegion().Slots[0].Building == null && slot.GetRegion().Slots[0] != slot)
                    return false;
            }
            return true;
        }

        public override bool Apply()
        {
            return Check();
        }
    }

     /// <summary>
     /// This rule is used to apply the bankruptcy to the appropriate player. The player sells one of his
     /// buildings for half of its price and the building is removed from the board.
     /// </summary>
    public class BankrupcyRule : Rule
    {
        private Player player;
        private Building soldBuilding;

        public BankrupcyRule(Player player, Building soldBuilding)
        {
            this.player = player;
            this.soldBuilding = soldBuilding;
        }

        public override bool Check()
        {
            // Can you be bankrupt?
            if (player.Cash >= 0)
                return false;

            // Do you own the building?
            if (soldBuilding.owner != player)
                return false;

            return true;
        }

        public override bool Apply()
        {
            if (!Check())
                return false;

            // Half price by integer division: a price of 7 gives 3.
            player.Cash += soldBuilding.price / 2;

            // Remove the building from the board
            soldBuilding.GetBuildingSlot().Building = null;
            // The building leaves the board and its owner is cleared. The player's tile stacks are
            // not touched.
            soldBuilding.owner = null;

            return true;
        }
    }


    /// <summary>
    /// This rule checks whether the type of the complex action that is currently in progress 
    /// matches the argument that is passed in.
    /// Used in the PassAction.
    /// </summary>
    public class CheckComplexActionRule : Rule
    {
        private System.Type actionType;

        public CheckComplexActionRule(System.Type actionType)
        {
            this.actionType = actionType;
        }

        public override bool Check()
        {
            // This compares Type references. A null actionType matches only when no complex action
            // is in progress.
            return GameState.Instance.ComplexActionInProgress == actionType;
        }

        public override bool Apply()
        {
            return true;
        }
    }

    /// <summary>
    /// This rule sets or clears the type of complex action that is currently in progress.
    /// If the argument is null, then the rule checks that a complex action is in progress, and
    /// clears the type of complex action that is currently in progress.
    /// </summary>
    public class SetComplexActionRule : Rule
    {
        private System.Type actionType;

        public SetComplexActionRule(System.Type actionType)
        {
            this.actionType = actionType;
        }

        public override bool Check()
        {
            if (actionType == null)
                return GameState.Instance.ComplexActionInProgress != null;
            else
                return GameState.Instance.ComplexActionInProgress == null;
        }

        public override bool Apply()
        {
            // Apply does not call Check; it sets the value as given, and null clears it.
            GameState.Instance.ComplexActionInProgress = actionType;
            return true;
        }
    }

    /// <summary>
    /// This rule flips the shipyard and adjusts the player's income in the appropriate manner.
    /// </summary>
    public class FlipShipyardRule : Rule
    {
        private Player player;
        private Shipyard shipyard;

        public FlipShipyardRule(Player player, Shipyard shipyard)
        {
            this.player = player;
            this.shipyard = shipyard;
        }

        public override bool Check()
        {
            return true;
        }

        public override bool Apply()
        {
            // Check is always true, and Apply adds the income each time it runs.
            player.IncomeTrackPosition += shipyard.income;
            shipyard.Flipped = true;
            return true;
        }
    }
}

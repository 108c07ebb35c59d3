/*
 * Holds the static turn flow and rule checks, which all read and change the shared
 * GameState.Instance singleton. Turns run EndPlayerTurn, then EndGameTurn after the last seat,
 * then BeginNewPlayerTurn. When the first player's hand is empty, the game turn stops with
 * IsEndOfPeriod set, and EndPeriod must then be called to score and move to the next period. The
 * query methods scan every region's slots and Connection.allConnections on each call and keep no
 * state of their own. The parameterless reason methods return an empty list as soon as their
 * matching validity list has any entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace BrassInternals
{
    public class GameLogic
    {
        /// <summary>
        /// Reasons reported by GetDevelopNotPossibleReasons; the first one is returned on its own.
        /// </summary>
        public enum DevelopNotPossibleReasons
        {
            NOTHING_MORE_TO_DEVELOP,
            NO_MONEY_TO_PUCHASE_IRON
        }

        /// <summary>
        /// Values are negative so GetBuildingCost can return one of them in place of a cost;
        /// GetBuildNotPossibleReasons casts any negative cost straight back to this enum, so the
        /// numbers must stay below zero and distinct.
        /// </summary>
        public enum BuildNotPossibleReasons
        {
            /// <summary>
            /// The two NO_CARD values and HAS_BUILDING_CARD_BUT_NOT_IN_PERSONAL_NETWORK are
            /// produced only by the slot-level GetBuildNotPossibleReasons, after the cost checks.
            /// </summary>
            NO_CARD_BUT_CAN_BUILD_WITH_TWO_ACTIONS = -1,
            NO_CARD_AND_CANT_BUILD_WITH_TWO_ACTIONS = -2,
            NO_COAL = -3,
            NO_MONEY = -4,
            NO_MORE_INDUSTRIES_TO_BUILD = -5,
            NO_PLACE_TO_BUILD_INDUSTRY_IN_THE_SLOT = -6,
            NO_MORE_CONNECTIONS_TO_BUILD = -7,
            NO_PLACE_TO_BUILD_CONNECTION = -8,
            /// <summary>
            /// WRONG_TECH_LEVEL comes from CanBuildInPeriod failing; the three numbered variants
            /// come from the earlier fixed tech-level checks in GetBuildingCost.
            /// </summary>
            WRONG_TECH_LEVEL = -9,
            WRONG_TECH_LEVEL__LEVEL_0 = -10,
            WRONG_TECH_LEVEL__LEVEL_1 = -11,
            WRONG_TECH_LEVEL__LEVEL_2 = -12,
            INVALID_INDUSTRY_TYPE = -13,
            MUST_USE_ANOTHER_SLOT = -14,
            NO_PLACE_TO_BUILD_INDUSTRY_ON_BOARD = -15,
            HAS_BUILDING_CARD_BUT_NOT_IN_PERSONAL_NETWORK = -16
        }

        public enum GameType
        {
            LOCAL_GAME,NETWORK_GAME,TUTORIAL_CHAPTER_01, TUTORIAL_CHAPTER_02, TUTORIAL_CHAPTER_03, TUTORIAL_CHAPTER_04, TUTORIAL_CHAPTER_05
            , TUTORIAL_CHAPTER_06, TUTORIAL_CHAPTER_07
        }

        public static bool automaticallyEnterTutorialMenu = false;

        /// <summary>
        /// Reasons from GetLoanNotPossibleReasons; both can be reported together.
        /// </summary>
        public enum LoanNotPossibleReasons
        {
            CARD_DECK_IS_EMPTY,
            INCOME_TOO_LOW
        }

        /// <summary>
        /// Reasons from the three sell-cotton reason methods; a list may hold several of them.
        /// </summary>
        public enum SellCottonNotPossibleReasons
        {
            NO_COTTON_MILL_ON_BOARD,
            NO_UNFLIPPED_PORT,
            NO_MARKET_DEMAND,
            NO_ROUTE_TO_PORT,
            ALREADY_SOLD,
            ALREADY_SHIPPED
        }

        public static GameType TypeOfGame { get; set; }

        public static OnlineGame OnlineGame { get; set; }

        /// <summary>
        /// Must only be called while IsEndOfPeriod is set, which EndGameTurn does when the first
        /// player's hand runs out; otherwise it throws. Passing false makes EndGameTurn score and
        /// advance the period, then pay income, reorder the players and start the next player's
        /// turn itself.
        /// </summary>
        public static void EndPeriod()
        {
            if (!GameState.Instance.IsEndOfPeriod)
            {
                throw new Exception("Can't end period in this state!");
            }
            EndGameTurn(false);
        }

        /// <summary>
        /// Finishes the current player's turn: deals replacement cards, raises the turn-end event
        /// and, if this was the last seat, closes the game turn before handing play on. It returns
        /// at once when there are no players or PlayerTurn is out of range.
        /// </summary>
        public static void EndPlayerTurn()
        {
            if (GameState.Instance.Players == null ||
                GameState.Instance.PlayerTurn >= GameState.Instance.Players.Length) return;
            
            Player currentPlayer = GameState.Instance.Players[GameState.Instance.PlayerTurn];
            int numberOfCardToBeDealt = 0;
            // Cards are dealt only while the deck has any. The count is 1 on game turn 0, 0 when
            // GameTurn equals the period's total minus one, and 2 otherwise. With 4 players the
            // total is 8, so GameTurn 7 deals none and GameTurn 3 deals 2.
            if (GameState.Instance.CardDeck.Count > 0)
            {
                if (GameState.Instance.GameTurn == 0)
                {
                    numberOfCardToBeDealt = 1;
                }
                else if (GameState.Instance.GameTurn == (GetTotalNumberOfTurns(GameState.Instance.Players.Length) - 1))
                {
                    numberOfCardToBeDealt = 0;
                }
                else
                {
                    numberOfCardToBeDealt = 2;
                }

                GameState.Instance.DealCards(currentPlayer, numberOfCardToBeDealt);
            }

            // The event receives the count actually chosen, which stays 0 when the deck was empty.
            GameStateEvents.OnPlayerTurnEnd(currentPlayer, numberOfCardToBeDealt);

            // Only the last index of the Players array closes the game turn. A false result means
            // the period has ended; no next turn starts until EndPeriod runs.
            if (GameState.Instance.PlayerTurn == GameState.Instance.Players.Length - 1)
            {
                if (!EndGameTurn(true))
                {
                    return;
                }
            }

            BeginNewPlayerTurn();
        }

        /// <summary>
        /// Advances PlayerTurn cyclically; with 4 players, seat 3 wraps to 0. Because Players was
        /// just reordered by EndGameTurn, seat 0 is then the player who spent least.
        /// </summary>
        private static void BeginNewPlayerTurn()
        {
            int pT = (GameState.Instance.PlayerTurn + 1);
            GameState.Instance.PlayerTurn = pT % GameState.Instance.Players.Length;
            // One action on game turn 0 and two afterwards. When turn 0 closes, GameTurn is
            // already 1 by the time this runs, so the next turn's first player gets 2.
            GameState.Instance.Actions = GameState.Instance.GameTurn == 0 ? 1 : 2;

            Player nextPlayer = GameState.Instance.Players[GameState.Instance.PlayerTurn];
            GameStateEvents.OnPlayerTurnStart(nextPlayer);
            // A player who starts with negative cash and still owns buildings enters the
            // bankruptcy sell flow through ComplexActionInProgress. Negative cash with no
            // buildings starts no such flow.
            if (nextPlayer.Cash < 0 && GetBuildingsOwnedBy(nextPlayer).Count > 0)
            {
                GameState.Instance.ComplexActionInProgress = typeof(BankrupcySellBuildingAction);
            }
        }

        /// <summary>
        /// With stopOnPeriodEnd true, the normal end of a round, it raises the game-turn event. If
        /// Players[0] has no cards, it only sets IsEndOfPeriod and returns false. With false, which
        /// comes from EndPeriod, an empty hand first scores and advances the period. Both paths
        /// then increment GameTurn, reorder the players, pay income and return true.
        /// </summary>
        private static bool EndGameTurn(bool stopOnPeriodEnd)
        {
            if (stopOnPeriodEnd)
            {
                GameStateEvents.OnGameTurnEnd();

                // Only the hand of Players[0] is examined to decide that the period is over.
                if (GameState.Instance.Players[0].hand.Count == 0)
                {
                    GameState.Instance.IsEndOfPeriod = true;
                    return false;
                }
            }
            else if (GameState.Instance.Players[0].hand.Count == 0)
            {
                EndPeriodInternal();
            }

            // GameTurn keeps counting across periods; GetCurrentTurnNumber takes it modulo the
            // period length.
            GameState.Instance.GameTurn++;

            //Sort the players with bubble sort (only swapping so it ends it a little
            //bit earlier than with the typical bubble sort stopping criteria
            Player[] players = GameState.Instance.Players;
            // Bubble sort ascending by CashSpent, done in place on the GameState array, so seat
            // order for the next game turn follows spending and ties keep their previous order.
            // Each pass pushes the largest remaining value to the end, and the sort stops after a
            // pass with no swap. For example, 5, 2, 2 becomes 2, 2, 5 in one pass, and the second
            // pass makes no swap.
            bool performedSwap = true;
            for (int i = 1; i <= players.Length && performedSwap; i++)
            {
                performedSwap = false;
                for (int j = 0; j < players.Length - i; j++)
                {
                    if (players[j + 1].CashSpent < players[j].CashSpent)
                    {
                        Player p = players[j];
                        players[j] = players[j + 1];
                        players[j + 1] = p;
                        performedSwap = true;
                    }
                }
            }

            // Income is paid and CashSpent reset for every player, except once Period has reached
            // Endgame. CashSpent must be read by the sort above before it is cleared here.
            if (GameState.Instance.Period != Periods.Endgame)
            {
                foreach (Player p in GameState.Instance.Players)
                {
                    p.Cash += p.Income;
                    p.CashSpent = 0;
                }
            }

            // On the stopOnPeriodEnd path, EndPlayerTurn starts the next turn itself, so it is
            // started here only for the EndPeriod path.
            if (!stopOnPeriodEnd)
            {
                BeginNewPlayerTurn();
            }
            return true;
        }

        /// <summary>
        /// Scores the period into the per-player parts and adds them to the running VP. Industry,
        /// connection and cash parts are reset first. Flipped owned buildings give their VP to
        /// their owner, each owned link is scored and then handed back as a token, and in rail cash
        /// is converted too.
        /// </summary>
        private static void CalculateVPs()
        {
            //Calculate VPs
            foreach (Player p in GameState.Instance.Players)
            {
                p.VPIndustry = 0;
                p.VPConnections = 0;
                p.VPCash = 0;
            }

            foreach (Region r in GameState.Instance.Regions)
            {
                // Starts at the region's ExtraVP and grows by one per flipped, owned building. The
                // value is reused as this end's share for every link leaving the region.
                int industriesInRegion = r.ExtraVP;
                foreach (BuildingSlot slot in r.Slots)
                {
                    if (slot.Building != null && slot.Building.Flipped && slot.Building.owner != null)
                    {
                        slot.Building.owner.VPIndustry += slot.Building.VP
                            ;

                        GameStateEvents.OnPlayerVPIndustryChanged(slot.Building.owner, slot.Building.VP
                           , slot.Building);
                        industriesInRegion++;
                    }
                }

                // Owner is cleared right after a link is scored, so a link met again from its
                // other region is skipped on that second visit.
                foreach (Connection link in r.Connections)
                {
                    if (link.Owner != null)
                    {
                        Region other = link.GetOtherEnd(r);
                        int industriesInOtherEnd = other.ExtraVP;
                        foreach (BuildingSlot slot in other.Slots)
                        {
                            if (slot.Building != null && slot.Building.Flipped && slot.Building.owner != null)
                            {
                                industriesInOtherEnd = industriesInOtherEnd + 1;
                            }
                        }

                        // For example, this region has ExtraVP 0 and two flipped buildings (2),
                        // and the other end has ExtraVP 2 and one flipped building (3), so the
                        // owner gains 5. The event fires only for a nonzero total, but the token
                        // is returned either way.
                        int totalConnectionVPs = industriesInRegion + industriesInOtherEnd;
                        if (totalConnectionVPs != 0)
                        {
                            link.Owner.VPConnections += totalConnectionVPs;

                            GameStateEvents.OnPlayerVPConnectionChanged(link.Owner,
                                totalConnectionVPs, link);
                        }
                        // Returning the token and clearing Owner leaves the board free of owned
                        // links for the next period.
                        link.Owner.ConnectionTokens = link.Owner.ConnectionTokens + 1;
                        link.Owner = null;
                    }
                }
            }

            //set VppCash normally if in rail, and 0 in canal
            //Cash to VP: 10 cash for 1 VP
            foreach (Player p in GameState.Instance.Players)
            {
                // Rail only: one VP per 10 cash by integer division, so 47 cash gives 4 and
                // negative cash gives 0. In canal, VPCash stays at the 0 set at the start.
                if (GameState.Instance.Period == Periods.Rail)
                {
                    if (p.Cash > 0)
                    {
                        p.VPCash = p.Cash / 10;
                    }
                    else
                    {
                        p.VPCash = 0;
                    }
                }
                // VP accumulates across periods, while the three parts hold only this scoring.
                p.VP = p.VP + p.VPIndustry + p.VPConnections + p.VPCash;
            }
        }

        /// <summary>
        /// Scoring runs first, while the old period's buildings and links are still in place. Then
        /// Period moves to the next enum value and routes are rebuilt for it.
        /// </summary>
        private static void EndPeriodInternal()
        {
            GameState.Instance.IsEndOfPeriod = false;
            CalculateVPs();
            GameState.Instance.Period = (Periods)(((int)GameState.Instance.Period) + 1);

            Connection.InitRoutes();

            if (GameState.Instance.Period == Periods.Rail)
            {
                foreach (Region r in GameState.Instance.Regions)
                {
                    foreach (BuildingSlot slot in r.Slots)
                    {
                        // On entering rail, every building below tech level 2 is cleared from its
                        // slot; level 2 and up stay.
                        if (slot.Building != null && slot.Building.techLvl < 2)
                        {
                            slot.Building = null;
                        }
                    }
                }

                // Cotton demand goes back to the last index of cottonDemandTrack.
                GameState.Instance.CottonDemand = GameState.cottonDemandTrack.Length -1;

                // Discarded and removed cards go back into the deck, and discarded distant-market
                // cards back into theirs, before both decks are shuffled. The lists are cleared
                // only after being iterated.
                foreach (Card c in GameState.Instance.DiscardedCards)
                {
                    GameState.Instance.CardDeck.Push(c);
                }

                GameState.Instance.DiscardedCards.Clear();

                foreach (Card c in GameState.Instance.RemovedCards)
                {
                   GameState.Instance.CardDeck.Push(c);
                }

                GameState.Instance.RemovedCards.Clear();

                foreach (DistantMarketCard dmc in GameState.Instance.DiscardedDMCards)
                {
                   GameState.Instance.DMCards.Push(dmc);
                }
                GameState.Instance.DiscardedDMCards.Clear();

                GameState.Instance.ShuffleCards();
                GameState.Instance.ShuffleDistantMarketCards();

                //Remove one set of cards, depending on the number of players
                int removed = GameState.Instance.Players.Length == 4 ? 2 : 6;
                for(int i = removed; i > 0; i--)
                {
                     GameState.Instance.RemovedCards.Add(GameState.Instance.CardDeck.Pop());
                }

                foreach (Player p in GameState.Instance.Players)
                {
                     GameState.Instance.DealCards(p, 8);
                }
            }
        }

        /// <summary>
        /// Return player instance with the given color, or null if not found
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="players"></param>
        /// <param name="color"></param>
        /// <returns></returns>
        public static T GetPlayerByColor<T>(T[] players, string color) where T : Player
        {
            foreach (T p in players)
            {
                // Ordinal, case-insensitive match; the first match in array order wins.
                if (p.Color.Equals(color, StringComparison.OrdinalIgnoreCase))
                {
                    return p;
                }
            }
            return null;
        }



        /// <summary>
        /// Check if the game has ended
        /// </summary>
        /// <returns></returns>
        public static bool IsEndOfGame()
        {
            return GameState.Instance.Period == Periods.Endgame;
        }

        /// <summary>
        /// Check if it's the AI player's turn
        /// </summary>
        /// <returns></returns>
        public static bool IsAIPlayerTurn()
        {
            return false;
        }

        /// <summary>
        /// Return the current player.
        /// </summary>
        /// <returns></returns>
        public static Player CurrentPlayer()
        {
            // Indexes Players by PlayerTurn with no range check. EndGameTurn reorders Players in
            // place, so the same index can name another player after a game turn closes.
            return GameState.Instance.Players[GameState.Instance.PlayerTurn];
        }

        /// <summary>
        /// Returns a sorted list of players by final victory score, or null if the game is not yet over.
        /// The player with the most VP's adn the greatest income and cash on hand is first.
        /// </summary>
        /// <returns></returns>
        public static List<Player> GetPlayersInWinningOrder()
        {
            // Selection by repeated scan: each pass picks the leader by VP, then Income, then
            // Cash, and a full tie keeps the earlier player. For example, A has 40 VP and income
            // 10 while B has 40 VP and income 12, so B comes first. Works on a copy, so GameState
            // order is untouched.
            if (GameState.Instance.Period != Periods.Endgame)
            {
                return null;
            }

            List<Player> allPlayers = new List<Player>(GameState.Instance.Players);
            List<Player> sortedPlayers = new List<Player>();
            while (allPlayers.Count > 0)
            {
                Player leadingPlayer = allPlayers[0];
                for (int i = 1; i < allPlayers.Count; i++)
                {
                    if (allPlayers[i].VP > leadingPlayer.VP)
                    {
                        leadingPlayer = allPlayers[i];
                    }
                    else if (allPlayers[i].VP == leadingPlayer.VP)
                    {
                        if (allPlayers[i].Income > leadingPlayer.Income)
                        {
                            leadingPlayer = allPlayers[i];
                        }
                        else if (allPlayers[i].Income == leadingPlayer.Income
                            && allPlayers[i].Cash > leadingPlayer.Cash)
                        {
                            leadingPlayer = allPlayers[i];
                        }
                    }
                }
                sortedPlayers.Add(leadingPlayer);
                allPlayers.Remove(leadingPlayer);
            }

            return sortedPlayers;
        }

        public static List<Player> GetPlayersInMoneyOrder()
        {
            List<Player> allPlayers = new List<Player>(GameState.Instance.Players);
            // Descending by cash through a negated CompareTo. List.Sort is not stable, so players
            // with equal cash may come out in either order.
            allPlayers.Sort((first, second) => 
            {
                return -first.Cash.CompareTo(second.Cash);
            });

            return allPlayers;
        }

        public static List<Player> GetPlayersInIncomeOrder()
        {
            List<Player> allPlayers = new List<Player>(GameState.Instance.Players);
            allPlayers.Sort((first, second) =>
            {
                return -first.Income.CompareTo(second.Income);
            });

            return allPlayers;
        }

        /// <summary>
        /// One VP per flipped, owned building at each end, plus 2 for each end that is a
        /// BorderRegion or has no slots. ExtraVP is not added here. For example, R1 with two
        /// flipped buildings and R2 a border region gives 2 + 2 = 4.
        /// </summary>
        public static int CalculateVPsForConnection(Connection connection)
        {
            int VPs = 0;
            foreach (BuildingSlot s in connection.R1.Slots)
            {
                if (s.Building != null && s.Building.Flipped && s.Building.owner != null)
                {
                    VPs = VPs + 1;

                }
            }
            foreach (BuildingSlot s in connection.R2.Slots)
            {
                if (s.Building != null && s.Building.Flipped && s.Building.owner != null)
                {
                    VPs = VPs + 1;

                }
            }

            //If the connection is open to the border,
            //add two VPs for the connection
            if (connection.R1 is BorderRegion || connection.R1.Slots.Length == 0)
            {
                VPs = VPs + 2;
            }
            if (connection.R2 is BorderRegion || connection.R2.Slots.Length == 0)
            {
                VPs = VPs + 2;
            }
            return VPs;
        }

        /// <summary>
        /// Upper bound for a link: each end adds its slot count, or 2 when it is a border region or
        /// has no slots. For example, a 3-slot region linked to a border region gives 5.
        /// </summary>
        public static int CalculateMaxVPsForConnection(Connection connection)
        {
            int VPs = 0;

            //If the connection is open to the border,
            //add two VPs for the connection
            if (connection.R1 is BorderRegion || connection.R1.Slots.Length == 0)
            {
                VPs += 2;
            }
            else
            {
                VPs += connection.R1.Slots.Length;
            }
            if (connection.R2 is BorderRegion || connection.R2.Slots.Length == 0)
            {
                VPs += 2;
            }
            else
            {
                VPs += connection.R2.Slots.Length;
            }
            return VPs;
        }

        /// <summary>
        /// Currently checks that the player is not erroneously trying to place a building on a slot
        /// where a building of his already exists, and that the player can afford the building.
        /// </summary>
        /// <param name="slot"></param>
        /// <param name="t"></param>
        /// <returns></returns>
        internal static bool CanBuild(BuildingSlot slot, Type t)
        {
            // A negative cost is a reason code and fails before the cash test. The player's next
            // building must exist, since instance -1 means none is left. In canal,
            // NoOwnedBuildingsRule must also pass for the slot.
            int cost = GetBuildingCost(slot, t);

            if (cost < 0)
            {
                return false;
            }
            else if (CurrentPlayer().Cash < cost)
            {
                return false;
            }

            Building nextBuilding = CurrentPlayer().GetTopBuilding(t);

            if (nextBuilding.instance == -1)
            {
                return false;
            }

            if (GameState.Instance.Period == Periods.Canal)
            {
                return new NoOwnedBuildingsRule(CurrentPlayer(), slot.GetRegion(), slot).Check();
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Returns the full cash price of placing the player's next building of type t here, or the
        /// first failing reason as a negative number. The order is: occupied slot that cannot be
        /// upgraded, slot type, tech levels left, fixed level rules, CanBuildInPeriod, the Port
        /// slot rule, then coal and iron pricing.
        /// </summary>
        private static int GetBuildingCost(BuildingSlot slot, Type t)
        {

            if (slot.Building != null && !CanUpgrade(slot, t))
            {
                return (int)BuildNotPossibleReasons.NO_PLACE_TO_BUILD_INDUSTRY_IN_THE_SLOT;
            }
            else if (!slot.CanBuild(t))
            {
                return (int)BuildNotPossibleReasons.INVALID_INDUSTRY_TYPE;
            }
            else if (CurrentPlayer().GetCurrentTechLevel(t) < 0)
            {
                return (int)BuildNotPossibleReasons.NO_MORE_INDUSTRIES_TO_BUILD;
            }

            Building nextBuilding = CurrentPlayer().GetTopBuilding(t);

            // Level 0 is never buildable, level 1 is refused in rail, and a level-2 Shipyard is
            // refused in canal.
            if (nextBuilding.techLvl == 0)
            {
                return (int)BuildNotPossibleReasons.WRONG_TECH_LEVEL__LEVEL_0;
            }
            else if (GameState.Instance.Period == Periods.Rail && nextBuilding.techLvl == 1)
            {
                return (int)BuildNotPossibleReasons.WRONG_TECH_LEVEL__LEVEL_1;
            }
            else if (nextBuilding is Shipyard && GameState.Instance.Period == Periods.Canal && nextBuilding.techLvl == 2)
            {
                return (int)BuildNotPossibleReasons.WRONG_TECH_LEVEL__LEVEL_2;
            }
            if (!nextBuilding.CanBuildInPeriod(GameState.Instance.Period))
            {
                return (int)BuildNotPossibleReasons.WRONG_TECH_LEVEL;
            }

            // Ports also need ValidPortSlotRule to accept this slot for the player's next Port.
            if (t == typeof(Port))
            {
                if(!new ValidPortSlotRule(CurrentPlayer().GetTopBuilding(t) as Port, slot).Check())
                {
                    return (int)BuildNotPossibleReasons.MUST_USE_ANOTHER_SLOT;
                }
            }

            int cost = nextBuilding.price;
            // One unit of coal is priced from the first source GetValidCoalSources returns for the
            // slot's region. No source at all fails with NO_COAL.
            if (nextBuilding.needsCoal)
            {
                List<ICoalSource> coalSources = GetValidCoalSources(new Region[] { slot.GetRegion() });
                if (coalSources.Count == 0)
                {
                    return (int)BuildNotPossibleReasons.NO_COAL;
                }
                cost = cost + coalSources[0].CoalPrice(1);
            }
            // Iron adds IronPrice only when no unflipped IronWorks exists anywhere. For example,
            // price 12, coal 2, no active iron works and IronPrice 3 give 17.
            if (nextBuilding.needsIron)
            {
                List<IronWorks> validIron = GetAllActiveIronWorks();
                if (validIron.Count == 0)
                {
                    cost = cost + GameState.Instance.IronPrice;
                }
            }
            return cost;
        }



        /// <summary>
        /// Checks if a given building can be upgraded to a level higher than its current level in the given slot
        /// </summary>
        /// <param name="slot"> The slot containing the building that is to be upgraded</param>
        /// <param name="t"> The type of building being checked</param>
        /// <returns> True if the building can be upgraded, false otherwise</returns>
        private static bool CanUpgrade(BuildingSlot slot, Type t)
        {
            if (slot.Building == null || !(slot.Building.GetType().Equals(t)))
            {
                return false;
            }

            // Another player's building can be replaced only if it is a CoalMine or IronWorks. For
            // that resource, demand must be 8 or more and no unflipped building of that kind may
            // remain on the board.
            if (slot.Building.owner != CurrentPlayer())
            {
                if ((t != typeof(CoalMine)) && (t != typeof(IronWorks)))
                {
                    return false;
                }

                bool coalDemand = GameState.Instance.CoalDemand < 8;
                bool anyCoalAvailable = GetAllActiveCoalMines().Count > 0;
                if (t == typeof(CoalMine))
                {
                    if (coalDemand || anyCoalAvailable)
                    {
                        return false;
                    }
                }

                bool ironDemand = GameState.Instance.IronDemand < 8;
                bool anyIronAvailable = GetAllActiveIronWorks().Count > 0;
                if (t == typeof(IronWorks))
                {
                    if (ironDemand || anyIronAvailable)
                    {
                        return false;
                    }
                }
            }

            // The player's current tech level for t must be higher than the building already in
            // the slot; equal levels cannot replace each other.
            return slot.Building.techLvl < CurrentPlayer().GetCurrentTechLevel(t);
        }

        /// <summary>
        /// Hand cards usable for this slot: region cards naming the slot's region, and building
        /// cards that pass CanBuildInRegionRule and whose type the slot accepts. The result is in
        /// hand order.
        /// </summary>
        private static List<Card> GetValidCardsForBuildingInSlot(BuildingSlot slot)
        {
            List<Card> result = new List<Card>();
            Region region = slot.GetRegion();
            foreach (Card c in CurrentPlayer().hand)
            {
                if (c is RegionCard && ((RegionCard)c).TargetRegion == region)
                {
                    result.Add(c);
                }
                if (c is BuildingCard && (new CanBuildInRegionRule(CurrentPlayer(), region, c).Check()) && slot.CanBuild(((BuildingCard)c).BuildingType))
                {
                    result.Add(c);
                }
            }

            return result;
        }

        /// <summary>
        /// Base link price: 3 outside rail, 5 in rail, and 10 in rail while ComplexActionInProgress
        /// is already BuildLinkAction. Coal is priced separately by the callers.
        /// </summary>
        public static int GetBaseConnectionCost()
        {
            int cost = 3;
            if (GameState.Instance.Period == Periods.Rail)
            {
                if (GameState.Instance.ComplexActionInProgress == typeof(BuildLinkAction))
                {
                    cost = 10;
                }
                else
                {
                    cost = 5;
                }
            }
            return cost;
        }

        /// <summary>
        /// Canal accepts only Channel links and rail only Rail links; no link is buildable in any
        /// other period.
        /// </summary>
        private static bool IsConnectionBuildableInCurrentPeriod(Connection c)
        {
            if (GameState.Instance.Period == Periods.Canal && c.IsType(ConnectionTypes.Channel))
            {
                return true;
            }
            else if (GameState.Instance.Period == Periods.Rail && c.IsType(ConnectionTypes.Rail))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// For one building type, collects slots where some usable card allows it and CanBuild
        /// succeeds. The break stops checking more cards once the slot is added, so each slot
        /// appears once.
        /// </summary>
        internal static List<BuildingSlot> GetValidBuildingSlotsForBuildAction(Type buildingType)
        {
            List<BuildingSlot> result = new List<BuildingSlot>();

            foreach (Region r in GameState.Instance.Regions)
            {
                foreach (BuildingSlot s in r.Slots)
                {
                    List<Card> cardsInHand = GetValidCardsForBuildingInSlot(s);
                    foreach (Card c in cardsInHand)
                    {
                        if (c is BuildingCard && buildingType == (c as BuildingCard).BuildingType
                            && (new CanBuildInRegionRule(CurrentPlayer(), r, c).Check()))
                        {
                            if (GameLogic.CanBuild(s, buildingType))
                            {
                                result.Add(s);
                                break;
                            }
                        }
                        else if (c is RegionCard)
                        {
                            if (GameLogic.CanBuild(s, buildingType))
                            {
                                result.Add(s);
                                break;
                            }
                        }
                    }
                }
            }

            return result;
        }

        public static BuildingSlot GetBuildingSlot(string unityID)
        {
            // The as cast returns null when the object found for the ID is not a BuildingSlot; the
            // lookups below behave the same for their own types.
            return GameState.FindObject(unityID) as BuildingSlot;
        }

        public static Building GetBuilding(string unityID)
        {
            return GameState.FindObject(unityID) as Building;
        }

        public static Card GetCard(string unityID)
        {
            return GameState.FindObject(unityID) as Card;
        }

        public static Connection GetConnection(string unityID)
        {
            return GameState.FindObject(unityID) as Connection;
        }

        public static Region GetRegion(string regionName)
        {
            // Matches the name with an ordinal, case-insensitive comparison and returns null when
            // no region matches.
            foreach (Region r in GameState.Instance.Regions)
            {
                if (r.Name.Equals(regionName, StringComparison.OrdinalIgnoreCase))
                {
                    return r;
                }
            }
            return null;
        }

        /// <summary>
        /// Creates new instances of every level of the given building's type, with the same owner.
        /// Shipyard uses levels 0 to 2, the other four types 1 to 4, and any other type gives an
        /// empty list.
        /// </summary>
        public static List<Building> GetTopIndustriesForEachTechLevel(Building building)
        {
            Type t = building.GetType();
            Player owner = building.owner;
            List<Building> results = new List<Building>();
            if (typeof(CottonMill).Equals(t))
            {
                results.Add(CottonMill.Create(1, owner));
                results.Add(CottonMill.Create(2, owner));
                results.Add(CottonMill.Create(3, owner));
                results.Add(CottonMill.Create(4, owner));
            }
            else if (typeof(Port).Equals(t))
            {
                results.Add(Port.Create(1, owner));
                results.Add(Port.Create(2, owner));
                results.Add(Port.Create(3, owner));
                results.Add(Port.Create(4, owner));
            }
            else if (typeof(CoalMine).Equals(t))
            {
                results.Add(CoalMine.Create(1, owner));
                results.Add(CoalMine.Create(2, owner));
                results.Add(CoalMine.Create(3, owner));
                results.Add(CoalMine.Create(4, owner));
            }
            else if (typeof(IronWorks).Equals(t))
            {
                results.Add(IronWorks.Create(1, owner));
                results.Add(IronWorks.Create(2, owner));
                results.Add(IronWorks.Create(3, owner));
                results.Add(IronWorks.Create(4, owner));
            }
            else if (typeof(Shipyard).Equals(t))
            {
                results.Add(Shipyard.Create(0, owner));
                results.Add(Shipyard.Create(1, owner));
                results.Add(Shipyard.Create(2, owner));
            }
            return results;
        }

        /// <summary>
        /// Fixed counts per type; only CoalMine depends on the level, with 1 at level 1 and 2
        /// otherwise. Unknown types give 0.
        /// </summary>
        public static int GetTotalNumberOfIndustriesOnTechLevel(Type buildingType, int industryTechLevel)
        {
            if (typeof(CottonMill).Equals(buildingType))
            {
                return 3;
            }
            else if (typeof(Port).Equals(buildingType))
            {
                return 2;
            }
            else if (typeof(CoalMine).Equals(buildingType))
            {
                if (industryTechLevel == 1)
                {
                    return 1;
                }
                else
                {
                    return 2;
                }
            }
            else if (typeof(IronWorks).Equals(buildingType))
            {
                return 1;
            }
            else if (typeof(Shipyard).Equals(buildingType))
            {
                return 2;
            }
            return 0;
        }

        public static List<CoalMine> GetAllActiveCoalMines()
        {
            return GetActiveBuildings<CoalMine>(false);
        }

        public static List<IronWorks> GetAllActiveIronWorks()
        {
            return GetActiveBuildings<IronWorks>(false);
        }

        public static List<CottonMill> GetActiveCottonMillsOwnByCurrentPlayer()
        {
            return GetActiveBuildings<CottonMill>(true);
        }

        /// <summary>
        /// Active means placed in a slot and not yet flipped. With onlyForCurrentPlayer true,
        /// buildings owned by anyone else are skipped.
        /// </summary>
        public static List<T> GetActiveBuildings<T>(bool onlyForCurrentPlayer) where T : Building
        {
            List<T> results = new List<T>();
            foreach (Region r in GameState.Instance.Regions)
            {
                foreach (BuildingSlot s in r.Slots)
                {
                    if (s.Building != null && s.Building is T)
                    {
                        if (!(s.Building as T).Flipped)
                        {
                            if (onlyForCurrentPlayer)
                            {
                                if (s.Building.owner != CurrentPlayer())
                                {
                                    continue;
                                }
                            }
                            results.Add(s.Building as T);
                        }
                    }
                }
            }
            return results;
        }

        /// <summary>
        /// For each destination region, takes its nearest mines and their route length, measured
        /// from the first mine in that list, and keeps only the shortest length seen. Ties across
        /// regions are merged, so one mine can appear twice. For example, if R1's mines are 2 steps
        /// away and R2's are 1, only R2's remain.
        /// </summary>
        public static List<CoalMine> GetClosestActiveCoalMinesOnMap(Region[] destRegions)
        {
            List<CoalMine> results = new List<CoalMine>();
            int shortestDistance = int.MaxValue;
            foreach (Region destRegion in destRegions)
            {
                List<CoalMine> mines = destRegion.GetNearestCoalMines();
                if (mines.Count > 0)
                {
                    int distance = mines[0].GetRegion().GetRouteTo(destRegion).Count;
                    if (distance > shortestDistance)
                    {
                        continue;
                    }
                    else if (distance < shortestDistance)
                    {
                        shortestDistance = distance;
                        results.Clear();
                    }
                    results.AddRange(mines.ToArray());
                }
            }
            return results;
        }

        public static List<Port> GetAllPorts()
        {
            List<Port> results = new List<Port>();
            foreach (Region r in GameState.Instance.Regions)
            {
                foreach (BuildingSlot s in r.Slots)
                {
                    if (s.Building != null && s.Building is Port)
                    {
                        results.Add(s.Building as Port);
                    }
                }
            }
            return results;
        }

        /// <summary>
        /// Same scan as GetAllPorts but leaves out flipped ports.
        /// </summary>
        public static List<Port> GetUnflippedPorts()
        {
            List<Port> results = new List<Port>();
            foreach (Region r in GameState.Instance.Regions)
            {
                foreach (BuildingSlot s in r.Slots)
                {
                    if (s.Building != null && s.Building is Port && !s.Building.Flipped)
                    {
                        results.Add(s.Building as Port);
                    }
                }
            }
            return results;
        }


        /// <summary>
        /// Every placed building whose owner is the given player, flipped or not;
        /// BeginNewPlayerTurn uses it to decide on the bankruptcy flow.
        /// </summary>
        public static List<Building> GetBuildingsOwnedBy(Player player)
        {
            List<Building> results = new List<Building>();
            foreach (Region region in GameState.Instance.Regions)
            {
                foreach (BuildingSlot slot in region.Slots)
                {
                    if (slot.Building != null && slot.Building.owner == player)
                    {
                        results.Add(slot.Building);
                    }
                }
            }
            return results;
        }

        /// <summary>
        /// Like the typed overload but for any type: a building card tries its own type, and a
        /// region card tries every type in the slot's ValidBuildings until one passes CanBuild.
        /// </summary>
        public static List<BuildingSlot> GetValidBuildingSlotsForBuildAction()
        {
            List<BuildingSlot> result = new List<BuildingSlot>();

            foreach (Region r in GameState.Instance.Regions)
            {
                foreach (BuildingSlot s in r.Slots)
                {
                    List<Card> cardsInHand = GetValidCardsForBuildingInSlot(s);
                    foreach (Card c in cardsInHand)
                    {
                        if (c is BuildingCard && (new CanBuildInRegionRule(CurrentPlayer(), r, c).Check()))
                        {
                            if (GameLogic.CanBuild(s, ((BuildingCard)c).BuildingType))
                            {
                                result.Add(s);
                                break;
                            }
                        }
                        else if (c is RegionCard)
                        {
                            foreach (Type t in s.ValidBuildings)
                            {
                                if (GameLogic.CanBuild(s, t))
                                {
                                    result.Add(s);
                                    break;
                                }
                            }
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Sources are the current player's unflipped cotton mills that have at least one valid
        /// destination port.
        /// </summary>
        public static List<BuildingSlot> GetValidBuildingSlotsForSellCottonSource()
        {
            List<BuildingSlot> results = new List<BuildingSlot>();
            Player currentPlayer = CurrentPlayer();

            foreach (Region region in GameState.Instance.Regions)
            {
                foreach (BuildingSlot slot in region.GetMatchingSlots(typeof(CottonMill)))
                {
                    if (slot.Building is CottonMill && slot.Building.owner == currentPlayer &&
                        !slot.Building.Flipped && GameLogic.GetValidBuildingSlotsForSellCottonDestination(slot.Building as CottonMill).Count > 0)
                    {
                        results.Add(slot);
                    }
                }
            }
            return results;
        }

        /// <summary>
        /// A reachable port is a destination when it is unflipped, and any reachable port qualifies
        /// while cotton demand is above 0.
        /// </summary>
        public static List<BuildingSlot> GetValidBuildingSlotsForSellCottonDestination(CottonMill cottonMill)
        {
            List<BuildingSlot> results = new List<BuildingSlot>();
            Region cottonMillRegion = cottonMill.GetRegion();

            List<Port> reachablePorts = cottonMillRegion.GetReachablePorts();

            foreach (Port port in reachablePorts)
            {
                if (!port.Flipped || GameState.Instance.CottonDemand > 0)
                {
                    results.Add(port.GetBuildingSlot());
                }
            }
            return results;
        }

        /// <summary>
        /// Nearest mines are chosen as in GetClosestActiveCoalMinesOnMap. Only when none is found
        /// are the ports reachable from the destinations offered, each once. Callers price coal
        /// from element 0, so the order matters.
        /// </summary>
        public static List<ICoalSource> GetValidCoalSources(Region[] destRegions)
        {
            List<ICoalSource> results = new List<ICoalSource>();
            int shortestDistance = int.MaxValue;
            foreach (Region destRegion in destRegions)
            {
                List<CoalMine> mines = destRegion.GetNearestCoalMines();
                if (mines.Count > 0)
                {
                    int distance = mines[0].GetRegion().GetRouteTo(destRegion).Count;
                    if (distance > shortestDistance)
                    {
                        continue;
                    }
                    else if (distance < shortestDistance)
                    {
                        shortestDistance = distance;
                        results.Clear();
                    }
                    results.AddRange(mines.ToArray());
                }
            }
            if (results.Count == 0)
            {
                foreach (Region destRegion in destRegions)
                {
                    foreach (Port port in destRegion.GetReachablePorts())
                    {
                        if (!results.Contains(port))
                        {
                            results.Add(port);
                        }
                    }
                }
            }
            return results;
        }

        public static List<Connection> GetValidConnectionSlots()
        {
            List<Connection> results = new List<Connection>();

            Player currentPlayer = GameState.Instance.Players[GameState.Instance.PlayerTurn];
            int connectionCost = GetBaseConnectionCost();

            // DISALLOW continuation of build link action
            if (GameState.Instance.ComplexActionInProgress != null && GameState.Instance.ComplexActionInProgress != typeof(BuildLinkAction))
            {
                return results;
            }
            // No tokens left, or too little cash for the base price, rules out every link before
            // the scan.
            if (currentPlayer.ConnectionTokens <= 0 || currentPlayer.Cash < connectionCost)
            {
                return results;
            }

            foreach (Connection c in Connection.allConnections)
            {
                if (c.IsActive || !IsConnectionBuildableInCurrentPeriod(c))
                {
                    continue;
                }

                ICoalSource validCoalSource = null;
                // In rail, a link also needs a coal source for either end, and its first source is
                // handed to the legality check.
                if (GameState.Instance.Period == Periods.Rail)
                {
                    List<ICoalSource> validSources = GetValidCoalSources(new Region[] { c.R1, c.R2 });
                    if (validSources.Count > 0)
                    {
                        validCoalSource = validSources[0];
                    }
                    else
                    {
                        continue;
                    }
                }

                Card c1 = null;
                // Outside a complex action, the first card in hand stands in as the discard.
                // During a link action no card is passed, and final legality is left to
                // BuildLinkAction.IsLegal.
                if (GameState.Instance.ComplexActionInProgress == null && currentPlayer.hand.Count > 0)
                {
                    c1 = currentPlayer.hand[0];
                }

                Action a = new BuildLinkAction(c1, currentPlayer, c.R1, c.R2, validCoalSource);
                if (a.IsLegal())
                {
                    results.Add(c);
                }
            }
            return results;
        }

        public static List<Card> GetValidCardsForBuildAction(Building building, BuildingSlot buildingSlot)
        {
            List<Card> result = new List<Card>();
            // Only when CanBuild passes are cards returned: region cards for the slot's region,
            // and building cards of the same type that pass CanBuildInRegionRule. Any card that is
            // not a RegionCard is cast to BuildingCard.
            if (CanBuild(buildingSlot, building.GetType()))
            {
                Region r = buildingSlot.GetRegion();

                foreach (Card c in CurrentPlayer().hand)
                {
                    if (c is RegionCard)
                    {
                        if (((RegionCard)c).TargetRegion == r)
                        {
                            result.Add(c);
                        }
                    }
                    else if (((BuildingCard)c).BuildingType == building.GetType()
                        && (new CanBuildInRegionRule(CurrentPlayer(), buildingSlot.GetRegion(), c).Check()))
                    {
                        result.Add(c);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Collects every reason for one slot and building. A negative cost maps straight to its
        /// enum value, or a cost above cash gives NO_MONEY. In canal, a NoOwnedBuildingsRule
        /// failure is added as well. A null building, or one with instance -1, gives only
        /// NO_MORE_INDUSTRIES_TO_BUILD.
        /// </summary>
        public static List<BuildNotPossibleReasons> GetBuildNotPossibleReasons(BuildingSlot buildingSlot, Building building)
        {
            List<BuildNotPossibleReasons> res = new List<BuildNotPossibleReasons>();

            if (building != null && building.instance != -1)
            {
                int nextBuildingCost = GetBuildingCost(buildingSlot, building.GetType());
                if (nextBuildingCost < 0)
                {
                    res.Add((BuildNotPossibleReasons)nextBuildingCost);
                }
                else if (CurrentPlayer().Cash < nextBuildingCost)
                {
                    res.Add(BuildNotPossibleReasons.NO_MONEY);
                }

                if (GameState.Instance.Period == Periods.Canal)
                {
                    if (!new NoOwnedBuildingsRule(CurrentPlayer(), buildingSlot.GetRegion(), buildingSlot).Check())
                    {
                        res.Add(BuildNotPossibleReasons.NO_PLACE_TO_BUILD_INDUSTRY_IN_THE_SLOT);
                    }
                }

                List<Card> cards = GetValidCardsForBuildingInSlot(buildingSlot);

                // Walks backwards so that RemoveAt does not shift an unchecked card into an index
                // already passed.
                for (int i = cards.Count - 1; i >= 0; i--)
                {
                    if (cards[i] is BuildingCard && ((BuildingCard)cards[i]).BuildingType != building.GetType())
                    {
                        cards.RemoveAt(i);
                    }
                }

                if (cards.Count == 0)
                {
                    bool hasBuildingCard = HasBuildingCard(CurrentPlayer(), building);
                    bool isRegionInNetwork = IsRegionInPersonalNetwork(CurrentPlayer(), buildingSlot.GetRegion());

                    // With no usable card: two or more actions and no earlier reason give the
                    // two-action hint. Otherwise, holding a matching building card outside the
                    // player's network gives that reason, and anything else gives the plain
                    // no-card reason.
                    if (GameState.Instance.Actions >= 2 && res.Count == 0)
                    {
                        res.Add(BuildNotPossibleReasons.NO_CARD_BUT_CAN_BUILD_WITH_TWO_ACTIONS);
                    }
                    else if (hasBuildingCard && !isRegionInNetwork)
                    {
                        res.Add(BuildNotPossibleReasons.HAS_BUILDING_CARD_BUT_NOT_IN_PERSONAL_NETWORK);
                    }
                    else
                    {
                        res.Add(BuildNotPossibleReasons.NO_CARD_AND_CANT_BUILD_WITH_TWO_ACTIONS);
                    }
                }
            }
            else
            {
                res.Add(BuildNotPossibleReasons.NO_MORE_INDUSTRIES_TO_BUILD);
            }

            return res;
        }

        public static List<BuildNotPossibleReasons> GetBuildNotPossibleReasons()
        {
            List<BuildNotPossibleReasons> res = new List<BuildNotPossibleReasons>();

            // Stops at the first reason that fits, in this order: nothing buildable in this
            // period, nothing affordable, nothing left to build, no suitable place on the board.
            if (GameLogic.GetValidBuildingSlotsForBuildAction().Count > 0)
            {
                return res;
            }

            Building nextCottonMill = CurrentPlayer().GetTopBuilding(typeof(CottonMill));
            Building nextPort = CurrentPlayer().GetTopBuilding(typeof(Port));
            Building nextCoalMine = CurrentPlayer().GetTopBuilding(typeof(CoalMine));
            Building nextIronWorks = CurrentPlayer().GetTopBuilding(typeof(IronWorks));
            Building nextShipyard = CurrentPlayer().GetTopBuilding(typeof(Shipyard));

            if ((!nextCottonMill.CanBuildInPeriod(GameState.Instance.Period))
                        && (!nextPort.CanBuildInPeriod(GameState.Instance.Period))
                        && (!nextCoalMine.CanBuildInPeriod(GameState.Instance.Period))
                        && (!nextIronWorks.CanBuildInPeriod(GameState.Instance.Period))
                        && (!nextShipyard.CanBuildInPeriod(GameState.Instance.Period)))
            {
                res.Add(BuildNotPossibleReasons.WRONG_TECH_LEVEL);
            }
            else if (nextCottonMill.price > CurrentPlayer().Cash && nextPort.price > CurrentPlayer().Cash
                        && nextCoalMine.price > CurrentPlayer().Cash && nextIronWorks.price > CurrentPlayer().Cash
                        && ((nextShipyard.techLvl > 0 && nextShipyard.price > CurrentPlayer().Cash)
                        || (nextShipyard.techLvl == 0))
                        )
            {
                res.Add(BuildNotPossibleReasons.NO_MONEY);
            }
            else if (nextCottonMill.instance == -1 && nextPort.instance == -1 && nextCoalMine.instance == -1
                    && nextIronWorks.instance == -1 && nextShipyard.instance == -1)
            {
                // All industries are of max level
                res.Add(BuildNotPossibleReasons.NO_MORE_INDUSTRIES_TO_BUILD);
            }
            else
            {
                res.Add(BuildNotPossibleReasons.NO_PLACE_TO_BUILD_INDUSTRY_ON_BOARD);
            }

            return res;
        }

        /// <summary>
        /// Missing tokens, or a link that is built or of the wrong kind, return at once with a
        /// single reason. Otherwise money, network and coal reasons can add up, with NO_MONEY added
        /// at most once.
        /// </summary>
        public static List<BuildNotPossibleReasons> GetLinkNotPossibleReasons(Connection connection)
        {
            List<BuildNotPossibleReasons> res = new List<BuildNotPossibleReasons>();

            Player currentPlayer = CurrentPlayer();
            if (currentPlayer.ConnectionTokens <= 0)
            {
                res.Add(BuildNotPossibleReasons.NO_MORE_CONNECTIONS_TO_BUILD);
                return res;
            }

            if (connection.IsActive || !IsConnectionBuildableInCurrentPeriod(connection))
            {
                res.Add(BuildNotPossibleReasons.NO_PLACE_TO_BUILD_CONNECTION);
                return res;
            }

            int connectionCost = GetBaseConnectionCost();
            if (currentPlayer.Cash < connectionCost)
            {
                res.Add(BuildNotPossibleReasons.NO_MONEY);
            }

            if (!new CanBuildInRegionRule(currentPlayer, connection.R1, null).Check()
                && !new CanBuildInRegionRule(currentPlayer, connection.R2, null).Check())
            {
                res.Add(BuildNotPossibleReasons.NO_PLACE_TO_BUILD_CONNECTION);
            }

            if (GameState.Instance.Period == Periods.Rail)
            {
                List<ICoalSource> validSources = GetValidCoalSources(new Region[] { connection.R1, connection.R2 });
                if (validSources.Count == 0)
                {
                    res.Add(BuildNotPossibleReasons.NO_COAL);
                }
                else if ((connectionCost + validSources[0].CoalPrice(1)) > currentPlayer.Cash)
                {
                    if (!res.Contains(BuildNotPossibleReasons.NO_MONEY))
                    {
                        res.Add(BuildNotPossibleReasons.NO_MONEY);
                    }
                }
            }

            return res;
        }

        public static List<BuildNotPossibleReasons> GetLinkNotPossibleReasons()
        {
            List<BuildNotPossibleReasons> res = new List<BuildNotPossibleReasons>();

            Player currentPlayer = CurrentPlayer();

            // Empty as soon as GetValidConnectionSlots finds any link.
            if (GetValidConnectionSlots().Count > 0)
            {
                return res;
            }

            if (currentPlayer.ConnectionTokens <= 0)
            {
                res.Add(BuildNotPossibleReasons.NO_MORE_CONNECTIONS_TO_BUILD);
                return res;
            }

            int connectionCost = GetBaseConnectionCost();
            if (currentPlayer.Cash < connectionCost)
            {
                res.Add(BuildNotPossibleReasons.NO_MONEY);
            }

            bool allConnectionsInvalid = true;
            // Starts true only in rail, so canal never reports NO_COAL. It turns false at the
            // first candidate link with a coal source.
            bool coalIsInvalid = GameState.Instance.Period == Periods.Rail;
            foreach (Connection connection in Connection.allConnections)
            {
                if (connection.IsActive || !IsConnectionBuildableInCurrentPeriod(connection))
                {
                    continue;
                }

                if (!new CanBuildInRegionRule(currentPlayer, connection.R1, null).Check()
                        && !new CanBuildInRegionRule(currentPlayer, connection.R2, null).Check())
                {
                    continue;
                }

                allConnectionsInvalid = false;

                if (GameState.Instance.Period == Periods.Rail)
                {
                    List<ICoalSource> validSources = GetValidCoalSources(new Region[] { connection.R1, connection.R2 });
                    if (validSources.Count > 0)
                    {
                        coalIsInvalid = false;
                        break;
                    }
                }
            }

            // No unbuilt link of this period's kind touches a region the player may build in.
            if (allConnectionsInvalid)
            {
                res.Add(BuildNotPossibleReasons.NO_PLACE_TO_BUILD_CONNECTION);
                return res;
            }

            // When such links exist and coal is not the blocker, money is reported, since the full
            // check found nothing buildable.
            if (coalIsInvalid)
            {
                res.Add(BuildNotPossibleReasons.NO_COAL);
            }
            else if (!res.Contains(BuildNotPossibleReasons.NO_MONEY))
            {
                res.Add(BuildNotPossibleReasons.NO_MONEY);
            }

            return res;
        }

        public static int GetSellCottonOperationsLeft()
        {
            return GameLogic.GetValidBuildingSlotsForSellCottonSource().Count;
        }

        public static List<SellCottonNotPossibleReasons> GetSellCottonSourceNotPossibleReasons(Building cottonMill)
        {
            List<SellCottonNotPossibleReasons> res = new List<SellCottonNotPossibleReasons>();
            // A flipped mill gives ALREADY_SOLD alone, and a mill with any destination gives an
            // empty list. Otherwise demand 0 gives NO_MARKET_DEMAND, then reachable ports that do
            // not qualify give NO_UNFLIPPED_PORT, or no reachable port at all gives
            // NO_ROUTE_TO_PORT.
            if (cottonMill.Flipped)
            {
                res.Add(SellCottonNotPossibleReasons.ALREADY_SOLD);
                return res;
            }

            if (GetValidBuildingSlotsForSellCottonDestination(cottonMill as CottonMill).Count > 0)
            {
                return res;
            }

            if (GameState.Instance.CottonDemand == 0)
            {
                res.Add(SellCottonNotPossibleReasons.NO_MARKET_DEMAND);
            }

            List<Port> unflippedPorts = cottonMill.GetRegion().GetReachablePorts();
            if (unflippedPorts.Count > 0)
            {
                res.Add(SellCottonNotPossibleReasons.NO_UNFLIPPED_PORT);
            }
            else
            {
                res.Add(SellCottonNotPossibleReasons.NO_ROUTE_TO_PORT);
            }

            return res;
        }

        public static List<SellCottonNotPossibleReasons> GetSellCottonDestinationNotPossibleReasons(Building cottonMill, Building port, bool isToDistantMarket)
        {
            List<SellCottonNotPossibleReasons> res = new List<SellCottonNotPossibleReasons>();
            if (cottonMill.Flipped)
            {
                res.Add(SellCottonNotPossibleReasons.ALREADY_SOLD);
                return res;
            }

            // A null route from GetRouteTo counts as no route; the port-side reason depends on
            // whether the sale goes to the distant market or to this port.
            if (cottonMill.GetRegion().GetRouteTo(port.GetRegion()) == null)
            {
                res.Add(SellCottonNotPossibleReasons.NO_ROUTE_TO_PORT);
            }

            if (isToDistantMarket)
            {
                if (GameState.Instance.CottonDemand == 0)
                {
                    res.Add(SellCottonNotPossibleReasons.NO_MARKET_DEMAND);
                }
            }
            else
            {
                if (port.Flipped)
                {
                    res.Add(SellCottonNotPossibleReasons.ALREADY_SHIPPED);
                }
            }

            return res;
        }

        public static List<SellCottonNotPossibleReasons> GetSellCottonNotPossibleReasons()
        {
            List<SellCottonNotPossibleReasons> res = new List<SellCottonNotPossibleReasons>();

            // Empty as soon as any source mill exists. Otherwise reasons are built from the
            // player's owned cotton mills, flipped or not, and from the ports on the board.
            if (GetValidBuildingSlotsForSellCottonSource().Count > 0)
            {
                return res;
            }

            List<CottonMill> cottonMills = new List<CottonMill>();
            foreach (Building b in CurrentPlayer().GetOwnedBuildings())
            {
                if (b is CottonMill)
                {
                    cottonMills.Add(b as CottonMill);
                }
            }

            if (cottonMills.Count == 0)
            {
                res.Add(SellCottonNotPossibleReasons.NO_COTTON_MILL_ON_BOARD);
            }

            bool foundMillWithRouteToPort = false;
            foreach (CottonMill cm in cottonMills)
            {
                if (cm.GetRegion().GetReachablePorts().Count > 0)
                {
                    foundMillWithRouteToPort = true;
                    break;
                }
            }

            if (!foundMillWithRouteToPort)
            {
                res.Add(SellCottonNotPossibleReasons.NO_ROUTE_TO_PORT);
            }

            List<Port> unflippedPorts = GameLogic.GetUnflippedPorts();
            // Zero demand with no unflipped port anywhere adds both reasons. NO_ROUTE_TO_PORT is
            // also added whenever an unflipped port exists, even if the route check above already
            // added it.
            if (GameState.Instance.CottonDemand == 0 && unflippedPorts.Count == 0)
            {
                res.Add(SellCottonNotPossibleReasons.NO_MARKET_DEMAND);
                res.Add(SellCottonNotPossibleReasons.NO_UNFLIPPED_PORT);
            }

            if (unflippedPorts.Count > 0)
            {
                res.Add(SellCottonNotPossibleReasons.NO_ROUTE_TO_PORT);
            }

            return res;
        }

        public static List<LoanNotPossibleReasons> GetLoanNotPossibleReasons()
        {
            List<LoanNotPossibleReasons> res = new List<LoanNotPossibleReasons>();
            // Income at -10 or lower blocks a loan, and in rail an empty deck does too; both
            // reasons can be listed.
            if (CurrentPlayer().Income <= -10)
            {
                res.Add(LoanNotPossibleReasons.INCOME_TOO_LOW);
            }
            if (GameState.Instance.Period == Periods.Rail && GameState.Instance.CardDeck.Count == 0)
            {
                res.Add(LoanNotPossibleReasons.CARD_DECK_IS_EMPTY);
            }
            return res;
        }

        /// <summary>
        /// ComplexActionInProgress holds the Type of the multi-step action underway; this check and
        /// the two below compare it to one action type.
        /// </summary>
        public static bool IsDevelopmentInProgress()
        {
            return GameState.Instance.ComplexActionInProgress == typeof(DevelopAction);
        }

        public static bool IsRaliroadBuildingInProgress()
        {
            return GameState.Instance.ComplexActionInProgress == typeof(BuildLinkAction);
        }

        public static bool IsBankrupcyInProgress()
        {
            return GameState.Instance.ComplexActionInProgress == typeof(BankrupcySellBuildingAction);
        }

        public static List<DevelopNotPossibleReasons> GetDevelopNotPossibleReasons()
        {
            List<DevelopNotPossibleReasons> res = new List<DevelopNotPossibleReasons>();
            Player currentPlayer = CurrentPlayer();
            // With no building of any kind left to develop, that reason is returned alone.
            // Otherwise, cash below IronPrice blocks only when no active IronWorks could supply
            // iron.
            if ((currentPlayer.coalMines.Count == 0) && (currentPlayer.ironWorks.Count == 0) && (currentPlayer.cottonMills.Count == 0)
                && (currentPlayer.ports.Count == 0) && (currentPlayer.shipyards.Count == 0))
            {
                res.Add(DevelopNotPossibleReasons.NOTHING_MORE_TO_DEVELOP);
                return res;
            }
            if (currentPlayer.Cash < GameState.Instance.IronPrice && GetAllActiveIronWorks().Count == 0)
            {
                res.Add(DevelopNotPossibleReasons.NO_MONEY_TO_PUCHASE_IRON);
            }
            return res;
        }

        public static bool IsThisTheLastTurnToTakeALoan()
        {
            // True only in rail when the current turn number plus 4 equals the total. For example,
            // with 3 players the total is 10, so turn 6 gives 10 - 6 - 4 = 0.
            int totalTurns = GetTotalNumberOfTurns(GameState.Instance.Players.Length);
            int currentTurn = GetCurrentTurnNumber();
            return GameState.Instance.Period == Periods.Rail && (totalTurns - currentTurn - 4) == 0;
        }

        public static bool CanUpgradeBuilding(BuildingSlot buildingSlot)
        {
            // Runs the building's own type through CanBuild, whose cost step treats the occupied
            // slot as a CanUpgrade case.
            return buildingSlot.Building != null && CanBuild(buildingSlot, buildingSlot.Building.GetType());
        }

        /// <summary>
        /// Size of the run of equal consecutive incomeTrack entries that contains the position:
        /// entries after it, itself, and entries before it. For example, on a track whose values
        /// start 1, 1, 1, 2, position 1 gives 3.
        /// </summary>
        public static int GetTotalIncomeProgressSteps(int incomeTrackPosition)
        {
            int result = 0;
            int stepSize = GameState.incomeTrack[incomeTrackPosition];
            for (int i = incomeTrackPosition + 1; i < GameState.incomeTrack.Length && stepSize == GameState.incomeTrack[i]; i++)
            {
                result++;
            }
            result++;
            for (int i = incomeTrackPosition - 1; i >= 0 && stepSize == GameState.incomeTrack[i]; i--)
            {
                result++;
            }
            return result;
        }

        /// <summary>
        /// Index of the position inside its run of equal values; in the same example, position 2
        /// gives 2 and position 0 gives 0.
        /// </summary>
        public static int GetIncomeProgressStep(int incomeTrackPosition)
        {
            int result = 0;
            int stepSize = GameState.incomeTrack[incomeTrackPosition];
            for (int i = incomeTrackPosition - 1; i >= 0 && stepSize == GameState.incomeTrack[i]; i--)
            {
                result++;
            }
            return result;
        }

        public static int GetIncomeTrackPositionForLoanAmount(int loanAmount)
        {
            // Returns 0 when income minus loanAmount / 10 would fall below -10. For example,
            // income -5 and a loan of 60 give -11, so the result is 0.
            if (CurrentPlayer().Income - (loanAmount / 10) < -10)
            {
                return 0;
            }

            // One income level is dropped per 10 of loan. Each step leaves the current run of
            // equal entries and stops on the highest position of the next lower run. For example,
            // a loan of 30 steps down three runs.
            int result = CurrentPlayer().IncomeTrackPosition;
            for (int i = loanAmount / 10; i > 0; i--)
            {
                int step = GameState.incomeTrack[result];
                do
                {
                    result--;
                } while (step == GameState.incomeTrack[result]);
            }
            return result;
        }

        public static List<Region> GetRegionsWithEmptyBuildingSlots(Type buildingType)
        {
            List<Region> regions = new List<Region>();
            foreach (Region region in GameState.Instance.Regions)
            {
                foreach (BuildingSlot slot in region.Slots)
                {
                    // A region is listed once, at its first empty slot that accepts the type.
                    if (slot.CanBuild(buildingType) && slot.Building == null)
                    {
                        regions.Add(region);
                        break;
                    }
                }
            }
            return regions;
        }


        /// <summary>
        /// Predicts the VPs of the given player from his industries and/or connections.
        /// </summary>
        /// <param name="p"></param>
        /// <param name="countIndustry"></param>
        /// <param name="countConnections"></param>
        /// <param name="treatIndustriesAsFlipped"></param>
        /// <returns></returns>
        public static int CalculatePredictedVPs(Player p, bool countIndustry, bool countConnections, bool treatIndustriesAsFlipped = false)
        {
            int predictedTotalVPs = 0;
                if (countIndustry)
                {
                    List<Building> buildings = GameLogic.GetBuildingsOwnedBy(p);
                    foreach (Building b in buildings)
                    {
                        if (b.Flipped || treatIndustriesAsFlipped)
                        {
                            predictedTotalVPs += b.VP;
                        }
                    }
                }
                // For each link the player owns: the ExtraVP of both ends plus one per owned
                // building that is flipped, or every owned building when treatIndustriesAsFlipped
                // is set. Unlike CalculateVPs, no link is cleared and no token is returned.
                if (countConnections)
                {
                    foreach (Connection c in Connection.allConnections)
                    {
                        if (c.Owner == p)
                        {
                            predictedTotalVPs += c.R1.ExtraVP;
                            predictedTotalVPs += c.R2.ExtraVP;

                            foreach (BuildingSlot s in c.R1.Slots)
                            {
                                if (s.Building == null)
                                {
                                    continue;
                                }
                                if (s.Building.Flipped || treatIndustriesAsFlipped)
                                {
                                    if (s.Building.owner != null)
                                    {
                                        predictedTotalVPs += 1;
                                    }
                                }

                            }

                            foreach (BuildingSlot s in c.R2.Slots)
                            {
                                if (s.Building == null)
                                {
                                    continue;
                                }
                                if (s.Building.Flipped || treatIndustriesAsFlipped)
                                {
                                    if (s.Building.owner != null)
                                    {
                                        predictedTotalVPs += 1;
                                    }
                                }
                            }
                        }
                    }
                }
            return predictedTotalVPs;
        }

        public static int GetCurrentTurnNumber()
        {
            // GameTurn keeps counting across periods, so the remainder gives the turn within the
            // period, numbered from 1. For example, 4 players and GameTurn 9 give 9 % 8 + 1 = 2.
            // For player counts other than 3 or 4 the total is 0, and the modulo throws
            // DivideByZeroException.
            int numberOfTurns = GameLogic.GetTotalNumberOfTurns(GameState.Instance.Players.Length);
            int currentTurn = GameState.Instance.GameTurn % numberOfTurns;
            return currentTurn + 1;
        }

        public static int GetTotalNumberOfTurns(int numberOfPlayers)
        {
            // Four players play 8 turns per period and three play 10; any other count gives 0.
            if (numberOfPlayers == 4)
            {
                return 8;
            } 
            else if (numberOfPlayers == 3)
            {
                return 10;
            }
            else
            {
                return 0;
            }
        }

        public static List<Action> GetActionsForGameTurn(int gameTurn)
        {
            if (gameTurn < 0)
            {
                return null;
            }
            // GameTurnActionIndexes holds the first ActionsExecuted index of each game turn.
            // Negative or unrecorded turns give null.
            if (GameState.Instance.GameTurnActionIndexes.Count <= gameTurn)
            {
                return null;
            }
            int indexStart = GameState.Instance.GameTurnActionIndexes[gameTurn];
            // A turn runs up to just before the next turn's start, or to the end of the log for
            // the latest turn. For example, indexes 0, 5, 9 with 12 actions give turn 1 as 5 to 8
            // and turn 2 as 9 to 11.
            int indexEnd = GameState.Instance.GameTurnActionIndexes.Count > (gameTurn + 1) ? GameState.Instance.GameTurnActionIndexes[gameTurn + 1] - 1 : GameState.Instance.ActionsExecuted.Count - 1;

            List<Action> actions = new List<Action>();
            for (int i = indexStart; i <= indexEnd; i++)
            {
                actions.Add(GameState.Instance.ActionsExecuted[i]);
            }
            return actions;
        }

        public static List<Action> GetActionsForPreviousPlayerTurn(int playerTurn)
        {
            if (playerTurn < 0)
            {
                return null;
            }
            if (GameState.Instance.PlayerTurnActionIndexes.Count <= playerTurn)
            {
                return null;
            }
            // Same slicing as GetActionsForGameTurn, but over PlayerTurnActionIndexes.
            int indexStart = GameState.Instance.PlayerTurnActionIndexes[playerTurn];
            int indexEnd = GameState.Instance.PlayerTurnActionIndexes.Count > (playerTurn + 1) ? GameState.Instance.PlayerTurnActionIndexes[playerTurn + 1] - 1 : GameState.Instance.ActionsExecuted.Count - 1;

            List<Action> actions = new List<Action>();
            for (int i = indexStart; i <= indexEnd; i++)
            {
                actions.Add(GameState.Instance.ActionsExecuted[i]);
            }
            return actions;
        }

        /// <summary>
        /// Splits a flat action list into groups. Builds, double builds, loans, passes and links
        /// without a coal source stand alone, while develops and coal-using links are paired two at
        /// a time. Cotton sales gather until a failed distant-market sale, and an EndComplexAction
        /// closes any open group. A group still open at the end is not returned, and other action
        /// types are skipped.
        /// </summary>
        public static List<List<Action>> GroupActions(List<Action> actions)
        {
            if (actions == null)
            {
                return null;
            }

            List<List<Action>> results = new List<List<Action>>();
            List<Action> complexActions = new List<Action>();
        
            foreach (Action a in actions)
            {
                if (a is BuildAction || a is DoubleActionBuildAction || a is TakeLoanAction || a is PassAction || (a is BuildLinkAction && (a as BuildLinkAction).GetCoalSource() == null))
                {
                    List<Action> simpleAction = new List<Action>();
                    simpleAction.Add(a);
                    results.Add(simpleAction);
                    continue;
                }
                if (a is DevelopAction || a is BuildLinkAction)
                {
                    complexActions.Add(a);
                    if (complexActions.Count == 2)
                    {
                        results.Add(complexActions);
                        complexActions = new List<Action>();
                    }
                    continue;
                }
                if (a is SellCottonAction)
                {
                    complexActions.Add(a);
                    if ((a as SellCottonAction).WasCottonShippedToDistantMarket() && !(a as SellCottonAction).WasSaleSuccessful())
                    {
                        results.Add(complexActions);
                        complexActions = new List<Action>();
                    }
                    continue;
                }

                if (a is EndComplexAction && complexActions.Count > 0)
                {
                    results.Add(complexActions);
                    complexActions = new List<Action>();
                    continue;
                }
            }

            // This only logs; the open group is still left out of the result.
            if (complexActions.Count > 2)
            {
                Log.Error("Something is wrong. Complex action list shouldn't be more than 2");
            }

            return results;
        }

        /// <summary>
        /// Network players in the order of players, matched by color; a player without a match
        /// leaves a null entry.
        /// </summary>
        public static BrassNetworkPlayer[] ReorderNetworkPlayers(BrassNetworkPlayer[] networkPlayers, Player[] players)
        {
            List<BrassNetworkPlayer> result = new List<BrassNetworkPlayer>();
            foreach (Player p in players)
            {
                result.Add(GetPlayerByColor<BrassNetworkPlayer>(networkPlayers, p.Color));
            }
            return result.ToArray();
        }

        public static BrassNetworkPlayer GetBrassNetworkPlayer(BrassNetworkPlayer[] networkPlayers, Player player)
        {
            return GetPlayerByColor<BrassNetworkPlayer>(networkPlayers, player.Color);
        }

        public static int GetMaxNumberOfCards()
        {
            // Fixed at 8, the same count EndPeriodInternal deals to each player on entering rail.
            return 8;
        }

        public static int GetMaxBuildingLevel(Type buildingType)
        {
            return 4;
        }

        public static bool CanPlayerRepayDebt(Player player)
        {
            // Debt can be covered when cash plus every owned building's debt payoff value comes to
            // 0 or more; for example, cash -12 with payoffs 5 and 8 gives 1, which is true.
            int totalDebtPayoff = player.Cash;
            foreach (Building building in player.GetOwnedBuildings())
            {
                totalDebtPayoff += building.GetDebtPayoffValue();
            }
            if (totalDebtPayoff >= 0)
            {
                return true;
            }
            return false;
        }

        private static bool HasBuildingCard(Player player, Building building)
        {
            // Scans the whole hand; true when any building card names the building's runtime type.
            bool hasBuildingCard = false;
            foreach (Card c in player.hand)
            {
                if (c is BuildingCard && ((BuildingCard)c).BuildingType == building.GetType())
                {
                    hasBuildingCard = true;
                }
            }
            return hasBuildingCard;
        }

        private static bool IsRegionInPersonalNetwork(Player player, Region region)
        {
            // A region is in the player's network when any of its links, or any building in its
            // slots, belongs to that player.
            foreach (Connection connection in region.Connections)
            {
                if (connection.Owner == player)
                {
                    return true;
                }
            }
            foreach (BuildingSlot slot in region.Slots)
            {
                if (slot.Building != null && slot.Building.owner == player)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Same count CalculateVPs uses for one link: ExtraVP of both ends plus one per flipped,
        /// owned building. For example, ExtraVP 2 and one flipped building on one side with nothing
        /// on the other gives 3.
        /// </summary>
        public static int GetVPForConnection(Region r1, Region r2, Player player) {
            int VPs = 0;
            VPs = VPs + r1.ExtraVP;
            foreach (BuildingSlot s in r1.Slots)
            {
                if (s.Building != null && s.Building.Flipped && s.Building.owner != null)
                {
                    VPs = VPs + 1;

                }
            }
            VPs = VPs + r2.ExtraVP;
            foreach (BuildingSlot s in r2.Slots)
            {
                if (s.Building != null && s.Building.Flipped && s.Building.owner != null)
                {
                    VPs = VPs + 1;

                }
            }
            return VPs;
        }

        /// <summary>
        /// Matches the region by name, case-insensitively, against both ends of each owned link.
        /// Null entries and links without an owner are skipped.
        /// </summary>
        public static List<Connection> GetPlayerConnectionsToRegion(Player player, Region region)
        {
            List<Connection> results = new List<Connection>();
            foreach (Connection c in Connection.allConnections)
            {
                if (c == null || c.Owner == null)
                {
                    continue;
                }
                if (c.Owner == player)
                {
                    if (c.R1.Name.Equals(region.Name, StringComparison.OrdinalIgnoreCase) ||
                        c.R2.Name.Equals(region.Name, StringComparison.OrdinalIgnoreCase))
                    results.Add(c);
                }

            }
            return results;
        }
    }
}

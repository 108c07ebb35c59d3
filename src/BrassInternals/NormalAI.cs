/*
 * Computer opponent that returns one action per call. It tries candidate moves in a fixed priority
 * order and keeps the first that passes IsSane, with a pass as the last resort. Each Try method
 * reads GameState.Instance and GameLogic, builds a concrete action and returns it only if IsLegal
 * accepts it, or null otherwise. Shared helpers pick the card to discard, the coal and iron
 * sources, the cotton sale port and the routes still to build. While a multi-step action is in
 * progress, ChooseAction hands off to TryComplexAction, which ends that action when no sane step
 * is found. Route planning reads the precomputed Connection.allChannelRoutes or allRailRoutes
 * table for the current period.
 */
namespace BrassInternals
{
    [System.Serializable]
    public class NormalAI : BrassAI
    {
        private const int channelPeriodLoanThreshold = 6;
        private const int railPeriodLoanThreshold = 12;

        public NormalAI()
        {
        }

        public override Action PerformAction()
        {
            // Guard from the base class, run before any state is read to choose an action.
            this.ThrowIfNotMyTurn();
            return this.ChooseAction();
        }

        protected bool IsSane(Action action)
        {
            // The budget is the smaller of cash and cash plus income, so a negative income lowers
            // it and a positive one is ignored. Example: cash 10 and income -3 give 7, while cash
            // 10 and income 4 give 10.
            int a = System.Math.Min(this.player.Cash + this.player.Income, this.player.Cash);
            if (a < 0)
            {
                a = 0;
            }
            // A null result from a failed Try method fails here, which lets the next candidate in
            // ChooseAction run. An action passes only if it is legal and costs no more than the
            // clamped budget, so with a negative budget only zero-cost actions pass.
            return action != null && action.IsLegal() && !(a < action.GetTotalCost());
        }

        private Action ChooseAction()
        {
            Action action = null;
            // A step of an unfinished multi-step action must be answered before any new action is
            // considered.
            if (GameState.Instance.ComplexActionInProgress != null)
            {
                return this.TryComplexAction();
            }
            // Same budget as IsSane but without the clamp at 0, so a negative value can trigger a
            // loan below.
            int num = System.Math.Min(this.player.Cash + this.player.Income, this.player.Cash);
            // A loan is tried first in three cases: on the last loan turn with cash under 60, when
            // the budget is negative, or when GameState.Instance.Actions is above 1 and the budget
            // is at most 6 in Channel or 12 in Rail. Example: Channel, cash 8 and income -2 give a
            // budget of 6, so a loan is attempted.
            if (GameLogic.IsThisTheLastTurnToTakeALoan() && this.player.Cash < 60 || num < 0 || (GameState.Instance.Actions > 1 && num <= ((GameState.Instance.Period == Periods.Channel) ? 6 : 12)))
            {
                action = this.TryTakeLoan();
            }
            if (GameLogic.IsThisTheLastTurnToTakeALoan() && this.player.Cash < 60)
            {
                action = this.TryTakeLoan();
            }
            // With two or more active mills of its own, selling cotton ranks above any building.
            int count = GameLogic.GetActiveCottonMillsOwnByCurrentPlayer().Count;
            if (count >= 2 && !this.IsSane(action))
            {
                action = this.TrySellCotton();
            }
            // A player still on port tech level 1 develops before building anything else.
            if (this.player.GetCurrentTechLevel(typeof(Port)) == 1 && !this.IsSane(action))
            {
                action = this.TryDevelop();
            }
            // A port is built early when active mills outnumber active ports by more than the
            // distant-market sales still possible. Example: 4 mills and 1 port give 3, which beats
            // 2 sales left.
            if (this.GetCottonPortRatio() > this.GetDistantMarketSalesLeft() && !this.IsSane(action))
            {
                action = this.TryBuildPort();
            }
            if (!this.IsSane(action) && GameState.Instance.IronPrice >= 3)
            {
                action = this.TryBuildIronWorks();
            }
            // From here each step runs only while nothing sane has been found. The order below
            // therefore sets priority: cotton links, mill, cotton sale, links worth 5+ VP, coal
            // mine, links worth 4+ VP, coal links, develop, port, iron works, links worth 2+ VP,
            // then a loan.
            if (!this.IsSane(action))
            {
                action = this.TryConnectCotton();
            }
            if (!this.IsSane(action))
            {
                action = this.TryBuildCottonMill();
            }
            if (!this.IsSane(action))
            {
                action = this.TrySellCotton();
            }
            if (!this.IsSane(action))
            {
                action = this.TryBuildConnectionForVP(5);
            }
            if (!this.IsSane(action))
            {
                action = this.TryBuildCoalMine();
            }
            if (!this.IsSane(action))
            {
                action = this.TryBuildConnectionForVP(4);
            }
            if (!this.IsSane(action))
            {
                action = this.TryConnectCoal();
            }
            if (!this.IsSane(action))
            {
                action = this.TryDevelop();
            }
            if (!this.IsSane(action))
            {
                action = this.TryBuildPort();
            }
            if (!this.IsSane(action))
            {
                action = this.TryBuildIronWorks();
            }
            if (!this.IsSane(action))
            {
                action = this.TryBuildConnectionForVP(2);
            }
            if (!this.IsSane(action))
            {
                action = this.TryTakeLoan();
            }
            if (!this.IsSane(action))
            {
                // Last resort: a pass that discards the lowest-valued card. It is returned without
                // another IsSane check.
                action = new PassAction(this.ChooseDisposableCard(), this.player);
            }
            return action;
        }

        /// <summary>
        /// With canBeFlipped false, only unflipped ports count as usable targets for selling
        /// cotton.
        /// </summary>
        protected System.Collections.Generic.List<Port> GetReachablePorts(Region fromRegion, bool canBeFlipped)
        {
            System.Collections.Generic.List<Port> reachablePorts = fromRegion.GetReachablePorts();
            if (!canBeFlipped)
            {
                // Walks backwards so that RemoveAt does not shift entries that have not been
                // visited yet.
                for (int i = reachablePorts.Count - 1; i >= 0; i--)
                {
                    if (reachablePorts[i].Flipped)
                    {
                        reachablePorts.RemoveAt(i);
                    }
                }
            }
            return reachablePorts;
        }

        private Action TryBuildCottonMill()
        {
            // In the Rail period, a hand of two or fewer cards stops mill building.
            if (GameState.Instance.Period == Periods.Rail && this.player.hand.Count <= 2)
            {
                return null;
            }
            System.Type type = typeof(CottonMill);
            CottonMill cottonMill = this.player.GetTopBuilding(type) as CottonMill;
            if (cottonMill == null)
            {
                return null;
            }
            System.Collections.Generic.List<BuildingSlot> validBuildingSlotsForBuildAction = GameLogic.GetValidBuildingSlotsForBuildAction(typeof(CottonMill));
            BuildingSlot buildingSlot = null;
            // num holds the fewest missing connections from a slot to a usable port found so far.
            // int.MaxValue means no route is known.
            int num = 2147483647;
            // Flipped ports count as usable only while distant-market sales remain, since cotton
            // sent there goes to that market.
            bool flag = this.GetDistantMarketSalesLeft() > 0;
            foreach (BuildingSlot current in validBuildingSlotsForBuildAction)
            {
                // Skips slots already holding this player's own building. Empty slots and slots
                // with another player's building are candidates if CanBuild allows them.
                if ((current.Building == null || !(current.Building.owner == this.player)) && GameLogic.CanBuild(current, type))
                {
                    int num2 = 2147483647;
                    // The cost is 0 when a usable port is already reachable. Otherwise it is the
                    // number of inactive connections on the stored route to the nearest port, and
                    // it stays int.MaxValue when no port has a route.
                    if (this.GetReachablePorts(current.GetRegion(), flag).Count > 0)
                    {
                        num2 = 0;
                    }
                    else
                    {
                        Port port = this.FindNearestUnreachablePort(current.GetRegion(), flag);
                        if (port != null)
                        {
                            System.Collections.Generic.List<Connection> list = this.FindConnectionsNeededToLink(current.GetRegion(), port.GetRegion());
                            num2 = list.Count;
                        }
                    }
                    // The first candidate is taken even at int.MaxValue, so a slot is chosen
                    // whenever any slot passes the filter. A cost of 0 cannot be beaten, so the
                    // search stops there.
                    if (buildingSlot == null || num2 < num)
                    {
                        buildingSlot = current;
                        num = num2;
                        if (num == 0)
                        {
                            break;
                        }
                    }
                }
            }
            if (buildingSlot != null)
            {
                // Coal is looked for only among sources valid for the chosen slot's region.
                // ChooseCoalSource gives null for an empty list, and BuildAction's legality check
                // then decides.
                ICoalSource bestCoalSource = null;
                IIronSource bestIronWorks = null;
                if (cottonMill.needsCoal)
                {
                    System.Collections.Generic.List<ICoalSource> validCoalSources = GameLogic.GetValidCoalSources(new Region[]
                    {
                        buildingSlot.GetRegion()
                    });
                    bestCoalSource = this.ChooseCoalSource(validCoalSources);
                }
                if (cottonMill.needsIron)
                {
                    bestIronWorks = this.ChooseIronSource();
                }
                // Cards are filtered for this mill and slot first. An empty list makes
                // ChooseCardForBuildAction return null, and no action is built.
                System.Collections.Generic.List<Card> validCardsForBuildAction = GameLogic.GetValidCardsForBuildAction(cottonMill, buildingSlot);
                Card card = this.ChooseCardForBuildAction(validCardsForBuildAction);
                if (card != null)
                {
                    Action action = new BuildAction(card, this.player, cottonMill, buildingSlot, bestIronWorks, bestCoalSource);
                    if (action.IsLegal())
                    {
                        return action;
                    }
                }
            }
            return null;
        }

        protected Action TryBuildIronWorks()
        {
            // Unlike mills, iron works are still built late in Rail with a small hand once the
            // iron price reaches 3.
            if (GameState.Instance.Period == Periods.Rail && this.player.hand.Count <= 2 && GameState.Instance.IronPrice < 3)
            {
                return null;
            }
            Building topBuilding = this.player.GetTopBuilding(typeof(IronWorks));
            Action action = null;
            if (topBuilding != null)
            {
                System.Collections.Generic.List<BuildingSlot> validBuildingSlotsForBuildAction = GameLogic.GetValidBuildingSlotsForBuildAction(typeof(IronWorks));
                foreach (BuildingSlot current in validBuildingSlotsForBuildAction)
                {
                    if ((current.Building == null || !(current.Building.owner == this.player)) && GameLogic.CanBuild(current, typeof(IronWorks)))
                    {
                        System.Collections.Generic.List<Card> validCardsForBuildAction = GameLogic.GetValidCardsForBuildAction(topBuilding, current);
                        System.Collections.Generic.List<ICoalSource> validCoalSources = GameLogic.GetValidCoalSources(new Region[]
                        {
                            current.GetRegion()
                        });
                        // Iron works here always take a coal source and never an iron source, so a
                        // slot with no valid coal source is skipped.
                        if (validCardsForBuildAction.Count != 0 && validCoalSources.Count != 0)
                        {
                            Card card = this.ChooseCardForBuildAction(validCardsForBuildAction);
                            ICoalSource bestCoalSource = this.ChooseCoalSource(validCoalSources);
                            Action action2 = new BuildAction(card, this.player, topBuilding, current, null, bestCoalSource);
                            if (action2.IsLegal())
                            {
                                // At iron price 5, a slot already holding a building is returned
                                // at once. An empty slot is only kept as a fallback, and a later
                                // one replaces an earlier one. At any other price the first legal
                                // slot wins.
                                if (GameState.Instance.IronPrice == 5)
                                {
                                    if (current.Building != null)
                                    {
                                        return action2;
                                    }
                                    action = action2;
                                }
                                else
                                {
                                    return action2;
                                }
                            }
                        }
                    }
                }
            }
            return action;
        }

        protected Action TryBuildCoalMine()
        {
            // In Rail with two or fewer cards, a coal mine is built only when the coal price is 5
            // or more.
            if (GameState.Instance.Period == Periods.Rail && this.player.hand.Count <= 2 && GameState.Instance.CoalPrice < 5)
            {
                return null;
            }
            CoalMine coalMine = this.player.GetTopBuilding(typeof(CoalMine)) as CoalMine;
            if (coalMine == null)
            {
                return null;
            }
            Action action = null;
            System.Collections.Generic.List<BuildingSlot> validBuildingSlotsForBuildAction = GameLogic.GetValidBuildingSlotsForBuildAction(typeof(CoalMine));
            foreach (BuildingSlot current in validBuildingSlotsForBuildAction)
            {
                if ((current.Building == null || !(current.Building.owner == this.player)) && GameLogic.CanBuild(current, typeof(CoalMine)))
                {
                    System.Collections.Generic.List<Card> validCardsForBuildAction = GameLogic.GetValidCardsForBuildAction(coalMine, current);
                    if (validCardsForBuildAction.Count != 0)
                    {
                        IIronSource bestIronWorks = null;
                        if (coalMine.needsIron)
                        {
                            bestIronWorks = this.ChooseIronSource();
                        }
                        Card card = this.ChooseCardForBuildAction(validCardsForBuildAction);
                        Action action2 = new BuildAction(card, this.player, coalMine, current, bestIronWorks, null);
                        if (action2.IsLegal())
                        {
                            // At coal price 5, occupied slots are preferred in the same way as for
                            // iron works.
                            if (GameState.Instance.CoalPrice == 5)
                            {
                                if (current.Building != null)
                                {
                                    return action2;
                                }
                                action = action2;
                            }
                            else
                            {
                                // When the coal price is 1 or less, the first legal slot wins. At
                                // higher prices a slot whose region has a nearest reachable port
                                // is returned at once, and any other legal slot is kept as a
                                // fallback, with the last one seen winning.
                                if (GameState.Instance.CoalPrice <= 1)
                                {
                                    return action2;
                                }
                                if (current.GetRegion().GetNearestReachablePorts().Count > 0)
                                {
                                    return action2;
                                }
                                action = action2;
                            }
                        }
                    }
                }
            }
            return action;
        }

        private Action TryBuildPort()
        {
            Port port = this.player.GetTopBuilding(typeof(Port)) as Port;
            if (port == null)
            {
                return null;
            }
            BuildingSlot buildingSlot = null;
            // Each slot is scored by the fewest new connections to any active cotton mill, with
            // links to other players' mills counted double. Example: 2 links to an opponent's mill
            // score 4, so 3 links to its own mill (score 3) win.
            int num = 2147483647;
            foreach (BuildingSlot current in GameLogic.GetValidBuildingSlotsForBuildAction(typeof(Port)))
            {
                if (current.Building == null || !(current.Building.owner == this.player))
                {
                    int num2 = 2147483647;
                    Region region = current.GetRegion();
                    foreach (CottonMill cottonMill in GameLogic.GetActiveBuildings<CottonMill>(false))
                    {
                        Region region2 = cottonMill.GetRegion();
                        System.Collections.Generic.List<Connection> list = this.FindConnectionsNeededToLink(region, region2);
                        // A null list means no stored route exists, and that mill is ignored for
                        // this slot.
                        if (list != null)
                        {
                            int num3 = list.Count;
                            if (cottonMill.owner != this.player)
                            {
                                num3 *= 2;
                            }
                            if (num3 < num2)
                            {
                                num2 = num3;
                            }
                        }
                    }
                    // A slot with no usable mill route keeps int.MaxValue and never beats num.
                    // With no active mills, no slot is chosen and null is returned.
                    if (num2 < num)
                    {
                        buildingSlot = current;
                        num = num2;
                    }
                }
            }
            if (buildingSlot != null)
            {
                System.Collections.Generic.List<Card> validCardsForBuildAction = GameLogic.GetValidCardsForBuildAction(port, buildingSlot);
                if (validCardsForBuildAction.Count > 0)
                {
                    Card card = this.ChooseCardForBuildAction(validCardsForBuildAction);
                    Action action = new BuildAction(card, this.player, port, buildingSlot, null, null);
                    if (action.IsLegal())
                    {
                        return action;
                    }
                }
            }
            return null;
        }

        protected Action TryBuildConnectionFromList(System.Collections.Generic.List<Connection> connections)
        {
            Action action = null;
            // Without connection tokens nothing is tried, and null is returned.
            if (this.player.ConnectionTokens > 0)
            {
                foreach (Connection current in connections)
                {
                    ICoalSource bestCoalSource = null;
                    // In the Rail period a link needs a coal source reachable from either end
                    // region. Connections without one are skipped.
                    if (GameState.Instance.Period == Periods.Rail)
                    {
                        System.Collections.Generic.List<ICoalSource> validCoalSources = GameLogic.GetValidCoalSources(new Region[]
                        {
                            current.R1,
                            current.R2
                        });
                        if (validCoalSources.Count == 0)
                        {
                            continue;
                        }
                        bestCoalSource = this.ChooseCoalSource(validCoalSources);
                    }
                    // The first connection in list order whose BuildLinkAction is legal wins.
                    Action action2 = new BuildLinkAction(this.ChooseDisposableCard(), this.player, current.R1, current.R2, bestCoalSource);
                    if (action2.IsLegal())
                    {
                        action = action2;
                        break;
                    }
                }
            }
            return action;
        }

        protected Action TryConnectCotton()
        {
            return this.TryBuildConnectionFromList(this.GetConnectionsRequiredForCotton());
        }

        protected Action TryConnectCoal()
        {
            return this.TryBuildConnectionFromList(this.GetConnectionsRequiredForCoal());
        }

        protected Action TryBuildConnectionForVP(int minVP)
        {
            System.Collections.Generic.List<Connection> validConnectionSlots = GameLogic.GetValidConnectionSlots();
            Connection connection = null;
            int num = 0;
            foreach (Connection current in validConnectionSlots)
            {
                // Keeps the connection with the highest VP value of at least minVP, and ties keep
                // the earlier one. Example: minVP 4 with values 3, 5, 5 picks the first 5.
                int num2 = GameLogic.CalculateVPsForConnection(current);
                if (num2 >= minVP && num2 > num)
                {
                    num = num2;
                    connection = current;
                }
            }
            if (connection != null)
            {
                System.Collections.Generic.List<Connection> list = new System.Collections.Generic.List<Connection>();
                list.Add(connection);
                // Only that single best connection is tried. If it is illegal, no lower-valued
                // connection is attempted.
                return this.TryBuildConnectionFromList(list);
            }
            return null;
        }

        /// <summary>
        /// Used for a link step inside a multi-step action. Candidates are tried in this order:
        /// cotton links, links worth 3+ VP, then coal links. The fallback is chosen on null, not on
        /// IsSane.
        /// </summary>
        private Action TryBuildConnection()
        {
            Action action = this.TryConnectCotton();
            if (action == null)
            {
                action = this.TryBuildConnectionForVP(3);
            }
            if (action == null)
            {
                action = this.TryConnectCoal();
            }
            return action;
        }

        protected Action TryDevelop()
        {
            return this.TryDevelop(this.ChooseBuildingTypeForDevelopment());
        }

        protected Action TryDevelop(System.Type buildingType)
        {
            // In Rail with two or fewer cards, developing is allowed only if some active iron
            // works has at most 2 iron left, or at most 4 when the hand holds exactly two cards.
            if (GameState.Instance.Period == Periods.Rail && this.player.hand.Count <= 2)
            {
                bool flag = false;
                using (System.Collections.Generic.List<IronWorks>.Enumerator enumerator = GameLogic.GetActiveBuildings<IronWorks>(true).GetEnumerator())
                {
                    while (enumerator.MoveNext())
                    {
                        IronWorks current = enumerator.Current;
                        if (current.AvailableIron <= 2)
                        {
                            flag = true;
                        }
                        else if (this.player.hand.Count == 2 && current.AvailableIron <= 4)
                        {
                            flag = true;
                        }
                        if (flag)
                        {
                            break;
                        }
                    }
                }
                if (!flag)
                {
                    return null;
                }
            }
            // A null type from ChooseBuildingTypeForDevelopment means every target level has been
            // reached, so no develop action is built.
            if (buildingType != null)
            {
                // ChooseIronSource falls back to a port when no iron works are active.
                Action action = new DevelopAction(this.ChooseDisposableCard(), this.player, buildingType, this.ChooseIronSource());
                if (action.IsLegal())
                {
                    return action;
                }
            }
            return null;
        }

        protected Action TryTakeLoan()
        {
            // The loan is always for 30, with the lowest-valued card discarded.
            Action action = new TakeLoanAction(this.ChooseDisposableCard(), this.player, 30);
            if (action.IsLegal())
            {
                return action;
            }
            return null;
        }

        protected Action TrySellCotton()
        {
            System.Collections.Generic.List<BuildingSlot> validBuildingSlotsForSellCottonSource = GameLogic.GetValidBuildingSlotsForSellCottonSource();
            foreach (BuildingSlot current in validBuildingSlotsForSellCottonSource)
            {
                // The cast requires every source slot from
                // GetValidBuildingSlotsForSellCottonSource to hold a CottonMill.
                CottonMill cottonMill = (CottonMill)current.Building;
                System.Collections.Generic.List<BuildingSlot> validBuildingSlotsForSellCottonDestination = GameLogic.GetValidBuildingSlotsForSellCottonDestination(cottonMill);
                Port bestPort = this.ChooseCottonSalePort(validBuildingSlotsForSellCottonDestination);
                // The first source mill whose sale is legal wins. Whether the sale goes to the
                // distant market depends on the chosen port.
                Action action = new SellCottonAction(this.ChooseDisposableCard(), this.player, cottonMill, bestPort, this.ShouldSellToDistantMarket(bestPort));
                if (action.IsLegal())
                {
                    return action;
                }
            }
            return null;
        }

        private Action TrySellBuilding()
        {
            System.Collections.Generic.List<Building> buildingsOwnedBy = GameLogic.GetBuildingsOwnedBy(this.player);
            // Picks one building to sell when money is short. It compares cash after selling the
            // current choice (num2) with cash after selling each candidate (num3), where each sale
            // yields half the price via GetDebtPayoffValue.
            int num = this.player.Cash;
            Building building = null;
            foreach (Building current in buildingsOwnedBy)
            {
                // While the current choice still leaves cash below 0, the candidate that brings
                // cash highest wins. At exactly 0, only another unflipped building that also gives
                // 0 replaces it. Above 0, the candidate leaving the smallest non-negative cash
                // wins, and ties go to unflipped buildings. Example: cash -3 with prices 4 then 8
                // gives -1, then 1, so the price-8 building is chosen.
                int num2 = num + ((building != null) ? building.GetDebtPayoffValue() : 0);
                int num3 = num + current.GetDebtPayoffValue();
                if (num2 < 0)
                {
                    if (num3 > num2 || (num3 == num2 && !current.Flipped))
                    {
                        building = current;
                        num2 = num3;
                    }
                }
                else if (num2 == 0)
                {
                    if (num3 == 0 && !current.Flipped)
                    {
                        building = current;
                        break;
                    }
                }
                else
                {
                    if (num3 < 0)
                    {
                        continue;
                    }
                    if (num3 < num2 || (num3 == num2 && !current.Flipped))
                    {
                        building = current;
                    }
                }
                // An unflipped building that lands cash exactly at 0 cannot be improved on, so the
                // scan stops.
                if (num2 == 0 && !building.Flipped)
                {
                    break;
                }
            }
            // Returned without an IsLegal check. TryComplexAction's IsSane check decides whether
            // the sale is used.
            return new BankrupcySellBuildingAction(this.player, building);
        }

        /// <summary>
        /// Continues the multi-step action type that GameState reports, using the same Try method
        /// as a fresh turn. Any other type, or a result that fails IsSane, ends the multi-step
        /// action instead.
        /// </summary>
        protected Action TryComplexAction()
        {
            Action action = null;
            if (GameState.Instance.ComplexActionInProgress == typeof(DevelopAction))
            {
                action = this.TryDevelop();
            }
            else if (GameState.Instance.ComplexActionInProgress == typeof(SellCottonAction))
            {
                action = this.TrySellCotton();
            }
            else if (GameState.Instance.ComplexActionInProgress == typeof(BankrupcySellBuildingAction))
            {
                action = this.TrySellBuilding();
            }
            else if (GameState.Instance.ComplexActionInProgress == typeof(BuildLinkAction))
            {
                action = this.TryBuildConnection();
            }
            if (!this.IsSane(action))
            {
                action = new EndComplexAction(this.player);
            }
            return action;
        }

        /// <summary>
        /// Returns true as soon as one slot holds a building owned by the given player. A region
        /// with no such slot gives false.
        /// </summary>
        private bool IsPlayerBuildingInRegion(Player player, Region region)
        {
            using (System.Collections.Generic.IEnumerator<BuildingSlot> enumerator = ((System.Collections.Generic.IEnumerable<BuildingSlot>)region.Slots).GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    BuildingSlot current = enumerator.Current;
                    if (current.Building != null && current.Building.owner == player)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Simulates the coming distant-market draws. It walks DMCards.ToArray() from its last
        /// element backwards, adds each card's Change to the current cotton demand and counts a
        /// sale while demand stays above 0. Example: demand 3 with changes -1 then -2 counts one
        /// sale, because the second draw brings demand to 0.
        /// </summary>
        private int GetDistantMarketSalesLeft()
        {
            int num = 0;
            int num2 = GameState.Instance.CottonDemand;
            int num3 = GameState.Instance.DMCards.Count - 1;
            DistantMarketCard[] array = GameState.Instance.DMCards.ToArray();
            while (num2 > 0 && num3 >= 0)
            {
                num2 += array[num3--].Change;
                if (num2 > 0)
                {
                    num++;
                }
            }
            return num;
        }

        protected System.Collections.Generic.List<Connection> FindConnectionsNeededToLink(Region startRegion, Region endRegion)
        {
            // An existing route needs no new links, so an empty list is returned rather than null.
            if (startRegion.GetRouteTo(endRegion) != null)
            {
                return new System.Collections.Generic.List<Connection>();
            }
            int num = 2147483647;
            // The route table for the current period is chosen, since Channel and Rail connections
            // differ.
            System.Collections.Generic.Dictionary<Region, System.Collections.Generic.List<Region>[]> dictionary = (GameState.Instance.Period == Periods.Channel) ? Connection.allChannelRoutes : Connection.allRailRoutes;
            System.Collections.Generic.List<Region> reachableRegions = startRegion.GetReachableRegions();
            System.Collections.Generic.List<Region> reachableRegions2 = endRegion.GetReachableRegions();
            System.Collections.Generic.List<Connection> result = null;
            using (System.Collections.Generic.List<Region>.Enumerator enumerator = reachableRegions.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    Region current = enumerator.Current;
                    using (System.Collections.Generic.List<Region>.Enumerator enumerator2 = reachableRegions2.GetEnumerator())
                    {
                        while (enumerator2.MoveNext())
                        {
                            Region current2 = enumerator2.Current;
                            if (dictionary != null)
                            {
                                // Takes the stored route under endRegion at startRegion's index,
                                // turns it into connections and keeps it if it is shorter than the
                                // best so far.
                                System.Collections.Generic.List<Region> list = dictionary[endRegion][startRegion.GetRegionIndex()];
                                if (list != null && list.Count < num)
                                {
                                    num = list.Count;
                                    result = Connection.ConvertRouteToConnectionList(endRegion, list);
                                }
                            }
                        }
                    }
                }
            }
            // Already active connections are dropped, so only links still to be built remain.
            // Example: a 4-link route with one active link leaves 3. The result is null when no
            // route is stored.
            if (result != null)
            {
                for (int i = result.Count - 1; i >= 0; i--)
                {
                    if (result[i].IsActive)
                    {
                        result.RemoveAt(i);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Picks the port needing the fewest new connections from fromRegion. canBeFlipped chooses
        /// between all ports and unflipped ports only.
        /// </summary>
        private Port FindNearestUnreachablePort(Region fromRegion, bool canBeFlipped)
        {
            System.Collections.Generic.List<Port> list = canBeFlipped ? GameLogic.GetAllPorts() : GameLogic.GetUnflippedPorts();
            System.Collections.Generic.List<Region> reachableRegions = fromRegion.GetReachableRegions();
            System.Collections.Generic.Dictionary<Region, System.Collections.Generic.List<Region>[]> dictionary = (GameState.Instance.Period == Periods.Channel) ? Connection.allChannelRoutes : Connection.allRailRoutes;
            Port result = null;
            int num = 2147483647;
            foreach (Port current in list)
            {
                Region region = current.GetRegion();
                // A port whose region already has a route is returned at once, with no further
                // comparison.
                if (fromRegion.GetRouteTo(region) != null)
                {
                    return current;
                }
                System.Collections.Generic.List<Connection> list2 = this.FindConnectionsNeededToLink(fromRegion, region);
                // Ports with no stored route (null) are skipped. The result is null if no port has
                // one.
                if (list2 != null && list2.Count < num)
                {
                    result = current;
                    num = list2.Count;
                }
            }
            return result;
        }

        private System.Collections.Generic.List<Connection> GetConnectionsRequiredForCotton()
        {
            System.Collections.Generic.List<Connection> list = new System.Collections.Generic.List<Connection>();
            System.Collections.Generic.HashSet<Region> hashSet = new System.Collections.Generic.HashSet<Region>();
            // The remaining distant-market sales act as a budget. A mill that reaches only flipped
            // ports can still sell while sales are left.
            int num = this.GetDistantMarketSalesLeft();
            foreach (CottonMill current in GameLogic.GetActiveCottonMillsOwnByCurrentPlayer())
            {
                Region region = current.GetRegion();
                bool flag = false;
                System.Collections.Generic.List<Port> reachablePorts = region.GetReachablePorts();
                foreach (Port current2 in reachablePorts)
                {
                    if (!current2.Flipped)
                    {
                        flag = true;
                        break;
                    }
                }
                // A mill with no unflipped reachable port uses up one remaining sale if it reaches
                // any port, and otherwise its region is queued for new links. Example: with 1 sale
                // left and two such mills, the first uses the sale and the second's region is
                // queued.
                if (!flag)
                {
                    if (num > 0 && reachablePorts.Count > 0)
                    {
                        num--;
                    }
                    else
                    {
                        hashSet.Add(region);
                    }
                }
            }
            System.Collections.Generic.HashSet<Connection> hashSet2 = new System.Collections.Generic.HashSet<Connection>();
            foreach (Region current3 in hashSet)
            {
                // Flipped ports become acceptable targets only if sales remain after that
                // budgeting.
                Port port = this.FindNearestUnreachablePort(current3, num > 0);
                if (port != null)
                {
                    System.Collections.Generic.List<Connection> collection = this.FindConnectionsNeededToLink(current3, port.GetRegion());
                    // The set merges links shared by several mill regions, so each is returned
                    // once.
                    hashSet2.UnionWith(collection);
                }
            }
            list.AddRange(hashSet2);
            return list;
        }

        private System.Collections.Generic.List<Connection> GetConnectionsRequiredForCoal()
        {
            System.Collections.Generic.List<Connection> list = new System.Collections.Generic.List<Connection>();
            System.Collections.Generic.HashSet<Region> hashSet = new System.Collections.Generic.HashSet<Region>();
            // Regions of active coal mines. The set keeps a region with several mines only once.
            foreach (CoalMine current in GameLogic.GetActiveBuildings<CoalMine>(true))
            {
                hashSet.Add(current.GetRegion());
            }
            // Collects every region tied for the most empty slots, and a higher count clears the
            // list first. Example: counts 2, 3, 3 leave the last two regions.
            int num = 0;
            System.Collections.Generic.List<Region> list2 = new System.Collections.Generic.List<Region>();
            foreach (Region current2 in GameState.Instance.Regions)
            {
                int num2 = 0;
                foreach (BuildingSlot current3 in current2.Slots)
                {
                    if (current3.Building == null)
                    {
                        num2++;
                    }
                }
                if (num2 > num)
                {
                    list2.Clear();
                    num = num2;
                }
                if (num2 == num)
                {
                    list2.Add(current2);
                }
            }
            System.Collections.Generic.HashSet<Connection> hashSet2 = new System.Collections.Generic.HashSet<Connection>();
            foreach (Region current4 in hashSet)
            {
                Region region = null;
                int num3 = 2147483647;
                System.Collections.Generic.List<Connection> list3 = null;
                foreach (Region current5 in list2)
                {
                    // For each mine region, the target needing the fewest new links wins. Targets
                    // already connected (empty list) or without a stored route (null) are ignored.
                    System.Collections.Generic.List<Connection> list4 = this.FindConnectionsNeededToLink(current4, current5);
                    if (list4 != null && list4.Count > 0 && list4.Count < num3)
                    {
                        region = current5;
                        num3 = list4.Count;
                        list3 = list4;
                    }
                }
                if (list3 != null)
                {
                    hashSet2.UnionWith(list3);
                }
            }
            list.AddRange(hashSet2);
            return list;
        }

        protected Card ChooseCardForBuildAction(System.Collections.Generic.List<Card> cards)
        {
            Card card = null;
            // The kept card moves on to each next card while the kept one is a BuildingCard in
            // Channel, or a RegionCard in Rail. The result is the first card of the other kind, or
            // else the last card. Example: Channel with [building, region, building] picks the
            // region card. An empty list gives null.
            foreach (Card current in cards)
            {
                if (GameState.Instance.Period == Periods.Channel)
                {
                    if (card == null || card is BuildingCard)
                    {
                        card = current;
                    }
                }
                else if (card == null || card is RegionCard)
                {
                    card = current;
                }
            }
            return card;
        }

        protected int GetDuplicatesCount(Card card)
        {
            int num = 0;
            using (System.Collections.Generic.List<Card>.Enumerator enumerator = this.player.hand.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    Card current = enumerator.Current;
                    // The card itself is skipped, so three cards of one building type in hand each
                    // count 2 duplicates.
                    if (current != card)
                    {
                        if (current is BuildingCard && card is BuildingCard)
                        {
                            if (((BuildingCard)current).BuildingType == ((BuildingCard)card).BuildingType)
                            {
                                num++;
                            }
                        }
                        else
                        {
                            if (current is RegionCard && card is RegionCard)
                            {
                                if (((RegionCard)current).TargetRegion == ((RegionCard)card).TargetRegion)
                                {
                                    num++;
                                }
                            }
                        }
                    }
                }
            }
            return num;
        }

        /// <summary>
        /// Higher means more worth keeping, and ChooseDisposableCard discards the lowest. Building
        /// cards get a base by type minus one per duplicate, so a CottonMill card with one
        /// duplicate is worth 2.
        /// </summary>
        protected virtual int GetCardValue(Card c)
        {
            int num = 0;
            int duplicatesCount = this.GetDuplicatesCount(c);
            if (c is BuildingCard)
            {
                BuildingCard buildingCard = c as BuildingCard;
                if (buildingCard.BuildingType == typeof(CottonMill))
                {
                    num += 3;
                }
                else if (buildingCard.BuildingType == typeof(Port))
                {
                    num += 2;
                }
                else if (buildingCard.BuildingType == typeof(CoalMine))
                {
                    num += ((GameState.Instance.Period == Periods.Rail) ? 2 : 1);
                }
                else if (buildingCard.BuildingType == typeof(IronWorks))
                {
                    num += 3;
                }
                else if (buildingCard.BuildingType == typeof(Shipyard))
                {
                    // The large penalty makes Shipyard cards the first ones discarded.
                    num -= 10;
                }
                num -= duplicatesCount;
            }
            else
            {
                RegionCard regionCard = c as RegionCard;
                if (GameState.Instance.Period == Periods.Channel)
                {
                    bool flag = false;
                    foreach (Connection current in regionCard.TargetRegion.Connections)
                    {
                        if (current.IsType(ConnectionTypes.Channel))
                        {
                            flag = true;
                            break;
                        }
                    }
                    // In Channel, a region with no channel connection is worth -10, so it is
                    // discarded early.
                    if (!flag)
                    {
                        return -10;
                    }
                }
                bool flag2 = GameLogic.GetValidCoalSources(new Region[]
                {
                    regionCard.TargetRegion
                }).Count > 0;
                int num2 = 0;
                foreach (BuildingSlot current2 in regionCard.TargetRegion.Slots)
                {
                    if (current2.Building == null)
                    {
                        if (!current2.CanBuild(typeof(Shipyard)))
                        {
                            num2++;
                        }
                    }
                    else
                    {
                        if (GameState.Instance.Period == Periods.Channel && current2.Building.owner == this.player)
                        {
                            // In Channel, owning a building in the region sets the base to 1 and
                            // ends the slot scan.
                            num = 1;
                            break;
                        }
                    }
                }
                // One more point if a coal source is valid for the target region.
                if (flag2)
                {
                    num++;
                }
                // Duplicates cost 2 each in Channel and 1 in Rail. Example: a Channel region card
                // with its own building, coal and one duplicate scores 1 + 1 - 2 = 0.
                if (GameState.Instance.Period == Periods.Channel)
                {
                    num -= 2 * duplicatesCount;
                }
                else
                {
                    num -= duplicatesCount;
                }
            }
            return num;
        }

        protected Card ChooseDisposableCard()
        {
            // Steps of a multi-step action are built with no card, so null is returned.
            if (GameState.Instance.ComplexActionInProgress != null)
            {
                return null;
            }
            Card result = null;
            // The lowest value wins, and the first card wins ties. An empty hand gives null.
            int num = 2147483647;
            foreach (Card current in this.player.hand)
            {
                int cardValue = this.GetCardValue(current);
                if (cardValue < num)
                {
                    result = current;
                    num = cardValue;
                }
            }
            return result;
        }

        /// <summary>
        /// Returns active mills minus active ports. Example: 5 mills and 2 ports give 3, and the
        /// result is negative when ports outnumber mills.
        /// </summary>
        protected int GetCottonPortRatio()
        {
            System.Collections.Generic.List<CottonMill> activeBuildings = GameLogic.GetActiveBuildings<CottonMill>(false);
            System.Collections.Generic.List<Port> activeBuildings2 = GameLogic.GetActiveBuildings<Port>(false);
            return activeBuildings.Count - activeBuildings2.Count;
        }

        protected virtual bool ShouldSellToDistantMarket(Port port)
        {
            // A flipped port always sends the sale to the distant market. Another player's
            // unflipped port does so only while sales remain, and the player's own unflipped port
            // never does.
            return port.Flipped || (!(port.owner == this.player) && this.GetDistantMarketSalesLeft() > 0);
        }

        /// <summary>
        /// The first slot's port is the starting choice. Later ports replace it by the rules below,
        /// so unflipped ports of the player's own are favoured.
        /// </summary>
        private Port ChooseCottonSalePort(System.Collections.Generic.List<BuildingSlot> slots)
        {
            Port port = null;
            bool flag = this.GetDistantMarketSalesLeft() > 0;
            using (System.Collections.Generic.List<BuildingSlot>.Enumerator enumerator = slots.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    BuildingSlot current = enumerator.Current;
                    Port port2 = current.Building as Port;
                    if (port == null)
                    {
                        port = port2;
                    }
                    else
                    {
                        // An unflipped port of the player's own replaces any other player's
                        // choice. It also replaces a flipped choice of its own, or an unflipped
                        // one of its own when the new tech level is not lower.
                        if (port2.owner == this.player)
                        {
                            if (port2.Flipped)
                            {
                                continue;
                            }
                            if (port.owner != this.player)
                            {
                                port = port2;
                                continue;
                            }
                            if (port.Flipped || (!port.Flipped && port2.techLvl >= port.techLvl))
                            {
                                port = port2;
                                continue;
                            }
                        }
                        else
                        {
                            // Other players' ports are ignored while distant sales remain, or when
                            // the choice is already an unflipped port of the player's own.
                            // Otherwise they replace a flipped choice, or an unflipped one of
                            // higher tech when they are unflipped.
                            if (flag)
                            {
                                continue;
                            }
                            if (port.owner == this.player && !port.Flipped)
                            {
                                continue;
                            }
                            if (port.Flipped)
                            {
                                port = port2;
                            }
                            else
                            {
                                if (!port2.Flipped && port2.techLvl < port.techLvl)
                                {
                                    port = port2;
                                    continue;
                                }
                            }
                        }
                    }
                }
            }
            return port;
        }

        /// <summary>
        /// The first source is the starting choice. Between coal mines, the player's own beat
        /// others; among its own, the one with less coal wins, then the higher tech. Among other
        /// players' mines, the one with more coal wins, then the lower tech. An empty list gives
        /// null.
        /// </summary>
        protected ICoalSource ChooseCoalSource(System.Collections.Generic.List<ICoalSource> sources)
        {
            ICoalSource result = null;
            using (System.Collections.Generic.List<ICoalSource>.Enumerator enumerator = sources.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    ICoalSource current = enumerator.Current;
                    if (result == null)
                    {
                        result = current;
                    }
                    else
                    {
                        // Meeting a Port ends the scan and keeps the choice made so far.
                        if (current is Port)
                        {
                            break;
                        }
                        CoalMine coalMine = current as CoalMine;
                        CoalMine coalMine2 = result as CoalMine;
                        if (coalMine.owner == this.player)
                        {
                            if (coalMine2.owner != this.player)
                            {
                                result = coalMine;
                                continue;
                            }
                            if (coalMine.AvailableCoal < coalMine2.AvailableCoal || (coalMine.AvailableCoal == coalMine2.AvailableCoal && coalMine.techLvl > coalMine2.techLvl))
                            {
                                result = coalMine;
                                continue;
                            }
                        }
                        else
                        {
                            if (coalMine2.owner == this.player)
                            {
                                continue;
                            }
                            if (coalMine.AvailableCoal > coalMine2.AvailableCoal || (coalMine.AvailableCoal == coalMine2.AvailableCoal && coalMine.techLvl < coalMine2.techLvl))
                            {
                                result = coalMine;
                                continue;
                            }
                        }
                    }
                }
            }
            return result;
        }

        protected IIronSource ChooseIronSource()
        {
            System.Collections.Generic.List<IronWorks> allActiveIronWorks = GameLogic.GetAllActiveIronWorks();
            // With no active iron works, the first port from GetAllPorts is used, which requires
            // that list to be non-empty.
            if (allActiveIronWorks.Count == 0)
            {
                return GameLogic.GetAllPorts()[0];
            }
            IronWorks result = null;
            foreach (IronWorks current in allActiveIronWorks)
            {
                if (result == null)
                {
                    result = current;
                }
                else
                {
                    // Uses the same preference as ChooseCoalSource, applied to remaining iron: its
                    // own works first with the least iron, then the higher tech; otherwise the
                    // most iron, then the lower tech.
                    if (current.owner == this.player)
                    {
                        if (result.owner != this.player)
                        {
                            result = current;
                        }
                        else
                        {
                            if (current.AvailableIron < result.AvailableIron || (current.AvailableIron == result.AvailableIron && current.techLvl > result.techLvl))
                            {
								result = current;
                            }
                        }
                    }
                    else
                    {
                        if (result.owner == this.player)
                        {
                            continue;
                        }
                        if (current.AvailableIron > result.AvailableIron || (current.AvailableIron == result.AvailableIron && current.techLvl < result.techLvl))
                        {
                            result = current;
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// A fixed ladder: port to 2, mill to 3, port to 3, iron works to 3, coal mine to 2. Once
        /// every step is reached it returns null, which makes TryDevelop return null.
        /// </summary>
        protected virtual System.Type ChooseBuildingTypeForDevelopment()
        {
            if (this.player.GetCurrentTechLevel(typeof(Port)) < 2)
            {
                return typeof(Port);
            }
            if (this.player.GetCurrentTechLevel(typeof(CottonMill)) < 3)
            {
                return typeof(CottonMill);
            }
            if (this.player.GetCurrentTechLevel(typeof(Port)) < 3)
            {
                return typeof(Port);
            }
            if (this.player.GetCurrentTechLevel(typeof(IronWorks)) < 3)
            {
                return typeof(IronWorks);
            }
            if (this.player.GetCurrentTechLevel(typeof(CoalMine)) < 2)
            {
                return typeof(CoalMine);
            }
            return null;
        }
    }
}

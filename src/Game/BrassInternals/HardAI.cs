/*
 * Chooses one game action per call for a computer player: heuristic generators may each add a
 * candidate action under an integer priority key to one shared sorted list, and the top entry is
 * returned. PerformAction must run before the generators in each call, because it refreshes the
 * protected snapshot fields (free port slots, cotton ratio, cash, actions left, the early-loan
 * set, the shipyard plan) that they and GetCardValue read. The era selects AnalyzeCanalEra or
 * AnalyzeRailEra, whose tiers are skipped under optimize once a higher tier has produced a
 * candidate. Complex actions already under way are finished outside this ranking. Otherwise
 * NormalAI's suggestion joins at key 0, and an early-loan preview can place a loan above
 * everything at key 1000000.
 */
using System;
using System.Collections.Generic;

namespace BrassInternals
{
	/// <summary>
	/// Extends NormalAI. Concrete actions are assembled through inherited helpers such as
	/// TryDevelop, TrySellCotton, TryTakeLoan and TryBuildConnectionFromList, while this class
	/// decides which of them to try and how to rank the results.
	/// </summary>
	public class HardAI : NormalAI
	{
		/// <summary>
		/// When false, Info discards every log line, including the ranked option dump at the end of
		/// PerformAction.
		/// </summary>
		public bool verbose;
		/// <summary>
		/// Passed to the era analyzers; when true, a lower tier of generators is skipped as soon as
		/// the list's top key already lies above that tier's range.
		/// </summary>
		public bool optimize;
		public bool testPrototype;
		
		/// <summary>
		/// Number of empty port slots on the whole board, refreshed at the start of each
		/// PerformAction; GetCardValue uses it to judge whether port cards, and in the rail era
		/// cotton cards, are worth keeping.
		/// </summary>
		protected int freePortSlotsCount;
		/// <summary>
		/// Result of the inherited GetCottonPortRatio, taken once per PerformAction; the rail
		/// branch of GetCardValue treats a value below 0 as a reason to keep cotton cards.
		/// </summary>
		protected int cottonSupply;
		/// <summary>
		/// Working copy of the player's cash. It starts as player.Cash, but PerformAction may
		/// overwrite it with the cash projected after the chosen action, so the preview analysis
		/// sees the lower amount; the next call resets it.
		/// </summary>
		protected int cash;
		/// <summary>
		/// Copy of GameState.Instance.Actions. Generators treat 2 as the first action of a turn
		/// (SellCottonForMyPort then uses its priorityAction1st key) and 1 as the last;
		/// PerformAction temporarily sets it to 1 to preview the follow-up action.
		/// </summary>
		protected int actionCount;
		/// <summary>
		/// Candidate actions that spend cash, registered by the generators that create them;
		/// PerformAction checks whether the winning candidate is in this set before previewing an
		/// early loan.
		/// </summary>
		protected HashSet<Action> checkEarlyLoan = new HashSet<Action>();
		/// <summary>
		/// True when the rail logic should push shipyard development; computed once per
		/// PerformAction and read by ShipyardDevelopment, ChooseBuildingTypeForDevelopment,
		/// GetCardValue and the rule that ends link building.
		/// </summary>
		protected bool developShipyard;

		public HardAI () : base()
		{
		}

		//PerformAction()
		public override Action PerformAction ()
		{
			ThrowIfNotMyTurn ();
			
			// The snapshot fields are filled before any analysis because every generator and
			// GetCardValue read them instead of querying the game again.
			freePortSlotsCount = FreePortSlotsCount ();
			cottonSupply = GetCottonPortRatio ();
			cash = player.Cash;
			actionCount = GameState.Instance.Actions;
			// Emptied on each call so that the membership test on the winner only sees candidates
			// created during this call.
			checkEarlyLoan.Clear ();
			bool shipyardOpportunity = false;
			// A shipyard opportunity exists when any region has an empty shipyard slot with at
			// least one valid coal source for that region.
			foreach(Region r in GameState.Instance.Regions) {
				foreach(BuildingSlot s in r.GetMatchingSlots(typeof(Shipyard))) {
					if(s.Building == null && GameLogic.GetValidCoalSources(new Region[] {s.GetRegion()}).Count > 0) {
						shipyardOpportunity = true;
					}
				}
			}
			// Shipyard development is pursued only below tech level 2, with player.shipyards
			// non-empty, with an opportunity on the board, and either at level 1 already or with
			// cash plus income of at least 61 (29 + 12 + 20). Example: cash 40 and income 25 give
			// 65, which meets the cash bar even when the level is not 1.
			developShipyard = (player.GetCurrentTechLevel (typeof(Shipyard)) < 2 && player.shipyards.Count > 0 && (cash + player.Income >= 29 + 12 + 20 || player.GetCurrentTechLevel (typeof(Shipyard)) == 1) && shipyardOpportunity);

			// Higher keys come first here: the Keys[0] gates in the analyzers and the key-1000000
			// loan both rely on the first entry being the strongest candidate.
			SortedList<int,Action> actionOptions = new SortedList<int,Action>(new InvertedComparer());

			if (GameState.Instance.Period == Periods.Canal) {
				// In the canal era, a running complex action bypasses all HardAI analysis and
				// returns NormalAI's continuation.
				if(GameState.Instance.ComplexActionInProgress != null) {
					Action normalAIsuggestion = TryComplexAction();
					Info("Complex action in progress - normal AI suggestion:" + Environment.NewLine + normalAIsuggestion.ToString());
					return normalAIsuggestion;
				} else {
					AnalyzeCanalEra(actionOptions, optimize);
				}
			} else { //Rail era
				// The rail analysis runs before the complex-action check because continuing a link
				// action looks for a BuildLinkAction among these fresh options.
				AnalyzeRailEra(actionOptions, optimize);
				if(GameState.Instance.ComplexActionInProgress != null) {
					if(GameState.Instance.ComplexActionInProgress == typeof(BuildLinkAction)) {
						// && binds tighter than ||, so the link action ends whenever
						// developShipyard is set, or on the first action when the top option is a
						// BuildAction.
						if(actionCount == 2 && actionOptions.Count > 0 && actionOptions.Values[0] is BuildAction || developShipyard) {
							return new EndComplexAction(player);
						} else {
							Action buildSuggestion = null;
							// Takes the first BuildLinkAction in list order with a key of 0 or
							// more, which is the highest-ranked one.
							foreach(KeyValuePair<int,Action> kvp in actionOptions) {
								if(buildSuggestion == null && kvp.Value is BuildLinkAction && kvp.Key >= 0) {
									buildSuggestion = kvp.Value;
								}
							}
							if(buildSuggestion == null) {
								// With no ranked link candidate, falls back to the connection that
								// BestValueConnection rates best; that is null when no connection
								// scores above zero.
								Connection suggestedConnection = BestValueConnection();
								if(suggestedConnection != null) {
									buildSuggestion = TryBuildConnectionFromList(new List<Connection>{suggestedConnection});
								}
							}
							if(!IsSane(buildSuggestion)) { //Happens when it's the last turn and/or not enough money
								buildSuggestion = new EndComplexAction(player);
							}
							return buildSuggestion;
						}
					} else {
						// Complex actions other than link building go to NormalAI unchanged.
						Action normalAIsuggestion = TryComplexAction();
						Info("Complex action in progress - normal AI suggestion:" + Environment.NewLine + normalAIsuggestion.ToString());
						return normalAIsuggestion;
					}
				}
			}

			// NormalAI's own choice joins at key 0, so any generator with a positive key outranks
			// it and any negative key ranks below it.
			Action aiDefault = base.PerformAction();
			aiDefault.AddDescriptionHeader("Normal AI suggestion:");
			actionOptions.Add(0, aiDefault); //default action can be of lower priority
			// The early-loan preview runs only when the winner is a cash-spending candidate and it
			// is the first action of the turn.
			if(checkEarlyLoan.Contains(actionOptions.Values[0]) && actionCount == 2) {
				// Projected cash after paying for the winner; the cash field is overwritten, so
				// the preview analysis below judges costs against this smaller amount.
				cash = player.Cash - actionOptions.Values[0].GetTotalCost();
				if(actionOptions.Values[0] is BuildAction) {
					// For iron works and coal mine builds, 12 is added back to the projection.
					if(((BuildAction)actionOptions.Values[0]).GetBuilding () is IronWorks || ((BuildAction)actionOptions.Values[0]).GetBuilding () is CoalMine) {
						cash += 12;
					}
				}
				// Below 20 projected cash the follow-up is previewed. Example: cash 30 and a
				// winner costing 15 give 15, so the preview runs; a cost of 8 gives 22 and skips
				// it.
				if(cash < 20) {
					// With one action left, the generators that require actionCount 2 stay silent
					// and CottonSale, which needs 1, takes part; optimize is off, so every tier
					// contributes.
					actionCount = 1;
					SortedList<int,Action> actionOptionsNoCheck = new SortedList<int,Action>(new InvertedComparer());
					if (GameState.Instance.Period == Periods.Canal) {
						AnalyzeCanalEra(actionOptionsNoCheck, false);
					} else {
						AnalyzeRailEra(actionOptionsNoCheck, false);
					}
					// Leading preview entries that repeat the winner's kind (cotton sale after
					// cotton sale, iron works after iron works, coal mine after coal mine) are
					// skipped, in that order, before looking at what comes next.
					int i = 0;
					while(actionOptionsNoCheck.Count > i && actionOptionsNoCheck.Values[i] is SellCottonAction && actionOptions.Values[0] is SellCottonAction) {i++;}
					while(actionOptionsNoCheck.Count > i && actionOptionsNoCheck.Values[i] is BuildAction && actionOptions.Values[0] is BuildAction && ((BuildAction)actionOptionsNoCheck.Values[i]).GetBuilding() is IronWorks && ((BuildAction)actionOptions.Values[0]).GetBuilding() is IronWorks) {i++;}
					while(actionOptionsNoCheck.Count > i && actionOptionsNoCheck.Values[i] is BuildAction && actionOptions.Values[0] is BuildAction && ((BuildAction)actionOptionsNoCheck.Values[i]).GetBuilding() is CoalMine && ((BuildAction)actionOptions.Values[0]).GetBuilding() is CoalMine) {i++;}
					// If the best remaining follow-up is a loan, the loan is taken now instead of
					// after the winner.
					if(actionOptionsNoCheck.Count > i && actionOptionsNoCheck.Values[i] is TakeLoanAction) {
						Action betterLoan = TryTakeLoan();
						if(betterLoan != null) {
						    betterLoan.AddDescriptionHeader("Early loan:");
						    // Key 1000000 is above every generator's range, so the early loan
						    // replaces the winner; the winner stays in the list at its own key.
						    actionOptions.Add(1000000, betterLoan);
						}
					}
				}
			}
			
			// Dumps the full ranking through Info, so it only appears when verbose is set.
			foreach(KeyValuePair<int,Action> kvp in actionOptions) {
				Info("★ Pri: "+kvp.Key+"; "+kvp.Value.ToString());
			}
			
			// The list holds at least the key-0 suggestion at this point, so Values[0] exists.
			return actionOptions.Values [0];
		}

		//"main" canal era logic goes here
		private void AnalyzeCanalEra (SortedList<int,Action> actionOptions, bool optimize)
		{
			//FIRST ACTION STUFF

			CottonSale (actionOptions, 900, 20);

			// Each block runs when the list is empty, when its current top key is below the
			// block's range, or when optimize is off. Example: once CottonSale adds at 900,
			// Keys[0] is 900, which fails every later threshold from 899 down, so under optimize
			// nothing else is generated.
			if (actionOptions.Count <= 0 || actionOptions.Keys[0] <= 899 || !optimize) {
				// Arguments: 840 for iron price 4 or 5 and 840 for price 3, -10 at price 2, and
				// 250 when the chosen slot holds the player's own iron works above level 1.
				BuildIronForHighDemand(actionOptions, 840, 840, -10, 250, 250);
				DoubleActionOverbuildIron (actionOptions, 830);
				DoubleActionBuildIron (actionOptions, 820, 820);
				ForceDevelopForIronOverbuild (actionOptions, 810);
				ConnectIronForHighDemand(actionOptions, 800, 800);
			}

			//BUILD-SELL CYCLES
			
			if (actionOptions.Count <= 0 || actionOptions.Keys[0] <= 799 || !optimize) {
				// Sells at key 10 on the first action and at 740 on the last, so selling to the
				// player's own port ranks high only on the last action.
				SellCottonForMyPort(actionOptions, 10, 740);
				ConnectCottonToPort(actionOptions, true, 730);
				BuildCottonForPort(actionOptions, true, 720);
				ConnectPotentialCotton(actionOptions, true, 710);
			}

			if (actionOptions.Count <= 0 || actionOptions.Keys[0] <= 699 || !optimize) {
				// Coal mine keys: 630 for coal price 3, 4 or 5, and 260 when the picked slot holds
				// the player's own mine at price 4 or more.
				BuildCoalForHighDemand(actionOptions, 630, 630, 630, 260);
				DoubleActionOverbuildCoal (actionOptions, 620);
				ConnectCoalForHighDemand(actionOptions, 610, 610);
				EndEraCoalMines(actionOptions, 600);
			}

			if (actionOptions.Count <= 0 || actionOptions.Keys[0] <= 599 || !optimize) {
				// This tier uses border regions only as distant markets (includePorts false).
				ConnectCottonForDistantMarket (actionOptions, 520, false);
				SellCottonForDistantMarket (actionOptions, 510, false);
				BuildCottonForDistantMarket (actionOptions, 500, 500, 180, 180, false);
			}
			
			//FILLERS

			if (actionOptions.Count <= 0 || actionOptions.Keys[0] <= 499 || !optimize) {
				// Key 400 at iron price 2 or less and 30 at iron price 3; nothing is added at
				// higher iron prices.
				CheapDevelopment (actionOptions, 400, 30, typeof(Port), typeof(CottonMill));
			}

			if (actionOptions.Count <= 0 || actionOptions.Keys[0] <= 399 || !optimize) {
				BuildCottonAtPort (actionOptions, 300);
			}

			if (actionOptions.Count <= 0 || actionOptions.Keys[0] <= 299 || !optimize) {
				SecurePortLocation(actionOptions, 200);
			}

			//END OF ERA PLAYER BUILDS LAST BUILD AND CAN STILL SELL

			if (actionOptions.Count <= 0 || actionOptions.Keys[0] <= 199 || !optimize) {
				EndEraCottonSale (actionOptions, 140);
				EndEraLoan (actionOptions, 130);
				// Second pass with myPortsOnly false: any player's unflipped port counts, at much
				// lower keys than the own-port pass above.
				BuildCottonForPort (actionOptions, false, 110);
				ConnectCottonToPort (actionOptions, false, 100);
			}

			//WORST CASE SCENARIO...

			if (actionOptions.Count <= 0 || actionOptions.Keys[0] <= 99 || !optimize) {
				// Both double-action coal keys are 90 here.
				DoubleActionBuildCoal (actionOptions, 90, 90);
				LowIncomeCottonSale (actionOptions, 80);
				AggresiveLoan (actionOptions, 70);
			}

			// Last-resort tier with single-digit keys, all still above NormalAI's key 0.
			if (actionOptions.Count <= 0 || actionOptions.Keys[0] <= 9 || !optimize) {
				EndEraDevelopment (actionOptions, 8);
				Build2ndCotton (actionOptions, 7);
				ConnectPotentialCotton(actionOptions, false, 5);
				BuildCottonCloseToMyPort (actionOptions, 4);
				// Here iron price 3 maps to -10, below the NormalAI suggestion, so only iron price
				// 2 or less gives a key that can win.
				CheapDevelopment (actionOptions, 3, -10, typeof(CoalMine), typeof(IronWorks));
				DesperateDevelopment(actionOptions, 2);
			}
			
			// These run only without optimize, as in the early-loan preview; their -10 keys sit
			// below the key-0 suggestion PerformAction adds.
			if (!optimize) {
				OverbuildPortForCottonSale (actionOptions, -10);
				AdvertisePort (actionOptions, -10, -10);
				ShipyardDevelopment (actionOptions, -10);
			}
		}

		//"main" rail era logic goes here
		private void AnalyzeRailEra (SortedList<int,Action> actionOptions, bool optimize)
		{
			// The shipyard build is generated first at 1100, and under optimize it suppresses
			// every other rail tier because 1100 fails the 1099 gate.
			BuildShipyard (actionOptions, 1100);
			
			if (actionOptions.Count <= 0 || actionOptions.Keys[0] <= 1099 || !optimize) {
				// Both calls use one key for any iron price of 3 or below: 1001 for the
				// port/cotton trigger and 1000 for the coal/iron trigger, so the first outranks
				// the second when both fire.
				CheapDevelopment(actionOptions, 1001, 1001, typeof(Port), typeof(CottonMill));
				CheapDevelopment(actionOptions, 1000, 1000, typeof(CoalMine), typeof(IronWorks));
			}

			//FIRST ACTION STUFF
			
			if (actionOptions.Count <= 0 || actionOptions.Keys[0] <= 999 || !optimize) {
				// Cotton sale sits at 900 with two or more mills able to sell and 20 with one, as
				// in the canal era.
				CottonSale (actionOptions, 900, 20);
			}

			if (actionOptions.Count <= 0 || actionOptions.Keys[0] <= 899 || !optimize) {
				// In the rail era only iron price 3 or more with a slot that is not the player's
				// own iron works above level 1 gets 830; every other case goes to -10.
				BuildIronForHighDemand(actionOptions, 830, 830, -10, -10, -10);
				DoubleActionOverbuildIron (actionOptions, 820);
				ForceDevelopForIronOverbuild (actionOptions, 810);
				ConnectIronForHighDemand(actionOptions, 800, 800);
			}

			//BUILD-SELL CYCLES
			
			if (actionOptions.Count <= 0 || actionOptions.Keys[0] <= 799 || !optimize) {
				SellCottonForMyPort (actionOptions, 10, 730);
				// A last-chance loan at 720 sits between the own-port sale and building cotton for
				// a port.
				LastChanceLoan (actionOptions, 720);
				BuildCottonForPort (actionOptions, true, 710);
			}

			if (actionOptions.Count <= 0 || actionOptions.Keys[0] <= 699 || !optimize) {
				// Overbuilding the player's own coal mine at coal price 4 or more gets -10 in the
				// rail era.
				BuildCoalForHighDemand(actionOptions, 620, 620, 620, -10);
				// Coal connections: 610 at coal price 4 or more, 250 at price 3, which is below
				// this tier's range.
				ConnectCoalForHighDemand(actionOptions, 610, 250);
				DoubleActionOverbuildCoal (actionOptions, 600);
			}

			if (actionOptions.Count <= 0 || actionOptions.Keys[0] <= 599 || !optimize) {
				// An aggressive loan at 500 leads the shipyard tier when cash is below 10.
				AggresiveLoan (actionOptions, 500);
				DoubleActionBuildShipyard (actionOptions, 420);
				ConnectShipyard (actionOptions, 410);
				ShipyardDevelopment (actionOptions, 400);
			}

			if (actionOptions.Count <= 0 || actionOptions.Keys[0] <= 399 || !optimize) {
				ConnectCoal (actionOptions, 350);
				// VP connection keys by VPs: 330 for 5 or more, 320 for 4, 300 for 3, 95 for 2 or
				// fewer.
				ConnectForVP (actionOptions, 330, 320, 300, 95);
				BuildCottonForPort (actionOptions, false, 310);
				SecurePortLocation(actionOptions, 200);
			}

			//END OF ERA PLAYER BUILDS LAST BUILD AND CAN STILL SELL

			if (actionOptions.Count <= 0 || actionOptions.Keys[0] <= 199 || !optimize) {
				// Keys fall from 110 to 8 in the order of these calls, so an earlier call here
				// outranks any later one that also produces a candidate.
				DoubleActionBuildCoal (actionOptions, 110, 110);
				BuildCottonForDistantMarket (actionOptions, 100, 100, 100, 100, true);
				BuildCottonForPort (actionOptions, false, 90);
				ConnectCottonForDistantMarket (actionOptions, 80, true);
				Build2ndCotton (actionOptions, 70);
				BuildCottonCloseToMyPort (actionOptions, 60);
				SellCottonForDistantMarket (actionOptions, 50, true);
				OverbuildPortForCottonSale (actionOptions, 40);
				BuildCottonForPortOverbuild (actionOptions, 30);
				OverbuildCottonForPortFlip (actionOptions, 20);
				DoubleActionBuildIron (actionOptions, 9, 9);
				DoubleActionBuildCottonForMyUnflippedPort (actionOptions, 8);
			}
			
			// Runs only without optimize, and at -10 it ranks below the key-0 NormalAI suggestion.
			if (!optimize) {
				DevelopPortForCottonSale (actionOptions, -10);
			}
		}

		#region Logging & Misc

		/// <summary>
		/// Forwards to Log.Debug only when verbose is set.
		/// </summary>
		private void Info(string log) {
			if (verbose)
				Log.Debug (log);
		}
		
		/// <summary>
		/// Orders larger values first by comparing b with a. Example: PriorityComparer(900, 20)
		/// returns 20.CompareTo(900), a negative number, so 900 is placed before 20.
		/// </summary>
		public static int PriorityComparer(int a, int b) {
			return b.CompareTo(a);
		}
		
		/// <summary>
		/// Cost of one connection as used in the cash checks: 3 in the canal era and 5 otherwise.
		/// </summary>
		private int ConnectionPrice {
			get {
				if(GameState.Instance.Period == Periods.Canal) {
					return 3;
				} else {
					return 5;
				}
			}
		}
		
		/// <summary>
		/// Builds a region-to-distance map from the given regions. Seed regions and everything
		/// GetReachableRegions returns for them get 0; a breadth-first pass then gives each region
		/// reachable from a recorded region the same distance, and each region across an unowned
		/// connection of the current era's type one more. Regions left out of the map are not
		/// reachable this way, so callers test ContainsKey before indexing; an empty input yields
		/// an empty map.
		/// </summary>
		private Dictionary<Region,int> DistanceMap(List<Region> initRegions) {
			Dictionary<Region,int> regDistMap = new Dictionary<Region,int>();
			Queue<Region> bfsReg = new Queue<Region>();
			//prepare (add terminal regions and their adjacent with "distance = 0")
			foreach(Region r in initRegions) {
				// Skipping regions already recorded keeps a neighbour shared by two seeds from
				// being added twice, which Dictionary.Add would reject.
				if(!regDistMap.ContainsKey(r)) {
					regDistMap.Add(r,0);
					foreach(Region r2 in r.GetReachableRegions()) {
						if(!regDistMap.ContainsKey(r2)) {
							regDistMap.Add(r2,0);
						}
					}
				}
			}
			//do a bfs
			foreach(Region r in regDistMap.Keys) {
				// All zero-distance regions are queued before the search, so distance grows
				// outwards from every seed at once.
				bfsReg.Enqueue(r);
			}
			while(bfsReg.Count > 0) {
				Region curReg = bfsReg.Dequeue();
				//first by direct link
				foreach(Region r2 in curReg.GetReachableRegions()) {
					// A region keeps the distance of the route that first records it; later routes
					// do not change it. Example: a seed's neighbour across an unbuilt canal gets
					// 1, and a region reachable from that neighbour also gets 1.
					if(!regDistMap.ContainsKey(r2)) {
						regDistMap.Add(r2,regDistMap[curReg]);
						bfsReg.Enqueue(r2);
					}
				}
				//then by one connection
				foreach(Connection con in curReg.Connections) {
					// Only the connection type of the current era is considered: channels in the
					// canal era, rails otherwise.
					if(con.IsType((GameState.Instance.Period == Periods.Canal) ? ConnectionTypes.Channel : ConnectionTypes.Rail)) {
						Region target = con.GetOtherEnd(curReg);
						//if connection is unowned and target region is unrecorded
						if(con.Owner == null && !regDistMap.ContainsKey(target)) {
							// Connections that already have an owner are not crossed by this +1
							// step.
							regDistMap.Add(target,regDistMap[curReg]+1);
							bfsReg.Enqueue(target);
						}
					}
				}
			}
			return regDistMap;
		}
		
		/// <summary>
		/// Collects every border region and, when includePorts is set, every region holding a built
		/// port, flipped or not; the result seeds DistanceMap for the distant-market generators.
		/// </summary>
		private List<Region> GetDistantMarketRegions(bool includePorts) {
			List<Region> distantMarketRegions = new List<Region>();
			foreach(Region r in GameState.Instance.Regions) {
				if(r is BorderRegion) {
					distantMarketRegions.Add(r);
				} else if(includePorts) {
					bool portFound = false;
					foreach(BuildingSlot bs in r.GetMatchingSlots(typeof(Port))) {
						if(bs.Building != null) {
							portFound = true;
						}
					}
					if(portFound) {
						distantMarketRegions.Add(r);
					}
				}
			}
			return distantMarketRegions;
		}
		
		/// <summary>
		/// Counts how many of the five building kinds are present in the region, from 0 to 5.
		/// Example: two cotton mills and a port give 2. BuildCottonForDistantMarket subtracts this
		/// from 10, so regions with fewer kinds score higher.
		/// </summary>
		private int IndustrialBuildingsVariety(Region r) {
			int variety = 0;
			bool cottonMillFound = false;
			bool portFound = false;
			bool coalMineFound = false;
			bool ironWorksFound = false;
			bool shipyardFound = false;
			foreach(BuildingSlot bs in r.Slots) {
				if(bs.Building != null)  {
					if(bs.Building is CottonMill) {
						cottonMillFound = true;
					} else if(bs.Building is Port) {
						portFound = true;
					} else if(bs.Building is CoalMine) {
						coalMineFound = true;
					} else if(bs.Building is IronWorks) {
						ironWorksFound = true;
					} else if(bs.Building is Shipyard) {
						shipyardFound = true;
					}
				}
			}
			if(cottonMillFound) variety++;
			if(portFound) variety++;
			if(coalMineFound) variety++;
			if(ironWorksFound) variety++;
			if(shipyardFound) variety++;
			return variety;
		}
		
		//check type
		private int IndustrialSlotsVariety(Region r) {
			int variety = 0;
			bool cottonMillOption = false;
			bool portOption = false;
			bool coalMineOption = false;
			bool ironWorksOption = false;
			bool shipyardOption = false;
			foreach(BuildingSlot bs in r.Slots) {
				if(bs.Building == null) {
					if(bs.CanBuild(typeof(CottonMill))) {
						cottonMillOption = true;
					}
					if(bs.CanBuild(typeof(Port))) {
						portOption = true;
					}
					if(bs.CanBuild(typeof(CoalMine))) {
						coalMineOption = true;
					}
					if(bs.CanBuild(typeof(IronWorks))) {
						ironWorksOption = true;
					}
					if(bs.CanBuild(typeof(Shipyard))) {
						shipyardOption = true;
					}
				}
			}
			if(cottonMillOption) variety++;
			if(portOption) variety++;
			if(coalMineOption) variety++;
			if(ironWorksOption) variety++;
			if(shipyardOption) variety++;
			return variety;
		}
		
		#endregion
		
		/// <summary>
		/// Agrees to a distant-market sale only when the given port is already flipped.
		/// </summary>
		protected override bool ShouldSellToDistantMarket(Port port) {
			if(port.Flipped)
				return true;
			return false;
		}

		/// <summary>
		/// Acts only on candidates[0]. On the first action, with the top cotton mill tile below
		/// tech level 2, top.instance above 0 and cash above twice the iron price plus 16, it
		/// develops cotton mills instead of building; otherwise it builds at that slot. Example:
		/// iron price 3 needs cash above 22 for the develop branch.
		/// </summary>
		private void TryDevelopBuildCottonMill(SortedList<int,Action> actionOptions,int priority, List<BuildingSlot> candidates) {
			Building top = player.GetTopBuilding (typeof(CottonMill));
			if(candidates.Count > 0) {
				if(actionCount == 2 && top.techLvl < 2 && cash > GameState.Instance.IronPrice*2+16 && top.instance > 0) {
					Action a = new DevelopAction(ChooseDisposableCard(), player, typeof(CottonMill), ChooseIronSource());
					if(a.IsLegal()) {
						a.AddDescriptionHeader("Develop Cotton to build for Port ("+candidates[0]+"):");
						actionOptions.Add (priority,a);
					}
				} else {
					// The build branch adds nothing if TryBuildCottonMill finds no card or only an
					// illegal action.
					Action a = TryBuildCottonMill(candidates[0]);
					if(a != null) {
						a.AddDescriptionHeader("Build Cotton for Port :");
						actionOptions.Add (priority,a);
					}
				}
			}
		}

		/// <summary>
		/// Builds the player's top cotton mill tile at the slot. Coal is chosen only from sources
		/// valid for the slot's region and iron only when the tile needs it; the result is null
		/// when there is no tile, no usable card, or the assembled action is not legal.
		/// </summary>
		private Action TryBuildCottonMill(BuildingSlot slot) {
			CottonMill building = player.GetTopBuilding (typeof(CottonMill)) as CottonMill;
			if(building == null) {
				return null;
			}
			ICoalSource coalSource = null;
			IIronSource ironSource = null;
			if (building.needsCoal) {
				List<ICoalSource> validCoalSources = GameLogic.GetValidCoalSources (new Region[] { slot.GetRegion() });
				coalSource = ChooseCoalSource (validCoalSources);
			}
			if(building.needsIron) {
				ironSource = ChooseIronSource ();
			}
			List<Card> validCards = GameLogic.GetValidCardsForBuildAction (building, slot);
			Card card = ChooseCardForBuildAction (validCards);
			if(card != null) {
				Action a = new BuildAction(card, player, building, slot, ironSource, coalSource);
				if(a.IsLegal()) {
					return a;
				}
			}
			return null;
		}

		/// <summary>
		/// Builds the top coal mine tile at the slot after GameLogic.CanBuild accepts it; coal
		/// mines take no coal source, and the result is null for a null slot, no tile, no valid
		/// card or an illegal action.
		/// </summary>
		private Action TryBuildCoalMine(BuildingSlot slot) {
			CoalMine building = player.GetTopBuilding(typeof(CoalMine)) as CoalMine;
			if(building == null) {return null;}
			Action action = null;
			if(slot != null && GameLogic.CanBuild(slot, typeof(CoalMine))) {
				List<Card> validCards = GameLogic.GetValidCardsForBuildAction(building, slot);
				if(validCards.Count == 0) {return null;}
				IIronSource ironSource = null;
				if(building.needsIron) {
					ironSource = ChooseIronSource();
				}
				Card card = ChooseCardForBuildAction(validCards);
				Action a = new BuildAction(card, player, building, slot, ironSource, null); //never needs coal
				if(a.IsLegal()) {
					return a;
				}
			}
			return action;
		}

		/// <summary>
		/// Builds the top iron works tile at the slot; it needs both a valid card and a coal source
		/// valid for the slot's region, and passes no iron source.
		/// </summary>
		private Action TryBuildIronWorks(BuildingSlot slot) {
			Building building = player.GetTopBuilding(typeof(IronWorks));
			if(building != null && GameLogic.CanBuild(slot, typeof(IronWorks))) {
				List<Card> validCards = GameLogic.GetValidCardsForBuildAction(building, slot);
				List<ICoalSource> validCoalSources = GameLogic.GetValidCoalSources(new Region[] {slot.GetRegion()});
				//no cards or no coal source
				if(validCards.Count == 0 || validCoalSources.Count == 0) {return null;}
				Card card = ChooseCardForBuildAction(validCards);
				ICoalSource coalSource = ChooseCoalSource(validCoalSources);
				Action a = new BuildAction(card, player, building, slot, null, coalSource);
				if(a.IsLegal()) {
					return a;
				}
			}
			return null;
		}
		
		/// <summary>
		/// Counts empty port slots across all regions; PerformAction stores this in
		/// freePortSlotsCount.
		/// </summary>
		private int FreePortSlotsCount() {
			int freeSlots = 0;
			foreach(Region r in GameState.Instance.Regions) {
				foreach(BuildingSlot bs in r.GetMatchingSlots(typeof(Port))) {
					if(bs.Building == null) {
						freeSlots++;
					}
				}
			}
			return freeSlots;
		}
		
		//pick the worst card for various logic
		protected override int GetCardValue(Card c) {
			// Lower values mark cards to give up first; the double-action generators below play
			// the two lowest-scoring cards. Canal building cards score by type (cotton +3, coal
			// +1, port +2 only while free port slots remain, iron works +3 only while
			// player.ironWorks is non-empty, shipyard -10) minus 10 per duplicate.
			if(GameState.Instance.Period == Periods.Canal) {
				int value = 0;
				int duplicatesCount = GetDuplicatesCount(c);
				if(c is BuildingCard) {
					BuildingCard buildingCard = c as BuildingCard;

					if(buildingCard.BuildingType == typeof(CottonMill)) {
						value+=3;
					} else if(buildingCard.BuildingType == typeof(Port)) {
						if(freePortSlotsCount > 0) {
							value+=2;
						} else {
							value-=10;
						}
					} else if(buildingCard.BuildingType == typeof(CoalMine)) {
						value+=1;
					} else if(buildingCard.BuildingType == typeof(IronWorks)) {
						if(player.ironWorks.Count > 0) {
							value+=3;
						} else {
							value-=10;
						}
					} else if(buildingCard.BuildingType == typeof(Shipyard)) {
						value-=10;
					}
					value -= 10 * duplicatesCount;
				} else { //RegionCard
					RegionCard regionCard = c as RegionCard;
					// A region card whose target has no canal connection at all scores -10 at
					// once, before duplicates are counted.
					bool hasChannel = false;
					foreach(Connection conn in regionCard.TargetRegion.Connections) {
						if(conn.IsType(ConnectionTypes.Channel)) {
							hasChannel = true;
						}
					}
					if(!hasChannel) {
						return -10;
					}
					bool hasCoal = GameLogic.GetValidCoalSources(new[] {regionCard.TargetRegion}).Count > 0;
					bool hasOwnIndustrial = false;
					bool hasFreeIndustrial = false;
					// A slot counts as free industrial space when it is empty, cannot take a
					// shipyard, and either cannot take iron works or player.ironWorks is
					// non-empty.
					foreach(BuildingSlot slot in regionCard.TargetRegion.Slots) {
						if(slot.Building == null) {
							if(!slot.CanBuild(typeof(Shipyard))) {
								if(!slot.CanBuild(typeof(IronWorks)) || player.ironWorks.Count != 0) {
									hasFreeIndustrial = true;
								}
							}
						} else if(slot.Building.owner == player) {
							hasOwnIndustrial = true;
						}
					}
					if(hasFreeIndustrial) {
						value+=10;
					}
					if(hasCoal) {
						value+=1;
					}
					// Owning a building in the target replaces the whole score with 1. Example:
					// free space and coal give 11; the same region with one of the player's
					// buildings gives 1; one duplicate on top of that drops it to -9.
					if(hasOwnIndustrial) { //anti-duplicate target
						value = 1;
					}
					value -= 10 * duplicatesCount;
				}
				return value;
			} else { //Railroad era
				int value = 0;
				int duplicatesCount = GetDuplicatesCount(c);
				if(c is BuildingCard) {
					BuildingCard buildingCard = c as BuildingCard;
					
					if(buildingCard.BuildingType == typeof(CottonMill)) {
						// Rail cotton cards keep +3 while cottonSupply is negative or a port slot
						// is free; otherwise they score -10.
						if(cottonSupply < 0 || freePortSlotsCount > 0) { //isn't plenty or can sell
							value+=3;
						} else {
							value-=10;
						}
					} else if(buildingCard.BuildingType == typeof(Port)) {
						if(freePortSlotsCount > 0) {
							value+=2;
						} else {
							value-=10;
						}
					} else if(buildingCard.BuildingType == typeof(CoalMine)) {
						value+=2;
					} else if(buildingCard.BuildingType == typeof(IronWorks)) {
						if(player.ironWorks.Count > 0) {
							value+=3;
						} else {
							value-=10;
						}
					} else if(buildingCard.BuildingType == typeof(Shipyard)) {
						// Shipyard cards score +2 only when shipyards are planned or already at
						// level 2 and player.shipyards is non-empty.
						if((developShipyard || player.GetCurrentTechLevel(typeof(Shipyard)) == 2) && player.shipyards.Count > 0) {
							value+=2;
						} else {
							value-=10;
						}
					}
					// Rail building cards lose only 1 per duplicate, unlike the 10 used for region
					// cards and for canal building cards.
					value -= duplicatesCount; //lowest value card wins
				} else { //RegionCard
					RegionCard regionCard = c as RegionCard;
					bool hasRail = false;
					foreach(Connection conn in regionCard.TargetRegion.Connections) {
						if(conn.IsType(ConnectionTypes.Rail)) {
							hasRail = true;
						}
					}
					if(!hasRail) {
						return -10;
					}
					// Counts empty slots that cannot take a shipyard, plus any empty slot when
					// shipyards are planned or at level 2 with player.shipyards non-empty, plus
					// empty slots able to take iron works while player.ironWorks is empty.
					int freeIndustrialCount = 0;
					foreach(BuildingSlot slot in regionCard.TargetRegion.Slots) {
						if(slot.Building == null) {
							if(!slot.CanBuild(typeof(Shipyard)) || ((developShipyard || player.GetCurrentTechLevel(typeof(Shipyard)) == 2) && player.shipyards.Count > 0 || slot.CanBuild(typeof(IronWorks)) && player.ironWorks.Count == 0)) {
								freeIndustrialCount++;
							}
						}
					}
					if(GameLogic.GetValidCoalSources(new[] {regionCard.TargetRegion}).Count > 0)
						value += 1;
					// A target with no counted slot drops by 10; a valid coal source adds 1.
					if(freeIndustrialCount == 0)
						value -= 10;
					value -= 10 * duplicatesCount;
				}
				return value;
			}
		}

		/// <summary>
		/// Returns the first building type in a fixed order whose tech level is still low, or null
		/// when none applies. In the canal era a buildable port slot puts ports below level 2
		/// first, and shipyards come last and only on the first action at iron price 4.
		/// </summary>
		protected override Type ChooseBuildingTypeForDevelopment() {
			if(GameState.Instance.Period == Periods.Canal) {
				bool portAccess = GameLogic.GetValidBuildingSlotsForBuildAction (typeof(Port)).Count > 0;
				if(portAccess && player.GetCurrentTechLevel(typeof(Port)) < 2) {
					return typeof(Port);
				}
				if (player.GetCurrentTechLevel (typeof(CottonMill)) < 2) {
					return typeof(CottonMill);
				}
				if(player.GetCurrentTechLevel(typeof(Port)) < 3) {
					return typeof(Port);
				}
				if (player.GetCurrentTechLevel (typeof(IronWorks)) < 2) {
					return typeof(IronWorks);
				}
				if (player.GetCurrentTechLevel (typeof(CoalMine)) < 2) {
					return typeof(CoalMine);
				}
				if (player.GetCurrentTechLevel (typeof(Shipyard)) < 2 && actionCount == 2 && GameState.Instance.IronPrice == 4) {
					return typeof(Shipyard);
				}
			} else {
				if (player.GetCurrentTechLevel (typeof(CottonMill)) < 2) {
					return typeof(CottonMill);
				}
				if (player.GetCurrentTechLevel (typeof(Port)) < 2) {
					return typeof(Port);
				}
				if (player.GetCurrentTechLevel (typeof(IronWorks)) < 2) {
					return typeof(IronWorks);
				}
				if (player.GetCurrentTechLevel (typeof(CoalMine)) < 2) {
					return typeof(CoalMine);
				}
				// A port step below level 4 is taken only when the player has active cotton mills
				// but no port slot is currently buildable.
				if (player.GetCurrentTechLevel (typeof(Port)) < 4 && GameLogic.GetActiveCottonMillsOwnByCurrentPlayer().Count > 0 && GameLogic.GetValidBuildingSlotsForBuildAction (typeof(Port)).Count == 0) {
					return typeof(Port);
				}
				if (player.GetCurrentTechLevel (typeof(Shipyard)) < 2 && actionCount == 2 && GameState.Instance.IronPrice == 4) {
					return typeof(Shipyard);
				}
				// The shipyard plan is the final rail fallback, reached after every other type
				// passed its threshold.
				if(developShipyard) {
					return typeof(Shipyard);
				}
			}
			return null;
		}
		
		//price on finish, includes necassary connection
		//TL3 IW price = 8 + 1(con) -> overbuild IW on turn 1
		private int IronWorksPrice(int techLevel) {
			// Tech levels other than 1 to 3 use the default entry. ForceDevelopForIronOverbuild
			// adds 8 to this value, so at level 2 it needs cash of 15.
			switch (techLevel) {
			case 1:
				return 5;
			case 2:
				return 7;
			case 3:
				return 9;
			default:
				return 12; //unreachable TL4
			}
		}
		
		//price on finish, includes necassary connection
		private int CoalMinePrice(int techLevel) {
			switch (techLevel) {
			case 1:
				return 5;
			case 2:
				return 7;
			case 3:
				return 8;
			default:
				return 10; //unreachable TL4
			}
		}
		
		//do not optimize for half-complex
		//do not optimize possible IW/CoM registering: base new region VP (not Shipyard)
		private Connection BestValueConnection() {
			// Scans every valid connection slot and keeps the best by VPs, then maximum VPs, then
			// free-slot score, each compared only when the earlier keys tie; ties on all three
			// keep the earlier slot. Because the maxima start at 0, a slot scoring 0 on all three
			// is never chosen, and the result is null when no slot beats that.
			List<Connection> validConnectionSlots = GameLogic.GetValidConnectionSlots ();
			Connection suggestion = null;
			int maxVP = 0;
			int maxVPMax = 0;
			int maxFree = 0;
			foreach (Connection currentConnection in validConnectionSlots) {
				int vPs = GameLogic.CalculateVPsForConnection (currentConnection);
				int vPsMax = GameLogic.CalculateMaxVPsForConnection (currentConnection);
				// Free-slot score: for each end region, its empty slots count only if the player
				// has a building there or an active connection of their own touching it. Example:
				// R1 with 2 empty slots and an own building adds 2, R2 with 3 empty slots and
				// nothing owned adds 0, for a score of 2.
				int freeSpacesVariety = 0;
				bool isOwnedSpace = false;
				int ownPreBuildings = 0;
				//check first region
				//factor is "nondisrupted potential building location" (register new region will likely be added later on)
				foreach (BuildingSlot bs in currentConnection.R1.Slots) {
					if (bs.Building == null) {
						ownPreBuildings++;
					} else if (bs.Building.owner == player) {
						isOwnedSpace = true;
					}
				}
				// The connection scan runs only when no own building was found in the region's
				// slots.
				if (!isOwnedSpace) { //if it's first occurence of owned space in region
					foreach (Connection con in currentConnection.R1.Connections) {
						if (con.IsActive && con.Owner == player) { //no access to buildings on inactive connections
							isOwnedSpace = true;
						}
					}
				}
				if (isOwnedSpace) {
					freeSpacesVariety += ownPreBuildings;
				}
				//second region
				//repeat logic of first region
				isOwnedSpace = false;
				ownPreBuildings = 0;
				foreach (BuildingSlot bs in currentConnection.R2.Slots) {
					if (bs.Building == null) {
						ownPreBuildings++;
					} else if (bs.Building.owner == player) {
						isOwnedSpace = true;
					}
				}
				if (!isOwnedSpace) {
					foreach (Connection con in currentConnection.R2.Connections) {
						if (con.IsActive && con.Owner == player) {
							isOwnedSpace = true;
						}
					}
				}
				if (isOwnedSpace) {
					freeSpacesVariety += ownPreBuildings;
				}
				//real actions
				if (vPs > maxVP
				    || (vPs == maxVP && vPsMax > maxVPMax)
				    || (vPs == maxVP && vPsMax == maxVPMax && freeSpacesVariety > maxFree)) {
					suggestion = currentConnection;
					maxVP = vPs;
					maxVPMax = vPsMax;
					maxFree = freeSpacesVariety;
				}
			}
			return suggestion;
		}
		
		/// <summary>
		/// Counts the player's active cotton mills that reach at least one unflipped port and adds
		/// every such port to the caller's portsToFlip set. When two or more mills reach any port,
		/// cotton price 2 or more adds 2 and price 1 adds 1. Example: two mills reaching ports,
		/// only one of them an unflipped port, at cotton price 2 give 1 + 2 = 3; no active mills
		/// give 0.
		/// </summary>
		private int Cottons4Sale(HashSet<Port> portsToFlip) {
			List<CottonMill> myCottonMillList = GameLogic.GetActiveCottonMillsOwnByCurrentPlayer();
			if (myCottonMillList.Count >= 1) {
				int accessiblePorts = 0;
				int activePorts = 0;
				foreach (CottonMill cm in myCottonMillList) {
					//this does not check for cash
					bool portCanSell = false;
					var accessPortCheck = cm.GetRegion().GetReachablePorts();
					if(accessPortCheck.Count > 0) {
						activePorts++;
					}
					foreach (Port p in accessPortCheck) {
						if (!p.Flipped) {
							portCanSell = true;
							if(!portsToFlip.Contains(p)) {
								portsToFlip.Add(p);
							}
						}
					}
					if (portCanSell) {
						accessiblePorts++;
					}
				}
				// activePorts counts mills, not ports: each mill that reaches any port at all,
				// flipped or not.
				if(activePorts >= 2) {
					if(GameState.Instance.CottonPrice >= 2) {
						accessiblePorts += 2;
					} else if(GameState.Instance.CottonPrice >= 1) {
						accessiblePorts++;
					}
				}
				return accessiblePorts;
			} else {
				return 0;
			}
		}
		
		//100% reliability is not required
		private void BuildCottonForDistantMarket (SortedList<int, Action> actionOptions, int priorityCompetition0, int priorityCompetition1, int priorityCompetition2, int priorityCompetitionMore, bool includePorts)
		{
			// Considers valid cotton slots within distance 1 of a distant market, counts competing
			// unflipped opponent mills in that same zone, and builds only at cotton price 3 or
			// more with at most two competitors.
			List<BuildingSlot> validBuildingSlots = GameLogic.GetValidBuildingSlotsForBuildAction (typeof(CottonMill));
			if(validBuildingSlots.Count > 0) {
				//get possible distant market regions via reachability map from end regions
				Dictionary<Region,int> regDistMap = DistanceMap(GetDistantMarketRegions(includePorts));
				
				//from the build list, keep cottons within distance 1
				List<BuildingSlot> condensedBuildingSlots = new List<BuildingSlot>();
				foreach(BuildingSlot bs in validBuildingSlots) {
					if(regDistMap.ContainsKey(bs.GetRegion()) && regDistMap[bs.GetRegion()] <= 1) {
						condensedBuildingSlots.Add(bs);
					}
				}
				
				if(condensedBuildingSlots.Count > 0) {
					// Competitors are opponents' unflipped cotton mills in regions at distance 0
					// or 1.
					int competitors = 0;
					//count all active opponents with distance <= 1
					foreach(Region reg in GameState.Instance.Regions) {
						if(regDistMap.ContainsKey(reg) && regDistMap[reg] <= 1) {
							foreach(BuildingSlot slot in reg.Slots) {
								if(slot.Building != null && !slot.Building.Flipped && slot.Building is CottonMill && slot.Building.owner != player) {
									competitors++;
								}
							}
						}
					}
					
					//from the condensed list pick one cotton that:
					//- is not built over my own building
					//- overbuilds an opponent if possible
					//- is built at the same region (distance 0)
					//- region has the lowest industrial buildings variety
					if(GameState.Instance.CottonPrice >= 3 && competitors <= 2) {
						BuildingSlot bestByContract = null;
						// Starting at -100 means a slot holding the player's own building, which
						// scores at most -1000 + 110, is never chosen.
						int bestByContractScore = -100;
						foreach(BuildingSlot bs in condensedBuildingSlots) {
							// Score example: an empty slot at distance 0 in a region with 2
							// building kinds scores 100 + 8 = 108; an opponent's slot at distance
							// 1 in a region with 1 kind scores 50 + 9 = 59. Ties keep the earlier
							// slot.
							int score = 0;
							if(bs.Building != null && bs.Building.owner == player) {
								score -= 1000;
							}
							if(bs.Building != null && bs.Building.owner != player) { //further damage to competitors
								score += 50;
							}
							if(regDistMap[bs.GetRegion()] == 0) {
								score += 100; //the highest priority is to build at the same location than at remote
							}
							score += 10 - IndustrialBuildingsVariety(bs.GetRegion()); //diversity/future-proof proxy
							if(score > bestByContractScore) {
								bestByContractScore = score;
								bestByContract = bs;
							}
						}
						if(bestByContract != null) {
							Action cottonMillBuild4Sale = TryBuildCottonMill(bestByContract);
							if(cottonMillBuild4Sale != null) {
								cottonMillBuild4Sale.AddDescriptionHeader("Build Cotton for distant market sale (competition:"+competitors+"):");
								// The key depends on the competitor count: 0, 1 and 2 map to the
								// first three priority arguments.
								switch(competitors) {
								case 0:
									actionOptions.Add (priorityCompetition0,cottonMillBuild4Sale);
									break;
								case 1:
									actionOptions.Add (priorityCompetition1,cottonMillBuild4Sale);
									break;
								case 2:
									actionOptions.Add (priorityCompetition2,cottonMillBuild4Sale);
									break;
								default:
									actionOptions.Add (priorityCompetitionMore,cottonMillBuild4Sale);
									break;
								}
							}
						}
					}
				}
			}
		}
		
		/// <summary>
		/// On the first action at cotton price 1 or more: if one of the player's unflipped mills
		/// already stands at distance 1 from a distant market, a cotton connection is offered;
		/// otherwise a mill is offered inside a market region at distance 0.
		/// </summary>
		private void ConnectCottonForDistantMarket (SortedList<int, Action> actionOptions, int priority, bool includePorts)
		{
			//cotton for sale
			if(actionCount == 2 && GameState.Instance.CottonPrice >= 1) {

				//(2nd action step) check if the best built cottons can be sold at this cotton price point/mode
				bool sellAbleCotton = false;
				Dictionary<Region,int> regDistMap = DistanceMap(GetDistantMarketRegions(includePorts));
				foreach (Building b in GameLogic.GetBuildingsOwnedBy(GameLogic.CurrentPlayer())) {
					// & is evaluated without short-circuit but binds tighter than &&, so the
					// dictionary lookup after && runs only when ContainsKey is true.
					if (!b.Flipped & b is CottonMill & regDistMap.ContainsKey(b.GetRegion()) && regDistMap[b.GetRegion()] == 1) {
						sellAbleCotton = true;
					}
				}
				if(sellAbleCotton) {
					Action a = TryConnectCotton ();
					if(a != null) {
						a.AddDescriptionHeader ("Connect distant market cotton for sale in next turn:");
						actionOptions.Add (priority, a);
					}
				} else {
					//(1st action step) build cotton at the distant market region
					List<BuildingSlot> validCottonSlots = GameLogic.GetValidBuildingSlotsForBuildAction (typeof(CottonMill));
					BuildingSlot targetIndustrialSlot = null;
					// The last valid slot at distance 0 in list order wins.
					foreach(BuildingSlot slot in validCottonSlots) {
						if(regDistMap.ContainsKey(slot.GetRegion()) && regDistMap[slot.GetRegion()] == 0) {
							targetIndustrialSlot = slot;
						}
					}
					if(targetIndustrialSlot != null) {
						Action a = TryBuildCottonMill(targetIndustrialSlot);
						if(a != null) {
							a.AddDescriptionHeader("Build Cotton into existing for distant market sale:");
							actionOptions.Add (priority,a);
						}
					}
				}
			}
		}
		
		/// <summary>
		/// Sells at cotton price 1 or more when any of the player's unflipped cotton mills already
		/// stands at distance 0 from a distant market; the sale joins the early-loan set.
		/// </summary>
		private void SellCottonForDistantMarket (SortedList<int, Action> actionOptions, int priority, bool includePorts)
		{
			if (GameState.Instance.CottonPrice >= 1) {
				bool sellAbleCotton = false;
				Dictionary<Region,int> regDistMap = DistanceMap(GetDistantMarketRegions(includePorts));
				foreach (Building b in GameLogic.GetBuildingsOwnedBy(GameLogic.CurrentPlayer())) {
					if (!b.Flipped & b is CottonMill & regDistMap.ContainsKey(b.GetRegion()) && regDistMap[b.GetRegion()] == 0) {
						sellAbleCotton = true;
					}
				}
				if(sellAbleCotton) {
					Action sellCotton = TrySellCotton();
					if(sellCotton != null) {
					    sellCotton.AddDescriptionHeader("Sell cotton for distant market:");
					    actionOptions.Add (priority, sellCotton);
						checkEarlyLoan.Add(sellCotton);
					}
				}
			}
		}
		
		//SecurePortLocation has no dependancy on number of actions
		private void SecurePortLocation (SortedList<int, Action> actionOptions, int priority)
		{
			// Needs a top port tile and port tech 2 or more. Among valid port slots not holding
			// the player's own building, it prefers a region with a cotton mill slot, then the
			// fewest empty slots in the region, then the fewest connections to an active cotton
			// mill, then a region without a port.
			Port upgradedPort = player.GetTopBuilding (typeof(Port)) as Port;
			if (upgradedPort == null) {
				return;
			}
			if (player.GetCurrentTechLevel (typeof(Port)) < 2) {
				return;
			}
			BuildingSlot bestPortLocation = null;
			int bestAlreadyBuiltPorts = int.MaxValue;
			int bestClosestPort = int.MaxValue;
			bool connectionToPortUpgradeSoon = false;
			bool sellingCottonHere = false;
			foreach (BuildingSlot bs in GameLogic.GetValidBuildingSlotsForBuildAction (typeof(Port))) {
				if(bs.Building != null && bs.Building.owner == player) {
					continue;
				}
				// Counts every empty slot in the region whatever it can hold, not only port slots.
				int currentRegionalPorts = 0;
				bool currentConnectionSoon = false;
				foreach(BuildingSlot slot in bs.GetRegion().Slots) {
					if(slot.Building == null) {currentRegionalPorts++;}
					if(slot.Building is Port) { //assumption: this is the only way to get access to a port location in this situation
						currentConnectionSoon = true;
					}
				}
				// True when the region has any cotton mill slot, built or empty.
				bool thisSaleSoon = bs.GetRegion().GetMatchingSlots(typeof(CottonMill)).Count > 0;
				//find shortest path from bs to closest cottonMill
				int minSteps = int.MaxValue;
				Region bsRegion = bs.GetRegion();
				// Steps are the number of connections FindConnectionsNeededToLink returns between
				// the two regions; null results are skipped, leaving int.MaxValue when no mill
				// yields a list.
				foreach(CottonMill cm in GameLogic.GetActiveBuildings<CottonMill>(false)) {
					Region cmRegion = cm.GetRegion();
					List<Connection> mustOwnConnections = FindConnectionsNeededToLink(bsRegion, cmRegion);
					if(mustOwnConnections != null) {
						int steps = mustOwnConnections.Count;
						//double for distant market
						if(cm.owner != player) {
							steps = steps*2;
						}
						if(steps < minSteps) {
							minSteps = steps;
						}
					}
				}
				bool foundChange = false;
				//sell at cottonMill before port
				if(thisSaleSoon && !sellingCottonHere) {
					// A region with a cotton slot always replaces a best without one, and a best
					// with one is never replaced by a region without.
					foundChange = true;
				} else if(sellingCottonHere && !thisSaleSoon) { //don't change to no predicted sale
				} else { //same instant sell preferrence
					// With equal cotton status, fewer empty slots decides first. Example: a region
					// with 1 empty slot beats one with 2, whatever the distances.
					if(currentRegionalPorts < bestAlreadyBuiltPorts
					   || (currentRegionalPorts == bestAlreadyBuiltPorts && minSteps < bestClosestPort)
					   || (currentRegionalPorts == bestAlreadyBuiltPorts && minSteps == bestClosestPort && connectionToPortUpgradeSoon && !currentConnectionSoon)) {
						foundChange = true;
					}
				}
				if(foundChange) {
					bestPortLocation = bs;
					bestAlreadyBuiltPorts = currentRegionalPorts;
					bestClosestPort = minSteps;
					connectionToPortUpgradeSoon = currentConnectionSoon;
					sellingCottonHere = thisSaleSoon;
				}
			}
			//check if can build
			if(bestPortLocation != null) {
				// The port is built with no coal or iron source.
				List<Card> validPortCards = GameLogic.GetValidCardsForBuildAction (upgradedPort, bestPortLocation);
				if(validPortCards.Count > 0) {
					Card card = ChooseCardForBuildAction(validPortCards);
					Action a = new BuildAction(card, player, upgradedPort, bestPortLocation, null, null);
					if(a.IsLegal()) {
					    a.AddDescriptionHeader("Secure port location:");
						actionOptions.Add(priority,a);
					}
				}
			}
		}
		
		/// <summary>
		/// Adds the inherited TryDevelop choice when any of cotton, port, coal or iron is still at
		/// tech level 1 or less.
		/// </summary>
		private void DesperateDevelopment (SortedList<int, Action> actionOptions, int priority)
		{
			if (player.GetCurrentTechLevel (typeof(CottonMill)) <= 1
				|| player.GetCurrentTechLevel (typeof(Port)) <= 1
				|| player.GetCurrentTechLevel (typeof(CoalMine)) <= 1
				|| player.GetCurrentTechLevel (typeof(IronWorks)) <= 1) {
				Action developAction = TryDevelop ();
				if (developAction != null) {
					developAction.AddDescriptionHeader ("Desperate development (got nothing better to do):");
					actionOptions.Add (priority, developAction);
				}
			}
		}
		
		/// <summary>
		/// Requires iron price 3 or less. The two types only decide whether to develop; which type
		/// is developed is left to TryDevelop().
		/// </summary>
		private void CheapDevelopment (SortedList<int, Action> actionOptions, int priority12, int priority3, Type type1, Type type2)
		{
			if (GameState.Instance.IronPrice <= 3) {
				if (player.GetCurrentTechLevel (type1) <= 1
				    || player.GetCurrentTechLevel (type2) <= 1) {
					Action developAction = TryDevelop ();
					if (developAction != null) {
						developAction.AddDescriptionHeader ("Cheap development:");
						// Example with the canal call: iron price 2 gives key 400, iron price 3
						// gives 30.
						if (GameState.Instance.IronPrice <= 2) {
							actionOptions.Add (priority12, developAction);
						} else {
							actionOptions.Add (priority3, developAction);
						}
					}
				}
			}
		}
		
		/// <summary>
		/// Runs only while PerformAction has set developShipyard.
		/// </summary>
		private void ShipyardDevelopment(SortedList<int, Action> actionOptions, int priority) {
			if (developShipyard) {
				Action developAction = TryDevelop(typeof(Shipyard));
				if (developAction != null) {
					developAction.AddDescriptionHeader ("Shipyard development:");
					actionOptions.Add (priority, developAction);
				}
			}
		}
		
		/// <summary>
		/// With two or fewer cards left it tries one development, picking the first of port,
		/// cotton, coal and iron still at level 1 or less; if that attempt returns null, the others
		/// are not tried.
		/// </summary>
		private void EndEraDevelopment(SortedList<int, Action> actionOptions, int priority) {
			if(player.hand.Count <= 2) {
				Action developAction = null;
				if(player.GetCurrentTechLevel (typeof(Port)) <= 1) {
					developAction = TryDevelop(typeof(Port));
				} else if(player.GetCurrentTechLevel (typeof(CottonMill)) <= 1) {
					developAction = TryDevelop(typeof(CottonMill));
				} else if(player.GetCurrentTechLevel (typeof(CoalMine)) <= 1) {
					developAction = TryDevelop(typeof(CoalMine));
				} else if(player.GetCurrentTechLevel (typeof(IronWorks)) <= 1) {
					developAction = TryDevelop(typeof(IronWorks));
				}
				if(developAction != null) {
					developAction.AddDescriptionHeader("End of era development to at least 2:");
					actionOptions.Add(priority, developAction);
				}
			}
		}
		
		/// <summary>
		/// On the first action at iron price 4, with cash of at least 8 plus IronWorksPrice for the
		/// current level, it looks for an opponent's iron works in a candidate region the player
		/// has not built in, and develops: iron works when the player's level equals the weakest
		/// such target, any type when it already exceeds it.
		/// </summary>
		private void ForceDevelopForIronOverbuild (SortedList<int, Action> actionOptions, int priority)
		{
			//build card for connection (register region) needed (except if we already have a card to build iron works)
			//connection is needed to remote slot
			if (actionCount == 2 && GameState.Instance.IronPrice == 4 && cash >= 8 + IronWorksPrice(player.GetCurrentTechLevel(typeof(IronWorks)))) {
				List<Region> regSet = new List<Region>();
				// With an iron works card the candidate regions are those touching an active
				// connection the player owns; without one they are the targets of the region cards
				// in hand.
				bool haveIWCard = false;
				foreach(Card c in player.hand) {
					if(c is BuildingCard && (c as BuildingCard).BuildingType == typeof(IronWorks)) {
						haveIWCard = true;
					}
				}
				if(haveIWCard) {
					foreach(Region reg in GameState.Instance.Regions) {
						bool ownedConnection = false;
						foreach(Connection con in reg.Connections) {
							if(con.IsActive && con.Owner == player) {
								ownedConnection = true;
							}
						}
						if(ownedConnection) {
							regSet.Add(reg);
						}
					}
				} else {
					foreach(Card c in player.hand) {
						if(c is RegionCard) {
							regSet.Add((c as RegionCard).TargetRegion);
						}
					}
				}
				// The set merges repeated regions from several region cards; removal happens on
				// the set while the loop walks the list.
				HashSet<Region> regionsToBuild = new HashSet<Region>(regSet);
				//regions I have already built in
				foreach(Region reg in regSet) {
					if(regionsToBuild.Contains(reg)) {
						bool alreadyBuilt = false;
						foreach(BuildingSlot bs in reg.Slots) {
							if(bs.Building != null && bs.Building.owner == player) {
								alreadyBuilt = true;
							}
						}
						if(alreadyBuilt) {
							regionsToBuild.Remove(reg);
						}
					}
				}
				List<IronWorks> allTheWorks = new List<IronWorks>();
				foreach(Region rReg in GameState.Instance.Regions) {
					foreach(BuildingSlot bs in rReg.Slots) {
						if(bs.Building != null && bs.Building is IronWorks && bs.Building.owner != player) {
							allTheWorks.Add(bs.Building as IronWorks);
						}
					}
				}
				// minTechLv stays int.MaxValue when no opponent iron works lies in a candidate
				// region, which fails the < 4 test.
				int minTechLv = int.MaxValue;
				IronWorks bestRemoteIronWorks = null;
				foreach(IronWorks iw in allTheWorks) {
					if(regionsToBuild.Contains(iw.GetRegion()) && iw.techLvl < minTechLv) {
						minTechLv = iw.techLvl;
						bestRemoteIronWorks = iw;
					}
				}
				if(minTechLv < 4 ) {
					// Equal levels: developing iron works lifts the player above the target.
					// Example: opponent at level 1 and own level 1, so iron works are developed.
					if(minTechLv == player.GetCurrentTechLevel(typeof(IronWorks))) {
					    Action developAction = TryDevelop(typeof(IronWorks));
					    if (developAction != null) {
					    	developAction.AddDescriptionHeader ("Develop Iron to overbuild Iron Works ("+bestRemoteIronWorks.GetRegion().Name+"):");
					    	actionOptions.Add (priority, developAction);
					    }
					} else if(minTechLv <= player.GetCurrentTechLevel(typeof(IronWorks))) {
						// The player's level is already above the target, so any development is
						// taken, falling back to cotton when the generic choice returns null.
						Action developAction = TryDevelop();
						if(developAction == null) { //Iron maxed
							developAction = TryDevelop(typeof(CottonMill));
						}
						if(developAction != null) {
							developAction.AddDescriptionHeader ("Develop to overbuild Iron Works("+bestRemoteIronWorks.GetRegion().Name+"):");
					    	actionOptions.Add (priority, developAction);
						}
					}
				}
			}
		}
		
		/// <summary>
		/// With one card or fewer in hand and coal tech 2 or more, builds a coal mine through the
		/// inherited TryBuildCoalMine().
		/// </summary>
		private void EndEraCoalMines(SortedList<int, Action> actionOptions, int priority) {
			if(player.hand.Count <= 1 && player.GetCurrentTechLevel(typeof(CoalMine)) >= 2) {
				Action coalAction = TryBuildCoalMine();
				if(coalAction != null) {
				    coalAction.AddDescriptionHeader("Build Coal mine for New Era:");
				    actionOptions.Add(priority, coalAction);
					checkEarlyLoan.Add(coalAction);
				}
			}
		}
		
		/// <summary>
		/// At coal price 3 or more, builds the top coal mine in a slot whose region reaches a port,
		/// and on the first action may also offer coal development one key higher.
		/// </summary>
		private void BuildCoalForHighDemand (SortedList<int, Action> actionOptions, int priority5, int priority4, int priority3, int priorityOverbuild45)
		{
			if (GameState.Instance.CoalPrice >= 3) {
				List<BuildingSlot> validBuildingSlots = GameLogic.GetValidBuildingSlotsForBuildAction (typeof(CoalMine));
				//keep only slots with access to a port
				List<BuildingSlot> newValidBuildingSlots = new List<BuildingSlot>();
				foreach(BuildingSlot bs in validBuildingSlots) {
					if(bs.GetRegion().GetReachablePorts().Count > 0) {
						newValidBuildingSlots.Add(bs);
					}
				}
				validBuildingSlots = newValidBuildingSlots; //just easier
				BuildingSlot bsForCoal = null;
				if(validBuildingSlots.Count > 0) {
					foreach(BuildingSlot bs in validBuildingSlots) {
						// Pick rule: the first slot, then any slot holding an opponent's building
						// (last one wins); a pick holding the player's own building is replaced by
						// the next slot of any kind.
						if(bsForCoal == null) {//if there is no slot set
							bsForCoal = bs;
						} else if(bs.Building != null && bs.Building.owner != player) { //else, if there is enemy
							bsForCoal = bs;
						} else if(bsForCoal.Building != null && bsForCoal.Building.owner == player){ //else, if there is no enemy and own slot exists
							bsForCoal = bs;
						}
					} 
					// 650 is always replaced by one of the branches below.
					int priority = 650;
					// Example: coal price 5 on an empty slot gives priority5, price 4 gives
					// priority4, price 4 or 5 on the player's own mine gives priorityOverbuild45,
					// and price 3 gives priority3.
					if(GameState.Instance.CoalPrice >= 4) {
						if(bsForCoal.Building != null && bsForCoal.Building.owner == player) {
							priority = priorityOverbuild45; //it's not going to be complex, so there is no need to take position
						} else if (GameState.Instance.CoalPrice == 5) {
							priority = priority5;
						} else {
							priority = priority4;
						}
					} else {
						priority = priority3;
					}
					Action coal = TryBuildCoalMine(bsForCoal);
					if(coal != null) {
						coal.AddDescriptionHeader("Build Coal Mine for High Demand:");
						actionOptions.Add (priority ,coal);
						checkEarlyLoan.Add(coal);
					}
					//research coal mine regardless of building possibility
					if(actionCount == 2 && player.GetCurrentTechLevel(typeof(CoalMine)) <= 1 && cash >= 2 * GameState.Instance.IronPrice + 8) {
						// Develops at key priority+1 so it outranks the build it prepares; the
						// cash test needs twice the iron price plus 8, for example 14 at iron
						// price 3. Unlike the iron version, it is offered even when the build
						// failed.
						Action coalDevelop = TryDevelop(typeof(CoalMine));
						if(coalDevelop != null) {
							coalDevelop.AddDescriptionHeader("Develop Coal Mines to lv2 before building:");
							actionOptions.Add (priority+1,coalDevelop);
						}
					}
				}
			}
		}
		
		/// <summary>
		/// At iron price 2 or more, builds the top iron works tile at a valid slot and may also
		/// offer iron development one key higher.
		/// </summary>
		private void BuildIronForHighDemand (SortedList<int, Action> actionOptions, int priority45, int priority3, int priority2, int priorityOverbuild45, int priorityOverbuild3)
		{
			if (GameState.Instance.IronPrice >= 2) {
				List<BuildingSlot> validBuildingSlots = GameLogic.GetValidBuildingSlotsForBuildAction(typeof(IronWorks));
				BuildingSlot bsForIron = null;
				//select iron works, overbuild best
				if(validBuildingSlots.Count > 0) {
					// Pick rule: a slot with an opponent's building always replaces the pick,
					// while an empty or own slot is taken only while nothing is picked yet.
					foreach(BuildingSlot bs in validBuildingSlots) {
						if(bs.Building != null) {
							if(bs.Building.owner == player && bsForIron == null) {
								bsForIron = bs;
							} else if(bs.Building.owner != player) {
								bsForIron = bs;
							}
						} else {
							if(bsForIron == null) {
								bsForIron = bs;
							}
						}
					}
					int priority = 1050;
					// Price 2 uses priority2. At price 3, and at any other price through default,
					// the player's own iron works above level 1 uses the overbuild key and
					// anything else the normal key.
					switch(GameState.Instance.IronPrice) {
					case 2:
						priority = priority2;
						break;
					case 3:
						if(bsForIron.Building != null && bsForIron.Building.owner == player && bsForIron.Building.techLvl > 1) {
							priority = priorityOverbuild3;
						} else {
							priority = priority3;
						}
						break;
					default:
						if(bsForIron.Building != null && bsForIron.Building.owner == player && bsForIron.Building.techLvl > 1) {
							priority = priorityOverbuild45; //it's not going to be complex, so there is no need to take position
						} else {
							priority = priority45;
						}
						break;
					}
					Action iron = TryBuildIronWorks(bsForIron);
					if(iron != null) {
						iron.AddDescriptionHeader("Build Iron Works for High Demand:");
						actionOptions.Add (priority,iron);
						checkEarlyLoan.Add(iron);
					}
					//research iron regardless of building possibility
					if(actionCount == 2 && player.GetCurrentTechLevel(typeof(IronWorks)) <= 1 && cash >= 2 * GameState.Instance.IronPrice + 8) {
						Action ironDevelop = TryDevelop(typeof(IronWorks));
						// The development is added only if the build itself was possible.
						if(iron != null && ironDevelop != null) {
							ironDevelop.AddDescriptionHeader("Develop Iron Works to lv2 before building:");
							actionOptions.Add (priority+1,ironDevelop);
						}
					}
				}
			}
		}

		/// <summary>
		/// On the first action at iron price 3 or more, if cash covers the estimated cost, builds a
		/// connection that joins a region with a free iron works slot to a region with a coal
		/// source.
		/// </summary>
		private void ConnectIronForHighDemand (SortedList<int,Action> actionOptions, int priority45, int priority3)
		{
			if (player.ironWorks.Count == 0) {
				return;
			}
			// Example: canal, own iron level 1, coal price 2 gives 3 + 5 + 2 = 10; in the rail era
			// coal price is counted twice, so rail level 1 at coal 2 gives 5 + 5 + 4 = 14.
			int wcCost = ConnectionPrice + IronWorksPrice (player.GetCurrentTechLevel (typeof(IronWorks))) +  GameState.Instance.CoalPrice; //this is a quick hack to assume first turn costs
			if (GameState.Instance.Period == Periods.Rail) { //quick hack
				wcCost += GameState.Instance.CoalPrice;
			}
			if (GameState.Instance.IronPrice >= 3 && actionCount == 2 && cash >= wcCost) {
				List<Region> regSet= new List<Region>();
				HashSet<Region> validRegSet = new HashSet<Region>();
				List<Connection> allConnections = GameLogic.GetValidConnectionSlots ();
				List<Connection> validConnections = new List<Connection>();
				bool haveIWCard = false;
				foreach(Card c in player.hand) {
					if(c is BuildingCard && (c as BuildingCard).BuildingType == typeof(IronWorks)) {
						haveIWCard = true;
					}
				}
				// An iron works card lets any region count; otherwise only the targets of region
				// cards in hand.
				if(haveIWCard) {
					regSet.AddRange(GameState.Instance.Regions);
				} else {
					foreach(Card c in player.hand) {
						if(c is RegionCard) {
							regSet.Add((c as RegionCard).TargetRegion);
						}
					}
				}
				foreach(Region r in regSet) { //pick only regions that will contain iron work and aren't already built
					if(!validRegSet.Contains(r)) {
						bool ironWorksRegionCondition = false;
						foreach(BuildingSlot bs in r.GetMatchingSlots(typeof(IronWorks))) {
							if(bs.Building == null) {
								ironWorksRegionCondition = true;
							}
						}
						if(ironWorksRegionCondition) {
							bool alreadyIn = false;
							foreach(BuildingSlot bs in r.Slots) {
								if(bs.Building != null && bs.Building.owner == player) {
									alreadyIn = true;
								}
							}
							// In the canal era, regions where the player already owns a building
							// are excluded; the rail era keeps them.
							if(!alreadyIn || GameState.Instance.Period == Periods.Rail) { //minor hack to allow for activating prebuilt IW on rails
								validRegSet.Add(r);
							}
						}
					}
				}
				if(validRegSet.Count > 0) {
					foreach(Connection co in allConnections) {
						// A connection qualifies when one end is a candidate region and the other
						// end has a valid coal source.
						if((validRegSet.Contains(co.R1) && GameLogic.GetValidCoalSources (new Region[] { co.R2 }).Count > 0) || (validRegSet.Contains(co.R2) &&  GameLogic.GetValidCoalSources (new Region[] { co.R1 }).Count > 0)) {
							validConnections.Add(co);
						}
					}
					if(validConnections.Count > 0) {
						Action a = TryBuildConnectionFromList(validConnections);
						if(a != null) {
							a.AddDescriptionHeader("Connect Iron Works for High Demand:");
							if(GameState.Instance.IronPrice >= 4) {
								actionOptions.Add (priority45, a);
							} else {
								actionOptions.Add (priority3, a);
							}
						}
					}
				}
			}
		}
		
		/// <summary>
		/// Same scheme as the iron connection for coal mines: candidate regions need a free coal
		/// mine slot, and the other end of the connection must reach a port.
		/// </summary>
		private void ConnectCoalForHighDemand (SortedList<int,Action> actionOptions, int priority45, int priority3)
		{
			// Example: rail, coal level 2, coal price 3 gives 5 + 7 + 3 = 15, plus the iron price
			// once coal tech is 3 or more.
			int wcCost = ConnectionPrice + CoalMinePrice(player.GetCurrentTechLevel (typeof(CoalMine)));
			if (GameState.Instance.Period == Periods.Rail) { //quick hack
				wcCost += GameState.Instance.CoalPrice;
			}
			if(player.GetCurrentTechLevel(typeof(CoalMine)) >= 3) {
				wcCost += GameState.Instance.IronPrice;
			}
			if (GameState.Instance.CoalPrice >= 3 && actionCount == 2 && cash >= wcCost) {
				List<Region> regSet= new List<Region>();
				HashSet<Region> validRegSet = new HashSet<Region>();
				List<Connection> allConnections = GameLogic.GetValidConnectionSlots ();
				List<Connection> validConnections = new List<Connection>();
				bool haveCMCard = false;
				foreach(Card c in player.hand) {
					if(c is BuildingCard && (c as BuildingCard).BuildingType == typeof(CoalMine)) {
						haveCMCard = true;
					}
				}
				if(haveCMCard) {
					regSet.AddRange(GameState.Instance.Regions);
				} else {
					foreach(Card c in player.hand) {
						if(c is RegionCard) {
							regSet.Add((c as RegionCard).TargetRegion);
						}
					}
				}
				foreach(Region r in regSet) { //pick only regions that will contain coal mine and aren't already built
					if(!validRegSet.Contains(r)) {
						bool coalMineRegionCondition = false;
						foreach(BuildingSlot bs in r.GetMatchingSlots(typeof(CoalMine))) {
							if(bs.Building == null) {
								coalMineRegionCondition = true;
							}
						}
						if(coalMineRegionCondition) {
							bool alreadyIn = false;
							foreach(BuildingSlot bs in r.Slots) {
								if(bs.Building != null && bs.Building.owner == player) {
									alreadyIn = true;
								}
							}
							if(!alreadyIn || GameState.Instance.Period == Periods.Rail) { //minor hack to allow for activating prebuilt CM on rails
								validRegSet.Add(r);
							}
						}
					}
				}
				if(validRegSet.Count > 0) {
					foreach(Connection co in allConnections) {
						if((validRegSet.Contains(co.R1) && co.R2.GetReachablePorts().Count > 0) || (validRegSet.Contains(co.R2) &&  co.R1.GetReachablePorts().Count > 0)) {
							validConnections.Add(co);
						}
					}
					if(validConnections.Count > 0) {
						Action a = TryBuildConnectionFromList(validConnections);
						if(a != null) {
							a.AddDescriptionHeader("Connect Coal Mine for High Demand:");
							if(GameState.Instance.CoalPrice >= 4) {
								actionOptions.Add (priority45, a);
							} else {
								actionOptions.Add (priority3, a);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// On the first action, with GameState.Instance.CoalDemand equal to 7, looks for an
		/// opponent coal mine below the player's coal level in a region where the player owns a
		/// building or an active connection, then offers a coal connection, or a VP connection when
		/// none is available.
		/// </summary>
		private void BuildConnectionToOverbuildCoal (SortedList<int,Action> actionOptions, int priority) {
			//condition
			Building building = player.GetTopBuilding (typeof(CoalMine));
			// Estimated cost: connection price, coal price and the top coal mine price, plus the
			// coal price again when the tile needs iron.
			int wcCost = ConnectionPrice + GameState.Instance.CoalPrice; //this is a quick hack to assume first turn costs
			wcCost += building.price;
			if(building.needsIron) {
				wcCost += GameState.Instance.CoalPrice;
			}
			if (cash >= wcCost && actionCount == 2 && player.coalMines.Count > 0 && GameState.Instance.CoalDemand == 7 && GameLogic.GetValidConnectionSlots().Count > 0) {
				bool remoteCoal = false;
				//locate enemy CoalMines > own TL
				foreach (Region reg in GameState.Instance.Regions) {
					foreach (BuildingSlot bs in reg.GetMatchingSlots(typeof(CoalMine))) {
						if (!remoteCoal && bs.Building != null && bs.Building.owner != player && bs.Building is CoalMine
							&& bs.Building.techLvl < player.GetCurrentTechLevel (typeof(CoalMine))) {
							//with own slot/connection in that region
							foreach(BuildingSlot bs2 in bs.GetRegion().Slots) {
								if(bs2.Building != null && bs2.Building.owner == player) {
									remoteCoal = true;
								}
							}
							foreach(Connection conn in bs.GetRegion().Connections) {
								if(conn.IsActive && conn.Owner == player) {
									remoteCoal = true;
								}
							}
						}
					} 
				}
				if (remoteCoal) {
					//connect coal if available
					Action a = TryConnectCoal();
					if (a != null) {
						a.AddDescriptionHeader("Coal Overbuild preparation - build connection for Coal:");
						actionOptions.Add (priority, a);
					} else {
						a = TryBuildConnectionForVP(0);
						if (a != null) {
							a.AddDescriptionHeader("Coal Overbuild preparation - build connection for VPs:");
							actionOptions.Add (priority, a);
						}
					}
				}
			}
		}
		
		/// <summary>
		/// On the first action, when Cottons4Sale returns exactly 1, builds a second cotton mill in
		/// a slot that reaches a port, choosing the slot whose best port ranks highest.
		/// </summary>
		private void Build2ndCotton (SortedList<int, Action> actionOptions, int priority)
		{
			//condition
			if (actionCount == 2) {
				// Cottons4Sale fills this set with the unflipped ports the player's mills already
				// reach.
				HashSet<Port> portsToFlip = new HashSet<Port>();
				int temp = Cottons4Sale (portsToFlip);
				if (temp == 1) {
				//select cottonMill in reg with owner port
					List<BuildingSlot> validSlots = GameLogic.GetValidBuildingSlotsForBuildAction(typeof(CottonMill));
					BuildingSlot bestSlot = null;
					Port bestLocatedPort = null;
					foreach(BuildingSlot bs in validSlots) {
						List<Port> accessPorts = bs.GetRegion().GetReachablePorts();
						if(accessPorts.Count > 0) {
							//get best port (closest) to flip
							Port bestPort = null;
							// Port ranking: unflipped beats flipped; among unflipped, a port not
							// already in portsToFlip beats one that is; with that tied, the
							// player's own port beats an opponent's. Other ties keep the earlier
							// port.
							foreach(Port p2 in accessPorts) {
								if(bestPort == null) {
									bestPort = p2;
								} else if(bestPort.Flipped && !p2.Flipped) {
									bestPort = p2;
								} else if(!bestPort.Flipped && !p2.Flipped && portsToFlip.Contains(bestPort) && !portsToFlip.Contains(p2)) {
									bestPort = p2;
								} else if(!bestPort.Flipped && !p2.Flipped && portsToFlip.Contains(bestPort) == portsToFlip.Contains(p2)
								          && bestPort.owner != player && p2.owner == player) {
									//overbuild
									bestPort = p2;
								}
							}
							// The same ranking decides between this slot's best port and the
							// current pick; the first slot with any port is always taken.
							bool allreadyFlipping = false;
							if(bestSlot == null) {
								allreadyFlipping = true;
							} else if(bestLocatedPort.Flipped && !bestPort.Flipped) {
								allreadyFlipping = true;
							} else if(!bestLocatedPort.Flipped && !bestPort.Flipped && portsToFlip.Contains(bestLocatedPort) && !portsToFlip.Contains(bestPort)) {
								allreadyFlipping = true;
							} else if(!bestLocatedPort.Flipped && !bestPort.Flipped && portsToFlip.Contains(bestLocatedPort) == portsToFlip.Contains(bestPort)
							          && bestLocatedPort.owner != player && bestPort.owner == player) {
								//overbuild
								allreadyFlipping = true;
							}
							if(allreadyFlipping) {
								bestSlot = bs;
								bestLocatedPort = bestPort;
							}
						}
					}
					// Builds only if the chosen port is unflipped or cotton price is 2 or more.
					if(bestSlot != null) {
						//particularly use this action if port cotton can be connected, or we can flip any port
						if(!bestLocatedPort.Flipped || GameState.Instance.CottonPrice >= 2) {
							Action buildCottonForFlip = TryBuildCottonMill(bestSlot);
							if(buildCottonForFlip != null) {
								buildCottonForFlip.AddDescriptionHeader("Build 2nd cotton for sale");
								actionOptions.Add (priority, buildCottonForFlip);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Builds a cotton mill in a free slot that reaches a flipped port among the buildable port
		/// slots, provided it reaches none of the unflipped ports among them.
		/// </summary>
		private void BuildCottonForPortOverbuild (SortedList<int, Action> actionOptions, int priority)
		{
			if (player.ports.Count == 0) {
				return;
			}
			Port ownPort = player.GetTopBuilding (typeof(Port)) as Port;
			if (ownPort == null) {return;}
			List<CottonMill> myCottonMillList = GameLogic.GetActiveCottonMillsOwnByCurrentPlayer ();
			List<BuildingSlot> ownPorts = GameLogic.GetValidBuildingSlotsForBuildAction (typeof(Port)); //find ports that are active and are not mine (to overbuild)
			List<BuildingSlot> openIndustrialSlots = GameLogic.GetValidBuildingSlotsForBuildAction (typeof(CottonMill)); //valid - accounting action rules (1 step coal, can't desintegrate connection... etc.)
			List<BuildingSlot> freeIndustrialSlots = new List<BuildingSlot>();
			foreach(BuildingSlot slot in openIndustrialSlots) {
				if(slot.Building == null) {
					freeIndustrialSlots.Add(slot);
				}
			}
			// Estimated need: top cotton mill price + coal price + top port price, plus iron price
			// at cotton tech 3 or more; it is compared with cash plus income, and at least three
			// cards must be in hand.
			int neededCash = player.GetTopBuilding (typeof(CottonMill)).price + GameState.Instance.CoalPrice + player.GetTopBuilding (typeof(Port)).price; //quick hack to test the price
			if (player.GetCurrentTechLevel(typeof(CottonMill)) >= 3) {
				neededCash += GameState.Instance.IronPrice;
			}
			if (ownPorts.Count > 0 && freeIndustrialSlots.Count > 0 && player.hand.Count >= 3 && (cash + player.Income) >= neededCash) {
				HashSet<Port> enemyPorts = new HashSet<Port>();
				HashSet<Port> ownedPorts = new HashSet<Port>();
				// enemyPorts receives the flipped ports and ownedPorts the unflipped ones among
				// the buildable port slots.
				foreach(BuildingSlot slot in ownPorts) {
					if(slot.Building != null) {
						if(slot.Building.Flipped) {
							enemyPorts.Add(slot.Building as Port);
						} else {
							ownedPorts.Add(slot.Building as Port);
						}
					}
				}
				BuildingSlot bestIndustrialSlot = null;
				BuildingSlot targetPortSlot = null; //needeed for reporting
				foreach(BuildingSlot iSlot in freeIndustrialSlots) {
					//foreach eligible port
					bool allFreePorts = true;
					BuildingSlot eligiblePortSlot = null;
					foreach(Port rPort in iSlot.GetRegion().GetReachablePorts()) {
						//if there are ports already
						if(ownedPorts.Contains(rPort)) {
							allFreePorts = false;
						}
						if(enemyPorts.Contains(rPort)) {
							eligiblePortSlot = rPort.GetBuildingSlot();
						}
					}
					// The last qualifying free slot wins.
					if(allFreePorts && eligiblePortSlot != null) {
						bestIndustrialSlot = iSlot;
						targetPortSlot = eligiblePortSlot;
					}
				}
				if(bestIndustrialSlot != null) {
					Action buildNextForOverbyild = TryBuildCottonMill(bestIndustrialSlot);
					if(buildNextForOverbyild != null) {
						buildNextForOverbyild.AddDescriptionHeader("Build cotton for port overbuild ("+targetPortSlot.GetRegion().Name+"):");
						actionOptions.Add (priority, buildNextForOverbyild);
					}
				}
			}
		}
		
		/// <summary>
		/// Offers a cotton mill in an empty slot of a region that holds an unflipped port;
		/// TryDevelopBuildCottonMill uses only the first such slot and may develop instead.
		/// </summary>
		private void BuildCottonAtPort(SortedList<int, Action> actionOptions, int priority)
		{
			List<BuildingSlot> allCottonSlots = GameLogic.GetValidBuildingSlotsForBuildAction(typeof(CottonMill));
			List<BuildingSlot> localPortSlots = new List<BuildingSlot>();
			foreach(BuildingSlot cSlot in allCottonSlots) {
				if(cSlot.Building == null) {
					bool unflippedLocalPortFound = false;
					foreach(BuildingSlot rSlot in cSlot.GetRegion().Slots) {
						if(rSlot.Building != null && rSlot.Building is Port && !rSlot.Building.Flipped) {
							unflippedLocalPortFound = true;
						}
					}
					if(unflippedLocalPortFound) {
						localPortSlots.Add(cSlot);
					}
				}
			}
			TryDevelopBuildCottonMill(actionOptions, priority, localPortSlots);
		}
		
		/// <summary>
		/// On the first action with cotton tech 2 or more, builds the top cotton mill in the slot
		/// whose best reachable unflipped port has the highest tech level.
		/// </summary>
		private void BuildCottonForPort (SortedList<int, Action> actionOptions, bool myPortsOnly, int priority)
		{
			if (actionCount == 2 && player.GetCurrentTechLevel (typeof(CottonMill)) >= 2) {  //counts TL2 with coal
				//find the best cotton slot/port
				Type build1 = typeof(CottonMill);
				CottonMill upgradedCottonMill = player.GetTopBuilding(build1) as CottonMill;
				if(upgradedCottonMill == null) {return;}
				List<BuildingSlot> validCottonSlots = GameLogic.GetValidBuildingSlotsForBuildAction(typeof(CottonMill));
				BuildingSlot bestSlot = null;
				Port bestPort = null;
				//foreach cotton slot (for the purpose of linking all possible cotton to all possible ports)
				int highestPortTechLvl = 0;
				foreach (BuildingSlot slot in validCottonSlots) {
					//skip slots with my own building
					if (slot.Building != null && slot.Building.owner == player) {
						continue;
					}
					//best port selection
					int highestPortLevelAccordingToFilter = int.MinValue;
					// The running value stores the chosen port's tech level; an own port must beat
					// it with its level, an opponent's port with its negated level. Starting from
					// int.MinValue, the first eligible port is always taken.
					Port bestReachablePort = null;
					List<Port> reachablePorts = slot.GetRegion ().GetReachablePorts ();
					foreach (Port port in reachablePorts) {
						if (port.Flipped) {
							continue;
						} else if (myPortsOnly && port.owner != player) {
							continue;
						}
						if ((port.owner == player && port.techLvl > highestPortLevelAccordingToFilter)
						    || (port.owner != player && -port.techLvl > highestPortLevelAccordingToFilter)) { //will work on remote port
							highestPortLevelAccordingToFilter = port.techLvl;
							bestReachablePort = port;
						}
					}
					// A slot is adopted only when its port level exceeds both 0 and the best so
					// far. Example: a slot reaching a level-2 port is taken, then one reaching a
					// level-3 port replaces it.
					if (highestPortLevelAccordingToFilter > highestPortTechLvl) {
						bestSlot = slot;
						bestPort = bestReachablePort;
						highestPortTechLvl = highestPortLevelAccordingToFilter;
					}
				}
				//actions
				if(bestSlot != null) {
					Action buildCotton = TryBuildCottonMill(bestSlot);
					if(buildCotton != null) {
						buildCotton.AddDescriptionHeader("Build Cotton for Port ("+bestPort.GetRegion().Name+"):");
						actionOptions.Add(priority, buildCotton);
					}
				}
			}
		}
		
		//get slots from cotton mill slot list - with my unflipped port at distance 1
		private void BuildCottonCloseToMyPort (SortedList<int, Action> actionOptions, int priority)
		{
			// Looks for valid cotton slots exactly one step from a region holding one of the
			// player's unflipped ports, preferring one whose region has a coal source.
			List<BuildingSlot> allCottonSlots = GameLogic.GetValidBuildingSlotsForBuildAction(typeof(CottonMill));
			List<Port> unflippedPorts = GameLogic.GetUnflippedPorts();
			List<Region> portRegions = new List<Region>(); //assumption - unflipped port means there is no other cotton there (this seems right)
			foreach(Port port in unflippedPorts) {
				if(port.owner == player) { //no need to build more remotely for other players' ports
					portRegions.Add(port.GetRegion());
				}
			}
			Dictionary<Region,int> regShortestDistanceTo = DistanceMap(portRegions);
			BuildingSlot candidateBuilding = null;
			bool cottonCanBeSold = false;
			foreach(BuildingSlot slot in allCottonSlots) {
				if(regShortestDistanceTo.ContainsKey(slot.GetRegion()) && regShortestDistanceTo[slot.GetRegion()] == 1) {
					// The first distance-1 slot is taken; a later one replaces it only while the
					// pick has no coal source and the later one has.
					if(candidateBuilding == null) {
						candidateBuilding = slot;
						cottonCanBeSold = GameLogic.GetValidCoalSources(new Region[] {candidateBuilding.GetRegion()}).Count > 0;
					} else if(cottonCanBeSold == false && GameLogic.GetValidCoalSources(new Region[] {slot.GetRegion()}).Count > 0) {
						candidateBuilding = slot;
						cottonCanBeSold = GameLogic.GetValidCoalSources(new Region[] {slot.GetRegion()}).Count > 0;
					}
				}
			}
			if(candidateBuilding != null) {
				// With coal available it goes through TryDevelopBuildCottonMill, which may develop
				// instead; without coal it builds directly.
				if(cottonCanBeSold) {
					TryDevelopBuildCottonMill(actionOptions, priority, new List<BuildingSlot>{candidateBuilding});
				} else {
					Action buildNext = TryBuildCottonMill(candidateBuilding);
					if(buildNext != null) {
						buildNext.AddDescriptionHeader("Build Cotton mill - later to be connected & sold to my port:");
					    actionOptions.Add (priority, buildNext);
					}
				}
			}
		}
		
		/// <summary>
		/// On the first action, looks for connections with one end at cotton distance 0 and port
		/// distance 1 and the other at cotton distance 1 and port distance 0, so one connection
		/// joins an own active mill's network to an active port's network.
		/// </summary>
		private void ConnectCottonToPort (SortedList<int, Action> actionOptions, bool onlyMyPorts, int priority)
		{
			if (actionCount == 2) {
				List<Region> cottonReg = new List<Region>();
				List<Region> portReg = new List<Region>();
				foreach (CottonMill cm in GameLogic.GetActiveCottonMillsOwnByCurrentPlayer()) {
					cottonReg.Add (cm.GetRegion ());
				}
				foreach (Port p in GameLogic.GetActiveBuildings<Port>(onlyMyPorts)) {
					portReg.Add (p.GetRegion ());
				}
				Dictionary<Region,int> cottonDistanceMap = DistanceMap (cottonReg);
				Dictionary<Region,int> portDistanceMap = DistanceMap (portReg);
				List<Connection> potentialConnections = new List<Connection>();
				//act on condition that cotton can by active and port can get active if connected
				foreach(Connection conn in GameLogic.GetValidConnectionSlots()) {
					if(cottonDistanceMap.ContainsKey (conn.R1) && cottonDistanceMap.ContainsKey (conn.R2)
					   && portDistanceMap.ContainsKey (conn.R1) && portDistanceMap.ContainsKey (conn.R2)) {
						if((cottonDistanceMap[conn.R1] == 0 && portDistanceMap[conn.R1] == 1 && cottonDistanceMap[conn.R2] == 1 && portDistanceMap[conn.R2] == 0)
						   || (cottonDistanceMap[conn.R2] == 0 && portDistanceMap[conn.R2] == 1 && cottonDistanceMap[conn.R1] == 1 && portDistanceMap[conn.R1] == 0)) {
							potentialConnections.Add(conn);
						}
					}
				}
				Action a = TryBuildConnectionFromList(potentialConnections);
				if(a != null) {
					a.AddDescriptionHeader("Connect my inactive Port & Cotton:");
					actionOptions.Add (priority, a);
				}
			}		
		}

		/// <summary>
		/// Sells when any of the player's active mills reaches one of the player's own unflipped
		/// ports; the key depends on whether this is the first action.
		/// </summary>
		private void SellCottonForMyPort (SortedList<int, Action> actionOptions, int priorityAction1st, int priorityAction2nd)
		{
			List<CottonMill> myCottonMillList = GameLogic.GetActiveCottonMillsOwnByCurrentPlayer ();
			if (myCottonMillList.Count >= 1) {
				bool facilatedPortSale = false;
				foreach(CottonMill cm in myCottonMillList) {
					ICollection<Port> accessPortCheck = cm.GetRegion().GetReachablePorts();
					foreach(Port p2 in accessPortCheck) {
					    if (!p2.Flipped && p2.owner == player) {
						    facilatedPortSale = true;
					    }
					}
				}
				if (facilatedPortSale) {
					Action a = TrySellCotton();
					if (a != null) {
						a.AddDescriptionHeader ("Sell cotton to my port:");
						if (actionCount == 2) {
							actionOptions.Add (priorityAction1st, a);
						} else {
							actionOptions.Add (priorityAction2nd, a);
						}
						checkEarlyLoan.Add(a);
					}
				}
			}
		}
		
		/// <summary>
		/// Sells only when player income is negative.
		/// </summary>
		private void LowIncomeCottonSale (SortedList<int, Action> actionOptions, int priority)
		{
			if (player.Income < 0) {
			    Action a = TrySellCotton();
			    if (a != null) {
				    a.AddDescriptionHeader ("Low income cotton sale:");
				    actionOptions.Add (priority, a);
					checkEarlyLoan.Add(a);
			    }
			}
		}
		
		/// <summary>
		/// Sells when one card or fewer is left in hand.
		/// </summary>
		private void EndEraCottonSale (SortedList<int, Action> actionOptions, int priority)
		{ 
			if (player.hand.Count <= 1) {
				Action a = TrySellCotton();
				if(a != null) {
					a.AddDescriptionHeader("End era cotton sale:");
				    actionOptions.Add(priority,a);
					checkEarlyLoan.Add(a);
				}
			}
		}
		
		/// <summary>
		/// Only on the last action of a turn. Example: three mills able to sell give the priority2
		/// key, one gives priority1, none gives nothing.
		/// </summary>
		private void CottonSale (SortedList<int, Action> actionOptions, int priority2, int priority1)
		{
			if (actionCount == 1) {
				int c4s = Cottons4Sale (new HashSet<Port>());
				if (c4s >= 1) {
					Action a = TrySellCotton ();
					if (a != null) {
						a.AddDescriptionHeader ("Sell cotton:");
						if (c4s >= 2) {
							actionOptions.Add (priority2, a);
						} else {
							actionOptions.Add (priority1, a);
						}
						checkEarlyLoan.Add (a);
					}
				}
			}
		}

		/// <summary>
		/// Develops ports when the player has active cotton mills but no port slot can currently be
		/// built.
		/// </summary>
		private void DevelopPortForCottonSale (SortedList<int, Action> actionOptions, int priority)
		{
			if (player.ports.Count == 0) {
				return;
			}
			Port topPort = player.GetTopBuilding (typeof(Port)) as Port;
			if (topPort == null) {return;}
			List<CottonMill> myCottonMills = GameLogic.GetActiveCottonMillsOwnByCurrentPlayer ();
			List<BuildingSlot> portSlots = GameLogic.GetValidBuildingSlotsForBuildAction (typeof(Port));
			//no place to build a port for my active cotton
			if (myCottonMills.Count > 0 && portSlots.Count == 0) {
				Action developAction = TryDevelop (typeof(Port));
				if (developAction != null) {
					developAction.AddDescriptionHeader ("Develop Port to upgrade for Cotton sale:");
					actionOptions.Add (priority, developAction);
				}
			}
		}

		/// <summary>
		/// On the first action, builds a cotton mill in a valid slot that reaches one of the
		/// player's active ports; the last such slot in list order wins.
		/// </summary>
		private void OverbuildCottonForPortFlip (SortedList<int, Action> actionOptions, int priority)
		{
			if (player.cottonMills.Count == 0) {
				return;
			}
			List<BuildingSlot> cottonSlots = GameLogic.GetValidBuildingSlotsForBuildAction (typeof(CottonMill));
			HashSet<Port> myActivePorts = new HashSet<Port>(GameLogic.GetActiveBuildings<Port>(true));
			if (actionCount == 2 && cottonSlots.Count > 0 && myActivePorts.Count > 0) {
				BuildingSlot targetSlot = null;
				foreach (BuildingSlot slot in cottonSlots) {
					foreach (Port port in slot.GetRegion().GetReachablePorts()) {
						if (myActivePorts.Contains(port)) {
							targetSlot = slot;
						}
					}
				}
				if (targetSlot != null) {
					Action buildCotton = TryBuildCottonMill(targetSlot);
					if (buildCotton != null) {
						buildCotton.AddDescriptionHeader("Upgrade Cotton for sale to Port:");
						actionOptions.Add (priority, buildCotton);
					}
				}
			}
		}

		/// <summary>
		/// For an active own mill that reaches none of the unflipped ports in the buildable port
		/// slots but reaches a flipped one, builds the top port over that flipped port's slot; the
		/// last qualifying mill wins.
		/// </summary>
		private void OverbuildPortForCottonSale (SortedList<int, Action> actionOptions, int priority)
		{
			if (player.ports.Count == 0) {
				return;
			}
			Port topPort = player.GetTopBuilding (typeof(Port)) as Port;
			if (topPort == null) {return;}
			List<CottonMill> myCottonMills = GameLogic.GetActiveCottonMillsOwnByCurrentPlayer ();
			List<BuildingSlot> portSlots = GameLogic.GetValidBuildingSlotsForBuildAction (typeof(Port));
			if (actionCount == 2 && myCottonMills.Count > 0 && portSlots.Count > 0) {
				HashSet<Port> flippedPorts = new HashSet<Port>();
				HashSet<Port> unflippedPorts = new HashSet<Port>();
				foreach (BuildingSlot slot in portSlots) {
					if (slot.Building != null) {
						if (slot.Building.Flipped) {
							flippedPorts.Add(slot.Building as Port);
						} else {
							unflippedPorts.Add(slot.Building as Port);
						}
					}
				}
				BuildingSlot targetPortSlot = null;
				CottonMill targetCottonMill = null;
				foreach (CottonMill cm in myCottonMills) {
					//only when no unflipped port is already reachable
					bool noSalePort = true;
					BuildingSlot flippedPortSlot = null;
					foreach (Port port in cm.GetRegion().GetReachablePorts()) {
						if (unflippedPorts.Contains(port)) {
							noSalePort = false;
						}
						if (flippedPorts.Contains(port)) {
							flippedPortSlot = port.GetBuildingSlot();
						}
					}
					if (noSalePort && flippedPortSlot != null) {
						targetPortSlot = flippedPortSlot;
						targetCottonMill = cm;
					}
				}
				if (targetPortSlot != null) {
					List<Card> validPortCards = GameLogic.GetValidCardsForBuildAction (topPort, targetPortSlot);
					if (validPortCards.Count > 0) {
						Card card = ChooseCardForBuildAction(validPortCards);
						Action a = new BuildAction(card, player, topPort, targetPortSlot, null, null);
						if (a.IsLegal()) {
							a.AddDescriptionHeader("Upgrade port for Cotton sale ("+targetCottonMill.GetRegion().Name+"):");
							actionOptions.Add (priority, a);
						}
					}
				}
			}
		}

		/// <summary>
		/// Connects an unflipped port to a cotton network: the player's own active mills if any,
		/// otherwise every active mill, with priorityCottonOthers used in that case.
		/// </summary>
		private void AdvertisePort (SortedList<int, Action> actionOptions, int priorityCottonMine, int priorityCottonOthers)
		{
			bool myCotton = true;
			List<CottonMill> cottonMills = GameLogic.GetActiveCottonMillsOwnByCurrentPlayer ();
			if (cottonMills.Count == 0) {
				cottonMills = GameLogic.GetActiveBuildings<CottonMill>(false);
				myCotton = false;
			}
			if (cottonMills.Count > 0) {
				List<Region> cottonRegions = new List<Region>();
				foreach (CottonMill cm in cottonMills) {
					cottonRegions.Add(cm.GetRegion());
				}
				Dictionary<Region,int> cottonDistanceMap = DistanceMap(cottonRegions);
				List<Connection> validConnections = GameLogic.GetValidConnectionSlots ();
				List<Port> unflippedPorts = GameLogic.GetUnflippedPorts ();
				HashSet<Region> portRegions = new HashSet<Region>();
				foreach (Port port in unflippedPorts) {
					if (!portRegions.Contains(port.GetRegion())) {
						portRegions.Add(port.GetRegion());
					}
				}
				//connection linking an unflipped port to the cotton network
				Connection advertiseConnection = null;
				foreach (Connection conn in validConnections) {
					if (cottonDistanceMap.ContainsKey(conn.R1) && cottonDistanceMap.ContainsKey(conn.R2)) {
						// Qualifies when the port end is at cotton distance 1 and the other end at
						// distance 0; the last match wins.
						if ((portRegions.Contains(conn.R1) && cottonDistanceMap[conn.R1] == 1 && cottonDistanceMap[conn.R2] == 0)
						    || (portRegions.Contains(conn.R2) && cottonDistanceMap[conn.R2] == 1 && cottonDistanceMap[conn.R1] == 0)) {
							advertiseConnection = conn;
						}
					}
				}
				if (advertiseConnection != null) {
					Action a = TryBuildConnectionFromList(new List<Connection>{advertiseConnection});
					if (a != null) {
						a.AddDescriptionHeader("Advertise port:");
						if (myCotton) {
							actionOptions.Add (priorityCottonMine, a);
						} else {
							actionOptions.Add (priorityCottonOthers, a);
						}
					}
				}
			}
		}

		/// <summary>
		/// On the first action with cash above connection price + 14 + coal price (for example
		/// above 19 in the canal era at coal 2), connects the active port network to a region with
		/// a free cotton mill slot.
		/// </summary>
		private void ConnectPotentialCotton (SortedList<int, Action> actionOptions, bool minePortsOnly, int priority)
		{
			if (actionCount == 2 && cash > ConnectionPrice + 14 + GameState.Instance.CoalPrice) {
				List<Region> regSet = new List<Region>();
				HashSet<Region> validRegSet = new HashSet<Region>();
				bool haveCottonCard = false;
				foreach (Card c in player.hand) {
					if (c is BuildingCard && (c as BuildingCard).BuildingType == typeof(CottonMill)) {
						haveCottonCard = true;
					}
				}
				if (haveCottonCard) {
					regSet.AddRange(GameState.Instance.Regions);
				} else {
					foreach (Card c in player.hand) {
						if (c is RegionCard) {
							regSet.Add((c as RegionCard).TargetRegion);
						}
					}
				}
				foreach (Region r in regSet) { //pick only regions that will contain cotton mill and aren't already built
					if (!validRegSet.Contains(r)) {
						bool cottonRegionCondition = false;
						foreach (BuildingSlot bs in r.GetMatchingSlots(typeof(CottonMill))) {
							if (bs.Building == null) {
								cottonRegionCondition = true;
							}
						}
						if (cottonRegionCondition) {
							bool alreadyIn = false;
							foreach (BuildingSlot bs in r.Slots) {
								if (bs.Building != null && bs.Building.owner == player) {
									alreadyIn = true;
								}
							}
							// As in the iron and coal versions, the canal era skips regions the
							// player already built in.
							if (!alreadyIn || GameState.Instance.Period == Periods.Rail) {
								validRegSet.Add(r);
							}
						}
					}
				}
				if (validRegSet.Count > 0) {
					List<Port> activePorts = GameLogic.GetActiveBuildings<Port>(minePortsOnly);
					List<Region> portRegions = new List<Region>();
					foreach (Port port in activePorts) {
						portRegions.Add(port.GetRegion());
					}
					Dictionary<Region,int> portDistanceMap = DistanceMap(portRegions);
					List<Connection> allConnections = GameLogic.GetValidConnectionSlots ();
					List<Connection> validConnections = new List<Connection>();
					foreach (Connection conn in allConnections) {
						if (portDistanceMap.ContainsKey(conn.R1) && portDistanceMap.ContainsKey(conn.R2)) {
							// The connection must run from port distance 0 to a candidate region
							// at port distance 1.
							if ((portDistanceMap[conn.R1] == 0 && portDistanceMap[conn.R2] == 1 && validRegSet.Contains(conn.R2))
							    || (portDistanceMap[conn.R2] == 0 && portDistanceMap[conn.R1] == 1 && validRegSet.Contains(conn.R1))) {
								validConnections.Add(conn);
							}
						}
					}
					if (validConnections.Count > 0) {
						Action a = TryBuildConnectionFromList(validConnections);
						if (a != null) {
							a.AddDescriptionHeader("Connect to build Cotton Mill:");
							actionOptions.Add (priority, a);
						}
					}
				}
			}
		}

		/// <summary>
		/// Takes a loan when cash is below 14 in the canal era or below 10 in the rail era.
		/// </summary>
		private void AggresiveLoan (SortedList<int, Action> actionOptions, int priority)
		{
			// Rail era: skipped when fewer than 4 turns remain. Example: 10 total turns at turn 7
			// give 10 - 7 - 4 = -1, so no loan.
			if (GameState.Instance.Period == Periods.Rail && GameLogic.GetTotalNumberOfTurns(GameState.Instance.Players.Length) - GameLogic.GetCurrentTurnNumber() - 4 < 0) {
				return;
			}
			int cashLimit = 14;
			if (GameState.Instance.Period == Periods.Rail) {
				cashLimit = 10;
			}
			if (cash < cashLimit) {
				Action loan = TryTakeLoan();
				if (loan != null) {
					loan.AddDescriptionHeader("Aggresive loan:");
					actionOptions.Add (priority, loan);
				}
			}
		}

		/// <summary>
		/// With two cards or fewer in hand and cash plus income below 20.
		/// </summary>
		private void EndEraLoan (SortedList<int, Action> actionOptions, int priority)
		{
			if (player.hand.Count <= 2 && cash + player.Income < 20) {
				Action loan = TryTakeLoan();
				if (loan != null) {
					loan.AddDescriptionHeader("Loan before entering new era:");
					actionOptions.Add (priority, loan);
				}
			}
		}

		/// <summary>
		/// Only on the last turn that allows a loan and with cash below 20.
		/// </summary>
		private void LastChanceLoan (SortedList<int, Action> actionOptions, int priority)
		{
			if (GameLogic.IsThisTheLastTurnToTakeALoan() && cash < 20) {
				Action loan = TryTakeLoan();
				if (loan != null) {
					loan.AddDescriptionHeader("Last chance loan:");
					actionOptions.Add (priority, loan);
				}
			}
		}

		/// <summary>
		/// Wraps the inherited TryConnectCoal at the given key.
		/// </summary>
		private void ConnectCoal (SortedList<int, Action> actionOptions, int priority)
		{
			Action a = TryConnectCoal();
			if (a != null) {
				a.AddDescriptionHeader("Build connection for Coal:");
				actionOptions.Add (priority, a);
			}
		}

		/// <summary>
		/// Builds the BestValueConnection choice with a key banded by its VPs.
		/// </summary>
		private void ConnectForVP (SortedList<int, Action> actionOptions, int pri5, int pri4, int pri3, int pri210)
		{
			Connection bestConnection = BestValueConnection();
			if (bestConnection != null) {
				Action a = TryBuildConnectionFromList(new List<Connection>{bestConnection});
				int vPs = GameLogic.CalculateVPsForConnection(bestConnection);
				if (a != null) {
					a.AddDescriptionHeader("Build connection for Victory Points (" + vPs + "):");
					int priority;
					// Example with the rail call (330, 320, 300, 95): 4 VPs give 320, 6 give 330,
					// 2 give 95.
					switch (vPs) {
					case 0:
					case 1:
					case 2:
						priority = pri210;
						break;
					case 3:
						priority = pri3;
						break;
					case 4:
						priority = pri4;
						break;
					default:
						priority = pri5;
						break;
					}
					//don't link into a region that only holds an empty shipyard slot
					if ((bestConnection.R1.Slots.Length == 1 && bestConnection.R1.GetMatchingSlots(typeof(Shipyard)).Count == 1 && bestConnection.R1.Slots[0].Building == null)
					    || (bestConnection.R2.Slots.Length == 1 && bestConnection.R2.GetMatchingSlots(typeof(Shipyard)).Count == 1 && bestConnection.R2.Slots[0].Building == null)) {
						// A one-slot region whose only slot is an empty shipyard slot pushes the
						// key to -10, below NormalAI's key 0.
						priority = -10;
					}
					actionOptions.Add (priority, a);
				}
			}
		}

		/// <summary>
		/// Uses only the first valid shipyard slot; its coal comes from that slot's region and its
		/// iron from ChooseIronSource, and the action joins the early-loan set.
		/// </summary>
		private void BuildShipyard (SortedList<int, Action> actionOptions, int priority)
		{
			List<BuildingSlot> shipyardSlots = GameLogic.GetValidBuildingSlotsForBuildAction (typeof(Shipyard));
			if (shipyardSlots.Count > 0) {
				ICoalSource coalSource = null;
				IIronSource ironSource = null;
				List<ICoalSource> validCoalSources = GameLogic.GetValidCoalSources (new Region[] { shipyardSlots[0].GetRegion() });
				coalSource = ChooseCoalSource (validCoalSources);
				ironSource = ChooseIronSource ();
				Shipyard building = player.GetTopBuilding (typeof(Shipyard)) as Shipyard;
				List<Card> validCards = GameLogic.GetValidCardsForBuildAction (building, shipyardSlots[0]);
				Card card = ChooseCardForBuildAction (validCards);
				if (card != null) {
					Action a = new BuildAction(card, player, building, shipyardSlots[0], ironSource, coalSource);
					if (a.IsLegal()) {
						a.AddDescriptionHeader("Build shipyard:");
						actionOptions.Add (priority, a);
						checkEarlyLoan.Add(a);
					}
				}
			}
		}

		private void ConnectShipyard (SortedList<int, Action> actionOptions, int priority)
		{
			// Example: rail, coal price 3, iron price 3 gives 5 + 25 + 6 + 3 + 1 = 40.
			int wcCost = ConnectionPrice + 25 + 2 * GameState.Instance.CoalPrice + GameState.Instance.IronPrice + 1;
			// Requires the first action and shipyard tech exactly 2.
			if (actionCount == 2 && cash >= wcCost && player.shipyards.Count >= 0 && player.GetCurrentTechLevel(typeof(Shipyard)) == 2) {
				List<Region> regSet = new List<Region>();
				HashSet<Region> validRegSet = new HashSet<Region>();
				List<Connection> allConnections = GameLogic.GetValidConnectionSlots ();
				List<Connection> validConnections = new List<Connection>();
				bool haveShipyardCard = false;
				foreach (Card c in player.hand) {
					if (c is BuildingCard && (c as BuildingCard).BuildingType == typeof(Shipyard)) {
						haveShipyardCard = true;
					}
				}
				if (haveShipyardCard) {
					regSet.AddRange(GameState.Instance.Regions);
				} else {
					foreach (Card c in player.hand) {
						if (c is RegionCard) {
							regSet.Add((c as RegionCard).TargetRegion);
						}
					}
				}
				// Candidate regions need an empty shipyard slot, and unlike the coal and iron
				// versions, regions with own buildings are kept; the other end of the connection
				// must have a valid coal source.
				foreach (Region r in regSet) { //pick only regions with a free shipyard slot
					if (!validRegSet.Contains(r)) {
						bool shipyardRegionCondition = false;
						foreach (BuildingSlot bs in r.GetMatchingSlots(typeof(Shipyard))) {
							if (bs.Building == null) {
								shipyardRegionCondition = true;
							}
						}
						if (shipyardRegionCondition) {
							validRegSet.Add(r);
						}
					}
				}
				if (validRegSet.Count > 0) {
					foreach (Connection co in allConnections) {
						if ((validRegSet.Contains(co.R1) && GameLogic.GetValidCoalSources (new Region[] { co.R2 }).Count > 0) || (validRegSet.Contains(co.R2) && GameLogic.GetValidCoalSources (new Region[] { co.R1 }).Count > 0)) {
							validConnections.Add(co);
						}
					}
					if (validConnections.Count > 0) {
						Action a = TryBuildConnectionFromList(validConnections);
						if (a != null) {
							a.AddDescriptionHeader("Connect Shipyard:");
							actionOptions.Add (priority, a);
						}
					}
				}
			}
		}

		/// <summary>
		/// At iron price 5 on the first action, overbuilds an opponent's iron works below the
		/// player's top iron level in a region with a coal source, as one double action using the
		/// two lowest-scoring cards.
		/// </summary>
		private void DoubleActionOverbuildIron (SortedList<int, Action> actionOptions, int priority)
		{
			IronWorks topIronWorks = player.GetTopBuilding (typeof(IronWorks)) as IronWorks;
			if (topIronWorks == null) {return;}
			// The cash test covers the tile price plus one coal.
			int neededCash = topIronWorks.price + GameState.Instance.CoalPrice;
			if (player.ironWorks.Count > 0 && actionCount == 2 && GameState.Instance.IronPrice == 5 && cash >= neededCash) {
				BuildingSlot targetSlot = null;
				foreach (Region reg in GameState.Instance.Regions) {
					foreach (BuildingSlot bs in reg.GetMatchingSlots(typeof(IronWorks))) {
						if (bs.Building != null && bs.Building is IronWorks && bs.Building.owner != player && (bs.Building as IronWorks).techLvl < topIronWorks.techLvl && GameLogic.GetValidCoalSources(new Region[] {bs.GetRegion()}).Count > 0) {
							bool freeRegion = true;
							// In the canal era, regions where the player already owns a building
							// are skipped; the last remaining match wins.
							if (GameState.Instance.Period == Periods.Canal) {
								foreach (BuildingSlot slot in reg.Slots) {
									if (slot.Building != null && slot.Building.owner == player) {
										freeRegion = false;
									}
								}
							}
							if (freeRegion) {
								targetSlot = bs;
							}
						}
					}
				}
				if (targetSlot != null) {
					//two lowest value cards
					Card firstCard = null;
					// Two passes pick the lowest and second-lowest GetCardValue cards; ties keep
					// the earlier card, and the second pass skips only the first card object. With
					// a single card in hand, secondCard stays null.
					int firstValue = int.MaxValue;
					foreach (Card card in player.hand) {
						int value = GetCardValue(card);
						if (value < firstValue) {
							firstCard = card;
							firstValue = value;
						}
					}
					Card secondCard = null;
					int secondValue = int.MaxValue;
					foreach (Card card in player.hand) {
						if (card != firstCard) {
							int value = GetCardValue(card);
							if (value < secondValue) {
								secondCard = card;
								secondValue = value;
							}
						}
					}
					ICoalSource coalSource = ChooseCoalSource(GameLogic.GetValidCoalSources(new Region[] {targetSlot.GetRegion()}));
					// No iron source is passed; coal comes from the target region.
					Action a = new DoubleActionBuildAction(firstCard, secondCard, player, topIronWorks, targetSlot, null, coalSource);
					if (a.IsLegal()) {
						a.AddDescriptionHeader("Double action: overbuild Iron Works");
						actionOptions.Add (priority, a);
					}
				}
			}
		}

		/// <summary>
		/// At iron price 3 or more, the same double action on an empty iron works slot with a coal
		/// source; the key is priority45 at iron price 4 or more and priority3 otherwise.
		/// </summary>
		private void DoubleActionBuildIron (SortedList<int, Action> actionOptions, int priority45, int priority3)
		{
			IronWorks topIronWorks = player.GetTopBuilding (typeof(IronWorks)) as IronWorks;
			if (topIronWorks == null) {return;}
			int neededCash = topIronWorks.price + GameState.Instance.CoalPrice;
			if (player.ironWorks.Count > 0 && actionCount == 2 && GameState.Instance.IronPrice >= 3 && cash >= neededCash) {
				BuildingSlot targetSlot = null;
				foreach (Region reg in GameState.Instance.Regions) {
					foreach (BuildingSlot bs in reg.GetMatchingSlots(typeof(IronWorks))) {
						if (bs.Building == null && GameLogic.GetValidCoalSources(new Region[] {bs.GetRegion()}).Count > 0) {
							bool freeRegion = true;
							if (GameState.Instance.Period == Periods.Canal) {
								foreach (BuildingSlot slot in reg.Slots) {
									if (slot.Building != null && slot.Building.owner == player) {
										freeRegion = false;
									}
								}
							}
							if (freeRegion) {
								targetSlot = bs;
							}
						}
					}
				}
				if (targetSlot != null) {
					//two lowest value cards
					Card firstCard = null;
					int firstValue = int.MaxValue;
					foreach (Card card in player.hand) {
						int value = GetCardValue(card);
						if (value < firstValue) {
							firstCard = card;
							firstValue = value;
						}
					}
					Card secondCard = null;
					int secondValue = int.MaxValue;
					foreach (Card card in player.hand) {
						if (card != firstCard) {
							int value = GetCardValue(card);
							if (value < secondValue) {
								secondCard = card;
								secondValue = value;
							}
						}
					}
					ICoalSource coalSource = ChooseCoalSource(GameLogic.GetValidCoalSources(new Region[] {targetSlot.GetRegion()}));
					Action a = new DoubleActionBuildAction(firstCard, secondCard, player, topIronWorks, targetSlot, null, coalSource);
					if (a.IsLegal()) {
						a.AddDescriptionHeader("Double action: build Iron Works");
						if (GameState.Instance.IronPrice >= 4) {
							actionOptions.Add (priority45, a);
						} else {
							actionOptions.Add (priority3, a);
						}
					}
				}
			}
		}

		/// <summary>
		/// At coal price 5, overbuilds an opponent's coal mine below the player's top coal level;
		/// cash must cover the tile price plus iron when the tile needs it.
		/// </summary>
		private void DoubleActionOverbuildCoal (SortedList<int, Action> actionOptions, int priority)
		{
			CoalMine topCoalMine = player.GetTopBuilding (typeof(CoalMine)) as CoalMine;
			if (topCoalMine == null) {return;}
			int neededCash = topCoalMine.price;
			if (topCoalMine.needsIron) {
				neededCash += GameState.Instance.IronPrice;
			}
			if (player.coalMines.Count > 0 && actionCount == 2 && GameState.Instance.CoalPrice == 5 && cash >= neededCash) {
				BuildingSlot targetSlot = null;
				foreach (Region reg in GameState.Instance.Regions) {
					foreach (BuildingSlot bs in reg.GetMatchingSlots(typeof(CoalMine))) {
						if (bs.Building != null && bs.Building is CoalMine && bs.Building.owner != player && (bs.Building as CoalMine).techLvl < topCoalMine.techLvl) {
							bool freeRegion = true;
							if (GameState.Instance.Period == Periods.Canal) {
								foreach (BuildingSlot slot in reg.Slots) {
									if (slot.Building != null && slot.Building.owner == player) {
										freeRegion = false;
									}
								}
							}
							if (freeRegion) {
								targetSlot = bs;
							}
						}
					}
				}
				if (targetSlot != null) {
					//two lowest value cards
					Card firstCard = null;
					int firstValue = int.MaxValue;
					foreach (Card card in player.hand) {
						int value = GetCardValue(card);
						if (value < firstValue) {
							firstCard = card;
							firstValue = value;
						}
					}
					Card secondCard = null;
					int secondValue = int.MaxValue;
					foreach (Card card in player.hand) {
						if (card != firstCard) {
							int value = GetCardValue(card);
							if (value < secondValue) {
								secondCard = card;
								secondValue = value;
							}
						}
					}
					IIronSource ironSource = null;
					if (topCoalMine.needsIron) {
						ironSource = ChooseIronSource();
					}
					Action a = new DoubleActionBuildAction(firstCard, secondCard, player, topCoalMine, targetSlot, ironSource, null);
					if (a.IsLegal()) {
						a.AddDescriptionHeader("Double action: overbuild Coal Mine");
						actionOptions.Add (priority, a);
					}
				}
			}
		}

		/// <summary>
		/// At coal price 3 or more with the top coal tile at level 2 or more, builds on an empty
		/// coal slot whose region reaches a port; the key is chosen by iron price, with 4 or more
		/// giving priority45.
		/// </summary>
		private void DoubleActionBuildCoal (SortedList<int, Action> actionOptions, int priority45, int priority3)
		{
			CoalMine topCoalMine = player.GetTopBuilding (typeof(CoalMine)) as CoalMine;
			if (topCoalMine == null) {return;}
			int neededCash = topCoalMine.price;
			if (topCoalMine.needsIron) {
				neededCash += GameState.Instance.IronPrice;
			}
			if (player.coalMines.Count > 0 && actionCount == 2 && GameState.Instance.CoalPrice >= 3 && cash >= neededCash && topCoalMine.techLvl >= 2) {
				BuildingSlot targetSlot = null;
				foreach (Region reg in GameState.Instance.Regions) {
					foreach (BuildingSlot bs in reg.GetMatchingSlots(typeof(CoalMine))) {
						if (bs.Building == null && bs.GetRegion().GetReachablePorts().Count > 0) {
							bool freeRegion = true;
							if (GameState.Instance.Period == Periods.Canal) {
								foreach (BuildingSlot slot in reg.Slots) {
									if (slot.Building != null && slot.Building.owner == player) {
										freeRegion = false;
									}
								}
							}
							if (freeRegion) {
								targetSlot = bs;
							}
						}
					}
				}
				if (targetSlot != null) {
					//two lowest value cards
					Card firstCard = null;
					int firstValue = int.MaxValue;
					foreach (Card card in player.hand) {
						int value = GetCardValue(card);
						if (value < firstValue) {
							firstCard = card;
							firstValue = value;
						}
					}
					Card secondCard = null;
					int secondValue = int.MaxValue;
					foreach (Card card in player.hand) {
						if (card != firstCard) {
							int value = GetCardValue(card);
							if (value < secondValue) {
								secondCard = card;
								secondValue = value;
							}
						}
					}
					IIronSource ironSource = null;
					if (topCoalMine.needsIron) {
						ironSource = ChooseIronSource();
					}
					Action a = new DoubleActionBuildAction(firstCard, secondCard, player, topCoalMine, targetSlot, ironSource, null);
					if (a.IsLegal()) {
						a.AddDescriptionHeader("Double action: build Coal Mine");
						if (GameState.Instance.IronPrice >= 4) {
							actionOptions.Add (priority45, a);
						} else {
							actionOptions.Add (priority3, a);
						}
					}
				}
			}
		}

		/// <summary>
		/// On the first action at shipyard tech 2 with cash of at least 25 plus the iron and coal
		/// prices, builds the top shipyard tile on the last empty shipyard slot that has a coal
		/// source.
		/// </summary>
		private void DoubleActionBuildShipyard (SortedList<int, Action> actionOptions, int priority)
		{
			int neededCash = 25 + GameState.Instance.IronPrice + GameState.Instance.CoalPrice;
			if (player.shipyards.Count > 0 && actionCount == 2 && cash >= neededCash && player.GetCurrentTechLevel(typeof(Shipyard)) == 2) {
				BuildingSlot targetSlot = null;
				foreach (Region reg in GameState.Instance.Regions) {
					foreach (BuildingSlot bs in reg.GetMatchingSlots(typeof(Shipyard))) {
						if (bs.Building == null && GameLogic.GetValidCoalSources(new Region[] {bs.GetRegion()}).Count > 0) {
							targetSlot = bs;
						}
					}
				}
				if (targetSlot != null) {
					//two lowest value cards
					Card firstCard = null;
					int firstValue = int.MaxValue;
					foreach (Card card in player.hand) {
						int value = GetCardValue(card);
						if (value < firstValue) {
							firstCard = card;
							firstValue = value;
						}
					}
					Card secondCard = null;
					int secondValue = int.MaxValue;
					foreach (Card card in player.hand) {
						if (card != firstCard) {
							int value = GetCardValue(card);
							if (value < secondValue) {
								secondCard = card;
								secondValue = value;
							}
						}
					}
					ICoalSource coalSource = ChooseCoalSource(GameLogic.GetValidCoalSources(new Region[] {targetSlot.GetRegion()}));
					Action a = new DoubleActionBuildAction(firstCard, secondCard, player, player.GetTopBuilding(typeof(Shipyard)), targetSlot, ChooseIronSource(), coalSource);
					if (a.IsLegal()) {
						a.AddDescriptionHeader("Double action: build Shipyard");
						actionOptions.Add (priority, a);
					}
				}
			}
		}

		/// <summary>
		/// On the first action with the top cotton tile at level 2 or more, builds a cotton mill on
		/// an empty slot that reaches one of the player's unflipped ports and, if the tile needs
		/// coal, has a coal source.
		/// </summary>
		private void DoubleActionBuildCottonForMyUnflippedPort (SortedList<int, Action> actionOptions, int priority)
		{
			CottonMill topCottonMill = player.GetTopBuilding (typeof(CottonMill)) as CottonMill;
			if (topCottonMill == null) {return;}
			// Example: a tile needing both resources requires its price + coal price + iron price.
			int neededCash = topCottonMill.price;
			if (topCottonMill.needsCoal) {
				neededCash += GameState.Instance.CoalPrice;
			}
			if (topCottonMill.needsIron) {
				neededCash += GameState.Instance.IronPrice;
			}
			if (player.cottonMills.Count > 0 && actionCount == 2 && cash >= neededCash && topCottonMill.techLvl >= 2) {
				BuildingSlot targetSlot = null;
				foreach (Region reg in GameState.Instance.Regions) {
					foreach (BuildingSlot bs in reg.GetMatchingSlots(typeof(CottonMill))) {
						if (bs.Building == null) {
							if (!topCottonMill.needsCoal || GameLogic.GetValidCoalSources(new Region[] {bs.GetRegion()}).Count > 0) {
								bool freeRegion = true;
								if (GameState.Instance.Period == Periods.Canal) {
									foreach (BuildingSlot slot in reg.Slots) {
										if (slot.Building != null && slot.Building.owner == player) {
											freeRegion = false;
										}
									}
								}
								if (freeRegion) {
									//must reach my unflipped port
									foreach (Port port in bs.GetRegion().GetReachablePorts()) {
										if (port.owner == player && !port.Flipped) {
											targetSlot = bs;
										}
									}
								}
							}
						}
					}
				}
				if (targetSlot != null) {
					//two lowest value cards
					Card firstCard = null;
					int firstValue = int.MaxValue;
					foreach (Card card in player.hand) {
						int value = GetCardValue(card);
						if (value < firstValue) {
							firstCard = card;
							firstValue = value;
						}
					}
					Card secondCard = null;
					int secondValue = int.MaxValue;
					foreach (Card card in player.hand) {
						if (card != firstCard) {
							int value = GetCardValue(card);
							if (value < secondValue) {
								secondCard = card;
								secondValue = value;
							}
						}
					}
					ICoalSource coalSource = null;
					if (topCottonMill.needsCoal) {
						coalSource = ChooseCoalSource(GameLogic.GetValidCoalSources(new Region[] {targetSlot.GetRegion()}));
					}
					IIronSource ironSource = null;
					if (topCottonMill.needsIron) {
						ironSource = ChooseIronSource();
					}
					Action a = new DoubleActionBuildAction(firstCard, secondCard, player, player.GetTopBuilding(typeof(CottonMill)), targetSlot, ironSource, coalSource);
					if (a.IsLegal()) {
						a.AddDescriptionHeader("Double action: build Cotton");
						actionOptions.Add (priority, a);
					}
				}
			}
		}
	}
}

using BrassInternals;
using UnityEngine;
using System;
using Action = BrassInternals.Action;

namespace BrassUnity
{
/// <summary>
/// Listens to game events and advances platform achievements, only for players this device counts
/// as local.
/// </summary>
public class AchievementController : GameStateObserver
{
	/// <summary>
	/// Counts actions finished since the last ActionsChanged. The cotton-sale chain length is read
	/// from it.
	/// </summary>
	int complexActionCounter;

	public AchievementController()
	{
		this.complexActionCounter = 0;
	}

	/**
	 * Called when a player's cash count changes.
	 */
	public override void PlayerCashChanged(Player p, int amount)
	{
	}
	
	/**
	 * Called when the amount of cash spent by a player (since the last income) changes.
	 */
	public override void PlayerCashSpentChanged(Player p, int amount)
	{
	}
	
	/**
	 * Called when a player's to position on the income track changes.
	 */
	public override void PlayerIncomeTrackPositionChanged(Player p, int amount)
	{
	}
	
	/**
	 * Called when all VPs gained or lost from a single event are applied.
	 */
	public override void PlayerVPChanged(Player p, int amount)
	{
	}
	
	public override void PlayerVPCashChanged(Player p, int amount)
	{
	}
	
	/**
	 * Called when VPs are earned for an industry sale.
	 * 
	 * @param source the building that generated this VP event.
	 */
	public override void PlayerVPIndustryChanged(Player p, int amount, Building source)
	{
	}
	
	/**
	 * Called when VPs are earned for a connection link.
	 * 
	 * @param source the link that generated this VP event.
	 */
	public override void PlayerVPConnectionChanged(Player p, int amount, Connection source)
	{
	}
	
	/**
	 * called when the player goes bankrupt.
	 */
	public override void PlayerBankrupt(Player p)
	{
	}
	
	/**
	 * called when an action starts.
	 */
	public override void ActionStarted(Action action)
	{
	}
	
	/**
	 * called when an action finishes.
	 */
	public override void ActionFinished(Action action)
	{
		Player actionPlayer = action.GetPlayer();
		
		// Only the local player's actions feed per-action achievements. The counter below still
		// advances for every player's action.
		if ( IsLocalPlayer( actionPlayer ) )
		{
			if (action is DevelopAction)
			{
				DevelopAction developAction = (DevelopAction) action;
				
				LocalBuildingDeveloped ( developAction );
			}
			else if (action is BuildLinkAction)
			{
				BuildLinkAction buildConnectionAction = (BuildLinkAction) action;
				
				LocalConnectionBuilt ( buildConnectionAction );
			}
			else if (action is TakeLoanAction)
			{
				TakeLoanAction takeLoanAction = (TakeLoanAction) action;
				
				LocalLoanTaken ( takeLoanAction );
			}
			else if (action is SellCottonAction)
			{
				SellCottonAction sellCottonAction = (SellCottonAction) action;
				
				LocalCottonSold ( sellCottonAction );
			}

		}
		
		// This is incremented after the dispatch, so LocalCottonSold sees the count from before
		// the current action.
		this.complexActionCounter++;
	}
	
	/**
	 * anything in the GameState changed.
	 */
	public override void ActionsChanged()
	{
		// Any change to the action list restarts the chain count.
		this.complexActionCounter = 0;
	}
	
	/**
	 * called when a player's turn starts.
	 */
	public override void PlayerTurnStart(Player p)
	{
	}
	
	/**
	 * called when a player's turn ends. All of their actions for the round
	 * have been played.
	 */
	public override void PlayerTurnEnd(Player p, int numberOfCardsDealt)
	{
	}
	
	/**
	 * called when a game round ends. All players have played their turns,
	 * industry resources have been distributed, and the VP marker has been
	 * updated..
	 */
	public override void GameTurnEnd()
	{
	}
	
	/**
	 * called when either the canal or rail period is over, and before the new
	 * Deal phase starts. When this is called it means all industries have
	 * been flipped and the era's resources have been distributed.
	 */
	public override void GamePeriodEnd()
	{
		/** GAME END **/
		if (GameState.Instance.Period == Periods.Endgame)
		{
			// Each ordering's first entry is taken as the leader, which requires at least one
			// player.
			Player winner = GameLogic.GetPlayersInWinningOrder()[0];
			Player moneyWinner = GameLogic.GetPlayersInMoneyOrder()[0];
			Player incomeWinner = GameLogic.GetPlayersInIncomeOrder()[0];
			
			foreach (Player p in GameState.Instance.Players)
			{
				if ( IsLocalPlayer( p ) )
				{
					// The leaderboard ID depends on the player count. For example, 4 players
					// submit to "4_PLAYERS_GAME" with the player's VP.
					World.Instance.NativePlatform.SubmitScore ( "" + GameState.Instance.Players.Length + "_PLAYERS_GAME", p.VP );
				}
			}
			
			if ( IsLocalPlayer( winner ) )
			{
				if (GameLogic.TypeOfGame == GameLogic.GameType.NETWORK_GAME)
				{
					AdvanceWinOnline();
				}
				else
				{
					AdvanceWinLocal();
				}
				
				// The money and income achievements are checked only when the local player also
				// won the game.
				if ( IsLocalPlayer( moneyWinner ) )
				{
					AdvanceWinWithHighestMoney();
				}
				
				if ( IsLocalPlayer( incomeWinner ) )
				{
					AdvanceWinWithHighestIncome();
				}
			}
			
			// Every finished network game grants PLAY_ONLINE, whoever wins.
			if (GameLogic.TypeOfGame == GameLogic.GameType.NETWORK_GAME)
			{
				AdvancePlayOnline();
			}
			
			foreach (Player p in GameState.Instance.Players)
			{
				if ( IsLocalPlayer( p ) )
				{
					bool tookLoanInGame = false;
					
					// Scans the full executed-action history and stops at the first loan taken by
					// this player.
					foreach(Action action in GameState.Instance.ActionsExecuted)
					{
						if (action.GetPlayer () == p && action is TakeLoanAction)
						{
							tookLoanInGame = true;
							break;
						}
					}
						
					if ( !tookLoanInGame && p == winner )
					{
						AdvanceWinWithNoLoans();
					}
				}
			}
		}
		/** GAME END **/
	}

	// calles whenever either coal demand changes, such as after a transit,
	// after sites are flipped, or when period changes. This is only called
	// when the values change.
	public override void CoalDemandChanged(int amount)
	{
	}
	
	/**
	 * a route has carried coal, and gets paid for it. Called per delivery.
	 * @param source the source that had coal taken from it. Could be a market, mine, or connection.
	 * @param dest where the coal went to.
	 * @param amount the amount of coal transported.
	 * @param cashEarned gainde from the delivery.
	 */
	public override void CoalTransported(ICoalSource source, BuildingSlot dest,int amount, int cashEarned)
	{
	}

	/**
	 * called whenever either iron demand changes, such as after a transit, 
	 * after sites are flipped, or when the period changes. This is only called
	 * when the values change.
	 */
	public override void IronDemandChanged(int amount)
	{
	}

	/**
	 * a route has carried iron, and gets paid for it. Called per delivery.
	 * @param source the source that had iron taken from it.
	 * @param dest where the iron went to.
	 * @param amount the amount of iron transported.
	 * @param cashEarned gainde from the delivery.
	 */
	public override void IronTransported(IIronSource source, BuildingSlot dest, int amount, int cashEarned)
	{
	}

	/**
	 * calles when the cotton demand changes.
	 */
	public override void CottonDemandChanged(int amount)
	{
	}

	/**
	 * called when a card is played.
	 */
	public override void CardPlayed(Card c)
	{
		// Card play is irrelevant to distribute achievements. Using card is what counts, which is captured by the appropriate action.
	}

	/**
	 * This is called whenever an industry is flipped, including undeveloped
	 * industries returning when coal or iron hits 0.
	 */
	public override void BuildingFlipped(Building building)
	{
		if ( IsLocalPlayer( building.owner ) )
		{
			LocalBuildingFlipped( building );
		}
	}

	/**
	 * Called when an industry is built. This is called when the industry is deployed due
	 * to building or because of an era change.
	 */
	public override void BuildingBuilt(Building building, BuildingSlot slot)
	{
		if ( IsLocalPlayer( building.owner ) )
		{
			LocalBuildingBuilt( building );
		}
	}

	/**
	 * This is called when a linked industry removed from the game. This will normally not
	 * be called due to BuildBuilt.
	 */
	public override void BuildingRetired(Building b,BuildingSlot slot)
	{
	}

	/**
	 * called when a Connection link is built.
	 */
	public override void ConnectionBuilt(Connection c)
	{
	}

	/**
	 * called when a connection is removed from the game. this may be triggered
	 * by an era change.
	 */
	public override void ConnectionRetired(Connection c)
	{
	}
	
	void LocalBuildingDeveloped(DevelopAction action)
	{
		AdvanceDevelop();
		
		Player actionPlayer = action.GetPlayer();
		// DEVELOP_ALL fires when this player's port, cotton mill, coal mine, iron works and
		// shipyard lists are all empty after the develop.
		if ( actionPlayer.ports.Count == 0 && actionPlayer.cottonMills.Count == 0 && actionPlayer.coalMines.Count == 0 && actionPlayer.ironWorks.Count == 0 && actionPlayer.shipyards.Count == 0 )
		{
			AdvanceDevelopAll();
		}
	}
	
	void LocalConnectionBuilt(BuildLinkAction action)
	{
		// No connection tokens left counts as building all links. The Channel period awards
		// canals, and any other period awards rails.
		if ( action.GetPlayer().ConnectionTokens == 0 )
		{
			if (GameState.Instance.Period == Periods.Channel)
			{
				AdvanceBuildAllCanals();
			}
			else
			{
				AdvanceBuildAllRails();
			}
		}
	}
	
	void LocalBuildingFlipped(Building building)
	{
		if (building is Port)
		{
			AdvanceFlipPorts();
		}
		else if (building is CoalMine)
		{
			AdvanceFlipCoalMines();
		}
		else if (building is IronWorks)
		{
			AdvanceFlipIronWorks();
		}
		else if (building is Shipyard)
		{
			AdvanceFlipShipyards();
		}
		else if (building is CottonMill)
		{
			AdvanceFlipCottonMills();
		}
	}
	
	void LocalLoanTaken(TakeLoanAction action)
	{
		AdvanceTakeLoans();
	}
	
	void LocalBuildingBuilt(Building building)
	{
		AdvanceBuild();
	}
	
	void LocalCottonSold(SellCottonAction action)
	{
		// The counter excludes the current sale, hence +1. For example, with two earlier actions
		// in the chain the count is 3, which grants CHAIN_SELL_COTTON_3.
		AdvanceChainSellCotton( complexActionCounter + 1 );
	}
	
	void AdvanceAchievement(string achievementID, int stepsToComplete)
	{
		// A one-step achievement unlocks at once. A multi-step one converts the stored percentage
		// back to steps and adds one.
		if (stepsToComplete == 1)
		{
			World.Instance.NativePlatform.UnlockAchievement( achievementID );
		}
		else
		{
			float pct = World.Instance.NativePlatform.GetAchievementPercentage( achievementID );
			// Example with 10 steps and 30% stored: 3 steps are done, and the value passed below
			// is 40.
			int iterationsDone = Mathf.RoundToInt((pct/100)*stepsToComplete);
			float progress = (((float)(iterationsDone + 1)) / (float)stepsToComplete) * 100;
			// The value passed is the new total percentage computed here, not the size of the
			// step.
			World.Instance.NativePlatform.IncrementAchievement( achievementID, progress );
		}
	}
	
	bool IsLocalPlayer(Player player)
	{
		if (GameLogic.TypeOfGame == GameLogic.GameType.NETWORK_GAME)
		{
			// In a network game, a player is local when its network counterpart's PlayerId matches
			// the logged-in player's.
			if (GameLogic.GetBrassNetworkPlayer(GameLogic.OnlineGame.Players, player).PlayerId == GameLogic.OnlineGame.LoggedPlayer.PlayerId)
			{
				return true;
			}
			else
			{
				return false;
			}
		}
		else if (GameLogic.TypeOfGame == GameLogic.GameType.LOCAL_GAME)
		{
			// In a local game, any player without an AI controller counts as local, so several
			// humans can all be local.
			if (player.ControllingAI == null)
			{
				return true;
			}
			else
			{
				return false;
			}
		}
		
		// Any other game type has no local player, so it earns no achievements.
		return false;
	}
	
	void AdvanceWinOnline()
	{
		AdvanceAchievement("WIN_ONLINE_1", 1);
		AdvanceAchievement("WIN_ONLINE_5", 5);
		AdvanceAchievement("WIN_ONLINE_20", 20);
	}
	
	void AdvanceDevelopAll()
	{
		AdvanceAchievement("DEVELOP_ALL", 1);
	}
	
	void AdvanceWinWithHighestMoney()
	{
		AdvanceAchievement("WIN_WITH_HIGHEST_MONEY", 1);
	}
	
	void AdvanceWinWithHighestIncome()
	{
		AdvanceAchievement("WIN_WITH_HIGHEST_INCOME", 1);
	}
	
	void AdvanceWinWithNoLoans()
	{
		AdvanceAchievement("WIN_WITH_NO_LOANS", 1);
	}
	
	void AdvanceLastInCanalFirstInRail()
	{
		AdvanceAchievement("LAST_IN_CANAL_FIRST_IN_RAIL", 1);
	}
	
	void AdvanceBuildAllCanals()
	{
		AdvanceAchievement("BUILD_ALL_CANALS", 1);
	}
	
	void AdvanceBuildAllRails()
	{
		AdvanceAchievement("BUILD_ALL_RAILS", 1);
	}
	
	void AdvanceChainSellCotton(int chainCount)
	{
		// A chain of 3 or more grants the 3-chain achievement. A chain of 5 or more also grants
		// the 5-chain one on the same sale.
		if (chainCount > 2)
		{
			AdvanceAchievement("CHAIN_SELL_COTTON_3", 1);
			
			if (chainCount > 4)
			{
				AdvanceAchievement("CHAIN_SELL_COTTON_5", 1);
			}
		}
	}
	
	void AdvancePlayOnline()
	{
		AdvanceAchievement("PLAY_ONLINE", 1);
	}
	
	void AdvanceWinLocal()
	{
		AdvanceAchievement("WIN_LOCAL_1", 1);
	}
	
	void AdvanceFlipPorts()
	{
		// Each flip advances all three tiers at once, with each tier computing its own percentage.
		AdvanceAchievement("FLIP_PORTS_10", 10);
		AdvanceAchievement("FLIP_PORTS_25", 25);
		AdvanceAchievement("FLIP_PORTS_50", 50);
	}
	
	void AdvanceFlipCoalMines()
	{
		AdvanceAchievement("FLIP_COAL_MINES_10", 10);
		AdvanceAchievement("FLIP_COAL_MINES_25", 25);
		AdvanceAchievement("FLIP_COAL_MINES_50", 50);
	}
	
	void AdvanceFlipIronWorks()
	{
		AdvanceAchievement("FLIP_IRON_WORKS_10", 10);
		AdvanceAchievement("FLIP_IRON_WORKS_25", 25);
		AdvanceAchievement("FLIP_IRON_WORKS_50", 50);
	}
	
	void AdvanceFlipShipyards()
	{
		AdvanceAchievement("FLIP_SHIPYARDS_10", 10);
		AdvanceAchievement("FLIP_SHIPYARDS_25", 25);
		AdvanceAchievement("FLIP_SHIPYARDS_50", 50);
	}
	
	void AdvanceFlipCottonMills()
	{
		AdvanceAchievement("FLIP_COTTON_MILLS_10", 10);
		AdvanceAchievement("FLIP_COTTON_MILLS_25", 25);
		AdvanceAchievement("FLIP_COTTON_MILLS_50", 50);
	}
	
	void AdvanceTakeLoans()
	{
		AdvanceAchievement("TAKE_LOANS_10", 10);
		AdvanceAchievement("TAKE_LOANS_25", 25);
		AdvanceAchievement("TAKE_LOANS_50", 50);
	}
	
	void AdvanceDevelop()
	{
		AdvanceAchievement("DEVELOP_10", 10);
		AdvanceAchievement("DEVELOP_25", 25);
		AdvanceAchievement("DEVELOP_50", 50);
	}
	
	void AdvanceBuild()
	{
		AdvanceAchievement("BUILD_25", 25);
		AdvanceAchievement("BUILD_50", 50);
		AdvanceAchievement("BUILD_100", 100);
	}
}
}

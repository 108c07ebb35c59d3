using System;
using System.Xml.Serialization;

namespace BrassInternals
{   
	/// <summary>
	/// An abstract base class for all AI players. 
	/// </summary>
	[XmlInclude(typeof (Tutorial02AI))]
	[XmlInclude(typeof (HardAI))]
	[XmlInclude(typeof (DummyAI))]	
	[XmlInclude(typeof (NormalAI))]
	[Serializable]
	public abstract class BrassAI : GameStateObserver
	{
		protected Player player;

		/// <summary>
		/// Any time this AI needs to take an action (pass/sell/build/develop), this method will be called.
		/// </summary>
		/// <returns>The action to take.</returns>
		public abstract Action PerformAction();
		
		protected BrassAI() {}
		
		public void SetControlledPlayer(Player player)
		{
			this.player = player;
			// A null player unregisters this observer; any other player registers it.
			if (this.player == null)
				Unregister();
			else			
				Register();
		}

		/// <summary>
		/// Throws if the game is over or the controlled player is not the current player.
		/// </summary>
		protected void ThrowIfNotMyTurn()
		{
			// This also throws once the game has reached Endgame, even on this player's turn.
			if (GameState.Instance.Period == Periods.Endgame || player != GameLogic.CurrentPlayer())
				throw new InvalidOperationException("Can't perform AI turn, AI is not an active player!");
		}
		
		//
		// Observer callbacks overridden to be no-ops
		//
		
		public override void PlayerCashChanged(Player p, int amount) {}
		public override void PlayerCashSpentChanged(Player p, int amount) {}
		public override void PlayerIncomeTrackPositionChanged(Player p, int amount) {}
		public override void PlayerVPChanged(Player p, int amount) {}
		public override void PlayerVPCashChanged(Player p, int amount) {}
		public override void PlayerVPIndustryChanged(Player p, int amount, Building source) {}
		public override void PlayerVPConnectionChanged(Player p, int amount, Connection source) {}
		public override void PlayerBankrupt(Player p) {}
		public override void ActionStarted(Action action) {}
		public override void ActionFinished(Action action) {}
		public override void ActionsChanged() {}
		public override void PlayerTurnStart(Player p) {}
		public override void PlayerTurnEnd(Player p, int numberOfCardsDealt) {}
		public override void GameTurnEnd() {}
		public override void GamePeriodEnd() {}
		public override void CoalDemandChanged(int amount) {}
		public override void CoalTransported(ICoalSource source, BuildingSlot dest, int amount, int cashEarned) {}
		public override void IronDemandChanged(int amount) {}
		public override void IronTransported(IIronSource source, BuildingSlot dest, int amount, int cashEarned) {}
		public override void CottonDemandChanged(int amount) {}
		public override void CardPlayed(Card c) {}
		public override void BuildingFlipped(Building b) {}
		public override void BuildingBuilt(Building b, BuildingSlot slot) {}
		public override void BuildingRetired(Building b, BuildingSlot slot) {}
		public override void ConnectionBuilt(Connection c) {}
		public override void ConnectionRetired(Connection c) {}
	}

	/// <summary>
	/// An AI that does nothing but pass
	/// </summary>
	[Serializable]
	public class DummyAI : BrassAI
	{
		public DummyAI() : base() {}
		
		public override Action PerformAction() {
			ThrowIfNotMyTurn();
			// This always passes using the first card, so the hand must hold at least one card.
			return new PassAction(player.hand[0], player);
		}
	}

	/// <summary>
	/// Tutorial chapter 2 AI - builds a cotton mill in Manchester.
	/// </summary>
	[Serializable]
	public class Tutorial02AI : BrassAI
	{
		public Tutorial02AI() : base() {}
		
		public override Action PerformAction() {
			ThrowIfNotMyTurn();
			return ChooseAction();
		}
		
		private Action ChooseAction() {
			BuildingSlot slot;
			// Yellow gets the first slot name and every other colour gets the second.
			if (player.Color == "Yellow")
				slot = GameLogic.GetBuildingSlot("BuildingSlot_Manchester_CottonMill_CoalMine_Instance0");
			else
				slot = GameLogic.GetBuildingSlot("BuildingSlot_Manchester_CottonMill_CoalMine_Instance1");
			
			Building b = player.cottonMills.Peek();
			// This takes the first valid card and needs at least one to exist.
			Card card = GameLogic.GetValidCardsForBuildAction(b, slot)[0];
			Action action = new BuildAction(card, player, b, slot, null, null);
			// An illegal action throws instead of being returned.
			if (!action.IsLegal()) {
				throw new Exception();
			}
			return action;
		}
	}
}

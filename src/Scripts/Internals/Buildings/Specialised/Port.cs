/*
 * A port is an endless source of both coal and iron, priced from the market values in GameState.
 * Burning a cube raises the matching demand counter instead of draining a stock.
 */
using System;
using System.Xml.Serialization;

namespace BrassInternals
{
	[Serializable]
	[XmlType ("Port")]
	public class Port : Building, ICoalSourceInternal, IIronSourceInternal, ICoalSource, IIronSource
	{
		/// <summary>
		/// Protected so that BorderPort can build on it. Ports need neither coal nor iron.
		/// </summary>
		protected Port(int techLvl, int price, int income, int VP, Player owner, int instance) : base(techLvl, price, income, VP, false, false, owner, instance) {}

		protected Port() : base() {}

		public static Port Create(int techLvl, Player owner, int instance = 0)
		{
			switch (techLvl)
			{
				case 1: return new Port(1, 6, 3, 2, owner, instance);
				case 2: return new Port(2, 7, 3, 4, owner, instance);
				case 3: return new Port(3, 8, 4, 6, owner, instance);
				case 4: return new Port(4, 9, 4, 9, owner, instance);
				default: return null;
			}
		}

		void ICoalSourceInternal.BurnCoal()
		{
			GameState.Instance.CoalDemand++;
		}

		public bool HasCoal { get { return true; } }

		/// <summary>
		/// A fixed 8, which burning never lowers.
		/// </summary>
		public int AvailableCoal { get { return 8; } }

		public int CoalPrice(int amount)
		{
			if (amount < 1 || amount > 2) throw new Exception("Invalid amount!");
			// One cube costs the current CoalPrice, and two cost CoalDemand plus 2; for example,
			// demand 3 gives 5. Any other amount throws.
			return amount == 1 ? GameState.Instance.CoalPrice : GameState.Instance.CoalDemand + 2;
		}

		/// <summary>
		/// Public, unlike BurnCoal, which can only be reached through ICoalSourceInternal.
		/// </summary>
		public void BurnIron()
		{
			GameState.Instance.IronDemand++;
		}

		public bool HasIron { get { return true; } }

		public int AvailableIron { get { return 8; } }

		public int IronPrice(int amount)
		{
			if (amount < 1 || amount > 2) throw new Exception("Invalid amount!");
			return amount == 1 ? GameState.Instance.IronPrice : GameState.Instance.IronDemand + 2;
		}
	}
}

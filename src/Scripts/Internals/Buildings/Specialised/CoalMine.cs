/*
 * A coal mine whose stats come from a table keyed by tech level, holding a coal stock that is
 * burned one cube at a time.
 */
using System;
using System.Xml.Serialization;

namespace BrassInternals
{
	[Serializable]
	[XmlType ("CoalMine")]
	public class CoalMine : Building, ICoalSourceInternal, ICoalSource
	{
		/// <summary>
		/// Passes false as the coal need to Building, so a mine never needs coal.
		/// </summary>
		private CoalMine(int techLvl, int price, int income, int VP, bool needsIron, Player owner, int instance, int availableCoal) : base(techLvl, price, income, VP, false, needsIron, owner, instance)
		{
			AvailableCoal = availableCoal;
		}

		private CoalMine() : base() {}

		public static CoalMine Create(int techLvl, Player owner, int instance = 0)
		{
			// Only levels 1 to 4 are accepted, otherwise null. For example, level 3 costs 8, gives
			// income 6 and 3 points, needs iron and holds 4 coal.
			switch (techLvl)
			{
				case 1: return new CoalMine(1, 5, 4, 1, false, owner, instance, 2);
				case 2: return new CoalMine(2, 7, 7, 2, false, owner, instance, 3);
				case 3: return new CoalMine(3, 8, 6, 3, true, owner, instance, 4);
				case 4: return new CoalMine(4, 10, 5, 4, true, owner, instance, 5);
				default: return null;
			}
		}

		public bool HasCoal { get { return AvailableCoal > 0; } }

		/// <summary>
		/// Coal from a mine costs nothing, whatever the amount.
		/// </summary>
		public int CoalPrice(int amount) { return 0; }

		public int AvailableCoal { get; set; }

		void ICoalSourceInternal.BurnCoal()
		{
			if (AvailableCoal <= 0) throw new Exception("Coal mine is empty!");
			AvailableCoal--;
		}
	}
}

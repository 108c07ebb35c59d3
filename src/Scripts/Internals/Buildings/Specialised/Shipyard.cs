/*
 * A shipyard with levels 0 to 2 that needs both coal and iron. Levels above 1 are barred from the
 * canal period.
 */
using System;
using System.Xml.Serialization;

namespace BrassInternals
{
	[Serializable]
	[XmlType ("Shipyard")]
	public class Shipyard : Building
	{
		private Shipyard(int techLvl, int price, int income, int VP, Player owner, int instance) : base(techLvl, price, income, VP, true, true, owner, instance) {}

		private Shipyard() : base() {}

		public static Shipyard Create(int techLvl, Player owner, int instance = 0)
		{
			switch (techLvl)
			{
				// Level 0 has every stat at zero. Any level other than 0, 1 or 2 gives null.
				case 0: return new Shipyard(0, 0, 0, 0, owner, instance);
				case 1: return new Shipyard(1, 16, 2, 10, owner, instance);
				case 2: return new Shipyard(2, 25, 1, 18, owner, instance);
				default: return null;
			}
		}

		public override bool CanBuildInPeriod(Periods period)
		{
			// All other periods and levels defer to Building's rule.
			if (period == Periods.Canal && techLvl > 1) return false;
			return base.CanBuildInPeriod(period);
		}
	}
}

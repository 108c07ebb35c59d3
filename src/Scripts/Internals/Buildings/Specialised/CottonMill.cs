/*
 * A cotton mill whose cost, income, points and coal or iron needs come from a table keyed by tech
 * level.
 */
using System;

namespace BrassInternals
{
	[Serializable]
	public class CottonMill : Building
	{
		private CottonMill(int techLvl, int price, int income, int VP, bool needsCoal, bool needsIron, Player owner, int instance) : base(techLvl, price, income, VP, needsCoal, needsIron, owner, instance) {}

		private CottonMill() : base() {}

		public static CottonMill Create(int techLvl, Player owner, int instance = 0)
		{
			// Level 1 needs nothing, level 2 needs coal, and levels 3 and 4 need coal and iron.
			// Any other level returns null.
			switch (techLvl)
			{
				case 1: return new CottonMill(1, 12, 5, 3, false, false, owner, instance);
				case 2: return new CottonMill(2, 14, 4, 5, true, false, owner, instance);
				case 3: return new CottonMill(3, 16, 3, 9, true, true, owner, instance);
				case 4: return new CottonMill(4, 18, 2, 12, true, true, owner, instance);
				default: return null;
			}
		}
	}
}

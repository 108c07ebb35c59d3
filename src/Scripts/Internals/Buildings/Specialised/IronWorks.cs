/*
 * An iron works with stats keyed by tech level and an iron stock that is burned one cube at a
 * time, free of charge.
 */
using System;

namespace BrassInternals
{
	[Serializable]
	public class IronWorks : Building, IIronSourceInternal, IIronSource
	{
		/// <summary>
		/// Always passes needsCoal true and needsIron false to Building.
		/// </summary>
		private IronWorks(int techLvl, int price, int income, int VP, Player owner, int instance, int availableIron) : base(techLvl, price, income, VP, true, false, owner, instance)
		{
			AvailableIron = availableIron;
		}

		private IronWorks() : base() {}

		public static IronWorks Create(int techLvl, Player owner, int instance = 0)
		{
			// Only levels 1 to 4 are accepted, otherwise null. For example, level 4 costs 12,
			// gives income 1 and 9 points, and holds 6 iron.
			switch (techLvl)
			{
				case 1: return new IronWorks(1, 5, 3, 3, owner, instance, 4);
				case 2: return new IronWorks(2, 7, 3, 5, owner, instance, 4);
				case 3: return new IronWorks(3, 9, 2, 7, owner, instance, 5);
				case 4: return new IronWorks(4, 12, 1, 9, owner, instance, 6);
				default: return null;
			}
		}

		void IIronSourceInternal.BurnIron()
		{
			if (AvailableIron <= 0) throw new Exception("Iron works is empty!");
			AvailableIron--;
		}

		public bool HasIron { get { return AvailableIron > 0; } }

		public int AvailableIron { get; set; }

		public int IronPrice(int amount) { return 0; }
	}
}

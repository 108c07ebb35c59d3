/*
 * A card that carries only an integer change value.
 */
using System;

namespace BrassInternals
{
	[Serializable]
	public class DistantMarketCard
	{
		public DistantMarketCard(int change)
		{
			Change = change;
		}

		private DistantMarketCard() {}

		public int Change { get; set; }
	}
}

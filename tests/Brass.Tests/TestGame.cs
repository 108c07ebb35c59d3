using System;
using System.IO;
using BrassInternals;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Brass.Tests
{
	/// <summary>
	/// Points the persistent data directory at a fresh folder and copies the save resources there, as the game's start does.
	/// </summary>
	public static class TestGame
	{
		public static string DataDir { get; private set; }

		public static void Boot()
		{
			// A new folder on each boot, so no save or settings from an earlier test carry over.
			DataDir = Path.Combine(Path.GetTempPath(), "brass-tests-" + Guid.NewGuid().ToString("N"));
			Environment.SetEnvironmentVariable("BRASS_DATA_DIR", DataDir);
			// Runs after the variable is set, so the game resolves its data folder to DataDir.
			Platform.Init();
		}

		public static Player[] Players(int count, Func<Player, BrassAI> ai = null)
		{
			// At most four players. A larger count runs past this array.
			string[] colors = { "Red", "Yellow", "Violet", "Green" };
			Player[] players = new Player[count];
			for (int i = 0; i < count; i++)
			{
				// Named "Player 1", "Player 2" and so on in seat order. No AI is set unless ai is
				// given.
				players[i] = new Player("Player " + (i + 1), colors[i]);
				if (ai != null) players[i].ControllingAI = ai(players[i]);
			}
			return players;
		}
	}
}

using System.Linq;
using BrassInternals;
using Xunit;

namespace Brass.Tests
{
	public class TutorialStateTests
	{
		[Theory]
		[InlineData(0, "Tutorial02AI", false)]
		[InlineData(1, "Tutorial02AI", false)]
		[InlineData(2, "DummyAI", false)]
		[InlineData(3, "DummyAI", false)]
		[InlineData(4, "DummyAI", false)]
		[InlineData(5, "DummyAI", true)]
		[InlineData(6, "DummyAI", false)]
		public void EachChapterLoadsWithRedToPlayAgainstTheAIs(int chapter, string ai, bool endOfEra)
		{
			TestGame.Boot();
			GameSaveManager.StartTutorialGame(chapter);

			GameState s = GameState.Instance;
			Assert.Equal(GameLogic.GameType.TUTORIAL_CHAPTER_01 + chapter, GameLogic.TypeOfGame);
			Assert.Equal(new[] { "Red", "Yellow", "Violet" }, s.Players.Select(p => p.Color).ToArray());
			Assert.Null(s.Players[0].ControllingAI);
			Assert.All(s.Players.Skip(1), p => Assert.Equal(ai, p.ControllingAI.GetType().Name));
			Assert.Equal(Periods.Canal, s.Period);
			Assert.Equal(endOfEra, s.IsEndOfPeriod);
			if (!endOfEra)
			{
				Assert.Equal("Red", GameLogic.CurrentPlayer().Color);
				Assert.Equal(8, s.Players[0].hand.Count);
			}
		}
	}
}

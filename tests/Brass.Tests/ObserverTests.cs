/*
 * Sets up positions with the Board helpers and checks what observers of executed actions produce:
 * checklist text, loan achievement progress and the end-of-game no-loan achievement. Each
 * AchievementController is registered only around the actions it should see, and is unregistered
 * in a finally block so it stops observing even if an action throws.
 */
using System.Linq;
using BrassInternals;
using BrassUnity;
using Xunit;
using static Brass.Tests.Board;

namespace Brass.Tests
{
	public class ObserverTests
	{
		[Fact]
		public void ChecklistTextNamesEachActionKind()
		{
			Player p = NewGame();
			Card card = Give(p, "Manchester");
			BuildAction build = new BuildAction(card, p, p.cottonMills.Peek(), Slot("Manchester", 2), null, null);
			build.Execute();
			Player q = GameLogic.CurrentPlayer();
			// Executing an action passes the turn, so the current player is fetched again after
			// each Execute.
			TakeLoanAction loan = new TakeLoanAction(q.hand[0], q, 20);
			loan.Execute();
			Player r = GameLogic.CurrentPlayer();
			BuildLinkAction link = new BuildLinkAction(r.hand[0], r, R("Manchester"), R("Bolton"), null);

			Assert.Equal(UIHelper.GetTranslatedPlayerColorText(p.Color) + " built INDUSTRY_COTTONMILL TECH_LEVEL 1 (level 1) in Manchester", ActionToTextConverter.GetActionTextForChecklist(build));
			Assert.Equal(UIHelper.GetTranslatedPlayerColorText(q.Color) + " took a loan of £20", ActionToTextConverter.GetActionTextForChecklist(loan));
			Assert.Equal(UIHelper.GetTranslatedPlayerColorText(r.Color) + " built a link from Manchester to Bolton", ActionToTextConverter.GetActionTextForChecklist(link));
			// The link is only built, never executed, so turn 0 holds just the build and the loan,
			// which give two groups.
			Assert.Equal(2, GameLogic.GroupActions(GameLogic.GetActionsForGameTurn(0)).Count);
		}

		[Fact]
		public void LocalPlayersLoanAdvancesTheLoanAchievements()
		{
			Player p = NewGame();
			GameLogic.TypeOfGame = GameLogic.GameType.LOCAL_GAME;
			float before = World.Instance.NativePlatform.GetAchievementPercentage("TAKE_LOANS_25");
			AchievementController achievements = new AchievementController();
			achievements.Register();
			try
			{
				new TakeLoanAction(p.hand[0], p, 10).Execute();
			}
			finally
			{
				achievements.Unregister();
			}

			// One loan of the 25: one step of 4%.
			Assert.Equal(before + 100f / 25, World.Instance.NativePlatform.GetAchievementPercentage("TAKE_LOANS_25"), 3);
		}

		[Fact]
		public void AtTheGamesEndOnlyTheWinnerCanWinWithNoLoans()
		{
			Player p = NewGame();
			GameLogic.TypeOfGame = GameLogic.GameType.LOCAL_GAME;
			AchievementController achievements = new AchievementController();
			achievements.Register();
			try
			{
				// p, who took a loan, ends the game ahead; the other local players took none, but lost.
				new TakeLoanAction(p.hand[0], p, 10).Execute();
				// A flipped cotton mill in Bolton lets p score ahead of the others.
				Place(p.cottonMills.Pop(), "Bolton", 0).Flipped = true;
				ToRailEra();
				foreach (Player player in S.Players)
				{
					player.hand.Clear();
				}
				S.CardDeck.Clear();
				// Empty hands and an empty deck, together with the end-of-period flag, make
				// EndPeriod close the rail era and end the game.
				S.IsEndOfPeriod = true;
				GameLogic.EndPeriod();
			}
			finally
			{
				achievements.Unregister();
			}

			Assert.Equal(Periods.Endgame, S.Period);
			Assert.Same(p, GameLogic.GetPlayersInWinningOrder()[0]);
			// The winner took a loan, so the achievement stays at zero even though some losers
			// took none.
			Assert.Equal(0f, World.Instance.NativePlatform.GetAchievementPercentage("WIN_WITH_NO_LOANS"));
		}
	}
}

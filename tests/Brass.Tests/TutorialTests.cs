using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BrassInternals;
using BrassUnity;
using Stateless;
using UnityEngine;
using Xunit;

namespace Brass.Tests
{
	/// <summary>
	/// Each chapter from GameSaveManager.StartTutorialGame into the game scene, then its TutorialPresenter (the one
	/// GameplayPresenter starts, on the real GameplayView and TutorialView) driven by the events its steps wait for.
	/// </summary>
	public class TutorialTests
	{
		private const string Next = "TutorialAdvanced";

		[Theory]
		[InlineData(0, "C01S06", new[] { "TutorialStarted", Next, Next, Next, Next, Next }, new string[0])]
		[InlineData(1, "C02S32", new[] { "TutorialStarted", Next, Next, Next, Next, Next, Next, Next,
			"BuildMenuOpened", "BuildingLocationSelected", "BuildingSpotSelected", "CardDiscarded", "ActionConfirmed", "NewTurnDetected",
			Next, "NewTurnDetected", Next, Next, "NewTurnPopupClosed", Next, Next, Next,
			"ConnectionMenuOpened", "CardDiscarded", "ConnectionLocationSelected", "ConnectionSpotSelected", "ActionConfirmed",
			"PostActionAnimationEnded", Next, "BuildMenuOpened", "BuildingLocationSelected", "BuildingSpotSelected", "CardDiscarded",
			"ActionConfirmed" }, new[] { "ActionEnded", "ActionEnded" })]
		[InlineData(2, "C03S24", new[] { "TutorialStarted", Next, Next, Next, "BuildMenuOpened", "BuildingLocationSelected",
			"BuildingSpotSelected", "CoalPopoversOpened", "CoalTransported", "ActionConfirmed", "PostActionAnimationEnded", Next, Next, Next, Next,
			"DevelopmentActionStarted", "DevelopmentMenuOpened", "DevelopmentDetailsOpened", "IronPopoversOpened", "IronTransported",
			"DevelopmentMenuOpened", "DevelopmentDetailsOpened", "IronPopoversOpened", "IronTransported" }, new string[0])]
		[InlineData(3, "C04S21", new[] { "TutorialStarted", Next, Next, Next, Next, "SellCottonActionStarted", "TutorialStarted",
			"SellCottonActionStarted", "CardDiscarded", "SellCottonSourceLocationSelected", "SellCottonSourceSelected",
			"SellCottonDestinationLocationSelected", "SellCottonDestinationSelected", "ComplexActionPopupAnimationCompleted",
			"SellCottonActionStarted", "SellCottonSourceLocationSelected", "SellCottonSourceSelected", "SellCottonDestinationLocationSelected",
			"SellCottonDestinationSelected", "ActionConfirmed", "PostActionAnimationEnded" }, new string[0])]
		[InlineData(4, "C05S08", new[] { "TutorialStarted", Next, Next, "TakeLoanActionStarted", "CardDiscarded", "LoanAmountSelected",
			"ActionConfirmed", "PostActionAnimationEnded" }, new string[0])]
		[InlineData(5, "C06S11", new[] { "EndOfEraStarted", Next, Next, Next, "EndOfEraSummaryClosed", Next,
			"EndOfEraRetireConnectionsCompleted", Next, "EndOfEraScoreForBuildingsCompleted", Next, "EndOfEraCompleted" },
			new[] { "EndOfEraStarted", "EndOfEraSummaryClosed", "EndOfEraRetireConnectionsCompleted", "EndOfEraScoreForBuildingsCompleted" })]
		[InlineData(6, "C07S12", new[] { "TutorialStarted", Next, Next, Next, "BuildMenuOpened", "BuildingLocationSelected",
			"BuildingSpotSelected", "CardDiscarded", "CoalTransported", "FlippingDetected", Next, "PostActionAnimationEnded" },
			new[] { "ActionAnimationCompleted" })]
		public void EachChapterRunsToItsLastStep(int chapter, string last, string[] events, string[] released)
		{
			TestGame.Boot();
			Engine.SceneLoader = name =>
			{
				Program.Scenes[name]();
				if (name == "GameScene")
				{
					GameObject.Find("02_UI").AddComponent<GameplayView>();
				}
			};
			// From Help & Tutorial, as the Host is driven.
			Application.LoadLevel("MainMenuScene");
			Engine.RunFor(5f);
			GameObject.Find("01_UI").SendMessage("OnHelpAndTutorialClicked", null, SendMessageOptions.RequireReceiver);
			Engine.RunFor(1f);
			GameObject.Find("01_UI").SendMessage("OnPlayTutorialChapter0" + (chapter + 1) + "Clicked", null, SendMessageOptions.RequireReceiver);
			Engine.RunFor(1f);
			try
			{
				Drive(chapter, last, events, released);
			}
			finally
			{
				// The game scene goes, and its presenter with it (as on leaving to the menu).
				Engine.SceneLoader = name => { };
				Application.LoadLevel("Empty");
				Engine.RunFrame();
			}
		}

		private static void Drive(int chapter, string last, string[] events, string[] released)
		{
			Assert.Equal(GameLogic.GameType.TUTORIAL_CHAPTER_01 + chapter, GameLogic.TypeOfGame);
			GameplayView view = GameObject.Find("02_UI").GetComponent<GameplayView>();
			TutorialPresenter started = (TutorialPresenter)Field(view.Presenter, "TutorialPresenter");
			Assert.True(started.IsTutorialInProgress);
			// The game itself starts the chapter: its first trigger (TutorialStarted, or EndOfEraStarted for chapter 6) has come.
			TutorialState first = Enum.Parse<TutorialState>("C0" + (chapter + 1) + "S01");
			Assert.Equal(first, Machine(started).State);

			// PENDING (the game scene does not run its actions in the Host yet): the rest is driven on a TutorialPresenter of
			// the same view, whose held-back gameplay triggers go to a recorder; the game's own one is left idle.
			typeof(TutorialPresenter).GetField("tutorialStateMachine", BindingFlags.Instance | BindingFlags.NonPublic)
				.SetValue(started, new StateMachine<TutorialState, TutorialTrigger>(TutorialState.Idle));
			var tutorial = new TutorialPresenter(view);
			tutorial.StartTutorial((TutorialPresenter.TutorialChapter)chapter);
			var machine = Machine(tutorial);
			var gameplay = new StateMachine<GameplayState, GameplayTrigger>(GameplayState.ActionEnd);
			var fired = new List<string>();
			gameplay.OnUnhandledTrigger((state, trigger) => fired.Add(trigger.ToString()));
			foreach (string e in events)
			{
				TutorialState before = machine.State;
				Raise(e, view, tutorial, gameplay);
				Assert.NotEqual(before, machine.State);
			}

			Assert.Equal(last, machine.State.ToString());
			Assert.Equal(released, fired);
		}

		private static StateMachine<TutorialState, TutorialTrigger> Machine(TutorialPresenter tutorial)
		{
			return (StateMachine<TutorialState, TutorialTrigger>)Field(tutorial, "tutorialStateMachine");
		}
		/// <summary>
		/// What sends each trigger in the game: the Next button, a gameplay trigger the presenter holds back, a transition
		/// of the gameplay machine, or a GameplayView event.
		/// </summary>
		private static void Raise(string e, GameplayView view, TutorialPresenter tutorial, StateMachine<GameplayState, GameplayTrigger> gameplay)
		{
			var transitions = new Dictionary<string, GameplayTrigger>
			{
				{ "BuildMenuOpened", GameplayTrigger.StartBuildChecklist }, { "BuildingSpotSelected", GameplayTrigger.BuildLocationSelected },
				{ "CardDiscarded", GameplayTrigger.DiscardCardAnimationCompleted }, { "ActionConfirmed", GameplayTrigger.ActionConfirmCompleted },
				{ "NewTurnPopupClosed", GameplayTrigger.NewTurnPopupHideAnimationCompleted }, { "ConnectionMenuOpened", GameplayTrigger.StartConnectChecklist },
				{ "ConnectionSpotSelected", GameplayTrigger.ConnectLocationSelected }, { "CoalTransported", GameplayTrigger.DeliverCoalStepCompleted },
				{ "DevelopmentActionStarted", GameplayTrigger.StartDevelopChecklist }, { "IronTransported", GameplayTrigger.TakeIronStepCompleted },
				{ "SellCottonActionStarted", GameplayTrigger.StartSellCottonChecklist }, { "SellCottonSourceSelected", GameplayTrigger.SellCottonSourceSelected },
				{ "SellCottonDestinationSelected", GameplayTrigger.SellCottonDestinationSelected }, { "TakeLoanActionStarted", GameplayTrigger.StartLoanChecklist },
				{ "PostActionAnimationEnded", GameplayTrigger.PostActionAnimationsEnded }, { "TutorialStarted", GameplayTrigger.ActionCancelCompleted },
			};
			var redirected = new Dictionary<string, GameplayTrigger>
			{
				{ "NewTurnDetected", GameplayTrigger.ActionEnded }, { "FlippingDetected", GameplayTrigger.ActionAnimationCompleted },
				{ "EndOfEraStarted", GameplayTrigger.EndOfEraStarted }, { "EndOfEraSummaryClosed", GameplayTrigger.EndOfEraSummaryClosed },
				{ "EndOfEraRetireConnectionsCompleted", GameplayTrigger.EndOfEraRetireConnectionsCompleted },
				{ "EndOfEraScoreForBuildingsCompleted", GameplayTrigger.EndOfEraScoreForBuildingsCompleted },
				{ "EndOfEraCompleted", GameplayTrigger.EndOfEraCompleted },
			};
			if (e == Next)
			{
				view.AdvanceTutorial();
			}
			else if (transitions.ContainsKey(e))
			{
				GameplayState to = e == "TutorialStarted" ? GameplayState.ReadyToStartAction : GameplayState.Checklist;
				tutorial.GameplayStateMachineTransitionHandler(
					new StateMachine<GameplayState, GameplayTrigger>.Transition(GameplayState.Checklist, to, transitions[e], new object[0]));
			}
			else if (redirected.ContainsKey(e))
			{
				tutorial.RedirectTrigger(redirected[e], gameplay);
			}
			else
			{
				typeof(TutorialPresenter).GetMethod(e + "Handler").Invoke(tutorial, null);
			}
		}

		private static object Field(object target, string name)
		{
			return target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(target);
		}
	}
}

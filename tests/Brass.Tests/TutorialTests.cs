using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BrassInternals;
using BrassUnity;
using Stateless;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

namespace Brass.Tests
{
	/// <summary>
	/// Each chapter from Help &amp; Tutorial into the game scene, then through the real game (the TutorialPresenter that
	/// GameplayPresenter starts, real actions, AI turns) on the input its popups ask for, given as the Host gives it.
	/// </summary>
	public class TutorialTests : IDisposable
	{
		private readonly ITestOutputHelper output;

		public TutorialTests(ITestOutputHelper output)
		{
			this.output = output;
		}

		public void Dispose()
		{
			GameSceneTests.ClearScene();
		}

		// The Host's lines: "next" is the popup's Next button (TutorialAdvanceButton: AdvanceTutorial on 02_UI);
		// "=STATE" checks the chapter's step.
		public static TheoryData<int, string[]> Chapters = new TheoryData<int, string[]>
		{
			{ 1, new[] { "=C01S01", "next", "next", "next", "next", "next", "=C01S06",
				"send 02_UI StartNextTutorial", "wait 3", "=C02S01" } },
			{ 5, new[] { "=C05S01", "next", "next", "=C05S03", "click Actions/05. ActionTakeLoan", "=C05S04",
				"send Cards/CardsContainer/RegionCard_Fleetwood_Instance0 OnCardClicked", "=C05S05", "send LoanPopup OnTakeLoan30", "=C05S06",
				"send LoanPopup OnConfirmClicked", "wait 5", "=C05S08",
				"send 02_UI StartNextTutorial", "wait 3", "=C07S01" } },
		};

		[Theory]
		[MemberData(nameof(Chapters))]
		public void ChapterRunsThroughTheGame(int chapter, string[] input)
		{
			GameSceneTests.ClearScene();
			TestGame.Boot();
			Engine.SceneLoader = name => Program.Scenes[name]();
			Application.LoadLevel("MainMenuScene");
			Engine.RunFor(5f);
			Do("send 01_UI OnHelpAndTutorialClicked");
			Do("send 01_UI OnPlayTutorialChapter0" + chapter + "Clicked");
			Engine.RunFor(3f);
			Assert.Equal(GameLogic.GameType.TUTORIAL_CHAPTER_01 + (chapter - 1), GameLogic.TypeOfGame);
			foreach (string line in input)
			{
				Do(line);
			}
		}

		private void Do(string line)
		{
			output.WriteLine(line + "   [" + (UnityEngine.Object.FindObjectsOfType(typeof(GameplayView)).Length == 0 ? "-" : State()) + "]");
			string[] words = line.Split(' ', 2);
			switch (words[0])
			{
				case "next":
					Do("send 02_UI AdvanceTutorial");
					return;
				case "click":
					Assert.True(GameObject.Find(words[1]).GetComponent<tk2dUIItem>().SimulateClick(), line);
					break;
				case "send":
					int split = words[1].LastIndexOf(' ');
					GameObject.Find(words[1].Substring(0, split)).SendMessage(words[1].Substring(split + 1), null, SendMessageOptions.RequireReceiver);
					break;
				case "ls":
					foreach (Transform child in GameObject.Find(words[1]).transform) output.WriteLine("  " + child.name);
					return;
				case "wait":
					Engine.RunFor(float.Parse(words[1], System.Globalization.CultureInfo.InvariantCulture));
					return;
				default:
					Assert.Equal(line.Substring(1), State());
					return;
			}
			Engine.RunFor(3f);
		}

		// The step of the chapter the game's own TutorialPresenter is at.
		private static string State()
		{
			object tutorial = Field(GameObject.Find("02_UI").GetComponent<GameplayView>().Presenter, "TutorialPresenter");
			return ((StateMachine<TutorialState, TutorialTrigger>)Field(tutorial, "tutorialStateMachine")).State.ToString();
		}

		private const string Next = "TutorialAdvanced";

		// WORKAROUND for the chapters that do not run through the game yet: the game's own TutorialPresenter is made inert and a
		// fresh one is driven by the triggers its steps wait for.
		[Theory]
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
		[InlineData(5, "C06S11", new[] { "EndOfEraStarted", Next, Next, Next, "EndOfEraSummaryClosed", Next,
			"EndOfEraRetireConnectionsCompleted", Next, "EndOfEraScoreForBuildingsCompleted", Next, "EndOfEraCompleted" },
			new[] { "EndOfEraStarted", "EndOfEraSummaryClosed", "EndOfEraRetireConnectionsCompleted", "EndOfEraScoreForBuildingsCompleted" })]
		[InlineData(6, "C07S12", new[] { "TutorialStarted", Next, Next, Next, "BuildMenuOpened", "BuildingLocationSelected",
			"BuildingSpotSelected", "CardDiscarded", "CoalTransported", "FlippingDetected", Next, "PostActionAnimationEnded" },
			new[] { "ActionAnimationCompleted" })]
		public void WorkaroundChapterRunsToItsLastStep(int chapter, string last, string[] events, string[] released)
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

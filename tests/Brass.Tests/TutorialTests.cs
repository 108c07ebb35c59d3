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
			{ 2, new[] { "=C02S01", "next", "next", "next", "next", "next", "next", "next", "=C02S08", "click Actions/01. ActionBuildIndustry",
				"=C02S09", "send IndustrySlots/Preston/BuildingSlot_Preston_CottonMill_Port_Instance0 OnIndustrySlotClicked",
				"=C02S10", "click SelectionPopup/Popup/ItemList/CottonMill_Tech1_Red_Instance0", "=C02S11",
				"send Cards/CardsContainer/RegionCard_Preston_Instance0 OnCardClicked", "=C02S12", "click Checklist/ConfirmButton", "=C02S14",
				"next", "=C02S15", "send NewTurnPopup OnPlayButton", "wait 10", "=C02S15a", "next", "=C02S15b", "next",
				"=C02S16", "wait 10", "send NewTurnPopup OnPlayButton", "=C02S17", "next", "next", "next", "=C02S20",
				"click Actions/02. ActionBuildConnection", "=C02S21", "send Cards/CardsContainer/RegionCard_Blackburn_Instance0 OnCardClicked", "=C02S22",
				"send Board/Connections/Preston_Wigan OnConnectionClicked", "=C02S23", "click SelectionPopup/Popup/ItemList/BrassInternals.Region_BrassInternals.Region",
				"=C02S24", "click Checklist/ConfirmButton", "wait 5", "=C02S26", "next", "=C02S27", "click Actions/01. ActionBuildIndustry", "=C02S28",
				"send IndustrySlots/Wigan/BuildingSlot_Wigan_CoalMine_Instance0 OnIndustrySlotClicked", "=C02S29",
				"click SelectionPopup/Popup/ItemList/CoalMine_Tech1_Red_Instance0", "=C02S30", "send Cards/CardsContainer/RegionCard_Wigan_Instance0 OnCardClicked", "=C02S31",
				"click Checklist/ConfirmButton", "=C02S32", "send 02_UI StartNextTutorial", "wait 3", "=C03S01" } },
			{ 7, new[] { "=C07S01", "next", "next", "next", "=C07S04", "click Actions/01. ActionBuildIndustry", "=C07S05",
				"send IndustrySlots/Bolton/BuildingSlot_Bolton_IronWorks_Instance0 OnIndustrySlotClicked", "=C07S06", "click SelectionPopup/Popup/ItemList/IronWorks_Tech1_Red_Instance0",
				"=C07S07", "send Cards/CardsContainer/RegionCard_Bolton_Instance0 OnCardClicked", "=C07S08", "send Markets OnCoalPrice05", "wait 5", "=C07S09",
				"click Checklist/ConfirmButton", "wait 5", "=C07S10", "next", "wait 15", "=C07S12", "send 02_UI StartNextTutorial", "wait 3", "=C06S01" } },
			{ 6, new[] { "=C06S01", "next", "next", "=C06S03", "next", "=C06S04", "send 02_UI GameReportClickHandler", "=C06S05", "next", "wait 5", "=C06S07", "next", "wait 5", "=C06S09",
				"next", "wait 5", "=C06S10", "send 02_UI GameReportClickHandler", "=C06S11", "send 02_UI GoToTutorialMenu", "wait 5", "=HelpAndTutorialMenu" } },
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
			output.WriteLine(line + "   [" + State() + "]");
			string[] words = line.Split(' ', 2);
			switch (words[0])
			{
				case "next":
					line = "send 02_UI AdvanceTutorial";
					words = line.Split(' ', 2);
					goto case "send";
				case "click":
					Assert.True(GameObject.Find(words[1]).GetComponent<tk2dUIItem>().SimulateClick(), line);
					break;
				case "send":
					int split = words[1].LastIndexOf(' ');
					GameObject.Find(words[1].Substring(0, split)).SendMessage(words[1].Substring(split + 1), null, SendMessageOptions.RequireReceiver);
					break;
				case "wait":
					Engine.RunFor(float.Parse(words[1], System.Globalization.CultureInfo.InvariantCulture));
					return;
				default:
					Assert.Equal(line.Substring(1), State());
					return;
			}
			Engine.RunFor(3f);
		}

		// The step of the chapter the game's own TutorialPresenter is at (in the main menu, the menu's state).
		private static string State()
		{
			if (UnityEngine.Object.FindObjectsOfType(typeof(GameplayView)).Length == 0)
			{
				object menu = Field(GameObject.Find("01_UI").GetComponent<MainMenuView>(), "Presenter");
				return ((StateMachine<MainMenuState, MainMenuTrigger>)Field(menu, "mainMenuStateMachine")).State.ToString();
			}
			object tutorial = Field(GameObject.Find("02_UI").GetComponent<GameplayView>().Presenter, "TutorialPresenter");
			return ((StateMachine<TutorialState, TutorialTrigger>)Field(tutorial, "tutorialStateMachine")).State.ToString();
		}

		private const string Next = "TutorialAdvanced";

		// WORKAROUND for chapters 3 (develop) and 4 (sell cotton), which do not run through the game yet: the game's own
		// TutorialPresenter is made inert and a fresh one is driven by the triggers its steps wait for.
		[Theory]
		[InlineData(2, "C03S24", new[] { "TutorialStarted", Next, Next, Next, "BuildMenuOpened", "BuildingLocationSelected",
			"BuildingSpotSelected", "CoalPopoversOpened", "CoalTransported", "ActionConfirmed", "PostActionAnimationEnded", Next, Next, Next, Next,
			"DevelopmentActionStarted", "DevelopmentMenuOpened", "DevelopmentDetailsOpened", "IronPopoversOpened", "IronTransported",
			"DevelopmentMenuOpened", "DevelopmentDetailsOpened", "IronPopoversOpened", "IronTransported" }, new string[0])]
		[InlineData(3, "C04S21", new[] { "TutorialStarted", Next, Next, Next, Next, "SellCottonActionStarted", "TutorialStarted",
			"SellCottonActionStarted", "CardDiscarded", "SellCottonSourceLocationSelected", "SellCottonSourceSelected",
			"SellCottonDestinationLocationSelected", "SellCottonDestinationSelected", "ComplexActionPopupAnimationCompleted",
			"SellCottonActionStarted", "SellCottonSourceLocationSelected", "SellCottonSourceSelected", "SellCottonDestinationLocationSelected",
			"SellCottonDestinationSelected", "ActionConfirmed", "PostActionAnimationEnded" }, new string[0])]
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

/*
 * Each theory case boots a fresh data folder, loads the main menu scene and opens one chapter
 * through the menu's messages. It then feeds the chapter's script lines one by one to Do. Do turns
 * each line into a simulated tk2d click, a SendMessage to a named object, a clock advance, or a
 * check against State. State reads the private state machine of the menu presenter or of the
 * tutorial presenter. After every click or send, three simulated seconds pass so popups and tweens
 * can settle.
 */
using System;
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
		/// <summary>
		/// Every line is logged with the step it starts from, so a failing run shows where the
		/// chapter went off its script.
		/// </summary>
		private readonly ITestOutputHelper output;

		public TutorialTests(ITestOutputHelper output)
		{
			this.output = output;
		}

		public void Dispose()
		{
			// xUnit disposes the instance after each case, so scene objects left by one chapter
			// are gone before the next.
			GameSceneTests.ClearScene();
		}

		// The Host's lines: "next" taps the Next button of the popup up, "next chapter" and "menu" the last popup's
		// next-chapter and menu buttons; "=STATE" checks the chapter's step.
		public static TheoryData<int, string[]> Chapters = new TheoryData<int, string[]>
		{
			{ 1, new[] { "=C01S01", "next", "next", "next", "next", "next", "=C01S06",
				"next chapter", "wait 3", "=C02S01" } },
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
				"click Checklist/ConfirmButton", "=C02S32", "next chapter", "wait 3", "=C03S01" } },
			{ 3, new[] { "=C03S01", "next", "next", "next", "=C03S04", "click Actions/01. ActionBuildIndustry", "=C03S05",
				"send IndustrySlots/Blackburn/BuildingSlot_Blackburn_IronWorks_Instance0 OnIndustrySlotClicked", "=C03S06",
				"click SelectionPopup/Popup/ItemList/IronWorks_Tech1_Red_Instance0", "=C03S07",
				"send Cards/CardsContainer/RegionCard_Blackburn_Instance0 OnCardClicked", "=C03S08",
				"send IndustrySlots/Wigan/BuildingSlot_Wigan_CoalMine_Instance1 OnIndustrySlotClicked", "=C03S09",
				"click Checklist/ConfirmButton", "wait 5", "=C03S11", "next", "next", "next", "next", "=C03S15",
				"click Actions/04. ActionDevelop", "=C03S16", "send Cards/CardsContainer/RegionCard_Preston_Instance1 OnCardClicked", "=C03S17",
				"click IndustriesSummary/CottonMill_Tech1_Red_Instance1", "=C03S18", "send IndustriesDetails OnDevelopClicked", "=C03S19",
				"send IndustrySlots/Blackburn/BuildingSlot_Blackburn_IronWorks_Instance0 OnIndustrySlotClicked", "=C03S20",
				"click Checklist/ConfirmButton", "wait 5", "=C03S20", "click QuestionPopup/Popup/OkButton", "=C03S21",
				"click IndustriesSummary/CottonMill_Tech1_Red_Instance2", "=C03S22", "send IndustriesDetails OnDevelopClicked", "=C03S23",
				"send IndustrySlots/Blackburn/BuildingSlot_Blackburn_IronWorks_Instance0 OnIndustrySlotClicked", "=C03S24",
				"next chapter", "wait 3", "=C04S01" } },
			{ 4, new[] { "=C04S01", "next", "next", "next", "next", "=C04S05", "click Actions/03. ActionShip", "=C04S06", "click Checklist/BackButton", "=C04S07",
				"click Actions/03. ActionShip", "=C04S08", "send Cards/CardsContainer/RegionCard_Preston_Instance1 OnCardClicked", "=C04S09",
				"send IndustrySlots/Preston/BuildingSlot_Preston_CottonMill_Port_Instance0 OnIndustrySlotClicked", "=C04S10",
				"click SelectionPopup/Popup/ItemList/CottonMill_Tech1_Red_Instance0", "=C04S11",
				"send IndustrySlots/Warrington & Runcorn/BuildingSlot_Warrington & Runcorn_Port_Instance0 OnIndustrySlotClicked", "=C04S12",
				"click SelectionPopup/Popup/ItemList/DistantMarket", "=C04S13",
				"click SellCottonToDistantMarketLoteryPopup/Popup/LotteryButtons/LotteryButton0", "wait 5", "=C04S13",
				"send SellCottonToDistantMarketLoteryPopup OnCloseClicked", "wait 15", "=C04S14", "click QuestionPopup/Popup/OkButton", "=C04S15",
				"send IndustrySlots/Warrington & Runcorn/BuildingSlot_Warrington & Runcorn_CottonMill_CoalMine_Instance0 OnIndustrySlotClicked", "=C04S16",
				"click SelectionPopup/Popup/ItemList/CottonMill_Tech1_Red_Instance1", "=C04S17",
				"send IndustrySlots/Liverpool/BuildingSlot_Liverpool_Port_Instance0 OnIndustrySlotClicked", "=C04S18",
				"click SelectionPopup/Popup/ItemList/Port_Tech1_Red_Instance0", "=C04S19", "click Checklist/ConfirmButton", "wait 20", "=C04S21",
				"next chapter", "wait 3", "=C05S01" } },
			{ 5, new[] { "=C05S01", "next", "next", "=C05S03", "click Actions/05. ActionTakeLoan", "=C05S04",
				"send Cards/CardsContainer/RegionCard_Fleetwood_Instance0 OnCardClicked", "=C05S05", "send LoanPopup OnTakeLoan30", "=C05S06",
				"send LoanPopup OnConfirmClicked", "wait 5", "=C05S08",
				"next chapter", "wait 3", "=C07S01" } },
			{ 7, new[] { "=C07S01", "next", "next", "next", "=C07S04", "click Actions/01. ActionBuildIndustry", "=C07S05",
				"send IndustrySlots/Bolton/BuildingSlot_Bolton_IronWorks_Instance0 OnIndustrySlotClicked", "=C07S06", "click SelectionPopup/Popup/ItemList/IronWorks_Tech1_Red_Instance0",
				"=C07S07", "send Cards/CardsContainer/RegionCard_Bolton_Instance0 OnCardClicked", "=C07S08", "send Markets OnCoalPrice05", "wait 5", "=C07S09",
				"click Checklist/ConfirmButton", "wait 5", "=C07S10", "next", "wait 15", "=C07S12", "next chapter", "wait 3", "=C06S01" } },
			{ 6, new[] { "=C06S01", "next", "next", "=C06S03", "next", "=C06S04", "send 02_UI GameReportClickHandler", "=C06S05", "next", "wait 5", "=C06S07", "next", "wait 5", "=C06S09",
				"next", "wait 5", "=C06S10", "send 02_UI GameReportClickHandler", "=C06S11", "menu", "wait 5", "=HelpAndTutorialMenu" } },
		};

		[Theory]
		[MemberData(nameof(Chapters))]
		public void ChapterRunsThroughTheGame(int chapter, string[] input)
		{
			// The scene is also cleared before the case, which removes objects left by tests
			// outside this class.
			GameSceneTests.ClearScene();
			TestGame.Boot();
			// LoadLevel builds scenes through the Program.Scenes factory for the given name.
			Engine.SceneLoader = name => Program.Scenes[name]();
			Application.LoadLevel("MainMenuScene");
			// Five seconds lets the main menu finish starting before messages are sent to it.
			Engine.RunFor(5f);
			Do("send 01_UI OnHelpAndTutorialClicked");
			// The handler name is built from the number, so chapter 7 sends
			// OnPlayTutorialChapter07Clicked; this works only for one-digit chapters.
			Do("send 01_UI OnPlayTutorialChapter0" + chapter + "Clicked");
			Engine.RunFor(3f);
			// Relies on the chapter game types being consecutive from TUTORIAL_CHAPTER_01; chapter
			// 3 expects TUTORIAL_CHAPTER_01 + 2.
			Assert.Equal(GameLogic.GameType.TUTORIAL_CHAPTER_01 + (chapter - 1), GameLogic.TypeOfGame);
			foreach (string line in input)
			{
				Do(line);
			}
		}

		private void Do(string line)
		{
			output.WriteLine(line + "   [" + State() + "]");
			// The shorthands become clicks on the tutorial popups' buttons, so a script line can
			// say "next" instead of the full path.
			line = line == "next" ? "click TutorialView/TutorialPopup(Clone)/Popup/NextButton"
				: line == "next chapter" ? "click TutorialView/LastTutorialPopup(Clone)/Popup/NextChapterButton"
				: line == "menu" ? "click TutorialView/LastTutorialPopup(Clone)/Popup/TutorialMenuButton" : line;
			// Splitting into at most two parts keeps the spaces inside object paths. A line such
			// as "=C01S01" has no space and yields a single word.
			string[] words = line.Split(' ', 2);
			switch (words[0])
			{
				case "click":
					// The line itself is the assertion message, so a click that is not accepted
					// names the step that failed.
					Assert.True(GameObject.Find(words[1]).GetComponent<tk2dUIItem>().SimulateClick(), line);
					break;
				case "send":
					// The method name follows the last space. "IndustrySlots/Warrington &
					// Runcorn/BuildingSlot_Warrington & Runcorn_Port_Instance0
					// OnIndustrySlotClicked" thus splits into the full path and
					// OnIndustrySlotClicked.
					int split = words[1].LastIndexOf(' ');
					// RequireReceiver turns a message that no component handles into an error
					// instead of a silent no-op.
					GameObject.Find(words[1].Substring(0, split)).SendMessage(words[1].Substring(split + 1), null, SendMessageOptions.RequireReceiver);
					break;
				case "wait":
					// Invariant culture makes "wait 2.5" parse the same on any locale; returning
					// here skips the extra three seconds.
					Engine.RunFor(float.Parse(words[1], System.Globalization.CultureInfo.InvariantCulture));
					return;
				default:
					// Any other line is a state check: its first character is dropped, so
					// "=C02S09" compares with "C02S09". It returns without running the clock.
					Assert.Equal(line.Substring(1), State());
					return;
			}
			// Only clicks and sends reach this point; each lets three simulated seconds pass.
			Engine.RunFor(3f);
		}

		// The step of the chapter the game's own TutorialPresenter is at (in the main menu, the menu's state).
		private static string State()
		{
			// With no GameplayView present the game is still in the main menu, which is how
			// chapter 6 can end by checking "=HelpAndTutorialMenu".
			if (UnityEngine.Object.FindObjectsOfType(typeof(GameplayView)).Length == 0)
			{
				object menu = Field(GameObject.Find("01_UI").GetComponent<MainMenuView>(), "Presenter");
				return ((StateMachine<MainMenuState, MainMenuTrigger>)Field(menu, "mainMenuStateMachine")).State.ToString();
			}
			// The tutorial presenter is reached through the GameplayView on 02_UI, which is the
			// presenter GameplayPresenter starts.
			object tutorial = Field(GameObject.Find("02_UI").GetComponent<GameplayView>().Presenter, "TutorialPresenter");
			return ((StateMachine<TutorialState, TutorialTrigger>)Field(tutorial, "tutorialStateMachine")).State.ToString();
		}

		private static object Field(object target, string name)
		{
			// Only non-public instance fields are found; after a rename GetField returns null and
			// GetValue throws.
			return target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(target);
		}
	}
}

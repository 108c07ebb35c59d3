// The start: does Unity's part and no more. It names the root scripts of each scene, loads MainMenuScene,
// runs frames, and hands typed input to the scene until "quit" or the end of the input:
//   click PATH         fires the tk2dUIItem events of the object at PATH (a tap on a button)
//   send PATH METHOD   calls METHOD on that object's behaviours (what a button wired in a scene does)
//   type PATH TEXT     puts TEXT (one word) into the tk2dUITextInput at PATH (what typing on the keyboard does)
//   text PATH          prints that object's tk2dTextMesh text
//   ls PATH            prints the names of that object's children (e.g. the cards in hand, the board's slots)
//   wait SECONDS       runs frames for that much game time
//   quit
using System;
using System.Collections.Generic;
using System.Reflection;
using BrassUnity;
using UnityEngine;

public static class Program
{
	/// <summary>
	/// The root objects of each scene, with the scripts a scene file would put on them.
	/// </summary>
	public static readonly Dictionary<string, System.Action> Scenes = new Dictionary<string, System.Action>
	{
		{ "MainMenuScene", () =>
			{
				GameObject.Find("00_Scene/KeyboardInputManager").AddComponent<KeyboardInputManager>();
				GameObject.Find("00_Scene/LoadingScreen").AddComponent<LoadingScreenComponent>();
				GameObject.Find("00_Scene").AddComponent<MainMenuSceneController>();
				GameObject prefabs = GameObject.Find("Prefabs");
				prefabs.SetActive(false);
				GameObject onlineGameList = GameObject.Find("Prefabs/OnlineGameList");
				onlineGameList.AddComponent<OnlineGameListController>();
				Wire(onlineGameList.transform.Find("GameList").gameObject.AddComponent<ScrollableAreaComponent>());
				GameObject ui = GameObject.Find("01_UI");
				ui.SetActive(false);
				MainMenuView menu = ui.AddComponent<MainMenuView>();
				GameObject resume = GameObject.Find("01_UI/02. Level/OfflineGameView/Popup/Buttons/ContinueGameButton");
				resume.AddComponent<BoxCollider>();
				resume.AddComponent<ButtonDisableComponent>();
				resume.GetComponent<tk2dUIItem>().OnClick += menu.OnResumeOfflineGameClicked;
				GameObject.Find("01_UI/02. Level/OnlineGameView").AddComponent<OnlineGameView>().OnlineGameListPrefab = onlineGameList;
				GameObject.Find("01_UI/03. Level/JoinOnlineGameView").AddComponent<JoinOnlineGameView>().OnlineGameListPrefab = onlineGameList;
				Wire(GameObject.Find("01_UI/02. Level/SettingsView").AddComponent<SettingsView>());
				Wire(GameObject.Find("01_UI/02. Level/CreditsView").AddComponent<CreditsView>());
				Wire(GameObject.Find("01_UI/02. Level/RulebookView").AddComponent<RulebookView>());
				ui.SetActive(true);
				// Each player slot's name box of the new offline game calls that slot's handler when its text changes.
				string slots = "01_UI/03. Level/NewOfflineGameSetupView";
				NewOfflineGameSetupView offlineSetup = GameObject.Find(slots).GetComponent<NewOfflineGameSetupView>();
				GameObject.Find(slots + "/Popup/PlayerSlots/RedSlot/NameEditBox").GetComponent<tk2dUITextInput>().OnTextChange += offlineSetup.OnRedSlotTextChange;
				GameObject.Find(slots + "/Popup/PlayerSlots/YellowSlot/NameEditBox").GetComponent<tk2dUITextInput>().OnTextChange += offlineSetup.OnYellowSlotTextChange;
				GameObject.Find(slots + "/Popup/PlayerSlots/VioletSlot/NameEditBox").GetComponent<tk2dUITextInput>().OnTextChange += offlineSetup.OnVioletSlotTextChange;
				GameObject.Find(slots + "/Popup/PlayerSlots/GreenSlot/NameEditBox").GetComponent<tk2dUITextInput>().OnTextChange += offlineSetup.OnGreenSlotTextChange;
			}
		},
		{ "GameScene", () =>
			{
				GameObject.Find("00_Scene/GameSceneController").AddComponent<GameSceneController>();
				GameObject.Find("00_Scene/KeyboardInputManager").AddComponent<KeyboardInputManager>();
				// The distant-market draw shows a covered button for each of the 12 distant-market tiles; a tap draws.
				GameObject lottery = GameObject.Find("SellCottonToDistantMarketLoteryPopup");
				lottery.SetActive(false);
				GameObject[] lotteryButtons = new GameObject[12];
				SellCottonToDistantMarketLoteryPopup draw = lottery.AddComponent<SellCottonToDistantMarketLoteryPopup>();
				for (int i = 0; i < lotteryButtons.Length; i++)
				{
					lotteryButtons[i] = GameObject.Find("SellCottonToDistantMarketLoteryPopup/Popup/LotteryButtons/LotteryButton" + i);
					lotteryButtons[i].GetComponent<tk2dUIItem>().OnClickUIItem += draw.OnLotteryClicked;
				}
				draw.lotteryButtons = lotteryButtons;
				lottery.SetActive(true);
				// The game log's action list prefab (a scrollable list), which the log popup instantiates from Awake, where
				// it also finds the view: it wakes once both are set.
				GameObject.Find("Prefabs").SetActive(false);
				GameObject actionList = GameObject.Find("Prefabs/ActionList");
				Wire(actionList.transform.Find("GameList").gameObject.AddComponent<ScrollableAreaComponent>());
				actionList.AddComponent<ActionListController>();
				GameObject gameLog = GameObject.Find("GameLogPopup");
				gameLog.SetActive(false);
				gameLog.AddComponent<GameLogPopupController>().ActionListPrefab = actionList;
				// The board's scroll area, which the map scrolling and the resource popovers move and measure.
				Wire(GameObject.Find("GameWindow").GetComponent<ScrollableAreaComponent>());
				// The board's connections sit under the board, where the view finds them by name and by path.
				GameObject.Find("Board/Connections").AddComponent<ConnectionsController>();
				// The in-game settings popup has its Back to menu button (a scene setting the view reads in Awake).
				GameObject settings = GameObject.Find("SettingsView");
				settings.SetActive(false);
				SettingsView settingsView = settings.AddComponent<SettingsView>();
				typeof(SettingsView).GetField("showBackToMenuButton", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(settingsView, true);
				Wire(settingsView);
				// The tutorial's popups, a prefab a step that slides in with a Next button; a chapter's last popup also has the
				// next-chapter and menu buttons. Each chapter shows as many as its steps; set before the GameplayView starts it.
				TutorialPopup("Prefabs/TutorialPopup");
				TutorialPopup("Prefabs/LastTutorialPopup", "NextChapterButton", "StartNextTutorial", "TutorialMenuButton", "GoToTutorialMenu");
				TutorialView tutorial = GameObject.Find("TutorialView").AddComponent<TutorialView>();
				tutorial.chapterOnePopups = TutorialPopups(6);
				tutorial.chapterTwoPopups = TutorialPopups(34);
				tutorial.chapterThreePopups = TutorialPopups(24);
				tutorial.chapterFourPopups = TutorialPopups(21);
				tutorial.chapterFivePopups = TutorialPopups(8);
				tutorial.chapterSixPopups = TutorialPopups(11);
				tutorial.chapterSevenPopups = TutorialPopups(12);
				GameplayView view = GameObject.Find("02_UI").AddComponent<GameplayView>();
				gameLog.SetActive(true);
				settings.SetActive(true);
				GameObject.Find("GameReportPopup/Popup/StatisticsButton").GetComponent<tk2dUIItem>().OnClickUIItem += view.ShowStatisticsButtonClicked;
				// The money track prefab (a scrollable track) that the loan popup and the game report show from Start.
				GameObject moneyTrack = GameObject.Find("Prefabs/MoneyTrack");
				moneyTrack.AddComponent<MoneyTrackController>();
				Wire(moneyTrack.AddComponent<ScrollableAreaComponent>());
				GameObject.Find("LoanPopup").GetComponent<LoanPopupController>().MoneyTrackPrefab = moneyTrack;
				GameObject.Find("GameReportPopup").GetComponent<GameReportPopupController>().MoneyTrackPrefab = moneyTrack;
				GameObject.Find("02_UI").AddComponent<AnimationController>();
				GameObject.Find("MenuButton").GetComponent<tk2dUIItem>().OnClickUIItem += view.MenuClickHandler;
				GameObject.Find("SettingsView/backToMenuButton").GetComponent<tk2dUIItem>().OnClick += view.MenuBackToMainMenuClickHandler;
				GameObject.Find("LoadingScreen").AddComponent<LoadingScreenComponent>();
			}
		},
	};

	/// <summary>
	/// Sets what a scene file sets in the Inspector: each empty serialized reference points at the child of that name
	/// (whose own references are set the same way).
	/// </summary>
	private static void Wire(Component component)
	{
		if (component == null)
		{
			return;
		}
		foreach (FieldInfo field in component.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
		{
			if (!(field.IsPublic || field.IsDefined(typeof(SerializeField), false)) || field.GetValue(component) != null)
			{
				continue;
			}
			Transform child = component.transform.Find(field.Name);
			if (typeof(MonoBehaviour).IsAssignableFrom(field.FieldType))
			{
				field.SetValue(component, child.GetComponent(field.FieldType));
				Wire((Component)field.GetValue(component));
			}
			else if (field.FieldType == typeof(GameObject))
			{
				field.SetValue(component, child.gameObject);
			}
			else if (field.FieldType == typeof(GameObject[]))
			{
				field.SetValue(component, new GameObject[0]);
			}
		}
	}

	/// <summary>
	/// A tutorial popup prefab: its TutorialPopupController and Popup, with a Next button and the given more buttons, each
	/// sending its method to the GameplayView on 02_UI when tapped.
	/// </summary>
	private static void TutorialPopup(string path, params string[] moreButtons)
	{
		GameObject.Find(path).AddComponent<TutorialPopupController>();
		List<string> buttons = new List<string> { "NextButton", "AdvanceTutorial" };
		buttons.AddRange(moreButtons);
		for (int i = 0; i < buttons.Count; i += 2)
		{
			GameObject button = GameObject.Find(path + "/Popup/" + buttons[i]);
			button.AddComponent<BoxCollider>();
			tk2dUIItem item = button.AddComponent<tk2dUIItem>();
			item.sendMessageTarget = GameObject.Find("02_UI");
			item.SendMessageOnClickMethodName = buttons[i + 1];
		}
	}

	private static GameObject[] TutorialPopups(int count)
	{
		GameObject[] popups = new GameObject[count];
		for (int i = 0; i < count; i++)
		{
			popups[i] = GameObject.Find(i < count - 1 ? "Prefabs/TutorialPopup" : "Prefabs/LastTutorialPopup");
		}
		return popups;
	}

	public static int Main()
	{
		Engine.SceneLoader = name => Scenes[name]();
		Application.LoadLevel("MainMenuScene");
		Engine.RunFor(1f);

		string line;
		while (!Engine.QuitRequested && (line = Console.ReadLine()) != null)
		{
			string[] words = line.Trim().Split(' ', 2);
			string[] args = words.Length > 1 ? words[1].Split(' ') : new string[0];
			try
			{
				switch (words[0])
				{
					case "click":
						GameObject.Find(words[1]).GetComponent<tk2dUIItem>().SimulateClick();
						break;
					case "send":
						int split = words[1].LastIndexOf(' ');
						GameObject.Find(words[1].Substring(0, split)).SendMessage(words[1].Substring(split + 1), null, SendMessageOptions.RequireReceiver);
						break;
					case "type":
						int space = words[1].LastIndexOf(' ');
						GameObject.Find(words[1].Substring(0, space)).GetComponent<tk2dUITextInput>().Text = words[1].Substring(space + 1);
						break;
					case "text":
						Console.WriteLine(GameObject.Find(words[1]).GetComponent<tk2dTextMesh>().text);
						break;
					case "ls":
						foreach (Transform child in GameObject.Find(words[1]).transform)
						{
							Console.WriteLine(child.name);
						}
						continue;
					case "wait":
						Engine.RunFor(float.Parse(args[0], System.Globalization.CultureInfo.InvariantCulture));
						continue;
					case "quit":
						return 0;
					case "":
						continue;
					default:
						Console.WriteLine("Unknown command: " + words[0]);
						continue;
				}
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
			Engine.RunFor(0.5f);
		}
		return 0;
	}
}

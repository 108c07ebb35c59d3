// The start: does Unity's part and no more. It names the root scripts of each scene, loads MainMenuScene,
// runs frames, and hands typed input to the scene until "quit" or the end of the input:
//   click PATH         fires the tk2dUIItem events of the object at PATH (a tap on a button)
//   send PATH METHOD   calls METHOD on that object's behaviours (what a button wired in a scene does)
//   text PATH          prints that object's tk2dTextMesh text
//   wait SECONDS       runs frames for that much game time
//   quit
using System;
using System.Collections.Generic;
using BrassUnity;
using UnityEngine;

public static class Program
{
	/// <summary>
	/// The root objects of each scene, with the scripts a scene file would put on them.
	/// </summary>
	private static readonly Dictionary<string, System.Action> Scenes = new Dictionary<string, System.Action>
	{
		{ "MainMenuScene", () =>
			{
				GameObject.Find("00_Scene").AddComponent<MainMenuSceneController>();
				GameObject.Find("00_Scene/KeyboardInputManager").AddComponent<KeyboardInputManager>();
				GameObject.Find("LoadingScreen").AddComponent<LoadingScreenComponent>();
			}
		},
		{ "GameScene", () =>
			{
				GameObject.Find("00_Scene/GameSceneController").AddComponent<GameSceneController>();
				GameObject.Find("00_Scene/KeyboardInputManager").AddComponent<KeyboardInputManager>();
				GameObject.Find("02_UI").AddComponent<GameplayView>();
				GameObject.Find("02_UI").AddComponent<AnimationController>();
				GameObject.Find("LoadingScreen").AddComponent<LoadingScreenComponent>();
			}
		},
	};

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
					case "text":
						Console.WriteLine(GameObject.Find(words[1]).GetComponent<tk2dTextMesh>().text);
						break;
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

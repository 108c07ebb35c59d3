/*
 * Handles leaving the game scene: each exit path asks the loading screen component to change scene
 * and passes a callback that locks landscape orientation and then saves or removes the game. Awake
 * must run first to find that component, since every navigation method uses it. StartNextTutorial
 * chooses the next tutorial chapter from the current game type and reloads the game scene with it.
 */
using UnityEngine;

using BrassInternals;

namespace BrassUnity
{
	public class GameSceneController : MonoBehaviour
	{
		public AudioClip MusicClip;

		private LoadingScreenComponent LoadingScreenController;		


		void Awake()
		{
			this.PrepareReferences();
		}

		void Start()
		{
			World.Instance.AudioController.PlayMusic(this.MusicClip);

			Resources.UnloadUnusedAssets();
		}

		public void GoBackToMenu()
		{
			this.LoadingScreenController.ChangeScene("MainMenuScene", true, 
				delegate()
				{
					this.ForceDeviceOrientation();

					this.UnregisterAIObservers();

					GameSaveManager.SaveGame();
				}
			);
		}

		public void GoToTutorialMenu()
		{
			Analytics.LogEvent("GameEnded", "FinishTutorial");

			GameLogic.automaticallyEnterTutorialMenu = true;
			this.LoadingScreenController.ChangeScene("MainMenuScene", true,
				delegate()
			    {
					this.ForceDeviceOrientation();

					GameSaveManager.SaveGame();
				}
		   	);
		}

		public void EndGameAndGoBackToMenu()
		{
			this.LoadingScreenController.ChangeScene("MainMenuScene", true,
				delegate()
				{
					this.ForceDeviceOrientation();

					GameSaveManager.RemoveLastGame();
					World.Instance.FinishedGameAndBackInMenu = true;
				}
			);
		}

		private void PrepareReferences()
		{
			// Looks up a scene object named LoadingScreen; if it or its component is absent, the
			// navigation methods have no controller to use.
			this.LoadingScreenController  = GameObject.Find("LoadingScreen").GetComponent<LoadingScreenComponent>();
		}

		public void StartNextTutorial()
		{
			// Maps the current chapter to the index passed to StartTutorialGame: 01 gives 1, 02
			// gives 2, 03 gives 3, 04 gives 4, 05 gives 6 and 07 gives 5. Chapter 06 returns to
			// the menu instead, and any other game type keeps 0.
			int chapterIndex = 0;
			switch (GameLogic.TypeOfGame)
			{
				case GameLogic.GameType.TUTORIAL_CHAPTER_01:
					chapterIndex = 1;
					break;

				case GameLogic.GameType.TUTORIAL_CHAPTER_02:
					chapterIndex = 2;
					break;

				case GameLogic.GameType.TUTORIAL_CHAPTER_03:
					chapterIndex = 3;
					break;

				case GameLogic.GameType.TUTORIAL_CHAPTER_04:
					chapterIndex = 4;
					break;

				case GameLogic.GameType.TUTORIAL_CHAPTER_05:
					chapterIndex = 6;
					break;

				case GameLogic.GameType.TUTORIAL_CHAPTER_06:
					this.GoBackToMenu();
					return;

				case GameLogic.GameType.TUTORIAL_CHAPTER_07:
					chapterIndex = 5;
					break;
			}

			this.LoadingScreenController.ChangeScene("GameScene", true, 
				delegate() 
				{
					Analytics.LogEvent("GameEnded", "FinishTutorial");

					GameSaveManager.StartTutorialGame(chapterIndex);
				}
			);
		}

		private void UnregisterAIObservers()
		{
			foreach (Player player in GameState.Instance.Players)
			{
				if (player.ControllingAI != null)
				{
					// Clears every player's AI controller, so none stays attached after leaving
					// the scene.
					player.ControllingAI = null;
				}
			}
		}

		private void ForceDeviceOrientation()
		{
			// Keeps whichever landscape side the device is already in and falls back to
			// LandscapeLeft for any other orientation.
			if (Screen.orientation == ScreenOrientation.LandscapeLeft)
			{
				Screen.orientation = ScreenOrientation.LandscapeLeft;
			}
			else if (Screen.orientation == ScreenOrientation.LandscapeRight)
			{
				Screen.orientation = ScreenOrientation.LandscapeRight;
			}
			else
			{
				Screen.orientation = ScreenOrientation.LandscapeLeft;
			}
		}
	}
}

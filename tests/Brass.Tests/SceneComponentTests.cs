/*
 * Runs scene components on Engine's simulated clock. Loading the main menu after an uninitialised
 * start must copy the save resources into the data folder. A FadeController must tween its
 * sprite's alpha up to 1 and then run its callback.
 */
using System;
using System.IO;
using System.Reflection;
using BrassInternals;
using BrassUnity;
using UnityEngine;
using Xunit;

namespace Brass.Tests
{
	public class SceneComponentTests
	{
		[Fact]
		public void StartingTheMainMenuSceneCopiesTheSaveResources()
		{
			// A fresh start of the program: nothing initialised, an empty data folder.
			string dir = Path.Combine(Path.GetTempPath(), "brass-start-" + Guid.NewGuid().ToString("N"));
			Environment.SetEnvironmentVariable("BRASS_DATA_DIR", dir);
			// Resets World's private static initialized flag so the start-up copy runs again even
			// if an earlier test already initialised it.
			typeof(World).GetField("initialized", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);

			Engine.SceneLoader = name => Program.Scenes[name]();
			Application.LoadLevel("MainMenuScene");
			Engine.RunFor(1f);

			Assert.True(File.Exists(Path.Combine(dir, "Saves", "NewGameState.xml")));
			Assert.True(File.Exists(Path.Combine(dir, "Saves", "TutorialChapter07GameState.xml")));
		}

		[Fact]
		public void FadeOutTweensTheSpriteToOpaqueThenCallsBack()
		{
			FadeController fade = new GameObject("FadeObject").AddComponent<FadeController>();
			fade.SetColor(new Color(0, 0, 0, 0));
			bool calledBack = false;

			fade.FadeOut(() => calledBack = true);
			// Half the fade duration must leave alpha strictly between transparent and opaque
			// (0.01 to 0.99). A second full duration then guarantees the fade has finished.
			Engine.RunFor(GameUIProperties.FadeOutDurationBetweenScenes / 2);
			float halfway = fade.GetComponent<tk2dSlicedSprite>().color.a;
			Engine.RunFor(GameUIProperties.FadeOutDurationBetweenScenes);

			Assert.InRange(halfway, 0.01f, 0.99f);
			Assert.Equal(1f, fade.GetComponent<tk2dSlicedSprite>().color.a);
			Assert.True(calledBack);
		}
	}
}

/*
 * Sets up global state when the main menu scene loads: Awake initializes World, fixes rotation and
 * resolution, enables vSync and HOTween, and finds the loading screen; Start then plays the menu
 * music and unloads unused assets.
 */
using UnityEngine;
using Holoville.HOTween;

using BrassInternals;

namespace BrassUnity
{
	public class MainMenuSceneController : MonoBehaviour
	{
		public AudioClip MusicClip;

		private LoadingScreenComponent LoadingScreenController;		


		void Awake()
		{
			World.Instance.Init();

			UIHelper.DisableScreenAutoRotation();
			UIHelper.SetupResourcesResolution();

			// A vSyncCount of 1 waits for every vertical blank, which caps the frame rate at the
			// display refresh rate.
			QualitySettings.vSyncCount = 1;

			HOTween.Init(true, true, false);

			this.PrepareReferences();
		}

		void Start()
		{
			World.Instance.AudioController.PlayMusic(this.MusicClip, false);

			Resources.UnloadUnusedAssets();
		}

		private void PrepareReferences()
		{
			this.LoadingScreenController  = GameObject.Find("LoadingScreen").GetComponent<LoadingScreenComponent>();
		}
	}
}

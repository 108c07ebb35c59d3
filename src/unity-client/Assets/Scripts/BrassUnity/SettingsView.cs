/*
 * Runs the settings popup: it shows sound and music as coloured on/off labels, keeps their toggle
 * controls in step with the audio controller, and shows the current language. The serialized
 * showBackToMenuButton flag picks the context. When it is set, closing goes to the gameplay UI's
 * menu-close handler; otherwise closing goes back through the main menu, and the back-to-menu
 * button is hidden with the back button centred. Start reads the audio state once, and the
 * ChangeColor methods flip both the label and the stored setting.
 */
using BrassInternals;
using System;
using UnityEngine;

namespace BrassUnity
{
	public class SettingsView : GenericPopupController
	{
		private AudioController AudioC;

		[SerializeField]
		private tk2dTextMesh SoundOnOff;
		[SerializeField]
		private tk2dTextMesh MusicOnOff;

		[SerializeField]
		private tk2dUIToggleControl ToggleControlSound;
		[SerializeField]
		private tk2dUIToggleControl ToggleControlMusic;

		[SerializeField]
		private tk2dTextMesh CurrentLanguage;

		[SerializeField]
		private GameObject backButton;
		[SerializeField]
		private GameObject backToMenuButton;
		[SerializeField]
		private bool showBackToMenuButton;

		MainMenuView MainMenuView;
		GameplayView GameplayView;

		[SerializeField]
		private Vector3 defaultStartLocation = new Vector3(-300f, -290f, 0f);

		private void Awake()
		{
			PrepareReferences();
		}

		private void Start()
		{
			CheckSoundSettings();
			CheckMusicSettings();
			CheckLanguageSettings();
			UpdateButtons();
		}

		/// <summary>
		/// Always starts from (-300, -290, 0); the serialized defaultStartLocation field is not
		/// read here.
		/// </summary>
		public override void ShowPopup()
		{
			ShowPopup(new Vector3(-300, -290, 0));
		}

		public void ShowPopup(Vector3 startLocation)
		{
			StartLocation = startLocation;
			base.ShowPopup();
		}

		private void CheckMusicSettings()
		{
			// Green ON or red OFF, with the toggle set to match; Commit applies the text and
			// colour change to the tk2d mesh.
			if (World.Instance.AudioController.IsMusicEnabled())
			{
				MusicOnOff.color = GameUIProperties.GreenTextColor;
				MusicOnOff.text = Language.Get("ON", "MainMenu");
				ToggleControlMusic.IsOn = true;
			}
			else
			{
				MusicOnOff.color = GameUIProperties.RedTextColor;
				MusicOnOff.text = Language.Get("OFF", "MainMenu");
				ToggleControlMusic.IsOn = false;
			}
			MusicOnOff.Commit();
		}

		private void CheckSoundSettings()
		{
			if (World.Instance.AudioController.IsSoundEnabled())
			{
				SoundOnOff.color = GameUIProperties.GreenTextColor;
				SoundOnOff.text = Language.Get("ON", "MainMenu");
				ToggleControlSound.IsOn = true;
			}
			else
			{
				SoundOnOff.color = GameUIProperties.RedTextColor;
				SoundOnOff.text = Language.Get("OFF", "MainMenu");
				ToggleControlSound.IsOn = false;
			}
			SoundOnOff.Commit();
		}

		private void CheckLanguageSettings()
		{
			// Concatenating with String.Empty turns whatever CurrentLanguage returns into a
			// string.
			CurrentLanguage.text = String.Empty + Language.CurrentLanguage();
		}

		public void ChangeColorSound()
		{
			// The label shows the new state, so it is the inverse of the current one, and the
			// setting is then flipped to match.
			if (World.Instance.AudioController.IsSoundEnabled())
			{
				SoundOnOff.color = GameUIProperties.RedTextColor;
				SoundOnOff.text = Language.Get("OFF", "MainMenu");
				World.Instance.AudioController.SetSoundEnabled(false);
			}
			else
			{
				SoundOnOff.color = GameUIProperties.GreenTextColor;
				SoundOnOff.text = Language.Get("ON", "MainMenu");
				World.Instance.AudioController.SetSoundEnabled(true);
			}
			SoundOnOff.Commit();
		}

		public void ChangeColorMusic()
		{
			if (World.Instance.AudioController.IsMusicEnabled())
			{
				MusicOnOff.color = GameUIProperties.RedTextColor;
				MusicOnOff.text = Language.Get("OFF", "MainMenu");
				World.Instance.AudioController.SetMusicEnabled(false);
			}
			else
			{
				MusicOnOff.color = GameUIProperties.GreenTextColor;
				MusicOnOff.text = Language.Get("ON", "MainMenu");
				World.Instance.AudioController.SetMusicEnabled(true);
			}
			MusicOnOff.Commit();
		}

		/// <summary>
		/// Only the hidden-button case changes anything: the remaining back button is moved to x =
		/// 0.
		/// </summary>
		private void UpdateButtons()
		{
			if (!showBackToMenuButton)
			{
				backToMenuButton.SetActive(false);
				Vector3 backButtonLocation = backButton.transform.localPosition;
				backButtonLocation.x = 0;
				backButton.transform.localPosition = backButtonLocation;
			}

		}

		private void PrepareReferences()
		{
			// The flag decides which scene UI handles the close: 02_UI's GameplayView when the
			// back-to-menu button is shown, otherwise 01_UI's MainMenuView. Either object must
			// exist and be active when Awake runs, since GameObject.Find skips inactive objects.
			if (showBackToMenuButton)
			{
				GameplayView = GameObject.Find("02_UI").GetComponent<GameplayView>();
				CloseClicked += () =>
				{
					GameplayView.MenuCloseClickHandler();
				};
			}
			else
			{
				MainMenuView = GameObject.Find("01_UI").GetComponent<MainMenuView>();
				CloseClicked += () =>
				{
					MainMenuView.OnBackClicked();
				};
			}

			base.PrepareReferences();
		}
	}
}

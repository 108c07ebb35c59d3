// PENDING (issue G): SettingsView (a file of both scenes, in the build for the game scene) names MainMenuView,
// which the main-menu issue brings in. Until it does, this holds the one member SettingsView calls.
// Delete this file when MainMenuView.cs is in the build.
using UnityEngine;

namespace BrassUnity
{
	public class MainMenuView : MonoBehaviour
	{
		public void OnBackClicked()
		{
		}
	}
}

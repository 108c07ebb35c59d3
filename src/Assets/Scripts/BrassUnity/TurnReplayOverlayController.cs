/*
 * Forwards clicks on the turn-replay overlay to the OverlayClicked event, and shows or hides the
 * overlay through the FadeController on the child "FadeObject". IsTurnReplayOverlayVisible is not
 * changed by showing or hiding; it holds whatever callers assign to it.
 */
using UnityEngine;

namespace BrassUnity
{
	public class TurnReplayOverlayController : MonoBehaviour
	{
		public event System.Action OverlayClicked = delegate {
            // default empty handler for running via editor
        };

		private FadeController FadeController;

		private void Awake ()
		{
			PrepareReferences ();
		}

		public void OnClickedHandler()
		{
			OverlayClicked ();
		}

		public bool IsTurnReplayOverlayVisible { get; set; }

		public void ShowTurnReplayOverlay()
		{	
			FadeController.FadeIn (0f);
		}

		public void HideTurnReplayOverlay()
		{
			FadeController.FadeOut (0f);
		}

		private void PrepareReferences()
		{
			FadeController = gameObject.transform.Find ("FadeObject").GetComponent<FadeController> ();
		}
	}
}

/*
 * Animates one tutorial popup with HOTween. SlideIn moves the "Popup" child off by slideInOffset
 * and tweens it back to where it was, then shows the optional "PointerHand". SlideOut hides the
 * hand, disables every child collider, and tweens the popup to its recorded position plus
 * slideOutOffset. It then raises OnPopupHidden and destroys the whole object.
 */
using Holoville.HOTween;
using UnityEngine;

namespace BrassUnity {
	
	public class TutorialPopupController : MonoBehaviour {

		public delegate void OnPopupHiddenHandler();
		/// <summary>
		/// Starting with an empty handler lets the OnComplete in SlideOut invoke the event without
		/// a null check.
		/// </summary>
		public event OnPopupHiddenHandler OnPopupHidden = () => { return; };

		public Vector3 slideInOffset = new Vector3(1000, 0, 0);
		public Vector3 slideOutOffset = new Vector3(-1000, 0, 0);
		
		private static OnPopupHiddenHandler bop;
		
		private Vector3 originalPosition;
		private Transform popup;
		private Transform pointerHand;
		
		public void Awake() {
			popup = this.transform.Find("Popup");
			pointerHand = this.transform.Find("PointerHand");
			if (this.pointerHand != null) {
				this.pointerHand.gameObject.SetActive(false);
			}
		}

		public void SlideIn() {
			// SlideOut offsets from this recorded position, so it expects SlideIn to have run
			// first. With the default offsets, a popup at local x 0 starts at x 1000, eases to 0,
			// and later leaves for x -1000.
			this.originalPosition = this.popup.localPosition;
			this.popup.localPosition = this.originalPosition + this.slideInOffset;
			
			HOTween.To(
				this.popup, 
				GameUIProperties.GenericPopupShowTime, 
				new TweenParms().
					Prop("localPosition", this.originalPosition).
					Ease(EaseType.EaseInOutQuad).
					OnComplete(() => {
				        if (this.pointerHand != null) {
							this.pointerHand.gameObject.SetActive(true);
						}
					}));
		}
		
		public void SlideOut() {
			if (this.pointerHand != null) {
				this.pointerHand.gameObject.SetActive(false);
			}

			// With colliders off, nothing in the departing popup can be clicked during its exit
			// tween.
			this.DisableAllColliders();
			
			HOTween.To(
				this.popup, 
				GameUIProperties.GenericPopupShowTime, 
				new TweenParms().
					Prop("localPosition", this.originalPosition + this.slideOutOffset).
					Ease(EaseType.EaseInOutQuad).
					OnComplete(() => {
				        this.OnPopupHidden();
						GameObject.Destroy(this.gameObject);
					}));
		}

		private void DisableAllColliders() {
			Collider[] colliders = this.GetComponentsInChildren<Collider>();
			foreach (Collider collider in colliders) {
				collider.enabled = false;
			}
		}

	}
	
}

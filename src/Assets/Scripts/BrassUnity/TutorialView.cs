/*
 * Runs a tutorial chapter as a series of popup prefabs. A StartChapter method picks the chapter's
 * array and resets the position. Each ShowNextPopup call slides the current popup out and shows
 * the next prefab only once that popup has hidden. Pulsation requests are passed on to the
 * UIPulsation on the same object.
 */
using UnityEngine;

namespace BrassUnity {
	
	public class TutorialView : MonoBehaviour {

		public GameObject[] chapterOnePopups;
		public GameObject[] chapterTwoPopups;
		public GameObject[] chapterThreePopups;
		public GameObject[] chapterFourPopups;
		public GameObject[] chapterFivePopups;
		public GameObject[] chapterSixPopups;
		public GameObject[] chapterSevenPopups;

		public Vector3 defaultPopupPosition;

		private GameObject[] popups;
		private int nextPopupIndex;
		private GameObject currentPopup;
		private UIPulsation pulsation;

		void Start() {
			this.pulsation = this.GetComponent<UIPulsation>();
		}

		public void ShowNextPopup() {
			if (this.currentPopup != null) {
				TutorialPopupController popupController = this.currentPopup.GetComponent<TutorialPopupController>();
                // Subscribing here means the next popup appears only after this one finishes
                // sliding out and is destroyed.
                popupController.OnPopupHidden += this.OnPreviousPopupHidden;
				popupController.SlideOut();
			} else {
				// With no popup on screen, the next one is shown at once.
				this.OnPreviousPopupHidden();
			}
		}

		void OnPreviousPopupHidden() {
			// Nothing is shown before a chapter is chosen or past the chapter's end. For a chapter
			// of three popups, calls one to three show indices 0 to 2; the fourth call slides the
			// last popup out with nothing after it.
			if (this.popups != null && this.nextPopupIndex < this.popups.Length) {
				this.currentPopup = 
					Instantiate(
						this.popups[this.nextPopupIndex],
						this.defaultPopupPosition + this.transform.position,
						Quaternion.identity) as GameObject;

				// Parenting keeps the popup under this view in the hierarchy and moves it with the
				// view.
				this.currentPopup.transform.parent = this.transform;
				TutorialPopupController popupController = 
					this.currentPopup.GetComponent<TutorialPopupController>();
				popupController.SlideIn();		
		
				if (this.nextPopupIndex < this.popups.Length)
					this.nextPopupIndex++;
			}		
		}

		public void StartChapterOne() {
			this.ResetPopups();
			// The chapter's first popup does not appear here; it appears on the next ShowNextPopup
			// call.
			this.popups = this.chapterOnePopups;
		}

		public void StartChapterTwo() {
			this.ResetPopups();
			this.popups = this.chapterTwoPopups;
		}

		public void StartChapterThree() {
			this.ResetPopups();
			this.popups = this.chapterThreePopups;
		}

		public void StartChapterFour() {
			this.ResetPopups();
			this.popups = this.chapterFourPopups;
		}

		public void StartChapterFive() {
			this.ResetPopups();
			this.popups = this.chapterFivePopups;
		}
		public void StartChapterSix() {
			this.ResetPopups();
			this.popups = this.chapterSixPopups;
		}

		public void StartChapterSeven() {
			this.ResetPopups();
			this.popups = this.chapterSevenPopups;
		}

		public void StartPulsation(string objectID) {
			this.pulsation.StartPulsation(objectID);
		}

		public void EndPulsation(string objectID) {
			this.pulsation.EndPulsation(objectID);
		}

		private void ResetPopups() {
			// No OnPopupHidden handler is added, so the popup sliding out here is not replaced by
			// another.
			this.HideCurrentPopup();
			this.nextPopupIndex = 0;
			// Clearing the reference makes the next ShowNextPopup show the first popup at once.
			this.currentPopup = null;
		}

		private void HideCurrentPopup() {
			if (this.currentPopup != null) {
				TutorialPopupController popupController = 
					this.currentPopup.GetComponent<TutorialPopupController>();
				popupController.SlideOut();
			}
		}
		
	}
	
}

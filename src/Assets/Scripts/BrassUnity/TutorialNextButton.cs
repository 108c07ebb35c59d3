/*
 * Passes a button press to the GameplayView on "02_UI", found in Start, to start the next
 * tutorial.
 */
using UnityEngine;

namespace BrassUnity {
	
	public class TutorialNextButton : MonoBehaviour {

		private IGameplayView view;
		
		void Start() {
			view = GameObject.Find("02_UI").GetComponent<GameplayView>();
		}
		
		public void NextTutorialHandler() {
			view.StartNextTutorial();
		}
		
	}
	
}

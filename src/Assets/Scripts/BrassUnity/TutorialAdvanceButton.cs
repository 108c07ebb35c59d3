/*
 * Forwards a button press to the GameplayView on "02_UI", which Start looks up, to advance the
 * tutorial.
 */
using UnityEngine;

namespace BrassUnity {
	
	public class TutorialAdvanceButton : MonoBehaviour {

		private IGameplayView view;
		
		void Start() {
			view = GameObject.Find("02_UI").GetComponent<GameplayView>();
		}
		
		public void AdvanceTutorialHandler() {
			view.AdvanceTutorial();
		}
		
	}
	
}

/*
 * Keeps flipping a shipyard tile on the map. After timeToStart seconds it sets the tile's sprite
 * and asks the AnimationController on "01_UI" to flip it. Each finished flip's callback resets the
 * sprite and starts another flip, until shipyard is null.
 */
using System.Collections;
using UnityEngine;

namespace BrassUnity {

	public class ShipyardAnimation : MonoBehaviour {

		public GameObject shipyard;
		public float timeToStart;

		private AnimationController animationController;

		// Use this for initialization
		void Start () {
			animationController = GameObject.Find("01_UI").GetComponent<AnimationController>();
			StartCoroutine(AnimationCoroutine());
		}

		IEnumerator AnimationCoroutine() {
			// The sprite is set before the delay, so the tile shows the shipyard graphic while
			// waiting.
			this.SetupAnimation();
			yield return new WaitForSeconds(this.timeToStart);
			this.FlipShipyard();
		}

		private void SetupAnimation() {
			tk2dSprite sprite = this.shipyard.transform.Find("IndustryGraphics").GetComponent<tk2dSprite>();
			sprite.SetSprite("Building_Shipyard_Map");
		}

		private void FlipShipyard() {
			if (this.shipyard != null) {
				this.animationController.AnimateIndustryFlipped(2, 10, this.shipyard, null, null, () => {
					// The callback chains the next flip, so the loop ends only when the null check
					// above fails.
					this.SetupAnimation();
					this.FlipShipyard();
				});
			}
		}
	}
	
}

/*
 * Makes tk2d sprites pulse: each is scaled up by UIPulsationScale and back, over and over, while
 * it stays in pulsatingElements. The string overloads look the sprite up by GameObject name and do
 * nothing when no such object exists. Ending removes the entry, and the running loop stops at its
 * next membership check.
 */
using System.Collections.Generic;
using Holoville.HOTween;
using UnityEngine;

namespace BrassUnity {
	
	public class UIPulsation : MonoBehaviour {
	
		private IList<tk2dSprite> pulsatingElements;

		void Awake() {
			this.pulsatingElements = new List<tk2dSprite>();
		}
		
		public void StartPulsation(string objectID) {
			tk2dSprite sprite = this.GetSprite(objectID);
			if (sprite != null) {
				this.StartPulsation(sprite);
			}
		}

		public void StartPulsation(tk2dSprite sprite) {
			// Each call adds one entry and starts its own loop. Remove takes out one entry, so a
			// sprite started twice keeps pulsing until it is ended twice.
			this.pulsatingElements.Add(sprite);
			this.Pulsate(sprite);
		}
		
		public void EndPulsation(string objectID) {
			tk2dSprite sprite = this.GetSprite(objectID);
			if (sprite != null) {
				this.pulsatingElements.Remove(sprite);
			}
		}

		public void EndPulsation(tk2dSprite sprite) {
			this.pulsatingElements.Remove(sprite);
		}
		
		private void Pulsate(tk2dSprite sprite) {
			// This check runs at the start of each cycle, so a sprite that is ended still finishes
			// its current grow and shrink.
			if (this.IsPulsating(sprite)) {
				// The start scale is captured for every cycle and the shrink returns to it, so the
				// scale does not drift between cycles.
				Vector3 initialScale = sprite.scale;
				Vector3 endScale = initialScale * GameUIProperties.UIPulsationScale;
			
				HOTween.To(sprite, GameUIProperties.UIPulsationDuration, 
					new TweenParms().Prop("scale", endScale).OnComplete(() => {
						HOTween.To(sprite, GameUIProperties.UIPulsationDuration, new TweenParms().Prop("scale", initialScale).OnComplete(() => this.Pulsate(sprite) ));
				}));
			}
		}
		
		private bool IsPulsating(tk2dSprite sprite) {
			return this.pulsatingElements.Contains(sprite);
		}

		private tk2dSprite GetSprite(string objectID) {
			GameObject obj = GameObject.Find(objectID);
			if (obj != null) {
				tk2dSprite sprite = obj.GetComponent<tk2dSprite>();
				return sprite;
			}
			return null;
		}

	}
	
}

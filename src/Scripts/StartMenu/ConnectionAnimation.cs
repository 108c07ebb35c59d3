/*
 * Plays a one-time start-menu sequence for a connection. The connection and three industries are
 * hidden and the counter is set to "0". After timeToStart, the connection, port, coal mine and
 * cotton mill fade in one after another. The port, coal mine and cotton mill then flip in turn,
 * each flip raising the counter by one up to "3". Each step starts from the completion callback of
 * the step before it, and the sequence does not repeat.
 */
using System.Collections;
using UnityEngine;
using Holoville.HOTween;

namespace BrassUnity
{
    public class ConnectionAnimation : MonoBehaviour
    {
		public GameObject connection;
        public GameObject port;
        public GameObject coalMine;
        public GameObject cottonMill;
        public tk2dTextMesh counter;
		
		public float timeToStart;
        public float fadeDuration;

        AnimationController animationController;

        void Start()
        {
            // This controller is looked up on the object named "02_UI".
            animationController = GameObject.Find("02_UI").GetComponent<AnimationController>();
            StartCoroutine(AnimationCoroutine());
        }

        IEnumerator AnimationCoroutine()
        {
        	animationController.SpriteHide(connection);
            animationController.SpriteHide(port);
            animationController.SpriteHide(coalMine);
            animationController.SpriteHide(cottonMill);
			counter.text = "0";

            yield return new WaitForSeconds(timeToStart);
            FadeInConnection();
		}
		
		private void FadeInConnection()
        {
            
            animationController.SpriteFadeIn(connection, fadeDuration, delegate
            {
                FadeInPort();
            });
		}
		
		private void FadeInPort()
        {
            animationController.SpriteFadeIn(port, fadeDuration, delegate
            {
                 FadeInCoalMine();
            });
		}
		
		private void FadeInCoalMine()
        {
            animationController.SpriteFadeIn(coalMine, fadeDuration, delegate
            {
                  FadeInCottonMill();
            });
		}
		
		private void FadeInCottonMill()
        {
            animationController.SpriteFadeIn(cottonMill, fadeDuration, delegate
            {
			    FlipPort();
            });
		}

		private void FlipPort()
		{
			// Each flip step runs only if its industry still exists. A missing industry ends the
			// chain, and the counter stops at its last value.
			if (port != null)   
			{
                animationController.AnimateIndustryFlipped(3, 1, port, null, null, delegate {
					counter.text = "1";
					FlipCoalMine ();
				});
			}
		}

		private void FlipCoalMine()
		{
			if (coalMine != null) 
			{
                animationController.AnimateIndustryFlipped(4, 1, coalMine, null, null, delegate {
					counter.text = "2";
					FlipCottonMill ();
				});
			}
		}

		private void FlipCottonMill()
		{
			if (cottonMill != null)	
			{
                // This is the last step, so the sequence ends here with the counter at "3".
                animationController.AnimateIndustryFlipped(5, 1, cottonMill, null, null, delegate {
					counter.text = "3";
				});
			}
		}
    }
}

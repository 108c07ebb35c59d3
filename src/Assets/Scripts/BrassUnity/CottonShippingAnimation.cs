/*
 * Runs an endless cotton-shipping demo on one cotton sprite, a cotton mill and a port. Start finds
 * the AnimationController and launches a coroutine that resets the scene, waits timeToShipment
 * seconds and starts the first shipment. Each shipment tweens the cotton to cottonEndPosition,
 * fades it out, then flips the cotton mill and then the port one after the other. When the port
 * flip finishes, the scene is reset, the cotton fades back in and the next shipment starts, so the
 * cycle repeats with no further wait. Every step is started from the completion callback of the
 * step before it.
 */
using System.Collections;
using Holoville.HOTween;
using UnityEngine;

namespace BrassUnity
{
    public class CottonShippingAnimation : MonoBehaviour
    {
        public GameObject cotton;
        public GameObject cottonMill;
        public GameObject port;

        public Vector3 cottonStartPosition;
        public Vector3 cottonEndPosition;

        public float timeToShipment;
        public float fadeDuration;
        public float cottonShipmentDuration;

        /// <summary>
        /// Set once in Start from the object named "01_UI", and used by every fade, hide and flip
        /// step.
        /// </summary>
        AnimationController animationController;

        void Start()
        {
            animationController = GameObject.Find("01_UI").GetComponent<AnimationController>();
            StartCoroutine(AnimationCoroutine());
        }

        IEnumerator AnimationCoroutine()
        {
            // The first pass goes straight to the shipment without a fade-in; later loops fade in
            // through StartAnimation.
            SetupAnimation();

            yield return new WaitForSeconds(timeToShipment);

            StartShipment();
        }

        private void SetupAnimation()
        {
            // Sets the cotton back to its start position and hides it, so every loop begins from
            // the same place.
            cotton.transform.localPosition = cottonStartPosition;
            animationController.SpriteHide(cotton);
            // Puts both industries back on their map sprites at the start of every loop.
            cottonMill.transform.Find("IndustryGraphics").GetComponent<tk2dSprite>().SetSprite("Building_CottonMill_Map");
            port.transform.Find("IndustryGraphics").GetComponent<tk2dSprite>().SetSprite("Building_Port_Map");
        }

        /// <summary>
        /// Fades the cotton in and then ships it, which is how every loop after the first begins.
        /// </summary>
        private void StartAnimation()
        {
            animationController.SpriteFadeIn(cotton, fadeDuration, delegate
            {
                StartShipment();
            });

        }

        private void StartShipment()
        {
            HOTween.To(
                cotton.transform,
                cottonShipmentDuration,
                new TweenParms().Prop("localPosition", cottonEndPosition)
                .OnComplete(delegate
                {
                    animationController.SpriteFadeOut(cotton, fadeDuration, delegate
                    {
                        FlipIndustries();
                    });
                }));
        }

        private void FlipIndustries()
        {
            // The chain runs only while the cotton mill exists. If it is gone, the loop stops
            // here, and the same happens below if the port is gone.
            if (cottonMill != null)
            {
                animationController.AnimateIndustryFlipped(3, 1, cottonMill, null, null, delegate {
                    if (port != null) {
                        animationController.AnimateIndustryFlipped(2, 1, port, null, null, delegate {
                            // Resetting and restarting from the port's flip callback is what keeps
                            // the demo looping.
                            SetupAnimation ();
                            StartAnimation ();
                        });
                    }
                });
            }
        }
    }
}

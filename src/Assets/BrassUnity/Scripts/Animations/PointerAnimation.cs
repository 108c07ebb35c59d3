/*
 * Makes a pointer move toward a point and back in an endless loop. Start shifts the pointer back
 * by an offset that is scaled by the pointer's own scale. Each pass then moves it forward by that
 * offset over 12 frames and changes its scale by a small relative amount over 3 frames. It
 * reverses both over 17 frames, so each pass ends where it began.
 */
using UnityEngine;
using Holoville.HOTween;
using Holoville.HOTween.Core;

namespace BrassUnity
{
    public class PointerAnimation : MonoBehaviour
    {

        private static readonly Vector3 animationOffset = new Vector3(50f, -25f, 0f);
        private static readonly Vector3 animationRescale = new Vector3(-0.1f, -0.05f, 0f);

        Sequence sequence;

        private Vector3 calculatedOffset;

        private Vector3 calculatedRescale;

        private Vector3 originalScale;

        // Use this for initialization
        void Start()
        {
            this.originalScale = transform.localScale;


            /**
              * calculate offset to center
              */
            // recalculate offset according to rotation of the pointer
            calculatedRescale = Vector3.Scale(originalScale, Quaternion.AngleAxis(transform.localRotation.eulerAngles.z, transform.right) * animationRescale);
            // Example: with scale (2, 2, 1) and no rotation, the offset is 100 along right and -50
            // along up, and the rescale is (-0.2, -0.1, 0).
            calculatedOffset = transform.right * animationOffset.x * originalScale.x + transform.up * animationOffset.y * originalScale.y +
                transform.forward * animationOffset.z * originalScale.z;

            transform.position = transform.position - calculatedOffset;
            Animate();
        }

        void OnDestroy ()
        {
            if (sequence!=null)
            {
                sequence.Pause();
                sequence.Kill();
            }
        }

        void Animate()
        {
            sequence = new Sequence();
            sequence.loopType = LoopType.Restart;
            // A loop count of -1 repeats forever, so OnDestroy must kill the sequence to stop it
            // along with the object.
            sequence.loops = -1;

            sequence.Append(HOTween.To(transform, 12f*GameUIProperties.FrameDuration, new TweenParms().Prop("localPosition", calculatedOffset, true).Ease(EaseType.EaseInQuart)));
            sequence.Append(HOTween.To(transform, 3f*GameUIProperties.FrameDuration, new TweenParms().Prop("localScale", calculatedRescale, true)));
            sequence.Append(HOTween.To(transform, 17f*GameUIProperties.FrameDuration, new TweenParms().Prop("localPosition", -calculatedOffset, true).Prop("localScale", -calculatedRescale, true).Ease(EaseType.EaseOutCubic)));
            sequence.Play();
        }
    }
}

/*
 * Plays a confirmation effect on a checkmark. It hides the checkmark and animates a temporary
 * clone in its place. The clone starts transparent at 4.5 times unit scale and shrinks to 0.8 over
 * 24 frames while it fades in. It then overshoots to 1.2 and settles through 0.9 to 1. At the end
 * the original is reactivated and the clone is destroyed. Every duration is a multiple of
 * GameUIProperties.FrameDuration, 30 frames in all.
 */
using UnityEngine;
using Holoville.HOTween;
using Holoville.HOTween.Core;

namespace BrassUnity
{
    public class CheckmarkAnimation
    {
        /// <summary>
        /// Creates a transparent, enlarged copy of the checkmark that fades in while shrinking, bounces back to its normal size,
        /// then shows the original checkmark again and destroys the copy.
        /// </summary>
        public static void ShowCheckmarkAnimation(GameObject checkmark)
        {
            // The clone sits 0.1 lower on z than the original and is reparented afterwards, so it
            // keeps its world position. Its scale is then set outright, so it always ends at unit
            // local scale, whatever the original's scale was.
            GameObject checkmarkCopy = UnityEngine.Object.Instantiate(checkmark, checkmark.transform.position+new Vector3 (0f, 0f, -0.1f), checkmark.transform.rotation) as GameObject;
            checkmarkCopy.transform.parent = checkmark.transform.parent;
            tk2dBaseSprite sprite = checkmarkCopy.GetComponent<tk2dBaseSprite>();
            sprite.color = GameUIProperties.TransparentColor;
            checkmarkCopy.transform.localScale = 4.5f * Vector3.one;


            // hide previous checkmark
            checkmark.SetActive(false);
            checkmarkCopy.SetActive(true);

            Sequence checkmarkSequence = new Sequence();
            // The colour tweens are started from callbacks as independent tweens. They therefore
            // run alongside the scale steps that follow rather than adding to the sequence's
            // length.
            checkmarkSequence.AppendCallback(delegate {
              HOTween.To(sprite, 24f*GameUIProperties.FrameDuration, new TweenParms().Prop("color", new Color(1, 1, 1, 0.85f)));
            });
            checkmarkSequence.Append(HOTween.To(checkmarkCopy.transform, 24f*GameUIProperties.FrameDuration, new TweenParms().Prop("localScale", 0.8f * Vector3.one).Ease(EaseType.EaseInCubic)));
            checkmarkSequence.AppendCallback(delegate {
              HOTween.To(sprite, 2f*GameUIProperties.FrameDuration, new TweenParms().Prop("color", GameUIProperties.NormalColor));
            });
            checkmarkSequence.Append(HOTween.To(checkmarkCopy.transform, 2f*GameUIProperties.FrameDuration, new TweenParms().Prop("localScale", 1.2f * Vector3.one)));
            checkmarkSequence.Append(HOTween.To(checkmarkCopy.transform, 2f*GameUIProperties.FrameDuration, new TweenParms().Prop("localScale", 0.9f * Vector3.one)));
            checkmarkSequence.Append(HOTween.To(checkmarkCopy.transform, 2f*GameUIProperties.FrameDuration, new TweenParms().Prop("localScale", Vector3.one)));
            checkmarkSequence.AppendCallback(delegate() {
                if (checkmark!=null)
                {
                  checkmark.SetActive(true);
                }
            // destroy checkmarkCopy after animation is finished
            Object.Destroy(checkmarkCopy);

            });
            checkmarkSequence.Play();

        }
    }
}

/*
 * Plays a HOTween sequence on a counter's scale that shrinks it, swaps its tk2dTextMesh text while
 * it is small, then overshoots and settles back. The change of number is hidden inside the shrink.
 */
using UnityEngine;
using Holoville.HOTween;

namespace BrassUnity
{
    public class ActionsCounterAnimation
    {
        /// <summary>
        /// Shrinks the actions counter away, writes the new count on it, then bounces it back to its normal size.
        /// </summary>
        public static void ShowActionsCounterAnimation(GameObject actionsCounter, string newText)
        {
            tk2dTextMesh textMesh = actionsCounter.GetComponent<tk2dTextMesh>();
            // Read at call time and used as the target of the final tween, so the counter ends at
            // the scale it had when the call was made.
            Vector3 normalScale = actionsCounter.transform.localScale;

            Sequence counterSequence = new Sequence();
            counterSequence.Append(HOTween.To(actionsCounter.transform, 6f*GameUIProperties.FrameDuration, new TweenParms().Prop("localScale", 0.1f * normalScale).Ease(EaseType.EaseInCubic)));
            // The callback runs between the tweens, so the new text shows only after the counter
            // has shrunk to a tenth of its size.
            counterSequence.AppendCallback(delegate {
                textMesh.text = newText;
            });
            // Grows to 1.2 times the captured scale over 6 frame durations, then takes 2 more to
            // come back to it. The whole sequence lasts 14 frame durations.
            counterSequence.Append(HOTween.To(actionsCounter.transform, 6f*GameUIProperties.FrameDuration, new TweenParms().Prop("localScale", 1.2f * normalScale)));
            counterSequence.Append(HOTween.To(actionsCounter.transform, 2f*GameUIProperties.FrameDuration, new TweenParms().Prop("localScale", normalScale)));
            counterSequence.Play();
        }
    }
}

/*
 * Keeps a text label and its icon's tooltip in step with GameState.Instance.Actions. Awake looks
 * up both child components and subscribes to GameStateEvents.ActionFinished. Start then writes the
 * count without animation, each finished action animates the new value, and OnDestroy
 * unsubscribes.
 */
using BrassInternals;
using DG.Tweening;
using UnityEngine;

namespace BrassUnity
{
    public class ActionsCounterController : MonoBehaviour
    {
        tk2dTextMesh ActionsCounterAmount;
        tk2dUIItemTooltip ActionsCounterTooltip;

        void Awake()
        {
            PrepareReferences();
            EnableDelegates();
        }

        void OnDestroy()
        {
            // The static event holds this handler, so without removal a destroyed controller would
            // still be called.
            DisableDelegates();
        }

        void Start()
        {
            UpdateActionsCounter(false);
        }

        /// <summary>
        /// The flag only picks between animating the new string and setting it directly; the
        /// tooltip is refreshed either way.
        /// </summary>
        public void UpdateActionsCounter(bool animateCheckmark)
        {
            if (animateCheckmark)
            {
                ActionsCounterAnimation.ShowActionsCounterAnimation(ActionsCounterAmount.gameObject, "" + GameState.Instance.Actions);
            }
            else
            {
                ActionsCounterAmount.text = "" + GameState.Instance.Actions;
            }

            ActionsCounterTooltip.Text = string.Format(Language.Get("ACTION_COUNTER", "Tooltips"), GameState.Instance.Actions);
        }

        void HandleActionFinished(Action action)
        {
            UpdateActionsCounter(true);
        }

        void PrepareReferences()
        {
            // If a child with this name is missing, Find returns null and this line throws.
            ActionsCounterAmount = transform.Find("ActionsCounterAmount").GetComponent<tk2dTextMesh>();
            ActionsCounterTooltip = transform.Find("ActionsCounterIcon").GetComponent<tk2dUIItemTooltip>();
        }

        void EnableDelegates()
        {
            GameStateEvents.ActionFinished += HandleActionFinished;
        }

        void DisableDelegates()
        {
            GameStateEvents.ActionFinished -= HandleActionFinished;
        }
    }
}

/*
 * Slides a panel of step rows on and off screen and relays its buttons as events. Awake finds the
 * child objects, remembers the resting position, and parks the panel hidden at that position plus
 * hiddenOffset. One of the Create methods must then fill the rows and choose which buttons show
 * before ShowChecklist slides the panel in. The step indices given to the checkmark, disabled and
 * highlight methods refer to the rows built by the last Create call, kept in stepObjects.
 */
using System.Collections.Generic;
using Holoville.HOTween;
using UnityEngine;

namespace BrassUnity
{
    /// <summary>
    /// The step list of the action being taken ("Checklist/Steps/Step0".."StepN", each with its name, checkmark and highlight),
    /// with Confirm and Cancel for a human player's action and Skip for a turn replay.
    /// </summary>
    public class ChecklistController : MonoBehaviour
    {
        public delegate void ConfirmActionHandler();
        public delegate void CancelActionHandler();
        public delegate void SkipActionHandler();
        public delegate void ChecklistShowCompleteHandler();

        /// <summary>
        /// Each event starts with an empty handler, so the button lambdas can raise it when nothing
        /// has subscribed.
        /// </summary>
        public event ConfirmActionHandler ConfirmAction = delegate {};
        public event CancelActionHandler CancelAction = delegate {};
        public event SkipActionHandler SkipAction = delegate {};
        public event ChecklistShowCompleteHandler ChecklistShowComplete = delegate {};

        /// <summary>
        /// Added to the resting position to hide the panel: 300 units along x by default, and it
        /// can be set in the scene.
        /// </summary>
        [SerializeField]
        private Vector3 hiddenOffset = new Vector3(300f, 0f, 0f);

        private tk2dTextMesh Title;
        private Transform Steps;
        private tk2dUIItem ConfirmButton;
        private tk2dUIItem CancelButton;
        private tk2dUIItem SkipButton;
        private readonly List<GameObject> stepObjects = new List<GameObject>();
        private Vector3 visiblePosition;
        private Tweener confirmBlinkTweener;

        void Awake()
        {
            PrepareReferences();
            // Has to be read before the offset is applied, because both slides tween between this
            // value and this value plus hiddenOffset.
            visiblePosition = transform.localPosition;
            transform.localPosition = visiblePosition + hiddenOffset;
            gameObject.SetActive(false);
        }

        void PrepareReferences()
        {
            Title = transform.Find("Title").GetComponent<tk2dTextMesh>();
            Steps = transform.Find("Steps");
            ConfirmButton = transform.Find("ConfirmButton").GetComponent<tk2dUIItem>();
            CancelButton = transform.Find("BackButton").GetComponent<tk2dUIItem>();  // "BackButton": the tutorial leaves it live (TutorialPresenter.BlockUI)
            SkipButton = transform.Find("SkipButton").GetComponent<tk2dUIItem>();
            ConfirmButton.OnClick += () => ConfirmAction();
            CancelButton.OnClick += () => CancelAction();
            SkipButton.OnClick += () => SkipAction();
        }

        public void CreateForHuman(string actionName, ActionChecklistStep[] actionChecklistSteps)
        {
            Title.text = actionName;
            CreateSteps(actionChecklistSteps);
            SetButtonActive(ConfirmButton, true);
            // Confirm is shown, but its collider stays off, so it can't be clicked until
            // EnableConfirmButton is called.
            SetButtonEnabled(ConfirmButton, false);
            SetButtonActive(CancelButton, true);
            SetButtonActive(SkipButton, false);
        }

        public void CreateForTurnReplay(BrassInternals.Action action, ActionChecklistStep[] actionChecklistSteps)
        {
            Title.text = ActionToTextConverter.GetActionTextForChecklist(action);
            CreateSteps(actionChecklistSteps);
            // A replay shows only Skip; SetButtonActive also turns off the colliders of the hidden
            // buttons.
            SetButtonActive(ConfirmButton, false);
            SetButtonActive(CancelButton, false);
            SetButtonActive(SkipButton, true);
        }

        public void UpdateStepNames(ActionChecklistStep[] actionChecklistSteps)
        {
            // Renames only the rows present in both the new names and the built rows; colours,
            // checkmarks and the row count stay as they are.
            for (int i = 0; i < actionChecklistSteps.Length && i < stepObjects.Count; i++)
            {
                stepObjects[i].transform.Find("Name").GetComponent<tk2dTextMesh>().text = actionChecklistSteps[i].StepName;
            }
        }

        public void ShowChecklist(float delay)
        {
            // Activates the object before the tween because Awake left it inactive.
            // ChecklistShowComplete fires after the delay plus the slide time.
            gameObject.SetActive(true);
            HOTween.To(transform, GameUIProperties.ChecklisSlideTime, new TweenParms().Delay(delay).Prop("localPosition", visiblePosition).Ease(EaseType.EaseOutQuad)
                .OnComplete(() => ChecklistShowComplete()));
        }

        public void HideChecklist()
        {
            // Turns the colliders off at once so no button can be clicked while the panel slides
            // out; the Create methods turn them back on.
            SetButtonEnabled(ConfirmButton, false);
            SetButtonEnabled(CancelButton, false);
            SetButtonEnabled(SkipButton, false);
            HOTween.To(transform, GameUIProperties.ChecklisSlideTime, new TweenParms().Prop("localPosition", visiblePosition + hiddenOffset).Ease(EaseType.EaseInQuad)
                .OnComplete(() => gameObject.SetActive(false)));
        }

        public void EnableConfirmButton()
        {
            SetButtonEnabled(ConfirmButton, true);
        }

        public void StartBlinkingConfirmButton()
        {
            // Stops any running blink first so only one loop tweens the sprite. Loops(-1, Yoyo)
            // swings between the current colour and HighlightColor without end, and each way takes
            // 15 frame durations.
            StopBlinkingConfirmButton();
            confirmBlinkTweener = HOTween.To(ConfirmButton.GetComponent<tk2dSprite>(), GameUIProperties.FrameDuration * 15f,
                new TweenParms().Prop("color", GameUIProperties.HighlightColor).Loops(-1, LoopType.Yoyo));
        }

        public void StopBlinkingConfirmButton()
        {
            if (confirmBlinkTweener != null)
            {
                confirmBlinkTweener.Kill();
                confirmBlinkTweener = null;
                // Resets the colour only after a blink, leaving the sprite at NormalColor whatever
                // point the yoyo had reached.
                ConfirmButton.GetComponent<tk2dSprite>().color = GameUIProperties.NormalColor;
            }
        }

        public void ShowCheckmark(int stepIndex)
        {
            // An index outside the built rows makes Step return null, and the call is then
            // ignored.
            GameObject checkmark = Step(stepIndex, "Checkmark");
            if (checkmark != null)
            {
                checkmark.SetActive(true);
                CheckmarkAnimation.ShowCheckmarkAnimation(checkmark);
            }
        }

        public void HideCheckmark(int stepIndex)
        {
            GameObject checkmark = Step(stepIndex, "Checkmark");
            if (checkmark != null)
            {
                checkmark.SetActive(false);
            }
        }

        public void ShowDisabled(int stepIndex)
        {
            GameObject name = Step(stepIndex, "Name");
            if (name != null)
            {
                name.GetComponent<tk2dTextMesh>().color = GameUIProperties.DisableTextColor;
            }
        }

        public void ShowHighlight(int stepIndex)
        {
            GameObject highlight = Step(stepIndex, "Highlight");
            if (highlight != null)
            {
                highlight.SetActive(true);
            }
        }

        public void HideHighlight(int stepIndex)
        {
            GameObject highlight = Step(stepIndex, "Highlight");
            if (highlight != null)
            {
                highlight.SetActive(false);
            }
        }

        private void CreateSteps(ActionChecklistStep[] actionChecklistSteps)
        {
            // Hides and forgets the rows of the previous list before looking up the new ones, so a
            // shorter list leaves no stale rows showing.
            foreach (GameObject stepObject in stepObjects)
            {
                stepObject.SetActive(false);
            }
            stepObjects.Clear();
            for (int i = 0; i < actionChecklistSteps.Length; i++)
            {
                // Rows are fixed children named Step0, Step1 and so on; a list longer than those
                // children makes Find return null and this line throw.
                GameObject stepObject = Steps.Find("Step" + i).gameObject;
                stepObject.SetActive(true);
                stepObject.transform.Find("Name").GetComponent<tk2dTextMesh>().text = actionChecklistSteps[i].StepName;
                // Greys out steps that aren't needed and sets the rest back to NormalColor, since
                // a reused row may still carry the colour from an earlier list.
                stepObject.transform.Find("Name").GetComponent<tk2dTextMesh>().color = actionChecklistSteps[i].IsStepNeeded ? GameUIProperties.NormalColor : GameUIProperties.DisableTextColor;
                // The checkmark starts shown for steps already completed, and the highlight always
                // starts off.
                stepObject.transform.Find("Checkmark").gameObject.SetActive(actionChecklistSteps[i].IsStepCompleted);
                stepObject.transform.Find("Highlight").gameObject.SetActive(false);
                stepObjects.Add(stepObject);
            }
        }

        private GameObject Step(int stepIndex, string part)
        {
            if (stepIndex < 0 || stepIndex >= stepObjects.Count)
            {
                return null;
            }
            return stepObjects[stepIndex].transform.Find(part).gameObject;
        }

        private static void SetButtonActive(tk2dUIItem button, bool isActive)
        {
            // A hidden button also gets its collider disabled, and a shown one gets it enabled.
            button.gameObject.SetActive(isActive);
            SetButtonEnabled(button, isActive);
        }

        private static void SetButtonEnabled(tk2dUIItem button, bool isEnabled)
        {
            button.GetComponent<Collider>().enabled = isEnabled;
        }
    }
}

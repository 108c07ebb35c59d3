/*
 * Shows and hides a popup with HOTween animations and dims the background through a child
 * FadeController. A popup can grow from zero scale while moving to the screen center, or slide in
 * and out horizontally from a local x of 1100 or -1100. Each show pushes the popup onto the
 * KeyboardInputManager stack and fades in; each hide pops it and fades out. IsPopupVisible becomes
 * true only when a show tween finishes, and HidePopupComplete clears it. SlideToLeft, SlideToRight
 * and SlideToCenter move a visible popup aside and back while IsOnLeft and IsOnRight record where
 * it sits. Listeners learn of progress through ShowComplete, CloseClicked and CloseComplete.
 */
using System;
using Holoville.HOTween;
using UnityEngine;

namespace BrassUnity
{
    /// <summary>
    /// PrepareReferences expects child objects named FadeObject, Popup and Popup/Title, and a scene
    /// object at 00_Scene/KeyboardInputManager. Subclasses extend the behaviour by overriding the
    /// virtual methods.
    /// </summary>
    public class GenericPopupController : MonoBehaviour, IKeyboardClosablePopup
    {
        public delegate void CloseClickedHandler();
        public delegate void CloseCompleteHandler(bool wasCanceled);
        public delegate void ShowCompleteHandler();

        private FadeController FadeController;

        protected KeyboardInputManager KeyboardInputManager;
        protected GameObject Popup;
        protected tk2dTextMesh Title;

        /// <summary>
        /// Set to true by OnCloseClicked, reset to false by each show method, and passed to
        /// CloseComplete when a hide finishes.
        /// </summary>
        protected bool wasCanceled;

        /// <summary>
        /// Start and HidePopupComplete both set this to (0, 0, current z), so x and y stay zero
        /// unless a subclass assigns another value.
        /// </summary>
        protected Vector3 StartLocation { get; set; }

        public bool IsPopupVisible { get; set; }
        public bool IsOnLeft { get; set; }
        public bool IsOnRight { get; set; }

        private void Awake()
        {
            // Awake runs before Start, so Popup is already resolved when Start reads its position.
            PrepareReferences();
        }

        // Use this for initialization
        private void Start()
        {
            StartLocation = new Vector3(0, 0, Popup.transform.position.z);
            IsPopupVisible = false;
            IsOnLeft = false;
            IsOnRight = false;

            // Zero scale keeps the popup invisible until a show tween scales it up to one.
            Popup.transform.localScale = Vector3.zero;
        }

        /// <summary>
        /// Each event starts with an empty handler, so raising it with no subscribers does not
        /// throw a NullReferenceException.
        /// </summary>
        public event ShowCompleteHandler ShowComplete = () => { };
        public event CloseClickedHandler CloseClicked = () => { };
        public event CloseCompleteHandler CloseComplete = (wasCanceled) => { };

        public virtual void ShowPopup()
        {
            ShowPopup(() => { });
        }

        public virtual void ShowPopup(Action onComplete)
        {
            // The visible flag is set only when the tween completes, so it does not block a second
            // call made while the show animation is still running.
            if (IsPopupVisible == false)
            {
                KeyboardInputManager.PushViewToStack(this);

                FadeController.FadeIn(GameUIProperties.FadeAmountForPopups);
                Popup.transform.position = new Vector3(StartLocation.x, StartLocation.y, Popup.transform.position.z);
                // The scale tween and the position tween run in parallel for the same duration.
                // Only the scale tween has an OnComplete, so ShowPopupComplete and onComplete each
                // run once.
                HOTween.To(Popup.transform, GameUIProperties.GenericPopupShowTime, new TweenParms()
                    .Prop("localScale", Vector3.one).Ease(EaseType.EaseInOutQuad)
                    .OnComplete(() =>
                    {
                        ShowPopupComplete();
                        onComplete();
                    }));

                HOTween.To(Popup.transform, GameUIProperties.GenericPopupShowTime, new TweenParms()
                    .Prop("position", new Vector3(0, 0, Popup.transform.position.z)).Ease(EaseType.EaseInOutQuad));

                wasCanceled = false;
            }
        }

        public virtual void HidePopup()
        {
            if (IsPopupVisible)
            {
                KeyboardInputManager.PopViewFromStack(this);
                FadeController.FadeOut(0);
                var targetPosition = Vector3.zero;
                var originalPosition = new Vector3(StartLocation.x, StartLocation.y, Popup.transform.position.z);
                // A centered popup shrinks and moves back to StartLocation over the animation
                // time. A popup that has been slid aside is reset at once with no animation and
                // completes immediately.
                if (IsOnLeft == false && IsOnRight == false)
                {
                    HOTween.To(Popup.transform, GameUIProperties.GenericPopupShowTime, new TweenParms()
                        .Prop("localScale", targetPosition).Ease(EaseType.EaseInOutQuad)
                        .OnComplete(HidePopupComplete));

                    HOTween.To(Popup.transform, GameUIProperties.GenericPopupShowTime, new TweenParms()
                        .Prop("position", originalPosition).Ease(EaseType.EaseInOutQuad));
                }
                else
                {
                    // targetPosition is Vector3.zero and is used here as a scale.
                    Popup.transform.localScale = targetPosition;
                    Popup.transform.position = originalPosition;
                    HidePopupComplete();
                }
            }
        }

        public virtual void ShowPopupBySlidingFromRight()
        {
            if (IsPopupVisible == false)
            {
                KeyboardInputManager.PushViewToStack(this);
                FadeController.FadeIn(GameUIProperties.FadeAmountForPopups);
                // The popup starts 1100 units to the right in local space and is set to full
                // scale, so only its position animates.
                Popup.transform.localPosition = new Vector3(1100, 0, Popup.transform.localPosition.z);
                Popup.transform.localScale = Vector3.one;

                HOTween.To(Popup.transform, GameUIProperties.GenericPopupShowTime, new TweenParms()
                    .Prop("localPosition", new Vector3(0, 0, Popup.transform.localPosition.z))
                    .Ease(EaseType.EaseInOutQuad).OnComplete(ShowPopupComplete));

                wasCanceled = false;
            }
        }

        public virtual void ShowPopupBySlidingFromLeft()
        {
            if (IsPopupVisible == false)
            {
                KeyboardInputManager.PushViewToStack(this);
                FadeController.FadeIn(GameUIProperties.FadeAmountForPopups);
                Popup.transform.localPosition = new Vector3(-1100, 0, Popup.transform.localPosition.z);
                Popup.transform.localScale = Vector3.one;

                HOTween.To(Popup.transform, GameUIProperties.GenericPopupShowTime, new TweenParms()
                    .Prop("localPosition", new Vector3(0, 0, Popup.transform.localPosition.z)).Ease(EaseType.EaseInOutQuad)
                    .OnComplete(ShowPopupComplete));

                wasCanceled = false;
            }
        }

        public virtual void HidePopupBySlidingToLeft()
        {
            if (IsPopupVisible)
            {
                KeyboardInputManager.PopViewFromStack(this);
                FadeController.FadeOut(0);
                // Only x changes and y and z are kept. After the slide, scale is set to zero so
                // that a later ShowPopup scale tween grows it from nothing.
                HOTween.To(Popup.transform, GameUIProperties.GenericPopupShowTime, new TweenParms()
                    .Prop("localPosition",
                        new Vector3(-1100, Popup.transform.localPosition.y, Popup.transform.localPosition.z))
                    .Ease(EaseType.EaseInOutQuad).OnComplete(() =>
                    {
                        Popup.transform.localScale = Vector3.zero;
                        HidePopupComplete();
                    }));
            }
        }

        public virtual void HidePopupBySlidingToRight()
        {
            if (IsPopupVisible)
            {
                KeyboardInputManager.PopViewFromStack(this);
                FadeController.FadeOut(0);
                HOTween.To(Popup.transform, GameUIProperties.GenericPopupShowTime, new TweenParms()
                    .Prop("localPosition", new Vector3(1100, Popup.transform.localPosition.y, Popup.transform.localPosition.z))
                    .Ease(EaseType.EaseInOutQuad).OnComplete(() =>
                    {
                        Popup.transform.localScale = Vector3.zero;
                        HidePopupComplete();
                    }));
            }
        }

        public virtual void SlideToLeft()
        {
            // Sliding aside works only from the centered state.
            if (IsPopupVisible && IsOnLeft == false && IsOnRight == false)
            {
                // The popup leaves the keyboard stack and the fade is cleared, but IsPopupVisible
                // stays true; SlideToCenter pushes it back onto the stack.
                KeyboardInputManager.PopViewFromStack(this);
                FadeController.FadeOut(0);
                HOTween.To(Popup.transform, GameUIProperties.GenericPopupShowTime, new TweenParms()
                    .Prop("localPosition",
                        new Vector3(-1100, Popup.transform.localPosition.y, Popup.transform.localPosition.z))
                    .Ease(EaseType.EaseInOutQuad).OnComplete(SlideToLeftComplete));
            }
        }

        public virtual void SlideToRight()
        {
            if (IsPopupVisible && IsOnLeft == false && IsOnRight == false)
            {
                KeyboardInputManager.PopViewFromStack(this);
                FadeController.FadeOut(0);
                HOTween.To(Popup.transform, GameUIProperties.GenericPopupShowTime, new TweenParms()
                    .Prop("localPosition", new Vector3(1100, Popup.transform.localPosition.y, Popup.transform.localPosition.z))
                    .Ease(EaseType.EaseInOutQuad).OnComplete(SlideToRightComplete));
            }
        }

        public virtual void SlideToCenter()
        {
            // Works only for a visible popup that has been moved to one side. It fades the
            // background in again and returns x to zero.
            if (IsPopupVisible && (IsOnLeft || IsOnRight))
            {
                KeyboardInputManager.PushViewToStack(this);
                FadeController.FadeIn(GameUIProperties.FadeAmountForPopups);
                HOTween.To(Popup.transform, GameUIProperties.GenericPopupShowTime, new TweenParms()
                    .Prop("localPosition", new Vector3(0, Popup.transform.localPosition.y, Popup.transform.localPosition.z))
                    .Ease(EaseType.EaseInOutQuad).OnComplete(SlideToCenterComplete));
            }
        }

        /// <summary>
        /// A keyboard close goes through the same path as a click, so wasCanceled becomes true.
        /// </summary>
        public void ClosePopupFromKeyboard()
        {
            OnCloseClicked();
            return;
        }

        public virtual void OnCloseClicked()
        {
            Debug.Log("OnCloseClicked");
            wasCanceled = true;
            // This only raises the event and does not hide the popup. Listeners decide whether to
            // call a hide method.
            CloseClicked();
        }

        protected virtual void PrepareReferences()
        {
            //Get public references to game objects
            FadeController = gameObject.transform.Find("FadeObject").GetComponent<FadeController>();
            Popup = gameObject.transform.Find("Popup").gameObject;

            //Get public references to clickable components
            Title = gameObject.transform.Find("Popup/Title").GetComponent<tk2dTextMesh>();

            KeyboardInputManager = GameObject.Find("00_Scene/KeyboardInputManager").GetComponent<KeyboardInputManager>();
        }

        protected void SetTitle(string title)
        {
            Title.text = title;
            Title.scale = Vector3.one;
            // The scale is reset to one before measuring, so the 900 threshold is compared against
            // the same baseline for every title. For example, an estimated width of 1000 gives a
            // scale of 0.25, and a width of 800 gives 0.3.
            if (Title.GetEstimatedMeshBoundsForString(title).size.x > 900)
            {
                Title.scale = new Vector3(0.25f, 0.25f, 0.25f);
            }
            else
            {
                Title.scale = new Vector3(0.3f, 0.3f, 0.3f);
            }
        }

        private void ShowPopupComplete()
        {
            // Marks the popup as visible at the end of the show animation, which allows the hide
            // and slide methods to act on it.
            IsPopupVisible = true;
            ShowComplete();
        }

        protected virtual void HidePopupComplete()
        {
            IsPopupVisible = false;
            IsOnLeft = false;
            IsOnRight = false;
            // StartLocation is recomputed from the popup's current z, so the next centered show
            // begins from (0, 0, z).
            StartLocation = new Vector3(0, 0, Popup.transform.position.z);
            // Listeners receive true if the close came from OnCloseClicked since the last show.
            CloseComplete(wasCanceled);
        }

        private void SlideToLeftComplete()
        {
            // Recorded after the slide finishes, so SlideToCenter is refused while the slide is
            // still animating.
            IsOnLeft = true;
        }

        private void SlideToRightComplete()
        {
            IsOnRight = true;
        }

        private void SlideToCenterComplete()
        {
            // Clearing both flags lets a centered HidePopup animate again and lets SlideToLeft or
            // SlideToRight run again.
            IsOnLeft = false;
            IsOnRight = false;
        }
    }
}

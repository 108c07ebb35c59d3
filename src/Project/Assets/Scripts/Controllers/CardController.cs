/*
 * Drives one card's on-screen object. It binds a game card to a text label and two images,
 * switches between the card's front and back, and plays tweened discard and add animations. Each
 * animation runs three HOTween sequences side by side, one each for position, scale and rotation,
 * all started together. Only the position sequence carries a completion callback, so listeners
 * hear about a discard or add when the movement ends. A discard then destroys the card's object,
 * while an add leaves it in place.
 */
namespace BrassUnity
{
    using BrassInternals;
    using Holoville.HOTween; 
    using Holoville.HOTween.Core;
    using UnityEngine;

    public class CardController : MonoBehaviour
    {
        // Sounds
        public AudioClip CardDiscardSound01;
        /// <summary>
        /// Sound01 plays as a discard starts and before an added card's final drop; Sound02 plays
        /// before a discard's fast exit and as an added card first enters.
        /// </summary>
        public AudioClip CardDiscardSound02;

        // Variable
        private Vector3 startPosition;

        // Cached
        private tk2dTextMesh Text;
        private tk2dSprite IndustryImage;
        /// <summary>
        /// Held as a GameObject rather than a sprite, so EnableCard and DisableCard fetch its
        /// tk2dSprite with GetComponent on each call.
        /// </summary>
        private GameObject LocationImage;

        // Animation
        private Sequence sequenceTransform;
        /// <summary>
        /// These fields hold only the most recently built sequences; DiscardCard and AddCard
        /// overwrite them, and KillAllAnimations reads them.
        /// </summary>
        private Sequence sequenceScale;
        private Sequence sequenceRotate;

        // Delegates
        public delegate void CardClickedHandler(GameObject card);
        /// <summary>
        /// Each event starts with an empty delegate, so raising it needs no null check even when
        /// nobody has subscribed.
        /// </summary>
        public event CardClickedHandler CardClicked = delegate { };

        public delegate void CardDiscardCompletedHandler();
        public event CardDiscardCompletedHandler CardDiscardCompleted = delegate { };

        public delegate void CardAddCompletedHandler();
        public event CardAddCompletedHandler CardAddCompleted = delegate { };

        void Awake()
        {
            // The child references must be cached here before any call to SetCard, ShowCardFront,
            // ShowCardBack, EnableCard or DisableCard, since all of them use these references
            // without checking.
            this.PrepareReferences();
        }

        #region Public
        public Card Card { get; set; }

        /// <summary>
        /// Stores the card, renames the GameObject after the card's UnityID and sets the label and
        /// images to match the card kind. A null card throws when UnityID is read.
        /// </summary>
        public void SetCard(Card card)
        {
            this.Card = card;
            gameObject.name = card.UnityID;

            // The check is an exact type comparison, so a subclass of RegionCard or BuildingCard
            // matches neither branch and leaves the label and images as they were.
            if (card.GetType() == typeof(RegionCard))
            {
                this.Text.text = UIHelper.FormatRegionNameForCard(((RegionCard)card).TargetRegion.Name);
                this.IndustryImage.SetSprite("Transparent");
                this.LocationImage.SetActive(true);
            }
            else if (card.GetType() == typeof(BuildingCard))
            {
                this.Text.text = UIHelper.GetTranslatedBuildingTypeTextForCards(((BuildingCard)card).BuildingType);
                this.IndustryImage.SetSprite(UIHelper.GetIndustryImageNameForInactiveBuildingInUI(((BuildingCard)card).BuildingType));
                this.LocationImage.SetActive(false);
            }
        }

        public void ShowCardFront()
        {
            this.Text.gameObject.SetActive(true);
            this.IndustryImage.gameObject.SetActive(true);
            this.LocationImage.gameObject.SetActive(true);
            // SetCard must run after the three children are switched on, because it hides the
            // location image again for building cards.
            this.SetCard(this.Card);
        }

        public void ShowCardBack()
        {
            this.Text.gameObject.SetActive(false);
            this.IndustryImage.gameObject.SetActive(false);
            this.LocationImage.gameObject.SetActive(false);
        }

        public void DiscardCard(bool isTurnReplay)
        {
            this.ShowCardFront();

            // A replay multiplies only the slow middle drift of position and rotation. For
            // example, 6 frames become 24, while every other phase keeps its length.
            var timeFactor = 1;
            if (isTurnReplay == true)
            {
                timeFactor = 4;
            }
            
            // The completion callback sits only on the position sequence. That sequence lasts
            // longest, because its final hold of 2 * DelayAfterAnimationEnd runs after the
            // rotation's 26 frames (6 of them scaled by timeFactor), so DiscardCardComplete fires
            // after all movement.
            this.sequenceTransform = new Sequence(new SequenceParms().OnComplete(new TweenDelegate.TweenCallback(this.DiscardCardComplete)));
            // The depth is set to -80 before tweening, and every keyframe below keeps that depth.
            this.transform.localPosition = new Vector3(this.gameObject.transform.localPosition.x, this.gameObject.transform.localPosition.y, -80f);

            this.sequenceTransform.AppendCallback(delegate
            {
                BrassInternals.World.Instance.AudioController.PlaySound(this.CardDiscardSound01);
            });

            // First the card drops 14 units over 4 frames, then it eases up to (0, 330) over 11
            // frames.
            this.sequenceTransform.Append(HOTween.To(this.gameObject.transform, GameUIProperties.FrameDuration * 4f , new TweenParms().Prop("localPosition", new Vector3(this.gameObject.transform.localPosition.x, this.gameObject.transform.localPosition.y - 14f, -80f)).Ease(EaseType.Linear)));
            this.sequenceTransform.Append(HOTween.To(this.gameObject.transform, GameUIProperties.FrameDuration * 11f, new TweenParms().Prop("localPosition", new Vector3(0f, 330f, -80f)).Ease(EaseType.EaseOutQuad)));
            // This slow 20-unit drift is the phase that timeFactor stretches. Afterwards the card
            // speeds off to x = 800 in two steps.
            this.sequenceTransform.Append(HOTween.To(this.gameObject.transform, GameUIProperties.FrameDuration * 6f * timeFactor, new TweenParms().Prop("localPosition", new Vector3(20f, 330f, -80f)).Ease(EaseType.Linear)));
            this.sequenceTransform.AppendCallback(delegate
            {
                BrassInternals.World.Instance.AudioController.PlaySound(this.CardDiscardSound02);
            });
            this.sequenceTransform.Append(HOTween.To(this.gameObject.transform, GameUIProperties.FrameDuration * 7f, new TweenParms().Prop("localPosition", new Vector3(228f, 330f, -80f)).Ease(EaseType.EaseInQuad)));
            this.sequenceTransform.Append(HOTween.To(this.gameObject.transform, GameUIProperties.FrameDuration * 4f, new TweenParms().Prop("localPosition", new Vector3(800f, 330f, -80f)).Ease(EaseType.Linear)));
            // A relative tween by zero leaves the position unchanged, so this step only waits 2 *
            // DelayAfterAnimationEnd before the completion callback.
            this.sequenceTransform.Append(HOTween.To(this.gameObject.transform, 2f * GameUIProperties.DelayAfterAnimationEnd, new TweenParms().Prop("localPosition", Vector3.zero, true)));

            // Scale
            this.sequenceScale = new Sequence();
            // The vertical squash to 0.9 matches the 4-frame drop, and the recovery matches the
            // 11-frame rise.
            this.sequenceScale.Append(HOTween.To(this.gameObject.transform, GameUIProperties.FrameDuration * 4f, new TweenParms().Prop("localScale", new Vector3(1f, 0.9f, 1f)).Ease(EaseType.Linear)));
            this.sequenceScale.Append(HOTween.To(this.gameObject.transform, GameUIProperties.FrameDuration * 11f, new TweenParms().Prop("localScale", new Vector3(1f, 1f, 1f)).Ease(EaseType.Linear)));

            // Rotate
            this.sequenceRotate = new Sequence();

            // The first step sets the rotation to zero in absolute terms. The following relative
            // steps turn it by -12, -6, -32 and -156 degrees, -206 in all, matching the position
            // phases frame for frame.
            this.sequenceRotate.Append(HOTween.To(this.gameObject.transform, GameUIProperties.FrameDuration * 4f, new TweenParms().Prop("localEulerAngles", new Vector3(0, 0, 0)).Ease(EaseType.Linear)));
            this.sequenceRotate.Append(HOTween.To(this.gameObject.transform, GameUIProperties.FrameDuration * 11f, new TweenParms().Prop("localEulerAngles", new Vector3(0, 0, -12f), true).Ease(EaseType.Linear)));
            this.sequenceRotate.Append(HOTween.To(this.gameObject.transform, GameUIProperties.FrameDuration * 6 * timeFactor, new TweenParms().Prop("localEulerAngles", new Vector3(0, 0, -6f), true).Ease(EaseType.Linear)));
            this.sequenceRotate.Append(HOTween.To(this.gameObject.transform, GameUIProperties.FrameDuration * 7f, new TweenParms().Prop("localEulerAngles", new Vector3(0, 0, -32f), true).Ease(EaseType.Linear)));
            this.sequenceRotate.Append(HOTween.To(this.gameObject.transform, GameUIProperties.FrameDuration * 4f, new TweenParms().Prop("localEulerAngles", new Vector3(0, 0, -156f), true).Ease(EaseType.Linear)));

            this.sequenceTransform.Play();
            this.sequenceScale.Play();
            this.sequenceRotate.Play();
        }

        public void AddCard(int currentCard, int totalNumberOfCards)
        {
            float time = currentCard * GameUIProperties.NewCardShowDelayTime;
            Vector3 startPos = new Vector3(-800, 330, -80);
            // The resting position is read before it is overwritten with the off-screen start, so
            // the final tweens can bring the card back to where it was laid out.
            Vector3 originalPos = new Vector3(this.gameObject.transform.localPosition.x, this.gameObject.transform.localPosition.y, this.gameObject.transform.localPosition.z);
            Vector3 offset;

            // With exactly two new cards, card 0 lands 60 units left and card 1 lands 60 units
            // right at depth -5. For example, card 1 overshoots to (84, 330, -85) and then settles
            // at (60, 330, -85). Any other count uses no offset.
            if (totalNumberOfCards == 2 && currentCard == 0)
            {
                offset = new Vector3(-60, 0, 0);
            }
            else if (totalNumberOfCards == 2 && currentCard == 1)
            {
                offset = new Vector3(60, 0, -5);
            }
            else
            {
                offset = new Vector3(0, 0, 0);
            }
                

            this.gameObject.transform.localPosition = startPos;

            this.sequenceTransform = new Sequence(new SequenceParms().OnComplete(new TweenDelegate.TweenCallback(this.AddCardComplete)));
            
            // Card selection move
            this.sequenceTransform.AppendInterval(time);

            // First start
            this.sequenceTransform.AppendCallback(delegate
            {
                BrassInternals.World.Instance.AudioController.PlaySound(this.CardDiscardSound02);
            });
            this.sequenceTransform.Append(HOTween.To(this.gameObject.transform, GameUIProperties.FrameDuration * 4f, new TweenParms().Prop("localPosition", new Vector3(-260f, 330f, -80f) + offset).Ease(EaseType.Linear)));
            this.sequenceTransform.Append(HOTween.To(this.gameObject.transform, GameUIProperties.FrameDuration * 3f, new TweenParms().Prop("localPosition", new Vector3(-84f, 330f, -80) + offset).Ease(EaseType.Linear)));
            this.sequenceTransform.Append(HOTween.To(this.gameObject.transform, GameUIProperties.FrameDuration * 10f, new TweenParms().Prop("localPosition", new Vector3(24, 330f, -80) + offset).Ease(EaseType.EaseOutQuad)));
            this.sequenceTransform.Append(HOTween.To(this.gameObject.transform, GameUIProperties.FrameDuration * 2f, new TweenParms().Prop("localPosition", new Vector3(24, 330f, -80f) + offset).Ease(EaseType.Linear)));
            this.sequenceTransform.Append(HOTween.To(this.gameObject.transform, GameUIProperties.FrameDuration * 5f, new TweenParms().Prop("localPosition", new Vector3(-8, 330f, -80) + offset).Ease(EaseType.Linear)));
            this.sequenceTransform.Append(HOTween.To(this.gameObject.transform, GameUIProperties.FrameDuration * 2f, new TweenParms().Prop("localPosition", new Vector3(0f, 330f, -80) + offset).Ease(EaseType.EaseInQuad)));

            // After the entry, which ends 26 frames after the wait, the card rests for 17 frames
            // before dropping to its place.
            this.sequenceTransform.AppendInterval(GameUIProperties.FrameDuration * 17f);

            // Second throw
            this.sequenceTransform.AppendCallback(delegate
            {
                BrassInternals.World.Instance.AudioController.PlaySound(this.CardDiscardSound01);
            });

            // Drops to 14 units below its resting spot over 11 frames (frames 43–54 after the
            // wait), then rises to it over 3 frames (54–57), followed by the zero-change hold.
            this.sequenceTransform.Append(HOTween.To(this.gameObject.transform, GameUIProperties.FrameDuration * 11f, new TweenParms().Prop("localPosition", originalPos - new Vector3(0f, 14f, 0f)).Ease(EaseType.Linear)));
            this.sequenceTransform.Append(HOTween.To(this.gameObject.transform, GameUIProperties.FrameDuration * 3f, new TweenParms().Prop("localPosition", originalPos).Ease(EaseType.Linear)));
            this.sequenceTransform.Append(HOTween.To(this.gameObject.transform, 2f * GameUIProperties.DelayAfterAnimationEnd, new TweenParms().Prop("localPosition", Vector3.zero, true)));

            // Scale
            this.sequenceScale = new Sequence();
            this.sequenceScale.AppendInterval(time);
            // The 50-frame wait puts the squash at frames 50–54 and the recovery at 54–57, which
            // lines up with the end of the drop and the rebound.
            this.sequenceScale.AppendInterval(GameUIProperties.FrameDuration * 50f);
            this.sequenceScale.Append(HOTween.To(this.gameObject.transform, GameUIProperties.FrameDuration * 4f, new TweenParms().Prop("localScale", new Vector3(1f, 0.9f, 1f)).Ease(EaseType.Linear)));
            this.sequenceScale.Append(HOTween.To(this.gameObject.transform, GameUIProperties.FrameDuration * 3f, new TweenParms().Prop("localScale", new Vector3(1f, 1f, 1f)).Ease(EaseType.Linear)));

            // Rotate
            this.sequenceRotate = new Sequence();
            this.sequenceRotate.AppendInterval(time);
            this.sequenceRotate.Append(HOTween.To(this.gameObject.transform, GameUIProperties.FrameDuration * 4f, new TweenParms().Prop("localEulerAngles", new Vector3(0f, 0f, -184f), true).Ease(EaseType.Linear)));
            this.sequenceRotate.Append(HOTween.To(this.gameObject.transform, GameUIProperties.FrameDuration * 3f, new TweenParms().Prop("localEulerAngles", new Vector3(0f, 0f, -153f), true).Ease(EaseType.Linear)));
            this.sequenceRotate.Append(HOTween.To(this.gameObject.transform, GameUIProperties.FrameDuration * 10f, new TweenParms().Prop("localEulerAngles", new Vector3(0f, 0f, -27f), true).Ease(EaseType.EaseOutQuad)));
            this.sequenceRotate.Append(HOTween.To(this.gameObject.transform, GameUIProperties.FrameDuration * 2f, new TweenParms().Prop("localEulerAngles", new Vector3(0f, 0f, -4f), true).Ease(EaseType.Linear)));
            this.sequenceRotate.Append(HOTween.To(this.gameObject.transform, GameUIProperties.FrameDuration * 5f, new TweenParms().Prop("localEulerAngles", new Vector3(0f, 0f, 12f), true).Ease(EaseType.Linear)));
            // The last step is absolute rather than relative, so the card ends at zero z rotation
            // whatever the relative steps added up to (-184 - 153 - 27 - 4 + 12 = -356 here).
            this.sequenceRotate.Append(HOTween.To(this.gameObject.transform, GameUIProperties.FrameDuration * 2f, new TweenParms().Prop("localEulerAngles", new Vector3(0f, 0f, 0f), false).Ease(EaseType.EaseInQuad)));

            this.sequenceTransform.Play();
            this.sequenceScale.Play();
            this.sequenceRotate.Play();
        }

        public void EnableCard()
        {
            // Restores the normal location image and re-enables every button component under the
            // card.
            this.LocationImage.GetComponent<tk2dSprite>().SetSprite("CardLocationImage");

            // GetComponentsInChildren also searches the card object itself, but by default it
            // skips inactive children, so buttons on hidden children are not touched.
            foreach (ButtonDisableComponent UIButton in base.gameObject.GetComponentsInChildren<ButtonDisableComponent>())
            {
                UIButton.EnableButton(false);
            }
        }

        public void DisableCard()
        {
            // Shows the disabled location image and disables every active button component under
            // the card.
            this.LocationImage.GetComponent<tk2dSprite>().SetSprite("CardLocationImageDisabled");

            foreach (ButtonDisableComponent UIButton in base.gameObject.GetComponentsInChildren<ButtonDisableComponent>())
            {
                UIButton.DisableButton();
            }
        }

        public void KillAllAnimations()
        {
            // Each sequence stays null until the first DiscardCard or AddCard call, hence the
            // checks. Only the sequences started last are killed.
            if ( this.sequenceTransform != null)
            {
                this.sequenceTransform.Kill();
            }

            if (this.sequenceScale != null)
            {
                this.sequenceScale.Kill();
            }

            if (this.sequenceRotate != null)
            {
                this.sequenceRotate.Kill();
            }
        }
        #endregion

        #region Private
        private void OnCardClicked()
        {
            // Passes this card's GameObject so that subscribers can tell which card was clicked.
            this.CardClicked(this.gameObject);
        }

        private void PrepareReferences()
        {
            // The card object needs children at "Button/Text", "Button/IndustryImage" and
            // "Button/LocationImage". If one is missing, Find returns null and the following
            // GetComponent or gameObject access throws.
            this.Text = this.gameObject.transform.Find("Button/Text").GetComponent<tk2dTextMesh>();
            this.IndustryImage  = this.gameObject.transform.Find("Button/IndustryImage").GetComponent<tk2dSprite>();
            this.LocationImage = this.gameObject.transform.Find("Button/LocationImage").gameObject;
        }

        private void DiscardCardComplete()
        {
            // The event is raised before Destroy, and Unity delays the actual destruction until
            // the end of the frame, so handlers can still use the card's object.
            this.CardDiscardCompleted();

            Destroy(this.gameObject);
        }

        private void HighlightCardComplete()
        {
        }

        private void AddCardComplete()
        {
            // Unlike a discard, an added card is kept alive once its animation ends.
            this.CardAddCompleted();
        }
        #endregion
    }
}

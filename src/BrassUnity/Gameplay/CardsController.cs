/*
 * Manages the on-screen hand of card objects: it builds card GameObjects from a player's hand,
 * lays them out in equal slots across the screen width, and slides their container up or down with
 * HOTween while fading a backdrop and recoloring the cards button. Each card's CardController
 * reports clicks, discard completions and add completions through events, and this component
 * forwards them to its own subscribers. ShowCards and HideCards push and pop this popup on the
 * keyboard input manager's stack. IsCardsVisible changes only when a slide tween completes. During
 * an add animation a click blocker stays enabled until every new card reports completion.
 */
namespace BrassUnity
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.InteropServices;
    using BrassInternals;
    using Holoville.HOTween;
    using Holoville.HOTween.Core;
    using UnityEngine;
    public class CardsController : MonoBehaviour, IKeyboardClosablePopup
    {
        /// <summary>
        /// Sets how many equal slots the screen width is split into and the initial list capacity;
        /// nothing here stops more cards than this from being added.
        /// </summary>
        public readonly int MaxNumberOfCards = 8;
        public GameObject CardPrefab;
        private GameObject CardsContainer;
        private GameObject CardsButton;
        private GameObject CardsButtonIcon;
        private GameObject CardsButtonText;
        private GameObject CardsButtonTextIcon;
        private FadeController FadeController;
        /// <summary>
        /// Collider enabled while new cards animate in, so it receives clicks in their place until
        /// OnCardAddComplete turns it off.
        /// </summary>
        private Collider CardsAddClickBlocker;
        private GameplayView GameplayView;
        private KeyboardInputManager KeyboardInputManager;
        /// <summary>
        /// Target and running count for the current add batch; OnCardAddComplete compares them and
        /// resets the running count to zero when they match.
        /// </summary>
        private int NumberOfCardsToAdd;
        private int NumberOfCardsAdded;
        private bool shouldCardsButtonBlinkWhenClosed;
        /// <summary>
        /// Card width in the same units as tk2dCamera screen extents; it feeds both slot spacing
        /// and the first card's centre.
        /// </summary>
        private readonly float CardWidth = 126f;
        
        public delegate void CardClickedHandler(GameObject card);
        /// <summary>
        /// Each event starts with an empty handler, so raising it with no subscribers does not
        /// throw.
        /// </summary>
        public event CardsShowCompleteHandler CardsShowComplete = ( ) => {};
        public event CardsHideCompleteHandler CardsHideComplete = ( ) => {};
        public event CardClickedHandler CardClicked = ( GameObject _ ) =>{};
        public event CardDiscardCompletedHandler CardDiscardCompleted = ( ) => {};
        public event CardsAddCompletedHandler CardsAddCompleted = ( ) => {};
        public event System.Action CardsFadeClicked = ( ) => {};

        public delegate void CardsShowCompleteHandler( );
        public delegate void CardsHideCompleteHandler( );
        public delegate void CardDiscardCompletedHandler( );
        public delegate void CardsAddCompletedHandler( );

        /// <summary>
        /// Ordered hand; a card's list index is its layout slot, and lookups match on GameObject
        /// name, so names must be unique within the hand.
        /// </summary>
        public List<GameObject> Cards { get; set; }

        /// <summary>
        /// References must be resolved before the colors are set. The button starts in the closed
        /// look (icon visible, text and text icon transparent), the same colors HideCardsComplete
        /// tweens to.
        /// </summary>
        private void Awake()
        {
            this.PrepareReferences( );
            this.CardsButtonIcon.GetComponent<tk2dSprite>().color = GameUIProperties.NormalColor;
            this.CardsButtonText.GetComponent<tk2dTextMesh>().color = GameUIProperties.TransparentColor;
            this.CardsButtonTextIcon.GetComponent<tk2dSprite>().color = GameUIProperties.TransparentColor;
        }


        public bool ShouldCardsButtonBlinkWhenClosed
        {
            get
            {
                return this.shouldCardsButtonBlinkWhenClosed;
            }

            // The blink change is applied at once only while the panel is closed and no tween
            // targets this object's transform; otherwise the flag is just stored, and
            // ShowCardsComplete and HideCardsComplete act on it later.
            set
            {
                this.shouldCardsButtonBlinkWhenClosed = value;
                if ( this.shouldCardsButtonBlinkWhenClosed )
                {
                    if ( !this.IsCardsVisible && !HOTween.IsTweening( this.gameObject.transform ) )
                    {
                        this.CardsButton.GetComponentInChildren<ButtonHighlightComponent>().StartBlinking( );
                        this.CardsButton.GetComponentInChildren<DelayedPointerAnimation>().StartDelayedPointerAnimation( );
                    }
                }
                else
                {
                    if ( !this.IsCardsVisible && !HOTween.IsTweening( this.gameObject.transform ) )
                    {
                        this.CardsButton.GetComponentInChildren<ButtonHighlightComponent>().StopBlinking( );
                        this.CardsButton.GetComponentInChildren<DelayedPointerAnimation>().StopDelayedPointerAnimation( );
                    }
                }

            }
        }

        /// <summary>
        /// Stays at its old value while a slide runs, so the guards in ShowCards and HideCards see
        /// the previous state until the tween finishes.
        /// </summary>
        public bool IsCardsVisible { get; set; }
        
        public void ShowCards()
        {
            if ( !this.IsCardsVisible )
            {
                // Make keyboard pop up this view when pressing esc
                this.KeyboardInputManager.PushViewToStack( this );
                
                this.FadeController.FadeIn( GameUIProperties.FadeAmountForPopups );
                // Absolute move (relative flag false) of the container to y 344. It takes x and z
                // from this component's own local position, not the container's, and sets
                // IsCardsVisible through ShowCardsComplete when done.
                HOTween.To(
                    this.CardsContainer.transform,
                    GameUIProperties.CardsSlideTime,
                    new TweenParms( )
                    .Prop(
                        "localPosition",
                        new Vector3(
                            this.gameObject.transform.localPosition.x,
                            344.0f,
                            this.gameObject.transform.localPosition.z ),
                        false)
                    .Ease( EaseType.EaseInOutQuad ).OnComplete( this.ShowCardsComplete )
                );
            }    
        }

        public void HideCards()
        {
            if ( this.IsCardsVisible )
            {
                // take the control from the keyboard input manager by poping this view from the stack
                this.KeyboardInputManager.PopViewFromStack( this );
                
                // The backdrop fades out at once, while the container still slides down over
                // CardsSlideTime.
                this.FadeController.FadeOut( 0 );
                // A sequence is used so its single OnComplete fires only after both appended
                // tweens have run.
                Sequence hideSequence = new Sequence( new SequenceParms( )
                    .OnComplete( this.HideCardsComplete ) );
                hideSequence.Append(
                    HOTween.To(
                        this.CardsContainer.transform,
                        GameUIProperties.CardsSlideTime,
                        new TweenParms( )
                        .Prop(
                            "localPosition",
                            new Vector3(
                                this.gameObject.transform.localPosition.x,
                                0,
                                this.gameObject.transform.localPosition.z ),
                            false )                                
                        .Ease( EaseType.EaseInOutQuad ) )
                );
                // Relative move by a zero vector: the container stays put and the sequence is only
                // lengthened by DelayAfterAnimationEnd.
                hideSequence.Append(
                    HOTween.To(
                        this.CardsContainer.transform,
                        GameUIProperties.DelayAfterAnimationEnd,
                        new TweenParms( )
                        .Prop( "localPosition", Vector3.zero, true ) )
                ); // I do this to synchronize CardsHideComplete event with the remaining animations
                hideSequence.Play( );
            }
        }

        /// <summary>
        /// Full rebuild: every child of the container is destroyed and unsubscribed before the
        /// player's current hand is instantiated into slots 0, 1, 2 and so on.
        /// </summary>
        public void UpdateCards( Player player )
        {
            this.DestroyCards( );
            this.CreateCards( player );
        }
        
        /// <summary>
        /// If no card has this name, card is null and the GetComponent call throws. The card runs
        /// its own discard animation and is not destroyed here; it leaves the list at once, so the
        /// remaining cards slide into the freed slots.
        /// </summary>
        public void DiscardCard( string cardName, bool isTurnReplay )
        {
            GameObject card = this.Cards.Find( x => x.name.Equals( cardName ) );
            CardController cardController = card.GetComponent<CardController>( );
            cardController.DiscardCard( isTurnReplay );
            int index = this.Cards.FindIndex( x => x.name.Equals( card.name ) );
            this.Cards.RemoveAt( index );
            this.UpdateCardsPositions( );
        }
        
        /// <summary>
        /// Membership uses List.Contains and so the Card type's equality. Every card not in
        /// validCards is disabled, so an empty list disables the whole hand.
        /// </summary>
        public void HighlightCards( List<Card> validCards )
        {
            foreach ( GameObject card in this.Cards )
            {
                CardController cardController = card.GetComponent<CardController>();
                if ( validCards.Contains( cardController.Card ) )
                {
                    cardController.EnableCard();
                }
                else
                {
                    cardController.DisableCard( );
                }
            }
        }

        public void HighlightAllCards( )
        {
            foreach ( GameObject card in this.Cards )
            {
                CardController cardController = card.GetComponent<CardController>();
                cardController.EnableCard();
            }
        }

        public void ShowCardsFront( )
        {
            foreach ( GameObject card in this.Cards )
            {
                CardController cardController = card.GetComponent<CardController>();
                cardController.ShowCardFront( );
            }
        }

        public void ShowCardsBack( )
        {
            foreach ( GameObject card in this.Cards )
            {
                CardController cardController = card.GetComponent<CardController>();
                cardController.ShowCardBack( );
            }
        }
        
        /// <summary>
        /// Each new card is parented and placed in the next free slot at once, then told its index
        /// in the batch and the batch size for its own add animation. With an empty list no card
        /// raises an add-complete event, so the blocker stays enabled and CardsAddCompleted is not
        /// raised.
        /// </summary>
        public void ShowAddCardsAnimation( List<Card> newCards )
        {
            this.CardsAddClickBlocker.enabled = true;
            this.NumberOfCardsToAdd = newCards.Count;
            for ( int i = 0; i < newCards.Count; i++ )
            {
                Card card = newCards[ i ];
                GameObject gameObject = this.CreateCard( card );
                this.AddCard( gameObject );
                CardController cardController = gameObject.GetComponent<CardController>( );
                cardController.AddCard( i, this.NumberOfCardsToAdd );
            }
        }

        /// <summary>
        /// Finds the card whose GameObject name equals the card's UnityID. It is taken out of the
        /// list before Unity's end-of-frame Destroy, so the re-layout that follows already skips
        /// it.
        /// </summary>
        public void RemoveCard( Card card )
        {
            GameObject cardGameObject = this.Cards.Find( x => x.name.Equals( card.UnityID ) );

            int index = this.Cards.FindIndex( x => x.name.Equals( cardGameObject.name ) );
            this.Cards.RemoveAt( index );

            GameObject.Destroy( cardGameObject );
            
            this.UpdateCardsPositions( );
        }

        /// <summary>
        /// Layout depends on the current tk2dCamera screen extents, so recomputing slots is all an
        /// orientation change needs.
        /// </summary>
        public void SwitchOrientation( )
        {
            this.UpdateCardsPositions( );
        }

        private void OnCardClicked( GameObject card )
        {
            this.CardClicked( card );
        }

        private void OnCardDiscardComplete( )
        {
            this.CardDiscardCompleted( );
        }

        /// <summary>
        /// Counts completions across the batch started by ShowAddCardsAnimation. Example: with 3
        /// new cards, the third callback makes the count 3, which resets it, releases the blocker
        /// and raises CardsAddCompleted once.
        /// </summary>
        private void OnCardAddComplete( )
        {
            this.NumberOfCardsAdded++;
            if ( this.NumberOfCardsAdded == this.NumberOfCardsToAdd )
            {
                this.NumberOfCardsAdded = 0;
                this.CardsAddClickBlocker.enabled = false;
                this.CardsAddCompleted( );
            }
        }
        
        public void OnCardsFadeClicked()
        {
            this.CardsFadeClicked( );
        }

        /// <summary>
        /// Closes through GameplayView.CardsClickHandler instead of calling HideCards directly.
        /// </summary>
        public void ClosePopupFromKeyboard( )
        {
            this.GameplayView.CardsClickHandler( );
        }

        /// <summary>
        /// Absolute scene paths are used; if the hierarchy is renamed, Find returns null and the
        /// member access that follows throws during Awake.
        /// </summary>
        private void PrepareReferences()
        {
            this.CardsContainer = this.gameObject.transform.Find( "CardsContainer" ).gameObject;
            this.CardsButton = GameObject.Find( "/02_UI/GameSceneCamera/07. Anchor (LowerLeft)/Container/CardsButton" );
            this.CardsButtonIcon = GameObject.Find( "/02_UI/GameSceneCamera/07. Anchor (LowerLeft)/Container/CardsButton/ButtonBackgroundGraphic/Icon" );
            this.CardsButtonText = GameObject.Find( "/02_UI/GameSceneCamera/07. Anchor (LowerLeft)/Container/CardsButton/ButtonBackgroundGraphic/Text" );
            this.CardsButtonTextIcon = GameObject.Find( "/02_UI/GameSceneCamera/07. Anchor (LowerLeft)/Container/CardsButton/ButtonBackgroundGraphic/Text/Icon" );
            this.Cards = new List<GameObject>( this.MaxNumberOfCards );
            this.FadeController = this.gameObject.transform.Find( "FadeObject" ).GetComponent<FadeController>( );
            this.CardsAddClickBlocker = this.gameObject.transform.Find( "CardsAddClickBlocker" ).GetComponent<Collider>( );
            this.KeyboardInputManager = GameObject.Find( "00_Scene/KeyboardInputManager" ).GetComponent<KeyboardInputManager>( );
            this.GameplayView = GameObject.Find( "02_UI" ).GetComponent<GameplayView>( );
        }

        private void CreateCards( Player player )
        {
            foreach ( Card card in player.hand )
            {
                GameObject go = this.CreateCard( card );
                this.AddCard( go );
            }
        }
        
        /// <summary>
        /// Handlers are removed and animations killed before Destroy, so a card that is about to be
        /// destroyed cannot call back into this controller. Destroy takes effect at the end of the
        /// frame, so the children being enumerated stay in place during the loop.
        /// </summary>
        private void DestroyCards()
        {
            foreach ( Transform child in this.CardsContainer.transform )
            {
                this.Cards.Remove( child.gameObject );
                child.gameObject.GetComponent<CardController>().CardClicked -= this.OnCardClicked;
                child.gameObject.GetComponent<CardController>().CardDiscardCompleted -= this.OnCardDiscardComplete;
                child.gameObject.GetComponent<CardController>().CardAddCompleted -= this.OnCardAddComplete;
                child.gameObject.GetComponent<CardController>().KillAllAnimations();
                Destroy( child.gameObject );
            }
        }

        /// <summary>
        /// Subscribes to the card's events in the same three-way pattern that DestroyCards removes.
        /// </summary>
        private GameObject CreateCard(Card card)
        {
            GameObject go = UnityEngine.Object.Instantiate( this.CardPrefab );
            go.GetComponent<CardController>( ).SetCard( card );
            go.GetComponent<CardController>( ).CardClicked += this.OnCardClicked;
            go.GetComponent<CardController>( ).CardDiscardCompleted += this.OnCardDiscardComplete;
            go.GetComponent<CardController>( ).CardAddCompleted += this.OnCardAddComplete;
            
            return go;
        }

        /// <summary>
        /// The slot is computed from Cards.Count before the insert, so the new card takes the next
        /// index; inserting at Count appends. The position is set instantly, not tweened.
        /// </summary>
        private void AddCard( GameObject card )
        {
            card.transform.parent = this.CardsContainer.transform;
            card.transform.localPosition = this.GetCardPosition( this.Cards.Count );
            this.Cards.Insert( this.Cards.Count, card );
        }

        /// <summary>
        /// Centre of slot 0 before the half-gap shift: left screen edge plus half a card plus the
        /// margin.
        /// </summary>
        private float GetFirstCardPosition()
        {
            return tk2dCamera.Instance.ScreenExtents.xMin + this.CardWidth/2 +
                   GameUIProperties.CardsMargin;
        }

        /// <summary>
        /// Worked example: width 1200, xMin -600, margin 20 gives a gap of 19. Card 0 then sits at
        /// -600 + 63 + 20 + 9.5 = -507.5 and card 1 at -507.5 + 145 = -362.5. Each later card's z
        /// is 0.1 lower than the one before it.
        /// </summary>
        private Vector3 GetCardPosition(int cardNumber)
        {
            float firstCardPosition = this.GetFirstCardPosition();
            float offsetBetweenCards = this.GetOffsetBetweenCards();
            return new Vector3(
                firstCardPosition + offsetBetweenCards/2 + cardNumber * (this.CardWidth + offsetBetweenCards),
                0,
                -0.1f * cardNumber );
        }

        /// <summary>
        /// Slot width minus card width. Example: width 1200, margin 20 and 8 slots give (1200 - 40)
        /// / 8 = 145, so the gap is 19. A slot narrower than 126 gives a negative gap and the cards
        /// overlap.
        /// </summary>
        private float GetOffsetBetweenCards()
        {
            float totalSpaceForCards = 
                tk2dCamera.Instance.ScreenExtents.width - GameUIProperties.CardsMargin*2;

            float spaceForCardSlot = totalSpaceForCards / this.MaxNumberOfCards;
            float offsetBetweenCards = spaceForCardSlot - this.CardWidth;

            return offsetBetweenCards;
        }

        /// <summary>
        /// Every card is tweened to the slot of its current index after CardsUpdatePositionDelay,
        /// including cards already in place.
        /// </summary>
        private void UpdateCardsPositions()
        {
            for ( int i = 0; i < this.Cards.Count; i++ )
            {
                GameObject card = this.Cards[ i ];
                
                HOTween.To( 
                        card.transform, 
                        GameUIProperties.CardsUpdatePositionTime,
                        new TweenParms( )
                        .Prop( 
                            "localPosition",
                            this.GetCardPosition( i ),
                            false )
                        .Delay( GameUIProperties.CardsUpdatePositionDelay )
                        .Ease( EaseType.EaseInOutQuad )
                        .OnComplete( this.UpdateCardsPositionsComplete ) );
            }
        }

        /// <summary>
        /// Runs on slide-in completion: marks the panel visible, stops any blinking and tweens the
        /// button to the open look (icon transparent, red text, text icon visible) before raising
        /// CardsShowComplete.
        /// </summary>
        private void ShowCardsComplete()
        {
            this.IsCardsVisible = true;
            if ( this.ShouldCardsButtonBlinkWhenClosed )
            {
                this.CardsButton.GetComponentInChildren<ButtonHighlightComponent>().StopBlinking( );
                this.CardsButton.GetComponentInChildren<DelayedPointerAnimation>().StopDelayedPointerAnimation( );
            }
            HOTween.To( this.CardsButtonIcon.GetComponent<tk2dSprite>(), GameUIProperties.IconFadeTime, new TweenParms( ).Prop( "color", GameUIProperties.TransparentColor, false ).Ease( EaseType.EaseInOutQuad ) );
            HOTween.To( this.CardsButtonText.GetComponent<tk2dTextMesh>(), GameUIProperties.IconFadeTime, new TweenParms( ).Prop( "color", GameUIProperties.RedTextColor, false ).Ease( EaseType.EaseInOutQuad ) );
            HOTween.To( this.CardsButtonTextIcon.GetComponent<tk2dSprite>(), GameUIProperties.IconFadeTime, new TweenParms( ).Prop( "color", GameUIProperties.NormalColor, false ).Ease( EaseType.EaseInOutQuad ) );
            
            this.CardsShowComplete( );
        }

        /// <summary>
        /// Mirror of ShowCardsComplete, called only after the hide sequence's trailing pause. It
        /// restores the closed colors and restarts blinking if the flag is set.
        /// </summary>
        private void HideCardsComplete()
        {
            this.IsCardsVisible = false;
            if ( this.ShouldCardsButtonBlinkWhenClosed )
            {
                this.CardsButton.GetComponentInChildren<ButtonHighlightComponent>().StartBlinking( );
                this.CardsButton.GetComponentInChildren<DelayedPointerAnimation>().StartDelayedPointerAnimation( );
            }
            HOTween.To( this.CardsButtonIcon.GetComponent<tk2dSprite>(), GameUIProperties.IconFadeTime, new TweenParms( ).Prop( "color", GameUIProperties.NormalColor, false ).Ease( EaseType.EaseInOutQuad ) );
            HOTween.To( this.CardsButtonText.GetComponent<tk2dTextMesh>(), GameUIProperties.IconFadeTime, new TweenParms( ).Prop( "color", GameUIProperties.TransparentColor, false ).Ease( EaseType.EaseInOutQuad ) );
            HOTween.To( this.CardsButtonTextIcon.GetComponent<tk2dSprite>(), GameUIProperties.IconFadeTime, new TweenParms( ).Prop( "color", GameUIProperties.TransparentColor, false ).Ease( EaseType.EaseInOutQuad ) );

            this.CardsHideComplete();
        }

        private void UpdateCardsPositionsComplete()
        {
            
        }
    }
}

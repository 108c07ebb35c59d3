/*
 * Drives a sliding markets panel with coal, iron and cotton tabs that mirror GameState prices and
 * demands. Awake finds child objects by fixed hierarchy paths and subscribes to demand and drag
 * events. Start selects the coal tab, draws the tracks and turns off price-slot colliders, which
 * the Highlight methods later turn back on for the current price only. ShowMarkets and HideMarkets
 * tween the panel's x between 0 and 156 and push or pop it on the keyboard stack; IsMarketsVisible
 * changes only when a tween completes. Clicking a price slot hides the next coal or iron icon and
 * raises a price event.
 */
using BrassInternals;
using Holoville.HOTween;
using System.Globalization;
using UnityEngine;

namespace BrassUnity
{
    public class MarketsController : MonoBehaviour, IKeyboardClosablePopup
    {
        public delegate void CoalPriceClickedHandler(int coalPrice, GameObject coalIcon);
        public delegate void IronPriceClickedHandler(int ironPrice, GameObject ironIcon);
        public delegate void HideMarketsCompleteHandler();

        /// <summary>
        /// Each event starts with an empty handler, so raising it with no subscribers does not
        /// throw.
        /// </summary>
        public event CoalPriceClickedHandler CoalPriceClicked = (a, b) => { };
        public event IronPriceClickedHandler IronPriceClicked = (a, b) => { };
        public event HideMarketsCompleteHandler HideMarketsComplete = () => { };

        private GameObject CoalTab;
        private GameObject IronTab;
        private GameObject CottonTab;

        private GameObject CoalButton;
        private GameObject IronButton;
        private GameObject CottonButton;

        /// <summary>
        /// cottonPositions[k] holds the transform of cotton icon k + 1. Those icons are hidden in
        /// PrepareReferences and serve only as anchor points for the marker.
        /// </summary>
        private Transform cottonMarker;
        private Transform[] cottonPositions;

        /// <summary>
        /// Index k holds the price-slot object for price k + 1; PrepareReferences fills both
        /// arrays.
        /// </summary>
        private GameObject[] CoalPrice = new GameObject[5];
        private GameObject[] IronPrice = new GameObject[5];

        /// <summary>
        /// Loop bounds for the tracks. Icons are grouped two per price slot, so nine icons span
        /// five slots.
        /// </summary>
        private readonly int NumberOfCoalSlots = 9;
        private readonly int NumberOfIronSlots = 9;
        private readonly int NumberOfCottonSlots = 9;
        private readonly int NumberOfCoalPriceSlots = 5;
        private readonly int NumberOfIronPriceSlots = 5;
        private readonly int NumberOfCottonPriceSlots = 5;

        private KeyboardInputManager KeyboardInputManager;

        private enum MarketTab
        {
            COAL_TAB,
            IRON_TAB,
            COTTON_TAB
        }

        private MarketTab CurrentMarketTab { get; set; }

        /// <summary>
        /// References must be resolved first, since Start and every handler use them.
        /// </summary>
        private void Awake()
        {
            PrepareReferences();
            EnableDelegates();
        }

        private void Start()
        {
            SetMarketTab(MarketTab.COAL_TAB);
            UpdateTracks();
            DisableCoalTrackPriceTouch();
            DisableIronTrackPriceTouch();
        }

        /// <summary>
        /// EnableDelegates subscribes to events through their type names, so they are removed here
        /// to stop calls from reaching this destroyed component.
        /// </summary>
        private void OnDestroy()
        {
            DisableDelegates();
        }

        /// <summary>
        /// ShowMarketsCompleted sets this true and HideMarketsCompleted sets it false, so it stays
        /// false during the slide-in and true during the slide-out.
        /// </summary>
        public bool IsMarketsVisible { get; set; }

        private bool shouldCoalButtonBlinkWhenClosed;
        /// <summary>
        /// Setting true starts the coal button blinking at once only in two cases: the panel is
        /// hidden and not sliding, or it is shown on another tab. Otherwise the show and hide
        /// completion steps apply the flag later. Setting false stops the blinking in any panel
        /// state.
        /// </summary>
        public bool ShouldCoalButtonBlinkWhenClosed
        {
            get
            {
                return shouldCoalButtonBlinkWhenClosed;
            }
            set
            {
                shouldCoalButtonBlinkWhenClosed = value;
                if (shouldCoalButtonBlinkWhenClosed)
                {
                    if (IsMarketsVisible == false && HOTween.IsTweening(gameObject.transform) == false)
                    {
                        CoalButton.GetComponentInChildren<ButtonHighlightComponent>().StartBlinking();
                    }
                    else if (IsMarketsVisible == true && CurrentMarketTab != MarketTab.COAL_TAB)
                    {
                        CoalButton.GetComponentInChildren<ButtonHighlightComponent>().StartBlinking();
                    }
                }
                else
                {
                    CoalButton.GetComponentInChildren<ButtonHighlightComponent>().StopBlinking();
                }
            }
        }

        private bool shouldIronButtonBlinkWhenClosed;
        /// <summary>
        /// Same rules as the coal flag, applied to the iron button and iron tab.
        /// </summary>
        public bool ShouldIronButtonBlinkWhenClosed
        {
            get
            {
                return shouldIronButtonBlinkWhenClosed;
            }
            set
            {
                shouldIronButtonBlinkWhenClosed = value;
                if (shouldIronButtonBlinkWhenClosed)
                {
                    if (IsMarketsVisible == false && HOTween.IsTweening(gameObject.transform) == false)
                    {
                        IronButton.GetComponentInChildren<ButtonHighlightComponent>().StartBlinking();
                    }
                    else if (IsMarketsVisible == true && CurrentMarketTab != MarketTab.IRON_TAB)
                    {
                        IronButton.GetComponentInChildren<ButtonHighlightComponent>().StartBlinking();
                    }
                }
                else
                {
                    IronButton.GetComponentInChildren<ButtonHighlightComponent>().StopBlinking();
                }
            }
        }

        /// <summary>
        /// When the panel is already visible, this only reruns the completion step. That refreshes
        /// tab-button blinking after a tab switch, e.g. ShowIronTab while the coal tab is open.
        /// </summary>
        public void ShowMarkets()
        {
            if (IsMarketsVisible == false)
            {
                // The view is pushed at the start of the slide, while IsMarketsVisible stays false
                // until the tween ends.
                KeyboardInputManager.PushViewToStack(this);
                // Tweens to x 156 with y and z kept, over GameUIProperties.MarketsSlideTime. The
                // false argument marks the target as an absolute value, not an offset.
                HOTween.To(gameObject.transform, GameUIProperties.MarketsSlideTime,
                    new TweenParms().Prop("localPosition", new Vector3(156, gameObject.transform.localPosition.y, gameObject.transform.localPosition.z), false).Ease(EaseType.EaseInOutQuad).OnComplete(ShowMarketsCompleted));
            }
            else
            {
                ShowMarketsCompleted();
            }
        }

        /// <summary>
        /// Does nothing unless IsMarketsVisible is true, so a call made during the slide-in is
        /// ignored.
        /// </summary>
        public void HideMarkets()
        {
            if (IsMarketsVisible == true)
            {
                KeyboardInputManager.PopViewFromStack(this);
                HOTween.To(gameObject.transform, GameUIProperties.MarketsSlideTime,
                    new TweenParms().Prop("localPosition", new Vector3(0, gameObject.transform.localPosition.y, gameObject.transform.localPosition.z), false).Ease(EaseType.EaseInOutQuad).OnComplete(HideMarketsCompleted));
            }
        }

        public bool IsCoalTabVisible()
        {
            return CurrentMarketTab == MarketTab.COAL_TAB;
        }

        public void ShowCoalTab()
        {
            SetMarketTab(MarketTab.COAL_TAB);
            ShowMarkets();
        }

        public bool IsIronTabVisible()
        {
            return CurrentMarketTab == MarketTab.IRON_TAB;
        }

        public void ShowIronTab()
        {
            SetMarketTab(MarketTab.IRON_TAB);
            ShowMarkets();
        }

        public bool IsCottonTabVisible()
        {
            return CurrentMarketTab == MarketTab.COTTON_TAB;
        }

        public void ShowCottonTab()
        {
            SetMarketTab(MarketTab.COTTON_TAB);
            ShowMarkets();
        }

        /// <summary>
        /// Moves the panel to z -130 before showing it; HideMarketsCompleted later puts z back to
        /// 30.
        /// </summary>
        public void ShowCottonTabAboveBlend()
        {
            transform.localPosition = new Vector3(transform.localPosition.x, transform.localPosition.y, -130);
            ShowCottonTab();
        }

        /// <summary>
        /// Only the slot whose number equals GameState.CoalPrice blinks and accepts touches. Other
        /// slots lose their collider but keep any blinking they had until HideMarketsCompleted
        /// stops it. A price outside 1 to 5 leaves every slot untouchable.
        /// </summary>
        public void HighlightCurrentCoalPrice()
        {
            int coalPrice = GameState.Instance.CoalPrice;
            for (int i = 1; i <= NumberOfCoalPriceSlots; ++i)
            {
                GameObject coalPriceObject = CoalPrice[i - 1];
                if (i == coalPrice)
                {
                    coalPriceObject.GetComponent<ButtonHighlightComponent>().StartBlinking();
                    coalPriceObject.GetComponent<Collider>().enabled = true;
                }
                else
                {
                    coalPriceObject.GetComponent<Collider>().enabled = false;
                }
            }
        }

        /// <summary>
        /// Same selection as HighlightCurrentCoalPrice, using IronPrice and the iron slots.
        /// </summary>
        public void HighlightCurrentIronPrice()
        {
            int ironPrice = GameState.Instance.IronPrice;
            for (int i = 1; i <= NumberOfIronPriceSlots; ++i)
            {
                GameObject ironPriceObject = IronPrice[i - 1];
                if (i == ironPrice)
                {
                    ironPriceObject.GetComponent<ButtonHighlightComponent>().StartBlinking();
                    ironPriceObject.GetComponent<Collider>().enabled = true;
                }
                else
                {
                    ironPriceObject.GetComponent<Collider>().enabled = false;
                }
            }
        }

        public void UpdateTracks()
        {
            UpdateCoalTrack();
            UpdateIronTrack();
            UpdateCottonTrack();
        }

        /// <summary>
        /// Implements IKeyboardClosablePopup by sliding the panel out, which also pops this view
        /// from the keyboard stack.
        /// </summary>
        public void ClosePopupFromKeyboard()
        {
            HideMarkets();
        }

        /// <summary>
        /// Switches the tab without sliding the panel or refreshing the blink state.
        /// </summary>
        private void OnCoal()
        {
            SetMarketTab(MarketTab.COAL_TAB);
        }

        private void OnIron()
        {
            SetMarketTab(MarketTab.IRON_TAB);
        }

        private void OnCotton()
        {
            SetMarketTab(MarketTab.COTTON_TAB);
        }

        /// <summary>
        /// HideTopCoalIcon does not change CoalDemand, so GetTopCoalIcon returns the icon just
        /// hidden. Handlers receive that now inactive icon together with the price.
        /// </summary>
        private void OnCoalPrice01()
        {
            HideTopCoalIcon();
            CoalPriceClicked(1, GetTopCoalIcon());
        }

        private void OnCoalPrice02()
        {
            HideTopCoalIcon();
            CoalPriceClicked(2, GetTopCoalIcon());
        }

        private void OnCoalPrice03()
        {
            HideTopCoalIcon();
            CoalPriceClicked(3, GetTopCoalIcon());
        }

        private void OnCoalPrice04()
        {
            HideTopCoalIcon();
            CoalPriceClicked(4, GetTopCoalIcon());
        }

        private void OnCoalPrice05()
        {
            HideTopCoalIcon();
            CoalPriceClicked(5, GetTopCoalIcon());
        }

        /// <summary>
        /// Same sequence as the coal price handlers, using the iron track and IronPriceClicked.
        /// </summary>
        private void OnIronPrice01()
        {
            HideTopIronIcon();
            IronPriceClicked(1, GetTopIronIcon());
        }

        private void OnIronPrice02()
        {
            HideTopIronIcon();
            IronPriceClicked(2, GetTopIronIcon());
        }

        private void OnIronPrice03()
        {
            HideTopIronIcon();
            IronPriceClicked(3, GetTopIronIcon());
        }

        private void OnIronPrice04()
        {
            HideTopIronIcon();
            IronPriceClicked(4, GetTopIronIcon());
        }

        private void OnIronPrice05()
        {
            HideTopIronIcon();
            IronPriceClicked(5, GetTopIronIcon());
        }

        private void HandleCoalDemandChanged(int amount)
        {
        }

        private void HandleIronDemandChanged(int amount)
        {
        }

        private void HandleCottonDemandChanged(int amount)
        {
        }

        /// <summary>
        /// Each Find path must match the child hierarchy exactly. If a child is missing, Find
        /// returns null and the following gameObject access throws.
        /// </summary>
        private void PrepareReferences()
        {
            CoalTab = gameObject.transform.Find("02. Details/01. CoalTab").gameObject;
            IronTab = gameObject.transform.Find("02. Details/02. IronTab").gameObject;
            CottonTab = gameObject.transform.Find("02. Details/03. CottonTab").gameObject;

            CoalButton = gameObject.transform.Find("01. Tabs/01. CoalButton").gameObject;
            IronButton = gameObject.transform.Find("01. Tabs/02. IronButton").gameObject;
            CottonButton = gameObject.transform.Find("01. Tabs/03. CottonButton").gameObject;

            CoalPrice[0] = gameObject.transform.Find("02. Details/01. CoalTab/CoalPrice01").gameObject;
            CoalPrice[1] = gameObject.transform.Find("02. Details/01. CoalTab/CoalPrice02").gameObject;
            CoalPrice[2] = gameObject.transform.Find("02. Details/01. CoalTab/CoalPrice03").gameObject;
            CoalPrice[3] = gameObject.transform.Find("02. Details/01. CoalTab/CoalPrice04").gameObject;
            CoalPrice[4] = gameObject.transform.Find("02. Details/01. CoalTab/CoalPrice05").gameObject;

            IronPrice[0] = gameObject.transform.Find("02. Details/02. IronTab/IronPrice01").gameObject;
            IronPrice[1] = gameObject.transform.Find("02. Details/02. IronTab/IronPrice02").gameObject;
            IronPrice[2] = gameObject.transform.Find("02. Details/02. IronTab/IronPrice03").gameObject;
            IronPrice[3] = gameObject.transform.Find("02. Details/02. IronTab/IronPrice04").gameObject;
            IronPrice[4] = gameObject.transform.Find("02. Details/02. IronTab/IronPrice05").gameObject;

            cottonMarker = gameObject.transform.Find("02. Details/03. CottonTab/CottonMarker");
            cottonPositions = new Transform[NumberOfCottonSlots];
            // Cotton icons are numbered 1 to 9, so loop index i maps to icon i + 1.
            for (int i = 0; i < NumberOfCottonSlots; ++i)
            {
                GameObject cottonIcon = GetCottonIcon(i + 1);
                cottonPositions[i] = cottonIcon.transform;
                cottonIcon.SetActive(false);
            }

            // Found by absolute scene path, so the scene must contain
            // 00_Scene/KeyboardInputManager.
            KeyboardInputManager = GameObject.Find("00_Scene/KeyboardInputManager").GetComponent<KeyboardInputManager>();
        }

        private void EnableDelegates()
        {
            GameStateEvents.CoalDemandChanged += HandleCoalDemandChanged;
            GameStateEvents.IronDemandChanged += HandleIronDemandChanged;
            GameStateEvents.CottonDemandChanged += HandleCottonDemandChanged;
            EasyTouch.On_DragEnd += HandleDragEnd;
        }

        private void DisableDelegates()
        {
            GameStateEvents.CoalDemandChanged -= HandleCoalDemandChanged;
            GameStateEvents.IronDemandChanged -= HandleIronDemandChanged;
            GameStateEvents.CottonDemandChanged -= HandleCottonDemandChanged;
            EasyTouch.On_DragEnd -= HandleDragEnd;
        }

        /// <summary>
        /// Activates only the chosen tab's details and records the choice for the blink logic. The
        /// chosen tab's button moves to z 0 and the other two to z 1, which separates them in
        /// depth.
        /// </summary>
        private void SetMarketTab(MarketTab marketTab)
        {
            CurrentMarketTab = marketTab;
            switch (marketTab)
            {
                case MarketTab.COAL_TAB:
                    CoalTab.SetActive(true);
                    CoalButton.transform.localPosition = new Vector3(CoalButton.transform.localPosition.x, CoalButton.transform.localPosition.y, 0);
                    IronTab.SetActive(false);
                    IronButton.transform.localPosition = new Vector3(IronButton.transform.localPosition.x, IronButton.transform.localPosition.y, 1);
                    CottonTab.SetActive(false);
                    CottonButton.transform.localPosition = new Vector3(CottonButton.transform.localPosition.x, CottonButton.transform.localPosition.y, 1);
                    break;
                case MarketTab.IRON_TAB:
                    CoalTab.SetActive(false);
                    CoalButton.transform.localPosition = new Vector3(CoalButton.transform.localPosition.x, CoalButton.transform.localPosition.y, 1);
                    IronTab.SetActive(true);
                    IronButton.transform.localPosition = new Vector3(IronButton.transform.localPosition.x, IronButton.transform.localPosition.y, 0);
                    CottonTab.SetActive(false);
                    CottonButton.transform.localPosition = new Vector3(CottonButton.transform.localPosition.x, CottonButton.transform.localPosition.y, 1);
                    break;
                case MarketTab.COTTON_TAB:
                    CoalTab.SetActive(false);
                    CoalButton.transform.localPosition = new Vector3(CoalButton.transform.localPosition.x, CoalButton.transform.localPosition.y, 1);
                    IronTab.SetActive(false);
                    IronButton.transform.localPosition = new Vector3(IronButton.transform.localPosition.x, IronButton.transform.localPosition.y, 1);
                    CottonTab.SetActive(true);
                    CottonButton.transform.localPosition = new Vector3(CottonButton.transform.localPosition.x, CottonButton.transform.localPosition.y, 0);
                    break;
            }
        }

        /// <summary>
        /// For each flagged resource, the tab button stops blinking if its tab is now open and
        /// blinks otherwise. Cotton has no blink flag.
        /// </summary>
        private void ShowMarketsCompleted()
        {
            IsMarketsVisible = true;
            if (ShouldCoalButtonBlinkWhenClosed && CurrentMarketTab == MarketTab.COAL_TAB)
            {
                CoalButton.GetComponentInChildren<ButtonHighlightComponent>().StopBlinking();
            }
            if (ShouldCoalButtonBlinkWhenClosed && CurrentMarketTab != MarketTab.COAL_TAB)
            {
                CoalButton.GetComponentInChildren<ButtonHighlightComponent>().StartBlinking();
            }

            if (ShouldIronButtonBlinkWhenClosed && CurrentMarketTab == MarketTab.IRON_TAB)
            {
                IronButton.GetComponentInChildren<ButtonHighlightComponent>().StopBlinking();
            }
            if (ShouldIronButtonBlinkWhenClosed && CurrentMarketTab != MarketTab.IRON_TAB)
            {
                IronButton.GetComponentInChildren<ButtonHighlightComponent>().StartBlinking();
            }
        }

        /// <summary>
        /// Marks the panel hidden, restores blinking for flagged buttons and clears price
        /// selection, then notifies listeners.
        /// </summary>
        private void HideMarketsCompleted()
        {
            IsMarketsVisible = false;

            // Undoes the z set by ShowCottonTabAboveBlend, for any way the panel was shown.
            transform.localPosition = new Vector3(transform.localPosition.x, transform.localPosition.y, 30);

            if (ShouldCoalButtonBlinkWhenClosed)
            {
                CoalButton.GetComponentInChildren<ButtonHighlightComponent>().StartBlinking();
            }

            if (ShouldIronButtonBlinkWhenClosed)
            {
                IronButton.GetComponentInChildren<ButtonHighlightComponent>().StartBlinking();
            }

            // Clears all price highlighting, so after the next show no slot is selectable until a
            // Highlight method runs again.
            foreach (var price in CoalPrice)
            {
                price.GetComponent<ButtonHighlightComponent>().StopBlinking();
                price.GetComponent<Collider>().enabled = false;
            }

            foreach (var price in IronPrice)
            {
                price.GetComponent<ButtonHighlightComponent>().StopBlinking();
                price.GetComponent<Collider>().enabled = false;
            }

            // Raised last, after all state above has been reset.
            HideMarketsComplete();
        }

        /// <summary>
        /// Two icons share each price slot: icons 1-2 sit under CoalPrice01, 3-4 under CoalPrice02,
        /// and so on up to icon 9 under CoalPrice05. For coalIndex 5, priceIndex is 1 + 4 / 2 = 3,
        /// giving .../CoalPrice03/05. Coal. Both numbers are already D2-formatted, so the width-2
        /// placeholders add no padding.
        /// </summary>
        private GameObject GetCoalIcon(int coalIndex)
        {
            int coalPriceIndex = 1 + (coalIndex - 1) / 2;

            GameObject coalGameObject = gameObject.transform.Find(
                    string.Format(CultureInfo.InvariantCulture,
                                  "02. Details/01. CoalTab/CoalPrice{0,2}/{1,2}. Coal",
                                  coalPriceIndex.ToString("D2", CultureInfo.InvariantCulture),
                                  coalIndex.ToString("D2", CultureInfo.InvariantCulture))
                ).gameObject;
            return coalGameObject;
        }

        /// <summary>
        /// UpdateCoalTrack hides icons 1 to CoalDemand, so demand + 1 is the first icon still
        /// shown. Demand 3 gives icon 4 under CoalPrice02.
        /// </summary>
        public GameObject GetTopCoalIcon()
        {
            var gameState = GameState.Instance;
            int demand = gameState.CoalDemand;
            int coalIndex = demand + 1;
            GameObject coalGameObject = GetCoalIcon(coalIndex);
            return coalGameObject;
        }

        /// <summary>
        /// Returns the next amount shown icons, farthest first: demand 2 and amount 3 give indices
        /// 5, 4, 3.
        /// </summary>
        public GameObject[] GetTopCoalIcons(int amount)
        {
            var gameState = GameState.Instance;
            var objects = new GameObject[amount];

            for (int i = 0; i < amount; i++)
            {
                int coalIndex = gameState.CoalDemand + amount - i;
                objects[i] = GetCoalIcon(coalIndex);
            }

            return objects;
        }

        /// <summary>
        /// Builds the path for price slot N; price 4 gives .../CoalPrice04.
        /// </summary>
        private GameObject GetCoalPriceSlot(int coalPrice)
        {
            GameObject coalGameObject = gameObject.transform.Find(
                    string.Format(CultureInfo.InvariantCulture,
                                  "02. Details/01. CoalTab/CoalPrice{0,2}",
                                  coalPrice.ToString("D2", CultureInfo.InvariantCulture))
                ).gameObject;
            return coalGameObject;
        }

        /// <summary>
        /// Same two-per-slot layout as GetCoalIcon, under the iron tab.
        /// </summary>
        private GameObject GetIronIcon(int ironIndex)
        {
            int ironPriceIndex = 1 + (ironIndex - 1) / 2;

            GameObject ironGameObject = gameObject.transform.Find(
                    string.Format(CultureInfo.InvariantCulture,
                                  "02. Details/02. IronTab/IronPrice{0,2}/{1,2}. Iron",
                                  ironPriceIndex.ToString("D2", CultureInfo.InvariantCulture),
                                  ironIndex.ToString("D2", CultureInfo.InvariantCulture))
                ).gameObject;
            return ironGameObject;
        }

        /// <summary>
        /// Same rule as GetTopCoalIcon, based on IronDemand.
        /// </summary>
        public GameObject GetTopIronIcon()
        {
            var gameState = GameState.Instance;
            int demand = gameState.IronDemand;
            int ironIndex = demand + 1;
            GameObject ironGameObject = GetIronIcon(ironIndex);
            return ironGameObject;
        }

        /// <summary>
        /// Same ordering as GetTopCoalIcons, based on IronDemand.
        /// </summary>
        public GameObject[] GetTopIronIcons(int amount)
        {
            var gameState = GameState.Instance;
            var objects = new GameObject[amount];

            for (int i = 0; i < amount; i++)
            {
                int ironIndex = gameState.IronDemand + amount - i;
                objects[i] = GetIronIcon(ironIndex);
            }

            return objects;
        }

        private GameObject GetIronPriceSlot(int ironPrice)
        {
            GameObject ironGameObject = gameObject.transform.Find(
                    string.Format(CultureInfo.InvariantCulture,
                                  "02. Details/02. IronTab/IronPrice{0,2}",
                                  ironPrice.ToString("D2", CultureInfo.InvariantCulture))
                ).gameObject;
            return ironGameObject;
        }

        /// <summary>
        /// Cotton numbering runs in the opposite direction: priceIndex = 5 - index / 2. Icon 1 sits
        /// under CottonPrice05, icons 2-3 under CottonPrice04, down to icons 8-9 under
        /// CottonPrice01.
        /// </summary>
        private GameObject GetCottonIcon(int cottonIndex)
        {
            int cottonPriceIndex = NumberOfCottonPriceSlots - cottonIndex / 2;

            GameObject cottonGameObject = gameObject.transform.Find(
                    string.Format(CultureInfo.InvariantCulture,
                                  "02. Details/03. CottonTab/CottonPrice{0,2}/{1,2}. Cotton",
                                  cottonPriceIndex.ToString("D2", CultureInfo.InvariantCulture),
                                  cottonIndex.ToString("D2", CultureInfo.InvariantCulture))
                ).gameObject;
            return cottonGameObject;
        }

        /// <summary>
        /// Slots at or above the current price go to EnableCoalPriceSlot and lower ones to
        /// DisableCoalPriceSlot. Then icons 1 to demand are hidden and the rest shown; demand 3
        /// hides icons 1-3 and shows 4-9.
        /// </summary>
        private void UpdateCoalTrack()
        {
            var gameState = GameState.Instance;
            int price = gameState.CoalPrice;
            int demand = gameState.CoalDemand;

            for (int i = 1; i <= NumberOfCoalPriceSlots; ++i)
            {
                if (i < price)
                {
                    DisableCoalPriceSlot(i);
                }
                else
                {
                    EnableCoalPriceSlot(i);
                }
            }

            for (int i = 1; i <= NumberOfCoalSlots; ++i)
            {
                GameObject coalIcon = GetCoalIcon(i);
                if (coalIcon != null)
                {
                    if (i <= demand)
                    {
                        coalIcon.SetActive(false);
                    }
                    else
                    {
                        coalIcon.SetActive(true);
                    }
                }
            }
        }

        /// <summary>
        /// Turns off every coal price collider, so no slot takes touches until
        /// HighlightCurrentCoalPrice runs.
        /// </summary>
        private void DisableCoalTrackPriceTouch()
        {
            foreach (GameObject coalPrice in CoalPrice)
            {
                coalPrice.GetComponent<Collider>().enabled = false;
            }
        }

        /// <summary>
        /// Same two passes as UpdateCoalTrack, using IronPrice, IronDemand and the iron slots.
        /// </summary>
        private void UpdateIronTrack()
        {
            var gameState = GameState.Instance;
            int price = gameState.IronPrice;
            int demand = gameState.IronDemand;

            for (int i = 1; i <= NumberOfIronPriceSlots; ++i)
            {
                if (i < price)
                {
                    DisableIronPriceSlot(i);
                }
                else
                {
                    EnableIronPriceSlot(i);
                }
            }

            for (int i = 1; i <= NumberOfIronSlots; ++i)
            {
                GameObject ironIcon = GetIronIcon(i);
                if (ironIcon != null)
                {
                    if (i <= demand)
                    {
                        ironIcon.SetActive(false);
                    }
                    else
                    {
                        ironIcon.SetActive(true);
                    }
                }
            }
        }

        /// <summary>
        /// Iron counterpart of DisableCoalTrackPriceTouch.
        /// </summary>
        private void DisableIronTrackPriceTouch()
        {
            foreach (GameObject ironPrice in IronPrice)
            {
                ironPrice.GetComponent<Collider>().enabled = false;
            }
        }

        /// <summary>
        /// CottonDemand indexes cottonPositions directly, so demand 0 targets cotton icon 1 and
        /// demand must lie between 0 and 8.
        /// </summary>
        private void UpdateCottonTrack()
        {
            var gameState = GameState.Instance;
            int demand = gameState.CottonDemand;

            Transform newParent = cottonPositions[demand];
            // Setting Transform.parent keeps the marker's world position. The 1-second tween then
            // moves it smoothly to the icon's local position inside the new price slot.
            cottonMarker.parent = newParent.parent;

            HOTween.To(cottonMarker.transform, 1.0f,
                new TweenParms().Prop("localPosition", newParent.transform.localPosition).Ease(EaseType.EaseInOutQuad));
        }

        /// <summary>
        /// Reacts only to drags that picked this panel: a left swipe hides it, a right swipe shows
        /// it, and other directions do nothing.
        /// </summary>
        private void HandleDragEnd(Gesture gesture)
        {
            if (gesture.pickObject == this.gameObject)
            {
                Log.Debug("Hide Markets with swipe");
                if (gesture.swipe == EasyTouch.SwipeType.Left)
                {
                    HideMarkets();
                }
                else if (gesture.swipe == EasyTouch.SwipeType.Right)
                {
                    ShowMarkets();
                }
            }
        }

        /// <summary>
        /// Hides icon CoalDemand + 1. An even index is the second icon of its slot, so that slot is
        /// also passed to DisableCoalPriceSlot; demand 3 hides icon 4 and slot 2.
        /// </summary>
        private void HideTopCoalIcon()
        {
            var gameState = GameState.Instance;
            int coalIndex = gameState.CoalDemand + 1;
            GameObject coalIcon = GetCoalIcon(coalIndex);
            if (coalIcon != null)
            {
                coalIcon.SetActive(false);
            }
            if (coalIndex % 2 == 0)
            {
                int priceSlotIndex = 1 + (coalIndex - 1) / 2;
                DisableCoalPriceSlot(priceSlotIndex);
            }
        }

        /// <summary>
        /// Reverse step: re-shows icon CoalDemand, the last hidden one, and passes its slot to
        /// EnableCoalPriceSlot when the index is even. Demand 4 shows icon 4 and re-enables slot 2.
        /// </summary>
        private void ShowTopCoalIcon()
        {
            var gameState = GameState.Instance;
            int coalIndex = gameState.CoalDemand;
            GameObject coalIcon = GetCoalIcon(coalIndex);
            if (coalIcon != null)
            {
                coalIcon.SetActive(true);
            }
            if (coalIndex % 2 == 0)
            {
                int priceSlotIndex = 1 + (coalIndex - 1) / 2;
                EnableCoalPriceSlot(priceSlotIndex);
            }
        }

        /// <summary>
        /// Iron counterpart of HideTopCoalIcon, based on IronDemand + 1.
        /// </summary>
        private void HideTopIronIcon()
        {
            var gameState = GameState.Instance;
            int ironIndex = gameState.IronDemand + 1;
            GameObject ironIcon = GetIronIcon(ironIndex);
            if (ironIcon != null)
            {
                ironIcon.SetActive(false);
            }
            if (ironIndex % 2 == 0)
            {
                int priceSlotIndex = 1 + (ironIndex - 1) / 2;
                DisableIronPriceSlot(priceSlotIndex);
            }
        }

        /// <summary>
        /// Iron counterpart of ShowTopCoalIcon, based on IronDemand.
        /// </summary>
        private void ShowTopIronIcon()
        {
            var gameState = GameState.Instance;
            int ironIndex = gameState.IronDemand;
            GameObject ironIcon = GetIronIcon(ironIndex);
            if (ironIcon != null)
            {
                ironIcon.SetActive(true);
            }
            if (ironIndex % 2 == 0)
            {
                int priceSlotIndex = 1 + (ironIndex - 1) / 2;
                EnableIronPriceSlot(priceSlotIndex);
            }
        }

        private void DisableCoalPriceSlot(int priceSlotIndex)
        {
        }

        /// <summary>
        /// Sets the slot's tk2dSprite color to fully transparent black, so the slot's own sprite is
        /// not drawn.
        /// </summary>
        private void EnableCoalPriceSlot(int priceSlotIndex)
        {
            GameObject coalPriceSlot = GetCoalPriceSlot(priceSlotIndex);
            if (coalPriceSlot != null)
            {
                coalPriceSlot.GetComponent<tk2dSprite>().color = new Color(0, 0, 0, 0);
            }
        }

        private void DisableIronPriceSlot(int priceSlotIndex)
        {
        }

        /// <summary>
        /// Same transparent-color step as EnableCoalPriceSlot, for an iron price slot.
        /// </summary>
        private void EnableIronPriceSlot(int priceSlotIndex)
        {
            GameObject ironPriceSlot = GetIronPriceSlot(priceSlotIndex);
            if (ironPriceSlot != null)
            {
                ironPriceSlot.GetComponent<tk2dSprite>().color = new Color(0, 0, 0, 0);
            }
        }
    }
}

/*
 * Fills one clickable card with data for a building, a connection, a cotton sale to the distant
 * market, or a cotton sale through a port. Awake caches the card's child elements by relative path
 * and turns touch on. Each Set method rewrites the cost, player, reward, image and level-text
 * elements from its source. EnableContainer and DisableContainer swap between the active and
 * inactive image and set the state of the child buttons. The two Append methods add a scale "pop"
 * or an activation burst to a HOTween Sequence supplied by the caller.
 */
using System;
using System.Globalization;
using UnityEngine;
using Holoville.HOTween;
using BrassInternals;

using Building = BrassInternals.Building;

namespace BrassUnity
{
    public class ObjectContainerController : MonoBehaviour
    {
        #region References
        
        /// <summary>
        /// Played when the activation sequence reaches its callback.
        /// </summary>
        public AudioClip PopSound;
        
        tk2dTextMesh PriceAmount;
        GameObject MoneyIcon;
        GameObject CoalCost;
        GameObject IronCost;
        
        tk2dTextMesh PlayerName;
        GameObject PlayerIcon;
        
        tk2dTextMesh RewardIncomeAmount;
        tk2dTextMesh RewardVPAmount;
        GameObject RewardIncomeIcon;
        GameObject RewardVPIcon;
        tk2dTextMesh RewardCoalIronCount;
        GameObject CoalReward;
        GameObject IronReward;

        tk2dSprite IndustryImage;
        tk2dSprite IndustryImageInactive;
        tk2dTextMesh IndustryLevelText;
        
        GameObject Shadow;
        
        tk2dUIItemTooltip Tooltip;

        #endregion

        #region Public Properties
        
        /// <summary>
        /// Set only by SetIndustry (and so by SetSellCottonPort). SetConnection and
        /// SetSellCottonDistantMarket leave it unchanged.
        /// </summary>
        public BrassInternals.Building Building { get; set; }
        
        #endregion

        #region MonoBehaviour Event Methods (Awake, Start, OnEnable, Update, etc.)
        
        void Awake() 
        {
            // Must run before EnableTouch, which uses the cached Shadow object.
            PrepareReferences();
            
            EnableTouch();
        }	
        #endregion
        
        #region Public Methods		
        
        /// <summary>
        /// Renames this GameObject to the building's UnityID and resets every element, so no values
        /// from an earlier call remain. The active image's own active state is left to
        /// EnableContainer and DisableContainer, but the inactive image is always hidden here.
        /// </summary>
        public void SetIndustry(BrassInternals.Building building)
        {
            name = building.UnityID;
            Building = building;
            
            PlayerName.text = string.Empty;
            PlayerIcon.SetActive(false);
            
            PriceAmount.text = string.Empty + building.price;
            MoneyIcon.SetActive(true);
            
            // The coal and iron cost icons follow the building's needsCoal and needsIron flags
            // independently, so a building can show both, one or neither.
            if (building.needsCoal) { CoalCost.SetActive(true); }
            else { CoalCost.SetActive(false); }
            
            if (building.needsIron) { IronCost.SetActive(true); }
            else { IronCost.SetActive(false); }
            
            RewardIncomeAmount.text = string.Empty + building.income;
            RewardVPAmount.text = string.Empty + building.VP;
            
            RewardIncomeIcon.SetActive(true);
            RewardVPIcon.SetActive(true);
            
            CoalReward.SetActive(false);
            IronReward.SetActive(false);
            RewardCoalIronCount.text = string.Empty;
            
            // Exact type comparison, so only CoalMine and IronWorks themselves, not subclasses,
            // show a resource reward count.
            if (building.GetType() == typeof(BrassInternals.CoalMine))
            {
                BrassInternals.CoalMine coalMine = (BrassInternals.CoalMine)building;
                CoalReward.SetActive(true);
                RewardCoalIronCount.text = string.Empty + coalMine.AvailableCoal;
            }
            else if (building.GetType() == typeof(BrassInternals.IronWorks))
            {
                BrassInternals.IronWorks ironWorks = (BrassInternals.IronWorks)building;
                IronReward.SetActive(true);
                RewardCoalIronCount.text = string.Empty + ironWorks.AvailableIron;
            }
            
            IndustryImage.SetSprite(UIHelper.GetIndustryImageNameForBuildingInUI(building));
            IndustryImageInactive.SetSprite(UIHelper.GetIndustryImageNameForInactiveBuildingInUI(building));
            
            // set inactive by default
            IndustryImageInactive.gameObject.SetActive(false);
            
            // The level text fills the localised format with the tech level using "D1", which
            // means at least one digit. So level 2 becomes "2" and 12 stays "12".
            IndustryLevelText.text = string.Format(CultureInfo.InvariantCulture, Language.Get("INDUSTRY_CONTAINER_LEVEL", "Game"), building.techLvl.ToString("D1", CultureInfo.InvariantCulture));
            
            Tooltip.Text = UIHelper.GetTranslatedBuildingText(building);
        }
        
        /// <summary>
        /// Shows the base connection cost and requires coal unless the current period is Channel.
        /// It clears all rewards and labels the card CHANNEL or RAIL by period. The GameObject name
        /// and Building are left unchanged.
        /// </summary>
        public void SetConnection(BrassInternals.Connection connection)
        {
            PlayerName.text = string.Empty;
            PlayerIcon.SetActive(false);
            
            PriceAmount.text = string.Empty + BrassInternals.GameLogic.GetBaseConnectionCost();
            MoneyIcon.SetActive(true);
            
            if (BrassInternals.GameState.Instance.Period.Equals(BrassInternals.Periods.Channel)) { CoalCost.SetActive(false); }
            else { CoalCost.SetActive(true); }
            
            IronCost.SetActive(false);
            
            RewardIncomeAmount.text = string.Empty;
            RewardVPAmount.text = string.Empty;
            
            RewardIncomeIcon.SetActive(false);
            RewardVPIcon.SetActive(false);
            
            CoalReward.SetActive(false);
            IronReward.SetActive(false);
            RewardCoalIronCount.text = string.Empty;
            
            IndustryImage.SetSprite(UIHelper.GetConnectionImageNameForConnection(connection));
            IndustryImageInactive.SetSprite(UIHelper.GetConnectionImageNameForInactiveConnection(connection));
            
            // set inactive by default
            IndustryImageInactive.gameObject.SetActive(false);
            
            if (BrassInternals.GameState.Instance.Period.Equals(BrassInternals.Periods.Channel)) 
            {
                IndustryLevelText.text = Language.Get("CHANNEL", "Game"); 
            }
            else { IndustryLevelText.text = Language.Get("RAIL", "Game"); }
        }
        
        /// <summary>
        /// Shows no cost. The income reward depends on GameState.CottonPrice: -1 shows "-", 0 shows
        /// "0", and any other value N shows the range "0-N", for example 3 gives "0-3". Unlike the
        /// other setters, it does not change the inactive image's active state or the tooltip.
        /// </summary>
        public void SetSellCottonDistantMarket()
        {
            PlayerName.text = string.Empty;
            PlayerIcon.SetActive(false);
            
            PriceAmount.text = string.Empty;
            MoneyIcon.SetActive(false);
            
            CoalCost.SetActive(false);
            IronCost.SetActive(false);

            IndustryLevelText.text = Language.Get("SELL_COTTON_DISTANT_MARKET_SELECTION_TITLE", "Game");
            
            if (BrassInternals.GameState.Instance.CottonPrice == -1) { RewardIncomeAmount.text = "-"; }
            else if (BrassInternals.GameState.Instance.CottonPrice == 0) { RewardIncomeAmount.text = "0"; }
            else { RewardIncomeAmount.text = "0-" + BrassInternals.GameState.Instance.CottonPrice; }
            
            RewardVPAmount.text = string.Empty;
            
            RewardIncomeIcon.SetActive(true);
            RewardVPIcon.SetActive(false);
            
            CoalReward.SetActive(false);
            IronReward.SetActive(false);
            RewardCoalIronCount.text = string.Empty;
            
            IndustryImage.SetSprite(UIHelper.GetIndustryImageNameForDistantMarket());
            IndustryImageInactive.SetSprite(UIHelper.GetIndustryImageNameForInactiveDistantMarket());
        }
        
        /// <summary>
        /// Starts from SetIndustry, so rewards, images, level and tooltip come from the port. It
        /// then adds the owner's avatar and hides every cost element.
        /// </summary>
        public void SetSellCottonPort(BrassInternals.Port port)
        {
            SetIndustry(port);
            
            PlayerName.text = string.Empty;
            PlayerIcon.GetComponent<tk2dSprite>().SetSprite(UIHelper.GetPlayerAvatarImageName(port.owner));
            PlayerIcon.SetActive(true);
            
            PriceAmount.text = string.Empty;
            MoneyIcon.SetActive(false);
            
            CoalCost.SetActive(false);
            IronCost.SetActive(false);
        }
        
        /// <summary>
        /// Uses the first BoxCollider found on this object or its children; the shadow is shown
        /// together with touch.
        /// </summary>
        public void EnableTouch()
        {
            BoxCollider boxCollider = gameObject.GetComponentInChildren<BoxCollider>();
            boxCollider.enabled = true;
            Shadow.SetActive(true);
        }
        
        public void DisableTouch()
        {
            BoxCollider boxCollider = gameObject.GetComponentInChildren<BoxCollider>();
            boxCollider.enabled = false;
            Shadow.SetActive(false);
        }
        
        /// <summary>
        /// Shows the active image and re-enables each ButtonDisableComponent found. The two reward
        /// icons are recoloured with NormalTextColor, and every other button is enabled with true.
        /// GetComponentsInChildren without arguments skips inactive children, so elements hidden at
        /// the time are not touched.
        /// </summary>
        public void EnableContainer()
        {
            IndustryImage.gameObject.SetActive(true);
            IndustryImageInactive.gameObject.SetActive(false);
            
            foreach (ButtonDisableComponent button in gameObject.GetComponentsInChildren<ButtonDisableComponent>())
            {
                if (button.gameObject.name.Equals("RewardVPIcon") || button.gameObject.name.Equals("RewardIncomeIcon")) { button.EnableButton(GameUIProperties.NormalTextColor); }
                else { button.EnableButton(true); }
            }
        }
        
        /// <summary>
        /// Shows the inactive image and disables every ButtonDisableComponent on an active child.
        /// </summary>
        public void DisableContainer()
        {
            IndustryImage.gameObject.SetActive(false);
            IndustryImageInactive.gameObject.SetActive(true);
            
            foreach (ButtonDisableComponent button in gameObject.GetComponentsInChildren<ButtonDisableComponent>())
            {
                button.DisableButton();
            }
        }
        
        /// <summary>
        /// Adds two tweens in order: scale up by 5% over 2 frames, then back over 3. For example,
        /// 1.0 goes to 1.05 and then back to 1.0. The scale is read when the tweens are appended,
        /// so calling this while the card is already enlarged makes that larger size the resting
        /// size.
        /// </summary>
        public void AppendContainerPopSequence(Sequence sequence)
        {
            Vector3 regularScale = transform.localScale;
            Vector3 biggerScale = regularScale * 1.05f;
            
            sequence.Append(HOTween.To(transform, 2f * GameUIProperties.FrameDuration, "localScale", biggerScale));
            sequence.Append(HOTween.To(transform, 3f * GameUIProperties.FrameDuration, "localScale", regularScale));
        }
        
        /// <summary>
        /// A hidden copy of the card is made now, 1 unit away on z under the same parent, and
        /// revealed only when the sequence reaches the callback. The tweens started inside the
        /// callback do not belong to the sequence, so the sequence goes on without waiting for
        /// them.
        /// </summary>
        public void AppendContainerActivationSequenceParallel(Sequence sequence)
        {
            // Create a copy of the object
            GameObject containerCopy = Instantiate(gameObject, transform.position + new Vector3(0, 0, -1), transform.rotation) as GameObject;
            containerCopy.transform.parent = transform.parent;
            containerCopy.SetActive(false);
            
            
            // Make sure to activate the copy and all correct images at once and play sound in the sequence
            sequence.AppendCallback(delegate {
                containerCopy.SetActive(true);
                // The real card is enabled at the same moment the copy appears, so the copy sits
                // over the newly active card.
                EnableContainer();
                
                World.Instance.AudioController.PlaySound(PopSound);
                
                Color invisible = new Color (0f, 0f, 0f, 0f);
                
                foreach (tk2dSprite sprite in containerCopy.GetComponentsInChildren<tk2dSprite>())
                {
                    // The copy's sprites and text fade to transparent over 32 frames. The scale
                    // tween below lasts 33 frames, so the copy is destroyed only after the fade
                    // has finished.
                    HOTween.To(sprite, 32f * GameUIProperties.FrameDuration, new TweenParms().Prop("color", invisible).Ease(EaseType.EaseOutCubic));
                }
                
                foreach (tk2dTextMesh textMesh in containerCopy.GetComponentsInChildren<tk2dTextMesh>())
                {
                    HOTween.To(textMesh, 32f * GameUIProperties.FrameDuration, new TweenParms().Prop("color", invisible).Ease(EaseType.EaseOutCubic));
                }
                
                Vector3 bigCardCopyScale = containerCopy.transform.localScale * 1.4f;
                HOTween.To(containerCopy.transform, 33f * GameUIProperties.FrameDuration, new TweenParms().Prop("localScale", bigCardCopyScale).Ease(EaseType.EaseOutCubic).OnComplete(delegate {
                    Destroy(containerCopy);
                }));
            });
        }
        #endregion		
        #region Private Methods
        
        /// <summary>
        /// Every path is relative to this card. The Button/Cost, Button/Player and Button/Reward
        /// groups hold the elements used by the Set methods, and the Tooltip sits on the card's
        /// root object.
        /// </summary>
        void PrepareReferences()
        {
            PriceAmount = gameObject.transform.Find("Button/Cost/PriceAmount").GetComponent<tk2dTextMesh>();
            MoneyIcon = gameObject.transform.Find("Button/Cost/MoneyIcon").gameObject;
            CoalCost = gameObject.transform.Find("Button/Cost/CoalCost").gameObject;
            IronCost = gameObject.transform.Find("Button/Cost/IronCost").gameObject;
            
            PlayerName = gameObject.transform.Find("Button/Player/PlayerName").GetComponent<tk2dTextMesh>();
            PlayerIcon = gameObject.transform.Find("Button/Player/PlayerIcon").gameObject;
            
            RewardIncomeAmount = gameObject.transform.Find("Button/Reward/RewardIncomeAmount").GetComponent<tk2dTextMesh>();
            RewardVPAmount = gameObject.transform.Find("Button/Reward/RewardVPAmount").GetComponent<tk2dTextMesh>();
            RewardIncomeIcon = gameObject.transform.Find("Button/Reward/RewardIncomeIcon").gameObject;
            RewardVPIcon = gameObject.transform.Find("Button/Reward/RewardVPIcon").gameObject;
            RewardCoalIronCount = gameObject.transform.Find("Button/Reward/RewardCoalIronCount").GetComponent<tk2dTextMesh>();
            CoalReward = gameObject.transform.Find("Button/Reward/CoalReward").gameObject;
            IronReward = gameObject.transform.Find("Button/Reward/IronReward").gameObject;
            
            IndustryImage = gameObject.transform.Find("Button/IndustryImage").GetComponent<tk2dSprite>();
            IndustryImageInactive = gameObject.transform.Find("Button/IndustryImageInactive").GetComponent<tk2dSprite>();
            IndustryLevelText = gameObject.transform.Find("Button/IndustryLevelText").GetComponent<tk2dTextMesh>();
            Shadow = gameObject.transform.Find("Shadow").gameObject;
            
            Tooltip = gameObject.GetComponent<tk2dUIItemTooltip>();
        }
        #endregion
    }
}

/*
 * Shows a popup that explains one industry's development ladder. A clone of the tapped industry
 * flies from the board to its tech-level slot, the popup grows out of that spot, and closing
 * reverses both tweens before the clone is destroyed. UpdatePopup fills the title, the buttons and
 * a four-slot stack of containers and overlays from BrassInternals game logic.
 * ShowDevelopAnimation builds one HOTween Sequence that pops the slot, advances its progress bar
 * and, when a level is used up, unlocks the next slot. developedBuilding, the clone and its two
 * positions are shared across calls, so ShowIndustriesDetailsPopup must run before
 * ShowDevelopAnimation or HideIndustriesDetailsPopup.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Holoville.HOTween;
using Holoville.HOTween.Core;
using UnityEngine;

namespace BrassUnity
{
	public class IndustriesDetailsController : MonoBehaviour, IKeyboardClosablePopup
	{
		#region Unity serialized
		public GameObject objectContainerPrefab;
		public GameObject objectContainerOverlayPrefab;
		#endregion

		/// <summary>
		/// Computed in SwitchOrientation from the lower-center anchor and applied to this object's
		/// local Y.
		/// </summary>
		private float PopoupYLocalPosition { get; set; }

		private KeyboardInputManager KeyboardInputManager;

		private FadeController fadeController;
		private GameObject popup;
		private tk2dTextMesh popupTitle;
		private GameObject developButton;
		private GameObject closeButton;
		/// <summary>
		/// One scene object per stack slot, found as Popup/IndustriesStack/Level01 to Level04; a
		/// slot is hidden when game logic returns too few top industries to fill it.
		/// </summary>
		private GameObject[] levels;

		/// <summary>
		/// Parallel to levels: index i in levels, containerControllers and overlayControllers
		/// always describes the same slot.
		/// </summary>
		private ObjectContainerController[] containerControllers;
		private ObjectContainerOverlayController[] overlayControllers;

		private GameObject industryClone;
		/// <summary>
		/// Clone's local position when the popup opened; a non-develop close tweens the clone back
		/// here.
		/// </summary>
		private Vector3 industryCloneStartPosition;
		/// <summary>
		/// Slot position the clone flies to, and the point the popup scales out from and back into.
		/// </summary>
		private Vector3 industryCloneEndPosition;
		/// <summary>
		/// Looked up by the tapped object's name; the title, stack and develop animation all read
		/// type, techLvl and instance from it.
		/// </summary>
		private BrassInternals.Building developedBuilding;

		/// <summary>
		/// Length of all three slot arrays; every slot index computed elsewhere must stay below it.
		/// </summary>
		private const int numberOfIndustrySlots = 4;

		/// <summary>
		/// Each event starts with an empty delegate, so it can be raised with no listeners and no
		/// null check.
		/// </summary>
		public event Action IndustryDetailsCloseClicked = delegate {};
		public event Action IndustryDetailsCloseComplete = delegate {};
		public event Action<GameObject> IndustryDetailsDevelopClicked = delegate {};

		/// <summary>
		/// Child lookups happen here and slot creation in Start, so the slot arrays stay null until
		/// this object's Start has run.
		/// </summary>
		private void Awake()
		{
			PrepareReferences();
		}

		private void Start()
		{
			CreateIndustriesStack();
		}

		public bool IsIndustriesDetailsPopupVisible { get; set; }

		/// <summary>
		/// Ignored while visible, but the flag only turns true when the show animation completes,
		/// so a second call during the tweens still passes the guard. The building and clone must
		/// be set before GetPositionForTechLevel and UpdatePopup read them.
		/// </summary>
		public void ShowIndustriesDetailsPopup(GameObject industry, bool isForDevelopAction, Action onComplete = null)
		{
			if(IsIndustriesDetailsPopupVisible == false)
			{
				KeyboardInputManager.PushViewToStack(this);

				// The industry object's name must match a building known to GameLogic; the clone
				// keeps the same name.
				developedBuilding = BrassInternals.GameLogic.GetBuilding(industry.name);                    

				SetupIndustryCloneForShow(industry);

				industryCloneStartPosition = industryClone.transform.localPosition;
				industryCloneEndPosition = GetPositionForTechLevel(developedBuilding);

				UpdatePopup(isForDevelopAction);

				// The popup starts collapsed at the clone's target slot, keeping its own z, so it
				// appears to grow out of that slot.
				popup.transform.localPosition = new Vector3(industryCloneEndPosition.x, industryCloneEndPosition.y, popup.transform.localPosition.z);
				popup.transform.localScale = new Vector3(0.0f, 0.0f, 0.0f);                

				fadeController.FadeIn(GameUIProperties.FadeAmountForPopups);
				AnimatePopupShow(onComplete);
			}
		}

		/// <summary>
		/// Acts only after the show animation has finished. For a develop close the clone stays
		/// hidden and is just destroyed at the end; otherwise it is reactivated so it can fly back.
		/// </summary>
		public void HideIndustriesDetailsPopup(bool isForDevelopAction)
		{
			if(IsIndustriesDetailsPopupVisible)
			{
				KeyboardInputManager.PopViewFromStack(this);

				if(isForDevelopAction == false)
				{
					SetupIndustryCloneForHide();    
				}

				fadeController.FadeOut(0f);
				AnimatePopupHide(isForDevelopAction);
			}
		}

		/// <summary>
		/// Needs developedBuilding from the last Show. The develop button is disabled first so it
		/// cannot be pressed again while the sequence plays. onComplete is called with no null
		/// check, so a non-null action is required.
		/// </summary>
		public void ShowDevelopAnimation(Action onComplete)
		{                    
			DisableDevelopButton();
			Sequence developSequence = new Sequence();

			// Target the new building container
			int techLevelTarget = developedBuilding.GetType() == typeof(BrassInternals.Shipyard) ? developedBuilding.techLvl : developedBuilding.techLvl - 1;

			// Pop animation plys Anim_Industry_02 "in" animation
			developSequence.AppendInterval(5 * GameUIProperties.FrameDuration);
			// Same slot rule as GetPositionForTechLevel: shipyards use techLvl, other types
			// techLvl - 1, so a tech level 2 cotton mill targets slot 1.
			containerControllers[techLevelTarget].AppendContainerPopSequence(developSequence);

			// Progress bar animations initiaitav Anim_Data_02
			int industriesOfSameTypeAndSameTechLevel = BrassInternals.GameLogic.GetTotalNumberOfIndustriesOnTechLevel(developedBuilding.GetType(), developedBuilding.techLvl);
			// instance counts from zero, so instance 1 with 3 industries on the level fills the
			// bar to 2/3.
			float progressBarPosition = ((float)developedBuilding.instance + 1) / industriesOfSameTypeAndSameTechLevel;
			overlayControllers[techLevelTarget].AppendProgressBarSequence(developSequence, progressBarPosition);
			// True when no slot above exists for this type; e.g. target slot 3 with a max level of
			// 4 gives 4 >= 4.
			bool isMaxBuildinglevel = (techLevelTarget + 1) >= BrassInternals.GameLogic.GetMaxBuildingLevel(developedBuilding.GetType());

			// Default case is this was a normal developAction - only progress bar increases
			if(developedBuilding.instance + 1 == industriesOfSameTypeAndSameTechLevel)
			{
				// Reached when this build used the level's last industry (instance + 1 equals the
				// count); only then is the next slot unlocked, and only if it exists.
				if(isMaxBuildinglevel == false)
				{
					// Last progress bar step has been filled - progress bar animation for new item to follow (Anim_Unlock_02)
					overlayControllers[techLevelTarget + 1].AppendUnlockSequence(developSequence);

					// Move next industry into position
					developSequence.AppendInterval(16 * GameUIProperties.FrameDuration);
					containerControllers[techLevelTarget + 1].AppendContainerActivationSequenceParallel(developSequence);

					// Move current progress bar and lock out of view
					overlayControllers[techLevelTarget].AppendProgressBarFadeOutSequenceParallel(developSequence);
					overlayControllers[techLevelTarget + 1].AppendLockIconBrokenFadeOutSequenceParallel(developSequence);

					// Play progress bar for new industry Anim_Industry_
					developSequence.AppendInterval(27 * GameUIProperties.FrameDuration);
					overlayControllers[techLevelTarget + 1].AppendProgressBarFadeInSequence(developSequence);                    
				}
				else
				{
					// when this is maxed out, do not trigger unlock of a new industry - new industry or overlay might be null as we do not show the next industry
				}
			}
			else
			{
				// The level is not used up, so the overlay only shows instance + 1 buildings used.
				overlayControllers[techLevelTarget].AppendBuildingsUsedSequence(developSequence, developedBuilding.instance + 1);
			}

			developSequence.AppendInterval(10 * GameUIProperties.FrameDuration);
			// The trailing pause lets the last tween settle before control returns to the caller.
			developSequence.AppendCallback(() => { onComplete(); });                    
			developSequence.Play();                    
		}

		/// <summary>
		/// Example: an anchor at y = -300 gives 300 - 20 = 280. This object is moved only while the
		/// popup is hidden, so an open popup does not jump.
		/// </summary>
		public void SwitchOrientation()
		{            
			GameObject panelLowerCenter = GameObject.Find("08. Anchor (LowerCenter)").gameObject;            
			this.PopoupYLocalPosition = panelLowerCenter.transform.localPosition.y * -1.0f - 20.0f;

			if(IsIndustriesDetailsPopupVisible == false)
			{
				base.gameObject.transform.localPosition = new Vector3(base.gameObject.transform.localPosition.x, this.PopoupYLocalPosition, base.gameObject.transform.localPosition.z);
			}
		}

		private void OnCloseClicked()
		{            
			IndustryDetailsCloseClicked();
		}

		/// <summary>
		/// Listeners receive the clone, but this controller still owns it and destroys it when the
		/// hide animation completes.
		/// </summary>
		private void OnDevelopClicked()
		{            
			IndustryDetailsDevelopClicked(industryClone);
		}

		/// <summary>
		/// Runs in two stages: the clone travels to its slot, and only after it lands do two
		/// equal-length tweens grow the popup to full scale and move it to (0, 0). onComplete runs
		/// after ShowIndustriesDetailsPopupComplete, so the visible flag is already true inside it.
		/// </summary>
		private void AnimatePopupShow(Action onComplete)
		{
			HOTween.To(industryClone.transform, GameUIProperties.IndustriesDetailsIndustryAnimationTime, 
				new TweenParms()
				.Prop("localPosition", industryCloneEndPosition)									
				.Ease(EaseType.EaseOutCubic)
				.OnComplete(() => {
					HOTween.To(popup.transform, GameUIProperties.IndustriesDetailsPopupShowTime, new TweenParms().Prop("localScale", Vector3.one).Ease(EaseType.EaseOutCubic));
					HOTween.To(popup.transform, GameUIProperties.IndustriesDetailsPopupShowTime, 
						new TweenParms()
						.Prop("localPosition", new Vector3(0f, 0f, popup.transform.localPosition.z))
						.Ease(EaseType.EaseOutCubic)
						.OnComplete(() => {
							ShowIndustriesDetailsPopupComplete();
							if(onComplete != null)
							{
								onComplete();
							}
						}));
				}));            
		}

		/// <summary>
		/// The reverse of AnimatePopupShow: the popup shrinks back to the clone's slot. Then the
		/// clone returns to its start unless this is a develop close, in which case completion
		/// fires at once.
		/// </summary>
		private void AnimatePopupHide(bool isForDevelopAction)
		{            
			HOTween.To(popup.transform, GameUIProperties.IndustriesDetailsPopupShowTime,
				new TweenParms()
				.Prop("localPosition", new Vector3(industryCloneEndPosition.x, industryCloneEndPosition.y, popup.transform.localPosition.z))
				.Prop("localScale", Vector3.zero)
				.Ease(EaseType.EaseOutCubic)						
				.OnComplete(() => {
					if(isForDevelopAction == false)
					{
						HOTween.To(industryClone.transform, GameUIProperties.IndustriesDetailsIndustryAnimationTime,
							new TweenParms()
							.Prop("localPosition", industryCloneStartPosition)
							.Ease(EaseType.EaseOutCubic)									
							.OnComplete(() => {
								HideIndustriesDetailsPopupComplete();
							}));
					}
					else
					{
						HideIndustriesDetailsPopupComplete();
					}
				}));
		}

		/// <summary>
		/// The keyboard path raises the same event as the close button, so listeners still decide
		/// when HideIndustriesDetailsPopup runs.
		/// </summary>
		public void ClosePopupFromKeyboard()
		{
			OnCloseClicked();
		}
		
		#region Creating popup UI

		/// <summary>
		/// Child paths are fixed names under this object; the keyboard manager is found by its full
		/// scene path.
		/// </summary>
		private void PrepareReferences()
		{
			fadeController = transform.Find("FadeObject").GetComponent<FadeController>();
			popup = transform.Find("Popup").gameObject;
			popupTitle = transform.Find("Popup/Title").GetComponent<tk2dTextMesh>();
			developButton = transform.Find("Popup/DevelopButton").gameObject;
			closeButton = transform.Find("Popup/CloseButton").gameObject;

			this.KeyboardInputManager = GameObject.Find("00_Scene/KeyboardInputManager").GetComponent<KeyboardInputManager>();
		}

		/// <summary>
		/// Each slot gets a container and an overlay under its Level object. The overlay is placed
		/// one unit lower on local z and moved to the GUI layer. Touch is turned off here and again
		/// in UpdateIndustriesStack after EnableContainer.
		/// </summary>
		private void CreateIndustriesStack()
		{
			containerControllers = new ObjectContainerController[numberOfIndustrySlots];
			overlayControllers = new ObjectContainerOverlayController[numberOfIndustrySlots];			
			levels = new GameObject[numberOfIndustrySlots];

			// Create initial levels
			for(int i = 0; i < numberOfIndustrySlots; ++i)
			{				
				// i + 1 is zero-padded to two digits, giving Level01 to Level04.
				levels[i] = gameObject.transform.Find(string.Format(CultureInfo.InvariantCulture, "Popup/IndustriesStack/Level{0,2}", (i + 1).ToString("D2", CultureInfo.InvariantCulture))).gameObject;

				GameObject container = (GameObject) Instantiate(objectContainerPrefab);
				container.transform.parent = levels[i].transform;
				container.transform.localPosition = new Vector3(0.0f, 0.0f ,0.0f);
				container.transform.localScale = Vector3.one;

				containerControllers[i] = container.GetComponent<ObjectContainerController>();
                containerControllers[i].DisableTouch();

				GameObject overlay = (GameObject) Instantiate(objectContainerOverlayPrefab);
				overlay.transform.parent = levels[i].transform;
				overlay.transform.localPosition = new Vector3(0.0f, 0.0f ,-1.0f);
				overlay.transform.localScale = Vector3.one;

				UIHelper.SetLayerRecursively(overlay, LayerMask.NameToLayer("GUI"));
				
				overlayControllers[i] = overlay.GetComponent<ObjectContainerOverlayController>();
			}
		}
		#endregion

		#region Popup Update

		/// <summary>
		/// Title and buttons depend only on the flag; the stack depends on developedBuilding, which
		/// must already be set.
		/// </summary>
		private void UpdatePopup(bool isForDevelopAction)
		{
			UpdateTitle(isForDevelopAction);
			UpdateButtons(isForDevelopAction);
			UpdateIndustriesStack();            
		}

		private void UpdateTitle(bool isForDevelopAction)
		{
			Type buildingType = developedBuilding.GetType();            

			if(isForDevelopAction)
			{
				// The localized template gets the translated building type as its first format
				// argument.
				popupTitle.text = string.Format(CultureInfo.InvariantCulture, Language.Get("DEVELOP_POPUP_TITLE", "Game"), UIHelper.GetTranslatedBuildingTypeText(buildingType));
			}
			else
			{				
				popupTitle.text = UIHelper.GetTranslatedBuildingTypeText(buildingType);
			}
		}

		private void UpdateButtons(bool isForDevelopAction)
		{
			// Develop mode puts the develop and close buttons side by side at x = 120 and x =
			// -120. Otherwise the develop button is hidden and close is centered at x = 0.
			if(isForDevelopAction)
			{
				developButton.SetActive(true);
				developButton.transform.localPosition = new Vector3(120f, developButton.transform.localPosition.y, developButton.transform.localPosition.z);
				closeButton.transform.localPosition = new Vector3(-120f, closeButton.transform.localPosition.y, closeButton.transform.localPosition.z);
				// Re-enabled on every develop show because ShowDevelopAnimation disables it.
				EnableDevelopButton();
			}
			else
			{
				developButton.SetActive(false);
				developButton.transform.localPosition = new Vector3(120f, developButton.transform.localPosition.y, developButton.transform.localPosition.z);
				closeButton.transform.localPosition = new Vector3(0f, closeButton.transform.localPosition.y, closeButton.transform.localPosition.z);
			}
		}

		/// <summary>
		/// Fills each slot from the top industry per tech level for developedBuilding and hides any
		/// slot beyond the list. The overlay is cleared, then one state is chosen by comparing the
		/// slot's level with the developed building's level: lower shows no more available, equal
		/// shows the progress bar plus a shipyard or period note, and higher shows a period
		/// restriction or a lock and disables the container.
		/// </summary>
		private void UpdateIndustriesStack()
		{     
			List<BrassInternals.Building> topIndustryForEachTechLevel = BrassInternals.GameLogic.GetTopIndustriesForEachTechLevel(developedBuilding);
			Type buildingType = developedBuilding.GetType();

			for(int i = 0; i < numberOfIndustrySlots; ++i)
			{
				if(topIndustryForEachTechLevel.Count > i)
				{
					levels[i].SetActive(true);

					containerControllers[i].SetIndustry(topIndustryForEachTechLevel[i]);
					containerControllers[i].EnableContainer();
                    containerControllers[i].DisableTouch();

					int currentLevel = topIndustryForEachTechLevel[i].techLvl;
					int numberOfIndustriesAtCurrentLevel = BrassInternals.GameLogic.GetTotalNumberOfIndustriesOnTechLevel(buildingType, currentLevel);
					// instance -1 means a full bar, since progress becomes the level's total. The
					// value comes from developedBuilding for every slot but is shown only on the
					// matching level.
					int progress = developedBuilding.instance != -1 ? developedBuilding.instance : numberOfIndustriesAtCurrentLevel;

					overlayControllers[i].HideAll();

					if(currentLevel < developedBuilding.techLvl)
					{
						// Not all available industries have been built
						overlayControllers[i].ShowNoMoreAvailable();
					}
					else
					{
						// Bars are reset to 0 of the level's total before any state is shown.
						overlayControllers[i].SetupProgressBar(0, numberOfIndustriesAtCurrentLevel);

						// Last one of previous level
						if(currentLevel == developedBuilding.techLvl)
						{
							overlayControllers[i].ShowProgressBar(progress, numberOfIndustriesAtCurrentLevel);

							// A level-0 shipyard slot gets the develop-it-first note instead of a
							// period note.
							if(topIndustryForEachTechLevel[i].techLvl == 0 && typeof(BrassInternals.Shipyard).Equals(buildingType))
							{
								overlayControllers[i].ShowDevelopItFirst();
							}
							else if(BrassInternals.GameState.Instance.Period == BrassInternals.Periods.Rail)
							{
								// In the Rail period, a current-level building that cannot be
								// built then is marked with ShowOnlyInChannelPeriod.
								if(topIndustryForEachTechLevel[i].CanBuildInPeriod(BrassInternals.Periods.Rail) == false)
								{
									overlayControllers[i].ShowOnlyInChannelPeriod();
								}
							}
						} 
						else
						{
							// Current level is prerequirement for next
							// Previous to developed, lock it							
							// Check if industry is only available in rail period
							if(BrassInternals.GameState.Instance.Period == BrassInternals.Periods.Channel && topIndustryForEachTechLevel[i].CanBuildInPeriod(BrassInternals.Periods.Channel) == false)
							{
								// In the Channel period, a higher-level building that cannot be
								// built then is marked rail-only and its container is disabled.
								overlayControllers[i].ShowOnlyInRailPeriod();
								containerControllers[i].DisableContainer();
							}
							else if(currentLevel > developedBuilding.techLvl)
							{
								// Example: a level 3 slot shows lock label 2.
								int labelIndex = currentLevel - 1; // we need to display the level the lock "has to be broken at", not yet
								overlayControllers[i].ShowLock(labelIndex);
								containerControllers[i].DisableContainer();
							}
						}
					}
				}
				else
				{
					levels[i].SetActive(false);
				}
			}
		}

		#endregion

		#region Animation Helpers

		/// <summary>
		/// Shipyards index by techLvl and other types by techLvl - 1, so a level 0 shipyard and a
		/// level 1 iron works both map to slot 0. The result lies 32 units above that Level
		/// object's local position, at z = -2.
		/// </summary>
		private Vector3 GetPositionForTechLevel(BrassInternals.Building building)
		{
			int levelIndex = building.GetType() == typeof(BrassInternals.Shipyard) ? building.techLvl : building.techLvl - 1;
			return new Vector3(levels[levelIndex].transform.localPosition.x,
					   levels[levelIndex].transform.localPosition.y + 32.0f,
					   -2.0f);
		}

		/// <summary>
		/// The clone is parented here and placed at the source's world position, then its local z
		/// is set to 0. Its highlight fades to the normal sprite color, which needs a
		/// ButtonHighlightComponent among the industry's children.
		/// </summary>
		private void SetupIndustryCloneForShow(GameObject industry)
		{
			industryClone = (GameObject) Instantiate(industry);
			industryClone.name = industry.name;
			industryClone.SetActive(true);
			industryClone.transform.parent = gameObject.transform;
			industryClone.transform.localScale = Vector3.one;
			industryClone.transform.position = industry.transform.position;
			industryClone.transform.localPosition = new Vector3(industryClone.transform.localPosition.x, industryClone.transform.localPosition.y, 0.0f);
			industryClone.GetComponentInChildren<ButtonHighlightComponent>().FadeToColor(GameUIProperties.NormalColorForHighlightableSprites);
		}

		/// <summary>
		/// The clone was deactivated when the show completed, so it must be active again to be seen
		/// flying back.
		/// </summary>
		private void SetupIndustryCloneForHide()
		{
			industryClone.SetActive(true);
			industryClone.transform.localScale = Vector3.one;
		}
							
		#endregion

		#region Completion handlers

		/// <summary>
		/// The clone is hidden once the popup covers its slot.
		/// </summary>
		private void ShowIndustriesDetailsPopupComplete()
		{
			IsIndustriesDetailsPopupVisible = true;
			industryClone.SetActive(false);
		}

		/// <summary>
		/// The flag is cleared before IndustryDetailsCloseComplete is raised, so listeners can
		/// reopen the popup right away.
		/// </summary>
		private void HideIndustriesDetailsPopupComplete()
		{
			IsIndustriesDetailsPopupVisible = false;
			Destroy(industryClone);
			IndustryDetailsCloseComplete();			
		}

		#endregion

		private Type GetBuildingType(GameObject industry)
		{
			return industry.GetComponent<ObjectContainerController>().Building.GetType();
		}

		/// <summary>
		/// Disables every ButtonDisableComponent under the develop button; EnableDevelopButton
		/// below re-enables them all.
		/// </summary>
		private void DisableDevelopButton()
		{
			ButtonDisableComponent[] disabledComponents = developButton.GetComponentsInChildren<ButtonDisableComponent>();
			foreach(ButtonDisableComponent component in disabledComponents)
			{
				component.DisableButton();
			}
		}

		private void EnableDevelopButton()
		{
		    ButtonDisableComponent[] disabledComponents = developButton.GetComponentsInChildren<ButtonDisableComponent>();
		    foreach(ButtonDisableComponent component in disabledComponents)
		    {
                component.EnableButton(true);
		    }
		}
	}
}

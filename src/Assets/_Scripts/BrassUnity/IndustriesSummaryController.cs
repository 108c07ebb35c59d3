/*
 * Drives a popup that slides up to show, for one player, the top building of each of five industry
 * types, with a progress bar per type. Awake caches the five containers and their overlays by
 * child name, finds the lower-left industries button by absolute scene path, and routes clicks on
 * any container to the IndustrySummaryClicked event. ShowIndustriesSummary and
 * HideIndustriesSummary push or pop the popup on the keyboard stack, fade the backdrop and tween
 * the panel's local y. Their completion callbacks set the visibility flags, start or stop the
 * button's blinking, and cross-fade the button's icon and text colours. UpdateIndustries must be
 * called to fill the containers with a player's data.
 */
using UnityEngine;
using Holoville.HOTween;
using System;

namespace BrassUnity
{
	public class IndustriesSummaryController : MonoBehaviour, IKeyboardClosablePopup
	{
		//Handlers
		public delegate void IndustrySummaryClickedHandler(GameObject industry);
		/// <summary>
		/// Initialised with an empty delegate, so raising the event with no subscribers is a no-op
		/// and needs no null check.
		/// </summary>
		public event IndustrySummaryClickedHandler IndustrySummaryClicked = delegate {};
		
		//References
		ObjectContainerController CottonMillContainer;
		ObjectContainerController PortContainer;
		ObjectContainerController CoalMineContainer;
		ObjectContainerController IronWorksContainer;
		ObjectContainerController ShipyardContainer;
		
		ObjectContainerOverlayController cottonMillOverlay;
		ObjectContainerOverlayController portOverlay;
		ObjectContainerOverlayController coalMineOverlay;
		ObjectContainerOverlayController ironWorksOverlay;
		ObjectContainerOverlayController shipyardOverlay;
		
		GameObject IndustriesButton;
		GameObject IndustriesButtonIcon;
		GameObject IndustriesButtonText;
		GameObject IndustriesButtonTextIcon;
		
		FadeController FadeController;
		KeyboardInputManager KeyboardInputManager;
		
		/// <summary>
		/// When true, the industries button blinks while the summary is closed and stops while it
		/// is open.
		/// </summary>
		bool shouldIndustriesButtonBlinkWhenClosed = false;

		void Awake() 
		{
			// References must be resolved first, because SetupEventHandlers and the colour setup
			// below both use the cached objects.
			PrepareReferences();
			SetupEventHandlers();
			EnableDelegates();
			
			//Init button states.
			IndustriesButtonIcon.GetComponent<tk2dSprite>().color = GameUIProperties.NormalColor;
			// These starting colours match the closed state that HideIndustriesSummaryComplete
			// restores: icon visible, text and text icon transparent.
			IndustriesButtonText.GetComponent<tk2dTextMesh>().color = GameUIProperties.TransparentColor;
			IndustriesButtonTextIcon.GetComponent<tk2dSprite>().color = GameUIProperties.TransparentColor;
		}
		
		void Start () 
		{
			// Unity runs Start after Awake on objects active at load, so the overlay components
			// already hold their own references when HideAll is called.
			SetupOverlays();
		}

		void OnDestroy()
		{
			// GameStateEvents.ActionFinished is static, so without this unsubscription it would
			// keep a reference to the destroyed component.
			DisableDelegates();
		}
		
		/// <summary>
		/// Becomes true only when the show tween completes and false only when the hide tween
		/// completes, so during a slide it still reports the previous state.
		/// </summary>
		public bool IsIndustriesSummaryVisible { get; set; }
		
		public bool ShouldIndustriesButtonBlinkWhenClosed
		{
			get 
			{
				return shouldIndustriesButtonBlinkWhenClosed;
			}
			
			// Button animations change here only if the summary is closed and the panel is not
			// tweening. In every other case the completion callbacks apply the flag when the slide
			// ends. For example, setting it to true while the popup is open changes nothing until
			// HideIndustriesSummaryComplete starts the blinking.
			set 
			{
				shouldIndustriesButtonBlinkWhenClosed = value;
				if (shouldIndustriesButtonBlinkWhenClosed)
				{
					if (!IsIndustriesSummaryVisible && !HOTween.IsTweening(transform))
					{
						// Start blinking the button highlight and the pointer behind the button
						IndustriesButton.GetComponentInChildren<ButtonHighlightComponent>().StartBlinking();
						IndustriesButton.GetComponentInChildren<DelayedPointerAnimation>().StartDelayedPointerAnimation();
					}
				}
				else
				{
					if (!IsIndustriesSummaryVisible && !HOTween.IsTweening(transform))
					{
						// Stop blinking the button highlight and the pointer behind the button
						IndustriesButton.GetComponentInChildren<ButtonHighlightComponent>().StopBlinking();
						IndustriesButton.GetComponentInChildren<DelayedPointerAnimation>().StopDelayedPointerAnimation();
					}
				}
			}
		}
		
		/// <summary>
		/// True from the start of a show or hide until the matching completion callback runs.
		/// </summary>
		public bool IsIndustriesSummaryAnimating { get; set; }
		
		public void ShowIndustriesSummary()
		{
			ShowIndustriesSummary(0f);
		}
		
		public void ShowIndustriesSummary(float delay)
		{
			ShowIndustriesSummary(delay, () => {});
		}

		/// <summary>
		/// The keyboard push and the fade run at once, and only the slide waits for the delay. The
		/// slide moves the panel to local y 300 and keeps x and z. ShowIndustriesSummaryComplete
		/// runs before the caller's onComplete, so the caller already sees
		/// IsIndustriesSummaryVisible as true.
		/// </summary>
		public void ShowIndustriesSummary(float delay, Action onComplete)
		{
			if (!IsIndustriesSummaryVisible)
			{
				KeyboardInputManager.PushViewToStack(this);
				FadeController.FadeIn(GameUIProperties.FadeAmountForPopups);
				
				IsIndustriesSummaryAnimating = true;
				HOTween.To(gameObject.transform, GameUIProperties.CardsSlideTime, new TweenParms().Prop("localPosition", new Vector3 (gameObject.transform.localPosition.x, 300f, gameObject.transform.localPosition.z)).Ease(EaseType.EaseInOutQuad).Delay(delay).OnComplete(delegate {
					ShowIndustriesSummaryComplete();
					onComplete();
				}));
			}
		}
		
		/// <summary>
		/// Mirrors the show path: pops from the keyboard stack, fades the backdrop out and slides
		/// to local y -160 with no delay. Visibility stays true until HideIndustriesSummaryComplete
		/// runs.
		/// </summary>
		public void HideIndustriesSummary()
		{
			if (IsIndustriesSummaryVisible)
			{
				KeyboardInputManager.PopViewFromStack(this);
				
				IsIndustriesSummaryAnimating = true;
				FadeController.FadeOut(0f);
				HOTween.To(gameObject.transform, GameUIProperties.CardsSlideTime, new TweenParms().Prop("localPosition", new Vector3 (gameObject.transform.localPosition.x, -160f, gameObject.transform.localPosition.z)).Ease(EaseType.EaseInOutQuad).OnComplete(HideIndustriesSummaryComplete));
			}
		}
		
		/// <summary>
		/// Only deactivates the given object. MakeAllIndustriesVisible is the way to bring back all
		/// five containers.
		/// </summary>
		public void MakeIndustryInvisible(GameObject industry)
		{
			industry.SetActive(false);
		}
		
		public void MakeAllIndustriesVisible()
		{
			CottonMillContainer.gameObject.SetActive(true);
			PortContainer.gameObject.SetActive(true);
			CoalMineContainer.gameObject.SetActive(true);
			IronWorksContainer.gameObject.SetActive(true);
			ShipyardContainer.gameObject.SetActive(true);
		}
		
		/// <summary>
		/// Each of the five blocks follows the same pattern. The player's top building of the type
		/// is fetched, and the container is enabled before SetIndustry so it starts from the active
		/// look. A building whose instance is -1 gets a greyed container. The progress bar shows
		/// instance out of the total for that tech level, or total out of total when instance is
		/// -1. For example, a total of 3 with instance 2 gives 2/3, and instance -1 gives 3/3.
		/// </summary>
		public void UpdateIndustries(Player player)
		{
			BrassInternals.CottonMill cottonMill = (BrassInternals.CottonMill)player.GetTopBuilding(typeof(BrassInternals.CottonMill));
			CottonMillContainer.EnableContainer();
			CottonMillContainer.SetIndustry(cottonMill);
			if (cottonMill.instance == -1) { CottonMillContainer.DisableContainer(); }
			// The total depends on the building's own tech level, so the bar's range can differ
			// between types and between calls.
			int total = BrassInternals.GameLogic.GetTotalNumberOfIndustriesOnTechLevel(typeof(BrassInternals.CottonMill), cottonMill.techLvl);
			int current = cottonMill.instance == -1 ? total : cottonMill.instance;
			cottonMillOverlay.SetupProgressBar(current, total);
			cottonMillOverlay.ShowProgressBarWithoutText(current, total);
			
			BrassInternals.Port port = (BrassInternals.Port)player.GetTopBuilding(typeof(BrassInternals.Port));
			PortContainer.EnableContainer();
			PortContainer.SetIndustry(port);
			if (port.instance == -1) { PortContainer.DisableContainer(); }
			total = BrassInternals.GameLogic.GetTotalNumberOfIndustriesOnTechLevel(typeof(BrassInternals.Port), port.techLvl);
			current = port.instance == -1 ? total : port.instance;
			portOverlay.SetupProgressBar(current, total);
			portOverlay.ShowProgressBarWithoutText(current, total);
			
			BrassInternals.CoalMine coalMine = (BrassInternals.CoalMine)player.GetTopBuilding(typeof(BrassInternals.CoalMine));
			CoalMineContainer.EnableContainer();
			CoalMineContainer.SetIndustry(coalMine);
			if (coalMine.instance == -1) { CoalMineContainer.DisableContainer(); }
			total = BrassInternals.GameLogic.GetTotalNumberOfIndustriesOnTechLevel(typeof(BrassInternals.CoalMine), coalMine.techLvl);
			current = coalMine.instance == -1 ? total : coalMine.instance;
			coalMineOverlay.SetupProgressBar(current, total);
			coalMineOverlay.ShowProgressBarWithoutText(current, total);
			
			BrassInternals.IronWorks ironWorks = (BrassInternals.IronWorks)player.GetTopBuilding(typeof(BrassInternals.IronWorks));
			IronWorksContainer.EnableContainer();
			IronWorksContainer.SetIndustry(ironWorks);
			if (ironWorks.instance == -1) { IronWorksContainer.DisableContainer(); }
			total = BrassInternals.GameLogic.GetTotalNumberOfIndustriesOnTechLevel(typeof(BrassInternals.IronWorks), ironWorks.techLvl);
			current = ironWorks.instance == -1 ? total : ironWorks.instance;
			ironWorksOverlay.SetupProgressBar(current, total);
			ironWorksOverlay.ShowProgressBarWithoutText(current, total);
			
			BrassInternals.Shipyard shipyard = (BrassInternals.Shipyard)player.GetTopBuilding(typeof(BrassInternals.Shipyard));
			ShipyardContainer.EnableContainer();
			ShipyardContainer.SetIndustry(shipyard);
			if (shipyard.instance == -1) { ShipyardContainer.DisableContainer(); }
			total = BrassInternals.GameLogic.GetTotalNumberOfIndustriesOnTechLevel(typeof(BrassInternals.Shipyard), shipyard.techLvl);
			current = shipyard.instance == -1 ? total : shipyard.instance;
			shipyardOverlay.SetupProgressBar(current, total);
			shipyardOverlay.ShowProgressBarWithoutText(current, total);
		}
		
		/// <summary>
		/// The handler is attached to each container's tk2dUIItem, so sender.gameObject is the
		/// clicked container itself.
		/// </summary>
		void OnIndustrySummaryClicked(tk2dUIItem sender)
		{
			IndustrySummaryClicked(sender.gameObject);
		}
		
		void HandleActionFinished (BrassInternals.Action action)
		{
		}
		
		/// <summary>
		/// Called through IKeyboardClosablePopup by the keyboard manager. It hides the popup like a
		/// normal close, including popping it from the stack.
		/// </summary>
		public void ClosePopupFromKeyboard() {
			HideIndustriesSummary();
		}
		
		#region Private Methods
		
		/// <summary>
		/// Child lookups are relative to this transform and use exact names. The button parts are
		/// found by absolute scene path. If any name changes, Find returns null and the following
		/// GetComponent throws a NullReferenceException.
		/// </summary>
		void PrepareReferences()
		{
			CottonMillContainer = gameObject.transform.Find("01. CottonMillContainer").GetComponent<ObjectContainerController>();
			PortContainer = gameObject.transform.Find("02. PortContainer").GetComponent<ObjectContainerController>();
			CoalMineContainer = gameObject.transform.Find("03. CoalMineContainer").GetComponent<ObjectContainerController>();
			IronWorksContainer = gameObject.transform.Find("04. IronWorksContainer").GetComponent<ObjectContainerController>();
			ShipyardContainer = gameObject.transform.Find("05. ShipyardContainer").GetComponent<ObjectContainerController>();
			
			cottonMillOverlay = gameObject.transform.Find("01. CottonMillOverlay").GetComponent<ObjectContainerOverlayController>();
			portOverlay = gameObject.transform.Find("02. PortOverlay").GetComponent<ObjectContainerOverlayController>();
			coalMineOverlay = gameObject.transform.Find("03. CoalMineOverlay").GetComponent<ObjectContainerOverlayController>();
			ironWorksOverlay = gameObject.transform.Find("04. IronWorksOverlay").GetComponent<ObjectContainerOverlayController>();
			shipyardOverlay = gameObject.transform.Find("05. ShipyardOverlay").GetComponent<ObjectContainerOverlayController>();
			
			IndustriesButton = GameObject.Find("/02_UI/GameSceneCamera/07. Anchor (LowerLeft)/Container/IndustriesButton");
			IndustriesButtonIcon = GameObject.Find("/02_UI/GameSceneCamera/07. Anchor (LowerLeft)/Container/IndustriesButton/ButtonBackgroundGraphic/Icon");
			IndustriesButtonText = GameObject.Find("/02_UI/GameSceneCamera/07. Anchor (LowerLeft)/Container/IndustriesButton/ButtonBackgroundGraphic/Text");
			IndustriesButtonTextIcon = GameObject.Find("/02_UI/GameSceneCamera/07. Anchor (LowerLeft)/Container/IndustriesButton/ButtonBackgroundGraphic/Text/Icon");
			
			FadeController = gameObject.transform.Find("FadeObject").GetComponent<FadeController>();
			KeyboardInputManager = GameObject.Find("00_Scene/KeyboardInputManager").GetComponent<KeyboardInputManager>();
		}
		
		/// <summary>
		/// All five containers share one handler, which tells them apart only by the sender's
		/// GameObject.
		/// </summary>
		void SetupEventHandlers()
		{
			CottonMillContainer.GetComponent<tk2dUIItem>().OnClickUIItem += OnIndustrySummaryClicked;
			PortContainer.GetComponent<tk2dUIItem>().OnClickUIItem += OnIndustrySummaryClicked;
			CoalMineContainer.GetComponent<tk2dUIItem>().OnClickUIItem += OnIndustrySummaryClicked;
			IronWorksContainer.GetComponent<tk2dUIItem>().OnClickUIItem += OnIndustrySummaryClicked;
			ShipyardContainer.GetComponent<tk2dUIItem>().OnClickUIItem += OnIndustrySummaryClicked;
		}

		void EnableDelegates()
		{
			BrassInternals.GameStateEvents.ActionFinished += HandleActionFinished;
		}
		
		void DisableDelegates()
		{
			BrassInternals.GameStateEvents.ActionFinished -= HandleActionFinished;
		}
	
		/// <summary>
		/// Hides every overlay element; UpdateIndustries later shows the progress bars.
		/// </summary>
		void SetupOverlays()
		{
			cottonMillOverlay.HideAll();
			portOverlay.HideAll();
			coalMineOverlay.HideAll();
			ironWorksOverlay.HideAll();
			shipyardOverlay.HideAll();
		}
		
		/// <summary>
		/// Runs when the slide-up finishes. Blinking is stopped here because the flag setter skips
		/// button changes while the panel is tweening or open. The button then fades its icon out,
		/// turns its text red and shows the text icon, each over IconFadeTime.
		/// </summary>
		void ShowIndustriesSummaryComplete()
		{
			IsIndustriesSummaryVisible = true;
			IsIndustriesSummaryAnimating = false;
			
			if (ShouldIndustriesButtonBlinkWhenClosed)
			{
				// Stop blinking the button highlight and the pointer behind the button
				IndustriesButton.GetComponentInChildren<ButtonHighlightComponent>().StopBlinking();
				IndustriesButton.GetComponentInChildren<DelayedPointerAnimation>().StopDelayedPointerAnimation();
			}
			
			//Set the states of the button.
			HOTween.To(IndustriesButtonIcon.GetComponent<tk2dSprite>(), GameUIProperties.IconFadeTime, new TweenParms().Prop("color", GameUIProperties.TransparentColor).Ease(EaseType.EaseInOutQuad));
			HOTween.To(IndustriesButtonText.GetComponent<tk2dTextMesh>(), GameUIProperties.IconFadeTime, new TweenParms().Prop("color", GameUIProperties.RedTextColor).Ease(EaseType.EaseInOutQuad));
			HOTween.To(IndustriesButtonTextIcon.GetComponent<tk2dSprite>(), GameUIProperties.IconFadeTime, new TweenParms().Prop("color", GameUIProperties.NormalColor).Ease(EaseType.EaseInOutQuad));
		}
		
		/// <summary>
		/// Runs when the slide-down finishes. It restarts blinking if the flag is set and fades the
		/// button back to the colours Awake assigns.
		/// </summary>
		void HideIndustriesSummaryComplete()
		{
			IsIndustriesSummaryVisible = false;
			IsIndustriesSummaryAnimating = false;
			
			if (ShouldIndustriesButtonBlinkWhenClosed)
			{
				// Start blinking the button highlight and the pointer behind the button
				IndustriesButton.GetComponentInChildren<ButtonHighlightComponent>().StartBlinking();
				IndustriesButton.GetComponentInChildren<DelayedPointerAnimation>().StartDelayedPointerAnimation();
			}
			
			//Set the states of the button back to default.
			HOTween.To(IndustriesButtonIcon.GetComponent<tk2dSprite>(), GameUIProperties.IconFadeTime, new TweenParms().Prop("color", GameUIProperties.NormalColor).Ease(EaseType.EaseInOutQuad));
			HOTween.To(IndustriesButtonText.GetComponent<tk2dTextMesh>(), GameUIProperties.IconFadeTime, new TweenParms().Prop("color", GameUIProperties.TransparentColor).Ease(EaseType.EaseInOutQuad));
			HOTween.To(IndustriesButtonTextIcon.GetComponent<tk2dSprite>(), GameUIProperties.IconFadeTime, new TweenParms().Prop("color", GameUIProperties.TransparentColor).Ease(EaseType.EaseInOutQuad));
		}
		#endregion
	}
}

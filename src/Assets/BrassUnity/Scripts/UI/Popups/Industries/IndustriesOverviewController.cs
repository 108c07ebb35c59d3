/*
 * Shows a popup summarising a player's top building for each of five industry types, each with a
 * progress bar for its current tech level. Awake builds a fixed row of container and overlay
 * pairs. Show fills them for the given player, fades in and tweens the popup from a point derived
 * from the caller's world position to visiblePosition. Hide fades out and tweens it back while
 * shrinking it. IsVisible flips at the start of each call, and the completion events fire when
 * each tween ends.
 */
using System;
using Holoville.HOTween;
using UnityEngine;

namespace BrassUnity
{
	public class IndustriesOverviewController : MonoBehaviour, IKeyboardClosablePopup
	{
		// Events
		public event Action ShowComplete = delegate {};
		public event Action HideComplete = delegate {};

		/// <summary>
		/// Set at the start of Show and Hide rather than when the tweens end, so repeated calls
		/// during an animation are ignored.
		/// </summary>
		public bool IsVisible { get; private set; }

		// Unity serialized
		[SerializeField]
		private GameObject containerPrefab;
		[SerializeField]
		private GameObject overlayPrefab;
		/// <summary>
		/// Target local position on Show; its z is also copied into hiddenPosition.
		/// </summary>
		[SerializeField]
		private Vector3 visiblePosition;
		/// <summary>
		/// Local position of the middle slot, index 2; the other slots shift along x by
		/// containerSpacing per index.
		/// </summary>
		[SerializeField]
		private Vector3 containerStartPosition;
		[SerializeField]
		private int containerSpacing;
		/// <summary>
		/// Applied to every container and overlay.
		/// </summary>
		[SerializeField]
		private Vector3 containerScale;

		// references
		private ObjectContainerController cottonMillContainer;
		private ObjectContainerOverlayController cottonMillOverlay;
		private ObjectContainerController portContainer;
		private ObjectContainerOverlayController portOverlay;
		private ObjectContainerController coalMineContainer;
		private ObjectContainerOverlayController coalMineOverlay;  
		private ObjectContainerController ironWorksContainer;
		private ObjectContainerOverlayController ironWorksOverlay;   
		private ObjectContainerController shipyardContainer;
		private ObjectContainerOverlayController shipyardOverlay;   

		private Transform popup;
		private FadeController fadeController;
		private tk2dTextMesh title;
		private tk2dBaseSprite playerIcon;
        private KeyboardInputManager KeyboardInputManager;

		// local variables
		private Vector3 hiddenPosition;
		private const int containerCount = 5; // ideally this is somehow retrieved from the BrassInternals, but static info

		#region Unity functions

		/// <summary>
		/// The popup is built in Awake so its slots exist before any Show call.
		/// </summary>
		private void Awake()
		{
			PrepareReferences();
			CreatePopup();
		}

		private void Start()
		{
			popup.localPosition = hiddenPosition;
			this.IsVisible = false;
		}

		#endregion

		#region Public

		/// <summary>
		/// Ignored while visible. Slots are filled before the tween, so they are ready as the popup
		/// grows. The popup first jumps to the origin point, then one tween scales it to one and
		/// moves it to visiblePosition.
		/// </summary>
		public void Show(Player player, Vector3 originPosition)
		{
			if(IsVisible == false)
			{
                KeyboardInputManager.PushViewToStack(this);

				SetupForPlayer(player);

				// this.hiddenPosition gets recalculated
				// this.visiblePosition is not recalculated
				RecalculateHiddenPosition(originPosition);

				IsVisible = true;
				fadeController.FadeIn(GameUIProperties.FadeAmountForPopups);
				HOTween.To(popup, GameUIProperties.GenericPopupShowTime, 
					new TweenParms()				
					.Prop("localScale", Vector3.one)
					.Prop("localPosition", visiblePosition)
					.Ease(EaseType.EaseOutCubic)						
					.OnComplete(() => {
						ShowCompleteHandler();
					}));
			}
		}

		/// <summary>
		/// Shrinks the popup to zero scale while it returns to the origin point computed by the
		/// last Show.
		/// </summary>
		public void Hide()
		{
			if(IsVisible)
			{
                KeyboardInputManager.PopViewFromStack(this);

				IsVisible = false;
				fadeController.FadeOut(0.0f);
				HOTween.To(popup, GameUIProperties.GenericPopupShowTime,
					new TweenParms()
					.Prop("localScale", Vector3.zero)
					.Prop("localPosition", hiddenPosition)
					.Ease(EaseType.EaseOutCubic)						
					.OnComplete(() => {
						HideCompleteHandler();
					}));
			}
		}

		public void ClosePopupFromKeyboard()
		{
			Hide();
		}

		#endregion

		#region Private

		// Prepare references to objects and components created in scene file at game launch
		private void PrepareReferences()
		{
			popup = transform.Find("Popup");
			fadeController = transform.Find("Fade").GetComponent<FadeController>();
			title = popup.Find("Title").GetComponent<tk2dTextMesh>();
			playerIcon = popup.Find("PlayerIcon").GetComponent<tk2dBaseSprite>();

            KeyboardInputManager = GameObject.Find("00_Scene/KeyboardInputManager").GetComponent<KeyboardInputManager>();
		}

		/// <summary>
		/// Converts a world position into the popup's parent space by setting the world position
		/// and reading the local one back. z is replaced so only x and y animate; e.g. local (40,
		/// -120, 5) with a visible z of -10 becomes (40, -120, -10).
		/// </summary>
		private void RecalculateHiddenPosition(Vector3 originPosition)
		{
			popup.position = originPosition;
			hiddenPosition = popup.localPosition;
			hiddenPosition.z = visiblePosition.z;

			popup.localPosition = hiddenPosition;
		}

		#endregion

		#region Creating popup UI

		private void CreatePopup()
		{
			cottonMillContainer = CreateContainer(0);
			cottonMillOverlay = CreateOverlay(0);

			portContainer = CreateContainer(1);
			portOverlay = CreateOverlay(1);

			coalMineContainer = CreateContainer(2);
			coalMineOverlay = CreateOverlay(2);

			ironWorksContainer = CreateContainer(3);
			ironWorksOverlay = CreateOverlay(3);

			shipyardContainer = CreateContainer(4);
			shipyardOverlay = CreateOverlay(4);		   
		}

		/// <summary>
		/// With containerSpacing 150, index 0 sits 300 left of containerStartPosition, index 2 on
		/// it and index 4 300 to the right; touch is turned off.
		/// </summary>
		private ObjectContainerController CreateContainer(int index)
		{
			GameObject container = (GameObject) Instantiate(containerPrefab, Vector3.zero, Quaternion.identity);
			container.transform.parent = popup;
			container.transform.localScale = containerScale;
			Vector3 position = containerStartPosition;
			position.x += (float)(index - 2) * containerSpacing;
			container.transform.localPosition = position;
			ObjectContainerController controller = container.GetComponent<ObjectContainerController>();
            controller.DisableTouch();

			return controller;
		}

		/// <summary>
		/// Uses the same placement as CreateContainer, so each overlay lies over its container; all
		/// overlay elements stay hidden until a setup call.
		/// </summary>
		private ObjectContainerOverlayController CreateOverlay(int index)
		{
			GameObject container = (GameObject) Instantiate(overlayPrefab, Vector3.zero, Quaternion.identity);
			container.transform.parent = popup;
			container.transform.localScale = containerScale;
			Vector3 position = containerStartPosition;
			position.x += (float)(index - 2) * containerSpacing;
			container.transform.localPosition = position;
			ObjectContainerOverlayController controller = container.GetComponent<ObjectContainerOverlayController>();
			controller.HideAll();

			return controller;			
		}
		#endregion

		/// <summary>
		/// Each setup casts GetTopBuilding's result to its concrete type and reads its fields, so a
		/// matching non-null building is required for all five types.
		/// </summary>
		private void SetupForPlayer(Player player)
		{
			playerIcon.SetSprite(UIHelper.GetPlayerAvatarImageName(player));

			SetupTitleForPlayer(player); 
			SetupCottonMill(player);
			SetupPort(player);
			SetupCoalMine(player);
			SetupIronWorks(player);
			SetupShipyard(player);
		}

		private void SetupTitleForPlayer(Player player)
		{
			title.text = Language.Get("INDUSTRIES_OVERVIEW_TITLE", "Game");
		}

		/// <summary>
		/// The same pattern appears in all five setups: total is the industry count on the top
		/// building's level and partial is its instance. instance -1 shows a full bar, while
		/// instance 1 of 3 shows 1/3.
		/// </summary>
		private void SetupCottonMill(Player player)
		{
			BrassInternals.CottonMill topCottonMill = (BrassInternals.CottonMill) player.GetTopBuilding(typeof(BrassInternals.CottonMill));
			cottonMillContainer.SetIndustry(topCottonMill);

			int total = BrassInternals.GameLogic.GetTotalNumberOfIndustriesOnTechLevel(typeof(BrassInternals.CottonMill), topCottonMill.techLvl);
			int partial = topCottonMill.instance != -1 ? topCottonMill.instance : total;
			cottonMillOverlay.SetupProgressBar(partial, total);
			cottonMillOverlay.ShowProgressBar(partial, total);
		}

		private void SetupPort(Player player)
		{
			BrassInternals.Port topPort = (BrassInternals.Port) player.GetTopBuilding(typeof(BrassInternals.Port));
			portContainer.SetIndustry(topPort);

			int total = BrassInternals.GameLogic.GetTotalNumberOfIndustriesOnTechLevel(typeof(BrassInternals.Port), topPort.techLvl);
			int partial = topPort.instance != -1 ? topPort.instance : total;
			portOverlay.SetupProgressBar(partial, total);
			portOverlay.ShowProgressBar(partial, total);
		}

		private void SetupCoalMine(Player player)
		{
			BrassInternals.CoalMine topCoalMine = (BrassInternals.CoalMine) player.GetTopBuilding(typeof(BrassInternals.CoalMine));
			coalMineContainer.SetIndustry(topCoalMine);

			int total = BrassInternals.GameLogic.GetTotalNumberOfIndustriesOnTechLevel(typeof(BrassInternals.CoalMine), topCoalMine.techLvl);
			int partial = topCoalMine.instance != -1 ? topCoalMine.instance : total;        
			coalMineOverlay.SetupProgressBar(partial, total);
			coalMineOverlay.ShowProgressBar(partial, total);
		}

		private void SetupIronWorks(Player player)
		{
			BrassInternals.IronWorks topIronWorks = (BrassInternals.IronWorks) player.GetTopBuilding(typeof(BrassInternals.IronWorks));
			ironWorksContainer.SetIndustry(topIronWorks);

			int total = BrassInternals.GameLogic.GetTotalNumberOfIndustriesOnTechLevel(typeof(BrassInternals.IronWorks), topIronWorks.techLvl);
			int partial = topIronWorks.instance != -1 ? topIronWorks.instance : total;
			ironWorksOverlay.SetupProgressBar(partial,total);
			ironWorksOverlay.ShowProgressBar(partial, total);
		}

		private void SetupShipyard(Player player)
		{
			BrassInternals.Shipyard topShipyard = (BrassInternals.Shipyard) player.GetTopBuilding(typeof(BrassInternals.Shipyard));
			shipyardContainer.SetIndustry(topShipyard);

			int total = BrassInternals.GameLogic.GetTotalNumberOfIndustriesOnTechLevel(typeof(BrassInternals.Shipyard), topShipyard.techLvl);
			int partial = topShipyard.instance != -1 ? topShipyard.instance : total;
			shipyardOverlay.SetupProgressBar(partial, total);
			shipyardOverlay.ShowProgressBar(partial, total);
		}

		#region Completion handlers

		/// <summary>
		/// Relays the end of the show tween to ShowComplete listeners; HideCompleteHandler does the
		/// same for HideComplete.
		/// </summary>
		private void ShowCompleteHandler()
		{
			ShowComplete();
		}

		private void HideCompleteHandler()
		{
			HideComplete();
		}

		#endregion
	}
}

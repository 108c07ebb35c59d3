/*
 * Shows a rulebook popup with five tabbed sections, each a scrollable area filled with prefab
 * items that are laid out in Start. Start stacks each section's items vertically by their measured
 * heights, then selects the Introduction tab. Each tab handler resets the other four tab buttons,
 * activates only its own area, pushes that area onto the keyboard input stack while popping the
 * other four, and sets its scroll value to (0, -0.5). Showing the popup pushes the Introduction
 * area, and hiding pops all five, so whichever area was last pushed is removed.
 */
using UnityEngine;

namespace BrassUnity
{
	public class RulebookView : GenericPopupController
	{
		[SerializeField]
		GameObject[] IntroductionContentPrefabs;
		[SerializeField]
		GameObject[] IndustriesContentPrefabs;
		[SerializeField]
		GameObject[] MechanicsContentPrefabs;
		[SerializeField]
		GameObject[] ActionsContentPrefabs;
		[SerializeField]
		GameObject[] StrategyContentPrefabs;

		[SerializeField]
		ScrollableAreaComponent ScrollableAreaIntroduction;
		[SerializeField]
		ScrollableAreaComponent ScrollableAreaIndustries;
		[SerializeField]
		ScrollableAreaComponent ScrollableAreaMechanics;
		[SerializeField]
		ScrollableAreaComponent ScrollableAreaActions;
		[SerializeField]
		ScrollableAreaComponent ScrollableAreaStrategy;

		[SerializeField]
		ButtonDownPressComponent IntroductionButton;
		[SerializeField]
		ButtonDownPressComponent IndustriesButton;
		[SerializeField]
		ButtonDownPressComponent MechanicsButton;
		[SerializeField]
		ButtonDownPressComponent ActionsButton;
		[SerializeField]
		ButtonDownPressComponent StrategyButton;

		[SerializeField]
		ScrollbarFader ScrollbarFader;

		MainMenuView MainMenuView;
		KeyboardInputManager Input { get { return KeyboardInputManager; } }
		/// <summary>
		/// Running y cursor used only by AlignContent; it is reset to 0 at the start of each call.
		/// </summary>
		float PositionY;
		Bounds TextBounds;
		/// <summary>
		/// Gap added after every item; being negative, it widens the downward spacing.
		/// </summary>
		float Offset = -50f;

		/// <summary>
		/// Lays items out top-down from y = 0, each one below the previous by its height plus the
		/// 50-unit gap, then shifts the whole column by -yOffset. Example: heights 100 and 40 give
		/// y 0 and -150; with yOffset -1000 they end at 1000 and 850. x is kept and z is set to 0.
		/// </summary>
		private void AlignContent(GameObject[] ContentPrefabs, float yOffset)
		{
			PositionY = 0f;

			for (int k = 0; k < ContentPrefabs.Length; ++k)
			{
				var contentPrefab = ContentPrefabs[k];

				contentPrefab.transform.localPosition = new Vector3(contentPrefab.transform.localPosition.x, PositionY, 0);

				var contentPrefabTextMesh = contentPrefab.GetComponent<tk2dTextMesh>();
				var contentPrefabSprite = contentPrefab.GetComponent<tk2dSprite>();
				var contentPrefabSlicedSprite = contentPrefab.GetComponent<tk2dSlicedSprite>();

				// Height comes from the first of text mesh, sprite or sliced sprite that the item
				// carries; an item with none of them advances by the gap alone.
				if (contentPrefabTextMesh != null)
				{
					contentPrefabTextMesh.textKeySheet = contentPrefabTextMesh.textKeySheet;

					// Text height is estimated from the string itself rather than read from a
					// built mesh.
					TextBounds = contentPrefabTextMesh.GetEstimatedMeshBoundsForString(contentPrefabTextMesh.text);
					PositionY -= TextBounds.size.y;
				}
				else if (contentPrefabSprite != null)
				{
					PositionY -= contentPrefabSprite.GetBounds().size.y;
				}
				else if (contentPrefabSlicedSprite != null)
				{
					PositionY -= contentPrefabSlicedSprite.GetBounds().size.y;
				}

				PositionY += Offset;
			}

			// The shift runs in a second pass, so the stacking above always starts from 0.
			foreach (var contentPrefab in ContentPrefabs)
			{
				contentPrefab.transform.localPosition = new Vector3(contentPrefab.transform.localPosition.x, contentPrefab.transform.localPosition.y - yOffset, 0);
			}
		}

		private void Awake()
		{
			PrepareReferences();
		}

		private void Start()
		{
			// Each section gets its own shift, passed straight through to AlignContent.
			AlignContent(IntroductionContentPrefabs, -1000f);
			AlignContent(IndustriesContentPrefabs, -1700f);
			AlignContent(MechanicsContentPrefabs, -2350f);
			AlignContent(ActionsContentPrefabs, -3700f);
			AlignContent(StrategyContentPrefabs, -1250f);

			// Introduction is the first tab shown: its button is pressed and highlighted, and its
			// area gets the same scroll value the tab handlers set.
			IntroductionButton.ButtonDown();
			IntroductionButton.HighlightEnable();
			ScrollableAreaIntroduction.ValueWithClamp = new Vector2(0f, -0.5f);
		}

		// Popup methods
		public override void ShowPopupBySlidingFromRight()
		{
			base.ShowPopupBySlidingFromRight();
			// Only the Introduction area is pushed here, after the base show.
			Input.PushScrollableAreaComponentToStack(ScrollableAreaIntroduction);
			ScrollbarFader.ShowScrollbar();
		}

		public override void HidePopup()
		{
			// All five areas are popped, so whichever tab's area was pushed is removed.
			Input.PopScrollableAreaComponentFromStack(ScrollableAreaIntroduction);
			Input.PopScrollableAreaComponentFromStack(ScrollableAreaIndustries);
			Input.PopScrollableAreaComponentFromStack(ScrollableAreaMechanics);
			Input.PopScrollableAreaComponentFromStack(ScrollableAreaActions);
			Input.PopScrollableAreaComponentFromStack(ScrollableAreaStrategy);
			base.HidePopup();
		}

		/// <summary>
		/// Shows the Introduction area and resets the other four tab buttons.
		/// </summary>
		public void OnOverviewClick()
		{
			IndustriesButton.ResetButton();
			MechanicsButton.ResetButton();
			ActionsButton.ResetButton();
			StrategyButton.ResetButton();

			ScrollableAreaIntroduction.gameObject.SetActive(true);
			ScrollableAreaIndustries.gameObject.SetActive(false);
			ScrollableAreaMechanics.gameObject.SetActive(false);
			ScrollableAreaActions.gameObject.SetActive(false);
			ScrollableAreaStrategy.gameObject.SetActive(false);

			// The shown area is pushed and the four hidden ones popped, so keyboard scrolling
			// targets the visible area.
			Input.PushScrollableAreaComponentToStack(ScrollableAreaIntroduction);
			Input.PopScrollableAreaComponentFromStack(ScrollableAreaIndustries);
			Input.PopScrollableAreaComponentFromStack(ScrollableAreaMechanics);
			Input.PopScrollableAreaComponentFromStack(ScrollableAreaActions);
			Input.PopScrollableAreaComponentFromStack(ScrollableAreaStrategy);
			ScrollableAreaIntroduction.ValueWithClamp = new Vector2(0f, -0.5f);

			ScrollbarFader.ShowScrollbar();
		}

		public void OnIndustriesClick()
		{
			IntroductionButton.ResetButton();
			MechanicsButton.ResetButton();
			ActionsButton.ResetButton();
			StrategyButton.ResetButton();

			ScrollableAreaIntroduction.gameObject.SetActive(false);
			ScrollableAreaIndustries.gameObject.SetActive(true);
			ScrollableAreaMechanics.gameObject.SetActive(false);
			ScrollableAreaActions.gameObject.SetActive(false);
			ScrollableAreaStrategy.gameObject.SetActive(false);

			Input.PopScrollableAreaComponentFromStack(ScrollableAreaIntroduction);
			Input.PushScrollableAreaComponentToStack(ScrollableAreaIndustries);
			Input.PopScrollableAreaComponentFromStack(ScrollableAreaMechanics);
			Input.PopScrollableAreaComponentFromStack(ScrollableAreaActions);
			Input.PopScrollableAreaComponentFromStack(ScrollableAreaStrategy);
			ScrollableAreaIndustries.ValueWithClamp = new Vector2(0f, -0.5f);

			ScrollbarFader.ShowScrollbar();
		}

		/// <summary>
		/// Shows the Mechanics area and resets the other four tab buttons.
		/// </summary>
		public void OnSetupClick()
		{
			IntroductionButton.ResetButton();
			IndustriesButton.ResetButton();
			ActionsButton.ResetButton();
			StrategyButton.ResetButton();

			ScrollableAreaActions.gameObject.SetActive(false);
			ScrollableAreaStrategy.gameObject.SetActive(false);
			ScrollableAreaIntroduction.gameObject.SetActive(false);
			ScrollableAreaIndustries.gameObject.SetActive(false);
			ScrollableAreaMechanics.gameObject.SetActive(true);

			Input.PopScrollableAreaComponentFromStack(ScrollableAreaIntroduction);
			Input.PopScrollableAreaComponentFromStack(ScrollableAreaIndustries);
			Input.PushScrollableAreaComponentToStack(ScrollableAreaMechanics);
			Input.PopScrollableAreaComponentFromStack(ScrollableAreaActions);
			Input.PopScrollableAreaComponentFromStack(ScrollableAreaStrategy);
			ScrollableAreaMechanics.ValueWithClamp = new Vector2(0f, -0.5f);

			ScrollbarFader.ShowScrollbar();
		}

		/// <summary>
		/// Shows the Actions area and resets the other four tab buttons.
		/// </summary>
		public void OnGameplayClick()
		{
			IntroductionButton.ResetButton();
			IndustriesButton.ResetButton();
			MechanicsButton.ResetButton();
			StrategyButton.ResetButton();

			ScrollableAreaStrategy.gameObject.SetActive(false);
			ScrollableAreaIntroduction.gameObject.SetActive(false);
			ScrollableAreaIndustries.gameObject.SetActive(false);
			ScrollableAreaMechanics.gameObject.SetActive(false);
			ScrollableAreaActions.gameObject.SetActive(true);

			Input.PopScrollableAreaComponentFromStack(ScrollableAreaIntroduction);
			Input.PopScrollableAreaComponentFromStack(ScrollableAreaIndustries);
			Input.PopScrollableAreaComponentFromStack(ScrollableAreaMechanics);
			Input.PushScrollableAreaComponentToStack(ScrollableAreaActions);
			Input.PopScrollableAreaComponentFromStack(ScrollableAreaStrategy);
			ScrollableAreaActions.ValueWithClamp = new Vector2(0f, -0.5f);

			ScrollbarFader.ShowScrollbar();
		}

		/// <summary>
		/// Shows the Strategy area and resets the other four tab buttons.
		/// </summary>
		public void OnBrasspediaClick()
		{
			IntroductionButton.ResetButton();
			IndustriesButton.ResetButton();
			ActionsButton.ResetButton();
			MechanicsButton.ResetButton();

			ScrollableAreaIntroduction.gameObject.SetActive(false);
			ScrollableAreaIndustries.gameObject.SetActive(false);
			ScrollableAreaMechanics.gameObject.SetActive(false);
			ScrollableAreaActions.gameObject.SetActive(false);
			ScrollableAreaStrategy.gameObject.SetActive(true);

			Input.PopScrollableAreaComponentFromStack(ScrollableAreaIntroduction);
			Input.PopScrollableAreaComponentFromStack(ScrollableAreaIndustries);
			Input.PopScrollableAreaComponentFromStack(ScrollableAreaMechanics);
			Input.PopScrollableAreaComponentFromStack(ScrollableAreaActions);
			Input.PushScrollableAreaComponentToStack(ScrollableAreaStrategy);
			ScrollableAreaStrategy.ValueWithClamp = new Vector2(0f, -0.5f);

			ScrollbarFader.ShowScrollbar();
		}

		/// <summary>
		/// Subscribes the close handler before running the base preparation; needs an active scene
		/// object named 01_UI that carries MainMenuView.
		/// </summary>
		private void PrepareReferences()
		{
			MainMenuView = GameObject.Find("01_UI").GetComponent<MainMenuView>();
			CloseClicked += () =>
			{
				MainMenuView.OnBackClicked();
			};

			base.PrepareReferences();
		}
	}
}

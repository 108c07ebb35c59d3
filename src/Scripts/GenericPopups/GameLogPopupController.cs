/*
 * Shows the game's action log. Awake instantiates the action-list prefab under a placeholder. Each
 * show refreshes the list and pushes its scrollable area onto the keyboard input stack, and each
 * hide pops it again. Clicking close calls GameplayView.HideGameLog instead of hiding the popup
 * directly.
 */
using UnityEngine;

namespace BrassUnity
{
    /// <summary>
    /// Controls the Game Log Popup.
    /// </summary>
    public class GameLogPopupController : GenericPopupController
    {
        // Prefabs.
        public GameObject ActionListPrefab;

        // References.
        private GameObject ActionListPlaceholder;
        /// <summary>
        /// Set once the action list has been instantiated in CreateActionList. Show and hide both
        /// use its scrollable area.
        /// </summary>
        private ActionListController ActionListController;
        private GameplayView GameplayView;

        // ----------------------------------------------------------------------
        /// <summary>
        /// Awake.
        /// </summary>
        void Awake()
        {
            PrepareReferences();
            CreateActionList();
        }

        /// <summary>
        /// Show popup.
        /// </summary>
        public override void ShowPopup()
        {
            // The start location is reassigned on every show, replacing any other value before the
            // base show runs.
            StartLocation = new Vector3(472f, 344f, 0f);

            UpdateGameLog();
            // Every show pushes this component once and HidePopup pops the same one, so show and
            // hide calls have to stay paired to keep the stack balanced.
            KeyboardInputManager.PushScrollableAreaComponentToStack(ActionListController.ScrollableAreaComponent);

            base.ShowPopup(
                delegate { }
                );
        }

        /// <summary>
        /// Hide popup.
        /// </summary>
        public override void HidePopup()
        {
            KeyboardInputManager.PopScrollableAreaComponentFromStack(ActionListController.ScrollableAreaComponent);

            base.HidePopup();
        }

        /// <summary>
        /// Switch orientation.
        /// </summary>
        public void SwitchOrientation()
        {
        }

        // ----------------------------------------------------------------------
        /// <summary>
        /// Prepare references.
        /// </summary>
        protected override void PrepareReferences()
        {
            base.PrepareReferences();

            ActionListPlaceholder = gameObject.transform.Find("Popup/ActionListPlaceholder").gameObject;
            // Searches the whole scene for an object named 02_UI. If it is absent, GetComponent
            // throws during Awake.
            GameplayView = GameObject.Find("02_UI").GetComponent<GameplayView>();

            // The handler is added each time PrepareReferences runs. Here that is once, from
            // Awake.
            CloseClicked += delegate
            {
                GameplayView.HideGameLog();
            };
        }

        /// <summary>
        /// Create and prepare action list.
        /// </summary>
        private void CreateActionList()
        {
            // Action list.
            GameObject actionList = Instantiate(ActionListPrefab);
            actionList.name = "ActionList";
            // The parent is set first so that the following position and scale are relative to the
            // placeholder.
            actionList.transform.parent = ActionListPlaceholder.transform;
            actionList.transform.localPosition = Vector3.zero;
            actionList.transform.localScale = Vector3.one;

            // This lookup relies on the name ActionList assigned above. Renaming either one breaks
            // the lookup.
            ActionListController = gameObject.transform.Find("Popup/ActionListPlaceholder/ActionList").GetComponent<ActionListController>();
        }

        /// <summary>
        /// Update game log.
        /// </summary>
        private void UpdateGameLog()
        {
            UpdateActionList();
        }

        /// <summary>
        /// Update action list.
        /// </summary>
        private void UpdateActionList()
        {
            ActionListController.UpdateActionList();
        }
    }
}

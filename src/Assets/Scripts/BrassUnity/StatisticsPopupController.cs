/*
 * Shows a popup with a line graph of each player's snapshots over the turns, one at a time for
 * income, cash or victory points. Show stores the snapshot logs, creates the graph series once,
 * pushes the popup onto the keyboard view stack, fades the background and tweens the popup from
 * the caller's origin to visiblePosition. When that tween completes, the income graph is built and
 * ShowComplete is raised. The graph buttons rebuild the graph from the stored logs with a
 * different value selector. Hide pops the view and shrinks the popup back to the origin.
 */
using System.Collections.Generic;
using BrassInternals;
using UnityEngine;
using System;
using Holoville.HOTween;
using Action = System.Action;

namespace BrassUnity
{
    public class StatisticsPopupController : InfoPopupController
    {
        [SerializeField]
        private Vector3 visiblePosition;
        private KeyboardInputManager keyboardInputManager;

        private Transform popup;

        private FadeController fadeController;
        private WMG_Axis_Graph graph;
        private tk2dTextMesh graphTitle;

        private ButtonDownPressComponent buildIncomeButton;
        private ButtonDownPressComponent buildCashButton;
        private ButtonDownPressComponent buildVictoryPointsButton;

        /// <summary>
        /// Recomputed on each Show from the origin position, so the popup grows out of, and shrinks
        /// back into, the point it was opened from.
        /// </summary>
        private Vector3 hiddenPosition;

        /// <summary>
        /// The series are created only once. Their count is fixed by the number of players in the
        /// first logs shown, so later logs must not hold more players than that.
        /// </summary>
        private bool isInitialized;

        private Dictionary<Player, List<PlayerSnapshot>> lastSnapshotLogs;
        private WMG_Series[] series;

        /// <summary>
        /// Upper limit on the number of y-axis ticks.
        /// </summary>
        private const int defaultTicksCount = 7;

        #region Callbacks

        public Action ShowComplete = delegate {
            // default empty handler for running via editor
        };

        public Action HideComplete = delegate {
            // default empty handler for running via editor
        };

        #endregion

        #region Unity events

        private void Awake()
        {
            PrepareReferences();
        }

        private void Start ()
        {
            // hiddenPosition still has its default value here, so the popup rests there until the
            // first Show recomputes it.
            popup.localPosition = hiddenPosition;
            IsVisible = false;
            isInitialized = false;
        }

        #endregion

        #region Public methods and properties

        public bool IsVisible { get; private set; }

        public void Show(Dictionary<Player, List<PlayerSnapshot>> snapshotLogs, Vector3 originPosition)
        {
            lastSnapshotLogs = snapshotLogs;

            // Initialize must run after lastSnapshotLogs is set, because it sizes the series from
            // the player count.
            if (!isInitialized)
            {
                Initialize();
            }

            // Calling Show while already visible only replaces the stored logs. The graph is
            // redrawn only when a graph button is pressed.
            if (!IsVisible)
            {
				keyboardInputManager.PushViewToStack(this);
				// Must come before the tween, because the tween starts from the popup's current
				// local position.
				RecalculateHiddenPosition(originPosition);
                IsVisible = true;
                fadeController.FadeIn(GameUIProperties.FadeAmountForPopups);

                HOTween.To(popup, GameUIProperties.GenericPopupShowTime,
                    new TweenParms()
                        .Prop("localScale", Vector3.one)
                        .Prop("localPosition", visiblePosition)
                        .Ease(EaseType.EaseInOutQuad)
                        .OnComplete(ShowCompleteHandler));
            }
        }

        public void Hide()
        {
            // The IsVisible guard keeps the pushes and pops on the keyboard view stack paired.
            if (IsVisible)
            {
                IsVisible = false;
                fadeController.FadeOut(0f);
				keyboardInputManager.PopViewFromStack (this);

				HOTween.To(popup, GameUIProperties.GenericPopupShowTime, 
                    new TweenParms()
					    .Prop("localScale", Vector3.zero)
					    .Prop("localPosition", hiddenPosition)
						.Ease(EaseType.EaseInOutQuad)
                        .OnComplete(HideCompleteHandler));
            }
        }

        /// <summary>
        /// Shows the income button as pressed, because this path does not come from a button press.
        /// </summary>
        public void BuildDefaultGraph()
        {
            EnableButtonPress(buildIncomeButton);
            BuildIncomeGraph();
        }

        /// <summary>
        /// Resets the other two buttons so that only one graph button appears pressed.
        /// </summary>
        public void BuildIncomeGraph()
        {
            buildCashButton.ResetButton();
            buildVictoryPointsButton.ResetButton();
            graphTitle.text = Language.Get("STATISTICS_INCOME_GRAPH_TITLE", "Game");
            BuildGraph(snapshot => snapshot.Income);
        }

        public void BuildCashGraph()
        {
            buildIncomeButton.ResetButton();
            buildVictoryPointsButton.ResetButton();
            graphTitle.text = Language.Get("STATISTICS_CASH_GRAPH_TITLE", "Game");
            BuildGraph(snapshot => snapshot.Cash);
        }

        public void BuildVictoryPointsGraph()
        {
            buildIncomeButton.ResetButton();
            buildCashButton.ResetButton();
            graphTitle.text = Language.Get("STATISTICS_VP_GRAPH_TITLE", "Game");
            BuildGraph(snapshot => snapshot.VictoryPoints);
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Each dictionary entry gets the next series and has its color reapplied, so the series a
        /// player uses follows the dictionary's enumeration order. The x-axis is sized from the
        /// first player's snapshot count. Each point is (turn index, selected value); for example,
        /// 5 snapshots give x values 0 through 4.
        /// </summary>
        private void BuildGraph(Func<PlayerSnapshot, int> dataFunction)
        {
            int playerCount = 0;
            foreach (KeyValuePair<Player, List<PlayerSnapshot>> log in lastSnapshotLogs)
            {
                if (playerCount == 0)
                {
                    ResetGraph(log.Value.Count);
                }

                Player player = log.Key;
                series[playerCount].pointColor = UIHelper.GetUnityColorFromText(player.Color);
                series[playerCount].lineColor = UIHelper.GetUnityColorFromText(player.Color);
                List<DataProvider> dataProviders = new List<DataProvider>();

                for (int i = 0; i < log.Value.Count; i++)
                {
                    PlayerSnapshot snapshot = log.Value[i];
                    dataProviders.Add(new DataProvider(i, dataFunction(snapshot)));
                }

                series[playerCount].realTimeDataSource.setDataProviders(dataProviders);
                series[playerCount].UpdateFromDataSource();
                playerCount++;
            }

            RecalculateYTicks();
        }

        private void PrepareReferences()
        {
            popup = transform.Find("Popup");
            fadeController = transform.Find("Fade").GetComponent<FadeController>();
            graph = popup.Find("Graphs/Graph").GetComponent<WMG_Axis_Graph>();
            graphTitle = popup.Find("GraphTitle").GetComponent<tk2dTextMesh>();
            buildIncomeButton = popup.Find("BuildIncomeButton/ButtonSmallBackgroundGraphic").GetComponent<ButtonDownPressComponent>();
            buildCashButton = popup.Find("BuildCashButton/ButtonSmallBackgroundGraphic").GetComponent<ButtonDownPressComponent>();
            buildVictoryPointsButton = popup.Find("BuildVictoryPointsButton/ButtonSmallBackgroundGraphic").GetComponent<ButtonDownPressComponent>();
			keyboardInputManager = GameObject.Find("00_Scene/KeyboardInputManager").GetComponent<KeyboardInputManager>();
            // Connects the base class's close event to Hide.
            CloseClicked += delegate
            {
                Hide();
            };
        }

        private void Initialize()
        {
            series = new WMG_Series[lastSnapshotLogs.Count];

            for(int i = 0; i < series.Length; i++)
            {
                series[i] = graph.addSeries();
            }

            isInitialized = true;
        }

        /// <summary>
        /// Resets the y range to 0–30 before the data is loaded. The x maximum is one less than the
        /// turn count, with a floor of 2. For example, 5 turns give an x maximum of 4 with 5 ticks,
        /// and 1 turn gives a maximum of 2 with 2 ticks.
        /// </summary>
        private void ResetGraph(int turnCount)
        {
            graph.yAxisMaxValue = 30f;
            graph.yAxisMinValue = 0f;
            graph.xAxisMaxValue = Mathf.Max(turnCount - 1, 2);
            graph.xAxisNumTicks = Mathf.Max(turnCount, 2);
        }

        private void RecalculateYTicks()
        {
            // Refresh runs first, and the y range is read after it. The tick count is the smaller
            // of 7 and the whole-number range: a range of 0–30 gives 7 ticks, and a range of 0–4
            // gives 4.
            graph.Refresh();
            graph.yAxisNumTicks = Mathf.Min(defaultTicksCount, (int)(graph.yAxisMaxValue - graph.yAxisMinValue));
        }

        private void RecalculateHiddenPosition(Vector3 originPosition)
        {
            // Placing the popup at the world-space origin and then reading localPosition converts
            // that point into the parent's local space. The z value is then pinned to the visible
            // depth, so the tween changes only x and y.
            popup.position = originPosition;
            hiddenPosition = popup.localPosition;
            hiddenPosition.z = visiblePosition.z;
            popup.localPosition = hiddenPosition;
        }

        private void EnableButtonPress(ButtonDownPressComponent buttonDownPressComponent)
        {
            buttonDownPressComponent.ButtonDown();
            buttonDownPressComponent.HighlightEnable();
        }

        #endregion

        #region Handlers

        private void ShowCompleteHandler()
        {
            BuildDefaultGraph();
            ShowComplete();
        }

        private void HideCompleteHandler()
        {
            HideComplete();
        }

        #endregion

        /// <summary>
        /// Wraps one graph point as a Vector2 for the series data source.
        /// </summary>
        private class DataProvider
        {
            public Vector2 Value { get; private set; }

            public DataProvider(int x, int y)
            {
                Value = new Vector2(x, y);
            }
        }
    }
}

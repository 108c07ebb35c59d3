/*
 * Rebuilds a scrollable log of past actions from game state. UpdateActionList clears the rows
 * under GameList/List and asks PrepareActionStructure for action lists nested by round and then by
 * player. CreateActionList then turns each non-empty list into a prefab row, newest round and last
 * player first, stacked downward by a fixed step. PrepareReferences must run first, as Awake does,
 * because both steps use the List object it finds.
 */
using BrassInternals;
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using Action = BrassInternals.Action;

namespace BrassUnity
{
    public class ActionListController : MonoBehaviour
    {
        public GameObject ActionListItemPrefab;
        public ScrollableAreaComponent ScrollableAreaComponent;

        private GameObject List;

        /// <summary>
        /// Vertical step between rows. Its magnitude sets each row's share of the content length,
        /// and the signed value moves each next row 250 units down.
        /// </summary>
        private readonly float OnlineGameListYOffset = -250;

        private void Awake()
        {
            PrepareReferences();
        }

        public void UpdateActionList()
        {
            DestroyActionList();

            CreateActionList(PrepareActionStructure());
        }

        private void PrepareReferences()
        {
            ScrollableAreaComponent = gameObject.transform.Find("GameList").GetComponent<ScrollableAreaComponent>();
            List = gameObject.transform.Find("GameList/List").gameObject;
        }

        private void DestroyActionList()
        {
            // Unity's Destroy takes effect at the end of the frame, so the old rows still exist
            // while the new ones are added in the same call.
            foreach (Transform child in List.transform)
            {
                Destroy(child.gameObject);
            }
        }

        private void CreateActionList(List<List<List<Action>>> gameActions)
        {
            // Worked example: three non-null lists give total 750 and from 375 - 125 = 250, so
            // rows land at y 250, 0 and -250, centred on the list origin.
            float total = GetTotalListLength(gameActions) * Mathf.Abs(OnlineGameListYOffset);
            float from = total / 2 - Mathf.Abs(OnlineGameListYOffset / 2);
            int rowCounter = 0;

            // Walks rounds and players backwards, so the most recent turn becomes the top row.
            for (int i = gameActions.Count - 1; i >= 0; --i)
            {
                for (int j = gameActions[i].Count - 1; j >= 0; --j)
                {
                    List<Action> actions = gameActions[i][j];
                    // Null or empty lists produce no row and do not advance the y position or
                    // rowCounter.
                    if (actions == null || actions.Count <= 0)
                    {
                        continue;
                    }

                    GameObject ActionListItem = (GameObject)Instantiate(ActionListItemPrefab);
                    ActionListItem.name = "ActionListItem_" + i + "_" + j;
                    ActionListItem.transform.parent = List.transform;
                    ActionListItem.transform.localScale = Vector3.one;
                    ActionListItem.transform.localPosition = new Vector3(0, from, 0);

                    ActionListItemController ActionListItemController = ActionListItem.GetComponent<ActionListItemController>();
                    ActionListItemController.Actions = actions;
                    // rowCounter counts only rows actually created, so the highlight alternates
                    // per visible row rather than per player slot.
                    ActionListItemController.EnableHighlight((rowCounter % 2 == 0));

                    // text
                    int totalRounds = GameLogic.GetTotalNumberOfTurns(GameState.Instance.Players.Length);
                    // The reverse loop visits the last player index first in each round, so the
                    // round label lands on that round's first row. The label's arguments are the
                    // 1-based round wrapped by totalRounds, totalRounds itself, and j + 1.
                    if (j == gameActions[i].Count - 1)
                    {
                        ActionListItemController.SetRoundInfo(string.Format(CultureInfo.InvariantCulture, Language.Get("GAME_LOG_ROUND_SUMMARY", "Game"), (i % totalRounds) + 1, totalRounds, j + 1));
                    }
                    else
                    {
                        ActionListItemController.SetRoundInfo(String.Empty);
                    }

                    from += OnlineGameListYOffset;

                    rowCounter++;
                }
            }

            // The content height is the full stacked height. The scroll value's y is then set to
            // -0.5 with x kept.
            ScrollableAreaComponent.ContentLength = new Vector2(ScrollableAreaComponent.ContentLength.x, Mathf.Abs(total));
            ScrollableAreaComponent.Value = new Vector2(ScrollableAreaComponent.Value.x, -0.5f);
        }

        private List<List<List<Action>>> PrepareActionStructure()
        {
            var gameActions = new List<List<List<Action>>>();

            // The bound is inclusive, so the current GameTurn is included and turn 0 still yields
            // one round.
            for (int i = 0; i <= GameState.Instance.GameTurn; ++i)
            {
                var gameRoundList = new List<List<Action>>();
                for (int j = 0; j < GameState.Instance.Players.Length; ++j)
                {
                    // Flattens round and seat into one turn index; with 4 players, round 2 seat 1
                    // gives index 9.
                    int index = i * GameState.Instance.Players.Length + j;
                    var actions = GameLogic.GetActionsForPreviousPlayerTurn(index);

                    gameRoundList.Add(actions);
                }
                gameActions.Add(gameRoundList);
            }

            return gameActions;
        }

        /// <summary>
        /// Counts non-null entries, including empty lists, although CreateActionList makes no row
        /// for empty ones.
        /// </summary>
        private int GetTotalListLength(List<List<List<Action>>> gameActions)
        {
            int sum = 0;
            for (int i = 0; i < gameActions.Count; ++i)
            {
                for (int j = 0; j < gameActions[i].Count; ++j)
                {
                    if (gameActions[i][j] != null)
                    {
                        ++sum;
                    }
                }
            }
            return sum;
        }
    }
}

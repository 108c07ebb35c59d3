/*
 * Buffers the backend calls of one multiplayer turn and replays them against the server in order
 * when Commit runs. SendActions queues action strings, while EndMove, NextRound and EndGame each
 * set a flag and store their arguments. Every one of these calls overwrites GameId, so the last
 * call decides which game is used. Commit first drains the queue one request at a time, and only
 * after it empties does it send at most one round-ending call. Commit clears none of this state;
 * only Reset does, so a new turn needs a Reset first.
 */
using System;
using System.Collections.Generic;
using System.Net;

using BrassInternals;

namespace BrassUnity
{
	public class PlayerTurnTransactionScript
	{
		private BrassBackend Backend = BrassBackend.Instance;

		private int GameId { get; set; }

		/// <summary>
		/// Action strings waiting to be sent, oldest first; an item leaves the queue only after the
		/// server answers Created for it.
		/// </summary>
		private Queue<string> Actions { get; set; }

		/// <summary>
		/// Only one of these three flags is acted on in CommitFinishRound, checked in the order end
		/// move, next round, end game.
		/// </summary>
		private bool WasEndMove { get; set; }
		private bool WasNextRound { get; set; }
		private bool WasEndGame { get; set; }

		// parameters for NextRound()
		private BrassNetworkPlayer[] NetworkPlayersOrder { get; set; }
		private OnlineGameEraType Era { get; set; }
		private int RoundsTillEraOver { get; set; }

		// parameter for EndGame()
		private BrassNetworkPlayer Winner { get; set; }


		public PlayerTurnTransactionScript()
		{
			this.Actions = new Queue<string>();
			
			// Reset clears Actions, so the queue has to be created before it is called.
			this.Reset();
		}

		public void SendActions(int gameId, string actions)
		{
			Log.Debug("PlayerTurnTransactionScript.SendActions()");

			this.GameId = gameId;

			this.Actions.Enqueue(actions);
		}

		public void EndMove(int gameId)
		{
			Log.Debug("PlayerTurnTransactionScript.EndMove()");

			this.GameId = gameId;

			this.WasEndMove = true;
		}

		public void NextRound(int gameId,
		                      BrassNetworkPlayer[] players, OnlineGameEraType era, int roundsTillEraOver)
		{
			Log.Debug("PlayerTurnTransactionScript.NextRound()");

			this.GameId = gameId;

			this.WasNextRound = true;
			this.NetworkPlayersOrder = players;
			this.Era = era;
			this.RoundsTillEraOver = roundsTillEraOver;
		}

		public void EndGame(int gameId, BrassNetworkPlayer winner)
		{
			Log.Debug("PlayerTurnTransactionScript.EndGame()");

			this.GameId = gameId;

			this.WasEndGame = true;

			this.Winner = winner;
		}

		public void Reset()
		{
			Log.Debug("PlayerTurnTransactionScript.Reset()");

			this.GameId = -1;
			this.Actions.Clear();
			this.WasEndMove = false;
			this.WasNextRound = false;
			this.WasEndGame = false;
			this.NetworkPlayersOrder = null;
			this.Era = OnlineGameEraType.ERA_UNINITIALIZED;
			this.Winner = null;
			this.RoundsTillEraOver = -1;
		}

		/// <summary>
		/// onSuccess runs only after every queued action and the chosen round-ending call succeed;
		/// the first failing request calls onFailure and stops the chain.
		/// </summary>
		public void Commit(System.Action onSuccess, System.Action onFailure)
		{
			Log.Debug("PlayerTurnTransactionScript.Commit()");

			this.CommitSendAction(
				delegate() {
					this.CommitFinishRound(onSuccess, onFailure);
				},
				onFailure
			);
		}


		private void CommitSendAction(System.Action onSuccess, System.Action onFailure)
		{
			Log.Debug("PlayerTurnTransactionScript.CommitSendAction()");

			if (this.Actions.Count == 0)
			{
				onSuccess();
				return;
			}

			// Peek rather than Dequeue, so a failed send keeps the action for a later Commit.
			string actions = this.Actions.Peek();

			Backend.SendActions(this.GameId, actions,
				delegate(HttpStatusCode statusCodeSendActions, int actionId) 
				{
					if (statusCodeSendActions.Equals(HttpStatusCode.Created))
					{
						// The action is removed before the last-seen update is sent, so if that
						// update fails a retried Commit will not send this action again.
						this.Actions.Dequeue();

						Backend.SetLastSeenActionId(GameId, Backend.GetSavedPlayerId(), actionId,
							delegate(HttpStatusCode statusCodeSetLastSeenActionId) 
							{
								if (statusCodeSetLastSeenActionId.Equals(HttpStatusCode.OK))
								{
									// Copies the last-seen id to the local player only once the
									// server has accepted it.
									GameLogic.OnlineGame.LoggedPlayer.LastSeenActionId = actionId;

									if (this.Actions.Count > 0)
									{
										// Recurses from inside the callback, so each action is
										// sent only after the previous one is fully confirmed.
										this.CommitSendAction(onSuccess, onFailure);
									}
									else
									{
										onSuccess();
									}
								}
								else
								{
									onFailure();
								}
							}
						);
					}
					else
					{
						onFailure();
					}
				}
			);
		}

		private void CommitFinishRound(System.Action onSuccess, System.Action onFailure)
		{
			Log.Debug("PlayerTurnTransactionScript.CommitFinishRound()");

			// EndMove wins over NextRound and EndGame if several flags are set; with no flag set
			// the round step is skipped and onSuccess runs at once.
			if (this.WasEndMove)
			{
				Backend.EndMove(this.GameId,
					delegate(HttpStatusCode statusCodeEndMove)
					{
						if (!statusCodeEndMove.Equals(HttpStatusCode.OK))
						{
							onFailure();
							return;
						}

						onSuccess();
					}
				);
			}
			else if (this.WasNextRound)
			{
				Backend.NextRound(this.GameId,
				                  this.NetworkPlayersOrder, this.Era, this.RoundsTillEraOver,
					delegate(HttpStatusCode statusCodeNextRound)
					{
						if (!statusCodeNextRound.Equals(HttpStatusCode.OK))
						{
							onFailure();
							return;
						}

						onSuccess();
					}
				);
			}
			else if (this.WasEndGame)
			{
				Backend.EndGame(this.GameId, this.Winner,
					delegate(HttpStatusCode statusCode)
					{
						if (!statusCode.Equals(HttpStatusCode.OK))
						{
							onFailure();
							return;
						}

						onSuccess();
					}
				);
			}
			else
			{
				onSuccess();
			}
		}
	}	
}

/*
 * Keeps a list of income, cash and VP snapshots for each player. Initialize seeds each list with a
 * fixed starting entry and subscribes to GameStateEvents.GameTurnEnd, and every turn end then
 * appends one snapshot for each logged player. The singleton is created lazily the first time
 * Instance is read.
 */
using UnityEngine;
using System.Collections.Generic;

/// This class is responsible for collecting the state of 
/// crucial variables at certain events for later analysis.
/// Currently it just records Income, Cash and VictoryPoints
/// for all players.

namespace BrassInternals {
    public class GameStatistics {
        /// <summary>
        /// These starting values are written as the first snapshot rather than read from the
        /// players: income 0, cash 30, VP 0.
        /// </summary>
        private const int startingIncome = 0;
        private const int startingCash = 30;
        private const int startingVictoryPoints = 0;

        /// Singleton
        private static GameStatistics instance;
        private GameStatistics() {
            SnapshotLogs = new Dictionary<Player, List<PlayerSnapshot>>();
        }

        public static GameStatistics Instance {
            get {
                if (instance == null) {
                    instance = new GameStatistics();
                }
                return instance;
            }
        }

        public Dictionary<Player, List<PlayerSnapshot>> SnapshotLogs {
            get;
            private set;
        }

        /// <summary>
        /// Clears earlier logs, so each call starts a new record. Players are dictionary keys
        /// compared by reference.
        /// </summary>
        public void Initialize(Player[] players) {
            SnapshotLogs.Clear();

            foreach (Player p in players) {
                List<PlayerSnapshot> playerSnapshotLogs = new List<PlayerSnapshot>();
                playerSnapshotLogs.Add(new PlayerSnapshot(startingIncome, startingCash, startingVictoryPoints));
                SnapshotLogs.Add(p, playerSnapshotLogs);
            }

            // Removing before adding keeps exactly one subscription even if Initialize runs again.
            GameStateEvents.GameTurnEnd -= GameTurnEndHandler;
            GameStateEvents.GameTurnEnd += GameTurnEndHandler;
        }

        ~GameStatistics() {
            GameStateEvents.GameTurnEnd -= GameTurnEndHandler;
        }

        private void GameTurnEndHandler() {
            GatherStatistics();
        }

        private void GatherStatistics() {
            GatherSnapshots();
        }

        private void GatherSnapshots() {
            foreach (KeyValuePair<Player, List<PlayerSnapshot>> playerSnapshotLogs in SnapshotLogs) {
                LogSnapshotForPlayer(playerSnapshotLogs.Key, playerSnapshotLogs.Value);
            }
        }

        private void LogSnapshotForPlayer(Player player, List<PlayerSnapshot> playerSnapshotLogs) {
            // The VP figure adds GameLogic.CalculatePredictedVPs to the player's current VP, so it
            // is a projected total rather than only the points already scored.
            playerSnapshotLogs.Add(new PlayerSnapshot(player.Income, player.Cash, player.VP + GameLogic.CalculatePredictedVPs(player, true, true, false)));
        }
    }

    public class PlayerSnapshot {

        public PlayerSnapshot(int income, int cash, int victoryPoints) {
            Income = income;
            Cash = cash;
            VictoryPoints = victoryPoints;
        }

        public int Income { get; private set; }
        public int Cash { get; private set; }
        public int VictoryPoints { get; private set; }
    }
}

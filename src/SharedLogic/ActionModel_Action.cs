namespace BrassInternals {
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// The base of every player action: a list of rules that are checked together and applied in order.
    /// </summary>
    public abstract class Action {
        protected List<Rule> rules = new List<Rule>();
        protected Player player;
        protected internal string paramsString;
        protected string description;
        protected Card card;
        protected int actionsUsed = 1;

        /// <summary>
        /// Rebuilds an action from its parameters: replayed actions belong to the player whose turn it is.
        /// </summary>
        protected Action() {
            this.player = GameLogic.CurrentPlayer();
        }

        protected Action(Player player) {
            this.player = player;
        }

        public static string GetUnityId(IUnityObject o) {
            return o == null ? "null" : o.UnityID;
        }

        public static string[] SplitParamsString(string paramsString) {
            return paramsString.Split(',');
        }

        public Player GetPlayer() { return this.player; }
        public Card GetPlayedCard() { return this.card; }

        public int GetTotalCost() {
            return this.rules.Sum(rule => rule.moneyCost);
        }

        public void AddDescriptionHeader(string header) {
            this.description = header + this.description;
        }

        public bool IsLegal() {
            foreach (Rule rule in this.rules) {
                if (!rule.Check())
                    return false;
            }
            int cost = GetTotalCost();
            return cost == 0 || cost <= this.player.Cash;
        }

        /// <summary>
        /// Applies the rules in order, pays their cost, spends the actions and ends the player's turn when
        /// none are left. Returns false for an illegal action (nothing changes) or a rule that did not succeed.
        /// </summary>
        public bool Execute() {
            if (!IsLegal()) {
                Log.Warning("Illegal action not executed: " + this);
                return false;
            }
            GameStateEvents.OnActionStarted(this);
            bool succeeded = ApplyRules();
            int cost = GetTotalCost();
            this.player.Cash -= cost;
            this.player.CashSpent += cost;
            GameState.Instance.RecordAction(this);
            GameState.Instance.Actions -= this.actionsUsed;
            GameStateEvents.OnActionFinished(this);
            if (GameState.Instance.Actions <= 0)
                GameLogic.EndPlayerTurn();
            return succeeded;
        }

        protected virtual bool ApplyRules() {
            bool succeeded = true;
            foreach (Rule rule in this.rules)
                succeeded &= rule.Apply();
            return succeeded;
        }

        public override string ToString() {
            return this.description ?? GetType().Name + ": " + this.paramsString;
        }
    }
}

/*
 * Builds a player's loan action from a card and an amount. The public constructor saves both as a
 * comma-joined parameter string, and the internal one parses such a string back. Both then call
 * MakeRules, which stores the card and amount and adds four rules in a fixed order.
 */
namespace BrassInternals {
    using System;

    public class TakeLoanAction : Action {
        private int amount;

        public TakeLoanAction(Card card, Player player, int amount) : base(player) {
            this.paramsString = string.Join(",", new[] {
                Action.GetUnityId(card), amount.ToString()
            });
            MakeRules(card, amount);
            this.description = "Action: Loan; Card: " + card + "; Amount: " + amount;
        }

        internal TakeLoanAction(string actionParams) {
            this.paramsString = actionParams;
            // Field 0 is the card id and field 1 the amount, in the order the public constructor
            // writes them.
            string[] pms = Action.SplitParamsString(actionParams);
            Card card = GameLogic.GetCard(pms[0]);
            MakeRules(card, int.Parse(pms[1]));
        }

        public int GetLoanAmount() { return this.amount; }

        private void MakeRules(Card card, int amount) {
            this.rules.Add(new CheckComplexActionRule(null));
            this.rules.Add(new PlayerTurnRule(this.player));
            this.rules.Add(new PlayCardRule(card, this.player));
            this.rules.Add(new LoanRule(this.player, amount));
            this.card = card;
            this.amount = amount;
        }
    }
}

/*
 * Closes a complex action explicitly by checking the turn and setting the complex action to null.
 * It carries no real parameters: the "dummy" string is stored but never parsed.
 */
namespace BrassInternals {
    using System;

    public class EndComplexAction : Action {
        public EndComplexAction(Player player) : base(player) {
            this.paramsString = "dummy";
            MakeRules();
            this.description = "Action: End complex action;";
        }

        internal EndComplexAction(string actionParams) {
            this.paramsString = actionParams;
            MakeRules();
        }

        private void MakeRules() {
            this.rules.Add(new PlayerTurnRule(this.player));
            this.rules.Add(new SetComplexActionRule(null));
        }
    }
}

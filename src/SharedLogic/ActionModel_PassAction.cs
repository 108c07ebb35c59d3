/*
 * Describes playing a card to pass the turn, serialized as that card's id alone. It is only
 * allowed outside a complex action, on the player's turn, with a card the player can play.
 */
namespace BrassInternals {
    public class PassAction : Action {
        public PassAction(Card card, Player player) : base(player) {
            this.paramsString = Action.GetUnityId(card);
            MakeRules(card);
            this.description = "Action: Pass; Card: " + card;
        }

        internal PassAction(string actionParams) {
            this.paramsString = actionParams;
            Card card = GameLogic.GetCard(actionParams);
            MakeRules(card);
        }

        /// <summary>
        /// Adds no rules beyond discarding the card, so passing never touches buildings, links or
        /// resources.
        /// </summary>
        private void MakeRules(Card card) {
            this.rules.Add(new CheckComplexActionRule(null));
            this.rules.Add(new PlayerTurnRule(this.player));
            this.rules.Add(new PlayCardRule(card, this.player));
            this.card = card;
        }
    }
}

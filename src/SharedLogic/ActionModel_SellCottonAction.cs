/*
 * Records a cotton sale as a comma-joined parameter string and builds its rule list in MakeRules,
 * which both constructors share. The inherited Execute checks the rules, calls the overridden
 * ApplyRules, and then subtracts actionsUsed. That value stays 0 for a successful sale and becomes
 * 1 when the sale fails.
 */
namespace BrassInternals {
    using System;

    /// <summary>
    /// Sells the cotton of a mill to a port or to the distant market. The first sale plays a card and starts
    /// the complex action; further sales follow without a card until EndComplexAction, or a failed
    /// distant-market sale, ends it.
    /// </summary>
    public class SellCottonAction : Action {
        private CottonMill mill;
        private Port port;
        private bool toDistantMarket;
        private SellCottonRule sellCottonRule;
        private bool saleSuccessful;

        public SellCottonAction(Card card, Player player, CottonMill mill, Port port,
                bool toDistantMarket) : base(player) {
            // The order is card, mill, port, flag, the same order the string constructor reads
            // back. A null object is written as "null", and bool's "True" or "False" round-trips
            // through bool.Parse.
            this.paramsString = string.Join(",", new[] {
                Action.GetUnityId(card), Action.GetUnityId(mill),
                Action.GetUnityId(port), toDistantMarket.ToString()
            });
            MakeRules(card, mill, port, toDistantMarket);
            this.description = "Action: Sell cotton; Card: " + card + "; Cotton mill: " + mill +
                "; Port: " + port + "; Distant market: " + toDistantMarket;
        }

        /// <summary>
        /// No description is set here, so ToString falls back to the type name and the parameters.
        /// </summary>
        internal SellCottonAction(string actionParams) {
            this.paramsString = actionParams;
            string[] pms = Action.SplitParamsString(actionParams);
            Card card = GameLogic.GetCard(pms[0]);
            CottonMill mill = GameLogic.GetBuilding(pms[1]) as CottonMill;
            Port port = GameLogic.GetBuilding(pms[2]) as Port;
            MakeRules(card, mill, port, bool.Parse(pms[3]));
        }

        public CottonMill GetSourceCottonMill() { return this.mill; }
        public Port GetTargetPort() { return this.port; }
        public bool WasCottonShippedToDistantMarket() { return this.toDistantMarket; }
        public bool WasSaleSuccessful() { return this.saleSuccessful; }
        public int GetDistantMarketCardChange() { return this.sellCottonRule.GetDistantMarketCardChange(); }

        protected override bool ApplyRules() {
            // The result is kept for WasSaleSuccessful and becomes this action's return value from
            // Execute.
            this.saleSuccessful = base.ApplyRules();
            if (!this.saleSuccessful) {
                // A failed distant-market sale ends the selling, and the action is spent.
                GameState.Instance.ComplexActionInProgress = null;
                this.actionsUsed = 1;
            }
            return this.saleSuccessful;
        }

        private void MakeRules(Card card, CottonMill mill, Port port, bool toDistantMarket) {
            this.actionsUsed = 0;
            this.sellCottonRule = new SellCottonRule(this.player, mill, port, toDistantMarket);
            this.rules.Add(new PlayerTurnRule(this.player));
            // A sale with a card checks the complex-action state against null and plays the card;
            // a follow-up sale without a card checks it against SellCottonAction instead.
            if (card != null) {
                this.rules.Add(new CheckComplexActionRule(null));
                this.rules.Add(new PlayCardRule(card, this.player));
            }
            else
                this.rules.Add(new CheckComplexActionRule(this.GetType()));
            this.rules.Add(this.sellCottonRule);
            if (card != null)
                this.rules.Add(new SetComplexActionRule(this.GetType()));
            this.card = card;
            this.mill = mill;
            this.port = port;
            this.toDistantMarket = toDistantMarket;
        }
    }
}

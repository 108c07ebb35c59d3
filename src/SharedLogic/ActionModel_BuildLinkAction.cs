/*
 * Describes a link between two regions, serialized as card id, both region names and a coal source
 * id. The card is optional, and a null card marks the follow-up step of a rail-period complex
 * action. In the rail period a carded link resets the action count and opens the complex action
 * with this type. The card-less follow-up closes it by passing null.
 */
namespace BrassInternals {
    using System;
    using System.Linq;

    public class BuildLinkAction : Action {
        private Region r1;
        private Region r2;
        private ICoalSource coalSource;

        public BuildLinkAction(Card card, Player player, Region r1, Region r2,
                ICoalSource coal) : base(player) {
            this.paramsString = string.Join(",", new[] {
                Action.GetUnityId(card), r1.Name, r2.Name,
                Action.GetUnityId(coal as IUnityObject)
            });
            MakeRules(card, r1, r2, coal);
            this.description = "Action: Link; Card: " + card + "; Region1: " + r1.Name +
                "; Region2: " + r2.Name + "; Coal source: " + coal;

        }

        /// <summary>
        /// Regions are looked up by name rather than by unity id, matching how the object
        /// constructor wrote them.
        /// </summary>
        internal BuildLinkAction(string actionParams) {
            this.paramsString = actionParams;
            string[] pms = Action.SplitParamsString(actionParams);
            Card card = GameLogic.GetCard(pms[0]);
            Region r1 = GameState.Instance.GetRegion(pms[1]);
            Region r2 = GameState.Instance.GetRegion(pms[2]);
            ICoalSource coal = GameState.FindObject(pms[3]) as ICoalSource;
            MakeRules(card, r1, r2, coal);
        }

        public Region GetRegion1() { return this.r1; }
        public Region GetRegion2() { return this.r2; }
        public ICoalSource GetCoalSource() { return this.coalSource; }

        /// <summary>
        /// Example in the rail period: a carded link sets actionsUsed to 0 and sets the complex
        /// action to BuildLinkAction. A later card-less link sets it to null. In the canal period
        /// none of these three period-specific steps apply.
        /// </summary>
        private void MakeRules(Card card, Region r1, Region r2, ICoalSource coal) {
            this.rules.Add(new PlayerTurnRule(this.player));
            if (card != null) {
                this.rules.Add(new PlayCardRule(card, this.player));
                if (GameState.Instance.Period == Periods.Rail)
                    this.actionsUsed = 0;
            }
            // Rail links draw coal for either end, so both regions are passed to the supply check.
            if (GameState.Instance.Period == Periods.Rail)
                this.rules.Add(new SupplyCoalRule(this.player, new[] { r1, r2 }, coal));
            // The player needs a presence in at least one of the two regions, not both, and no
            // card restricts the region check.
            this.rules.Add(new OrRule(
                new CanBuildInRegionRule(this.player, r1, null),
                new CanBuildInRegionRule(this.player, r2, null)));
            this.rules.Add(new BuildConnectionRule(this.player, r1, r2));
            if (GameState.Instance.Period == Periods.Rail)
                this.rules.Add(new SetComplexActionRule(card == null ? null : this.GetType()));
            this.card = card;
            this.r1 = r1;
            this.r2 = r2;
            this.coalSource = coal;
        }
    }
}

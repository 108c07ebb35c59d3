/*
 * Describes developing an industry type, paying iron from a chosen source, with the type stored by
 * its short name. A carded develop sets the complex action to this type and resets the action
 * count. A card-less develop is the follow-up step and clears the complex action with null.
 */
namespace BrassInternals {
    using System;

    public class DevelopAction : Action {
        private Type developedBuildingType;
        private IIronSource ironSource;

        public DevelopAction(Card card, Player player, Type bType,
                IIronSource ironSource) : base(player) {
            this.paramsString = string.Join(",", new[] {
                Action.GetUnityId(card), bType.Name,
                Action.GetUnityId(ironSource as IUnityObject)
            });
            MakeRules(card, bType, ironSource);
            this.description = "Action: Develop; Card: " +
                card + "; Industry: " + bType.Name +
                "; Iron source: " + ironSource;
        }

        internal DevelopAction(string actionParams) {
            this.paramsString = actionParams;
            string[] pms = Action.SplitParamsString(actionParams);
            Card card = GameLogic.GetCard(pms[0]);
            // Only the short type name is serialized, so the type must live in the BrassInternals
            // namespace. Type.GetType without an assembly-qualified name only searches the calling
            // assembly and core library, and returns null when nothing matches.
            Type bType = Type.GetType("BrassInternals." + pms[1]);
            IIronSource ironSource = GameState.FindObject(pms[2]) as IIronSource;
            MakeRules(card, bType, ironSource);
        }

        public Type GetDevelopedBuildingType() { return this.developedBuildingType; }
        public IIronSource GetIronSource() { return this.ironSource; }

        private void MakeRules(Card card, Type bType, IIronSource ironSource) {
            this.rules.Add(new PlayerTurnRule(this.player));
            if (card != null) {
                this.rules.Add(new SetComplexActionRule(this.GetType()));
                this.rules.Add(new PlayCardRule(card, this.player));
                this.actionsUsed = 0;
            }
            else 
                this.rules.Add(new SetComplexActionRule(null));
            // Passing null as the region leaves the iron source check without a region constraint,
            // unlike the build actions.
            this.rules.Add(new SupplyIronRule(this.player, ironSource, null));
            this.rules.Add(new DevelopRule(this.player, bType));
            this.card = card;
            this.developedBuildingType = bType;
            this.ironSource = ironSource;
        }
    }
}

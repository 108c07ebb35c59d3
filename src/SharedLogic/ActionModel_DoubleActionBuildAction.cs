/*
 * Describes a build paid for with two cards at once, counting as two actions. Serialization and
 * parsing follow the single-card build, with the second card's id inserted after the first. The
 * rule list mirrors the single build's. It adds a second card check and a two-action check, and
 * gives CanBuildHereRule no card. It has no region-level build check and no port slot check.
 */
namespace BrassInternals {
    using System;

    public class DoubleActionBuildAction : Action {
        private BuildingSlot targetSlot;
        private Building building;
        private IIronSource ironSource;
        private ICoalSource coalSource;
        private Card card2;

        public DoubleActionBuildAction(Card card1, Card card2, Player player,
                Building b, BuildingSlot bSlot, IIronSource iron, ICoalSource coal)
                : base(player) {
            // Six ids in fixed order; the string constructor reads them back by index 0 to 5, so
            // both sides must change together.
            this.paramsString = string.Join(",", new[] {
                Action.GetUnityId(card1), Action.GetUnityId(card2),
                Action.GetUnityId(b), Action.GetUnityId(bSlot),
                Action.GetUnityId(iron as IUnityObject), Action.GetUnityId(coal as IUnityObject)
            });
            MakeRules(card1, card2, b, bSlot, iron, coal);
            this.description = "Action: Build double; Card1: "
                + card1 + "; Card2: " + card2 + "; Building: " + b
                + "; Building slot: " + bSlot + "; Iron source: "
                + ironSource + "; Coal source: " + coal;
        }

        internal DoubleActionBuildAction(string actionParams) {
            this.paramsString = actionParams;
            string[] pms = Action.SplitParamsString(actionParams);
            Card card1 = GameLogic.GetCard(pms[0]);
            Card card2 = GameLogic.GetCard(pms[1]);
            Building b = GameLogic.GetBuilding(pms[2]);
            BuildingSlot bSlot = GameLogic.GetBuildingSlot(pms[3]);
            IIronSource iron = GameState.FindObject(pms[4]) as IIronSource;
            ICoalSource coal = GameState.FindObject(pms[5]) as ICoalSource;
            MakeRules(card1, card2, b, bSlot, iron, coal);
        }

        public BuildingSlot GetTargetSlot() { return this.targetSlot; }
        public Building GetBuilding() { return this.building; }
        public IIronSource GetIronSource() { return this.ironSource; }
        public ICoalSource GetCoalSource() { return this.coalSource; }
        public Card GetSecondPlayedCard() { return this.card2; }

        private void MakeRules(Card card1, Card card2, Building b, BuildingSlot bSlot,
                IIronSource iron, ICoalSource coal) {
            // Set before the rules are added, so this action accounts for two actions, unlike the
            // single build.
            this.actionsUsed = 2;
            Region region = bSlot.GetRegion();
            this.rules.Add(new CheckComplexActionRule(null));
            this.rules.Add(new PlayerTurnRule(this.player));
            // Each card gets its own play check, so both cards must pass independently.
            this.rules.Add(new PlayCardRule(card1, this.player));
            this.rules.Add(new PlayCardRule(card2, this.player));
            this.rules.Add(new CanSpend2ActionsRule());
            this.rules.Add(new CanBuildThisRule(this.player, b));
            if (GameState.Instance.Period == Periods.Canal)
                this.rules.Add(new NoOwnedBuildingsRule(this.player, region, bSlot));
            // The null card means slot eligibility is checked without a card-based location
            // restriction.
            this.rules.Add(new CanBuildHereRule(this.player, null, b, bSlot));
            if (b.needsCoal)
                this.rules.Add(new SupplyCoalRule(this.player, new[] { region }, coal));
            if (b.needsIron)
                this.rules.Add(new SupplyIronRule(this.player, iron, bSlot.GetRegion()));
            if (b is CoalMine)
                this.rules.Add(new FillCoalMarketRule(b as CoalMine));
            if (b is IronWorks)
                this.rules.Add(new FillIronMarketRule(b as IronWorks));
            if (b is Shipyard)
                this.rules.Add(new FlipShipyardRule(this.player, b as Shipyard));
            this.card = card1;
            // The first card goes to the shared base field and the second to this class's own
            // field, exposed by GetSecondPlayedCard.
            this.card2 = card2;
            this.building = b;
            this.targetSlot = bSlot;
            this.ironSource = iron;
            this.coalSource = coal;
        }
    }
}

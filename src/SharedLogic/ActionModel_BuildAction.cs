/*
 * Describes a single-card build of a building into a slot, optionally drawing iron and coal from
 * given sources. The object constructor serializes card, building, slot, iron and coal ids into
 * one comma-joined string. The string constructor splits that string and resolves each id by
 * position, then both paths call MakeRules. MakeRules adds the shared turn and card checks, then
 * adds extra checks chosen by period, by the building's resource needs and by its concrete
 * subtype.
 */
namespace BrassInternals {
    using System;

    public class BuildAction : Action {
        private BuildingSlot targetSlot;
        private Building building;
        private IIronSource ironSource;
        private ICoalSource coalSource;

        public BuildAction(Card card, Player player, Building b, BuildingSlot bSlot,
                IIronSource iron, ICoalSource coal) : base(player) {
            // The position of each id here must match the indexes read back in the string
            // constructor; reordering either side breaks parsing of stored actions.
            this.paramsString = string.Join(",", new[] {
                Action.GetUnityId(card), Action.GetUnityId(b),
                Action.GetUnityId(bSlot), Action.GetUnityId(iron as IUnityObject),
                Action.GetUnityId(coal as IUnityObject)
            });
            MakeRules(card, b, bSlot, iron, coal);
            this.description = "Action: Build; Card: " + card +
                "; Building: " + b + "; Building slot: " + bSlot +
                "; Iron source: " + ironSource + "; Coal source: " + coal;
        }

        internal BuildAction(string actionParams) {
            this.paramsString = actionParams;
            string[] pms = Action.SplitParamsString(actionParams);
            Card card = GameLogic.GetCard(pms[0]);
            Building b = GameLogic.GetBuilding(pms[1]);
            BuildingSlot bSlot = GameLogic.GetBuildingSlot(pms[2]);
            // An id that resolves to no object, or to an object that is not an iron source, yields
            // null through the as cast rather than throwing.
            IIronSource iron = GameState.FindObject(pms[3]) as IIronSource;
            ICoalSource coal = GameState.FindObject(pms[4]) as ICoalSource;
            MakeRules(card, b, bSlot, iron, coal);
        }

        public BuildingSlot GetTargetSlot() { return this.targetSlot; }
        public Building GetBuilding() { return this.building; }
        public IIronSource GetIronSource() { return this.ironSource; }
        public ICoalSource GetCoalSource() { return this.coalSource; }

        /// <summary>
        /// The slot's region feeds both the region-level build check and the coal and iron supply
        /// rules.
        /// </summary>
        private void MakeRules(Card card, Building b, BuildingSlot bSlot,
                IIronSource iron, ICoalSource coal) {
            Region region = bSlot.GetRegion();
            // Passing null here, where continuation actions pass their own type, ties this build
            // to the state where no complex action is in progress.
            this.rules.Add(new CheckComplexActionRule(null));
            this.rules.Add(new PlayerTurnRule(this.player));
            this.rules.Add(new PlayCardRule(card, this.player));
            this.rules.Add(new CanBuildInRegionRule(this.player, region, card));
            this.rules.Add(new CanBuildThisRule(this.player, b));
            // Only in the canal period is the ownership restriction for the slot's region checked.
            if (GameState.Instance.Period == Periods.Canal)
                this.rules.Add(new NoOwnedBuildingsRule(this.player, region, bSlot));
            this.rules.Add(new CanBuildHereRule(this.player, card, b, bSlot));
            // Coal is supplied to the slot's region only. A building needing neither resource gets
            // no supply rule, so the sources may be null.
            if (b.needsCoal)
                this.rules.Add(new SupplyCoalRule(this.player, new[] { region }, coal));
            if (b.needsIron)
                this.rules.Add(new SupplyIronRule(this.player, iron, bSlot.GetRegion()));
            // The subtype checks are independent ifs, so a building matching several types gets
            // every matching rule.
            if (b is CoalMine)
                this.rules.Add(new FillCoalMarketRule(b as CoalMine));
            if (b is IronWorks)
                this.rules.Add(new FillIronMarketRule(b as IronWorks));
            if (b is Port)
                this.rules.Add(new ValidPortSlotRule(b as Port, bSlot));
            if (b is Shipyard)
                this.rules.Add(new FlipShipyardRule(this.player, b as Shipyard));
            this.card = card;
            this.building = b;
            this.targetSlot = bSlot;
            this.ironSource = iron;
            this.coalSource = coal;
        }
    }
}

/*
 * Describes a sale of one building during bankruptcy, identified by a single serialized building
 * id. Both constructors build the same rule list through MakeRules: one from live objects, one
 * from the stored id string. The sale only continues an existing complex action of this same type.
 * It ends that sequence once the debt is covered or no further building is left to sell.
 */
namespace BrassInternals {
    using System;

    public class BankrupcySellBuildingAction : Action {
        private Building building;

        public BankrupcySellBuildingAction(Player player, Building building) : base(player) {
            this.paramsString = Action.GetUnityId(building);
            MakeRules(building);
            this.description = "Action: Bunkrupcy sale; Building: " + building;
        }

        /// <summary>
        /// Rebuilds the action from its stored parameter string, which here is just the building's
        /// id with no separator.
        /// </summary>
        internal BankrupcySellBuildingAction(string actionParams) {
            this.paramsString = actionParams;
            Building building = GameLogic.GetBuilding(actionParams);
            MakeRules(building);
        }

        public Building GetBuilding() { return this.building; }

        private void MakeRules(Building building) {
            this.actionsUsed = 0;
            this.rules.Add(new PlayerTurnRule(this.player));
            this.rules.Add(new CheckComplexActionRule(this.GetType()));
            this.rules.Add(new BankrupcyRule(this.player, building));
            // Cash times -1 is the debt when cash is negative. For example, cash -10 and price 30
            // gives 10 <= 15, so the null SetComplexActionRule is added. Integer division means a
            // price of 31 still compares against 15. Selling the last owned building adds the same
            // rule regardless of debt.
            if (this.player.Cash * -1 <= (building.price / 2) ||
                    GameLogic.GetBuildingsOwnedBy(this.player).Count == 1)
                this.rules.Add(new SetComplexActionRule(null));
            this.building = building;
        }
    }
}

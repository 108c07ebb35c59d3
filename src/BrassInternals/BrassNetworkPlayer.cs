/*
 * Holds the extra data for one seat in a networked game on top of the base player: an id, a
 * display name, remaining game time, turn order and the last action id seen. The parameterless
 * constructor leaves these at zero or null.
 */
namespace BrassInternals
{
    [System.Serializable]
    public class BrassNetworkPlayer : Player
    {
        public BrassNetworkPlayer()
        {
        }

        public BrassNetworkPlayer(int playerId, string name, string color, int remainingGameTime, int orderInTurn, int lastSeenActionId) : base(name, color)
        {
            this.PlayerId = playerId;
            this.PlayerName = name;
            this.RemainingGameTime = remainingGameTime;
            this.OrderInTurn = orderInTurn;
            this.LastSeenActionId = lastSeenActionId;
        }

        public int PlayerId { get; set; }

        public string PlayerName { get; set; }

        public int RemainingGameTime { get; set; }

        public int OrderInTurn { get; set; }

        public int LastSeenActionId { get; set; }
    }


}

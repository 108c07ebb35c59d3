/*
 * Holds the settings and progress of a networked game as plain settable properties with no logic
 * of its own. It covers the id, seed, players, duration, era, privacy and password, plus a list of
 * int and string pairs with an index into it.
 */
namespace BrassInternals
{
    using System.Collections.Generic;

    public class OnlineGame
    {
        public int Id { get; set; }
        public int Seed { get; set; }
        public OnlineGameState State { get; set; }
        public BrassNetworkPlayer[] Players { get; set; }
        public BrassNetworkPlayer CurrentPlayer { get; set; }
        public BrassNetworkPlayer JoiningPlayer { get; set; }
        public BrassNetworkPlayer LoggedPlayer { get; set; }
        public OnlineGameTotalPlayersType NumberOfPlayers { get; set; }
        public OnlineGameDurationType Duration { get; set; }
        public bool IsPrivate { get; set; }
        public string Password { get; set; }
        public int RoundsTillEraOver { get; set; }
        public OnlineGameEraType Era { get; set; }
        public List<KeyValuePair<int, string>> Actions { get; set; }
        public int CurrentActionIndex { get; set; }
        public string GameName { get; set; }
    }
}

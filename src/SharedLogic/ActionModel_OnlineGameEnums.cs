/*
 * Holds the status, player-count, duration and era values of an online game; the player-count and
 * duration members equal the numbers they name.
 */
namespace BrassInternals
{
    public enum OnlineGameState
    {
        GAME_STATE_CREATED,
        GAME_STATE_ACTIVE,
        GAME_STATE_FINISHED
    }

    public enum OnlineGameTotalPlayersType
    {
        TOTAL_PLAYERS_3 = 3,
        TOTAL_PLAYERS_4 = 4
    }

    public enum OnlineGameDurationType
    {
        DURATION_3_DAYS = 3
    }

    public enum OnlineGameEraType
    {
        ERA_UNINITIALIZED,
        ERA_CHANNEL,
        ERA_RAIL
    }
}

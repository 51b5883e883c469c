/*
 * Phases of a match, from the lobby to the final winner board.
 */
namespace balmy
{
    public enum GameState
    {
        Lobby,
        PreMatch,
        PreRound,
        Round,
        Scoreboard,
        Winnerboard
    }
}

/*
 * Lobby slot indices: three red, three blue, then the team-swap entry.
 */
namespace balmy
{
    public enum UI_OnlineLobbySlots
    {
        Red0 = 0,
        Red1 = 1,
        Red2 = 2,
        Blue0 = 3,
        Blue1 = 4,
        Blue2 = 5,
        TeamSwap = 6
    }
}

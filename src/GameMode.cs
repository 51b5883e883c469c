/*
 * Game modes, stored as ints in GameManager's state.
 */
namespace balmy
{
    public enum GameMode
    {
        Classic = 0,
        Dodgebomb = 1,
        Drop = 2,
        TreasureIsland = 3
    }
}

/*
 * Values of GamePlayerToken's gamePlayerState; no member has the value 3.
 */
namespace balmy
{
    public enum GamePlayerState
    {
        Device = 0,
        Target = 1,
        Bomb = 2,
        None = 4
    }
}

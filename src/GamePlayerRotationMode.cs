/*
 * Three rotation modes of a game player.
 */
namespace balmy
{
    public enum GamePlayerRotationMode
    {
        Default,
        Aim,
        Lifeline
    }
}

/*
 * The places where a player preview is rendered: a lobby widget, the profile, the online options
 * and the winner board.
 */
namespace balmy
{
    public enum PlayerPreviewPosition
    {
        Widget,
        Profile,
        OnlineOptions,
        Winnerboard
    }
}

/*
 * These numbers are Unity layer indices: Player is layer 8 and Passthrough is layer 9.
 */
namespace balmy
{
    public enum Layer
    {
        Player = 8,
        Passthrough = 9
    }
}

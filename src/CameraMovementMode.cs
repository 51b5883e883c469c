/*
 * Camera modes, sent as ints through EventManager's CameraSetModeEvent.
 */
namespace balmy
{
    public enum CameraMovementMode
    {
        Menu = 0,
        Game = 1
    }
}

/*
 * Which source pushed an entity; sent as an int in the force events.
 */
namespace balmy
{
    public enum ForcerId
    {
        None = 0,
        Bomb_Vortex = 1,
        Bomb_Push = 2
    }
}

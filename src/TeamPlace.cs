/*
 * Place within a team; RED_0, BLUE_0 and SLOT_0 share the value 0, so they compare equal.
 */
namespace balmy
{
    public enum TeamPlace
    {
        RED_0 = 0,
        RED_1 = 1,
        RED_2 = 2,
        BLUE_0 = 0,
        BLUE_1 = 1,
        BLUE_2 = 2,
        SLOT_0 = 0
    }
}

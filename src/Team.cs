/*
 * Team ids; the values 0, 3 and 5 are not consecutive.
 */
namespace balmy
{
    public enum Team
    {
        RED = 0,
        BLUE = 3,
        SLOT = 5
    }
}

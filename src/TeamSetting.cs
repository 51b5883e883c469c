/*
 * Team setting with two values, FREE (zero, the default) and TEAM.
 */
namespace balmy
{
    public enum TeamSetting
    {
        FREE = 0,
        TEAM = 1
    }
}

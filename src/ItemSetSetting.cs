/*
 * How the item set is chosen: none, by hand, or at random.
 */
namespace balmy
{
    public enum ItemSetSetting
    {
        NONE = 0,
        MANUAL = 1,
        RANDOM = 2
    }
}

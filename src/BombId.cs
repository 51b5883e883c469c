/*
 * Numbers the bomb kinds with fixed int values. Value 9 is skipped, so the values are not a dense
 * range.
 */
namespace balmy
{
    public enum BombId
    {
        Bomb01_Standard = 0,
        Bomb02_Wormhole = 1,
        Bomb03_StickyStandard = 2,
        Bomb04_StickySuper = 3,
        Bomb05_StandardSuper = 4,
        Bomb06_WindDisjunctor = 5,
        Bomb07_Lifelink = 6,
        Bomb08_Mirage = 7,
        Bomb09_Sinker = 8,
        Bomb11_Shrinker = 10,
        Bomb12_Nemesis = 11
    }
}

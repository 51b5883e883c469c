/*
 * Lists the special abilities, with None as zero, the default.
 */
namespace balmy
{
    public enum SpecialAbility
    {
        None = 0,
        Speedboost = 1,
        Jumpboost = 2,
        Shrink = 3,
        Passthrough = 4,
        DiamondSkin = 5
    }
}

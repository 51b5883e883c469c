/*
 * Item ids with fixed numbers from 0 to 18, covering bombs, bonuses and a life-up item; because
 * the values are explicit, each id keeps its number if members are reordered.
 */
namespace balmy
{
    public enum ItemId
    {
        BombStandard = 0,
        BombStickyStandard = 1,
        BombStickySuper = 2,
        BombWormhole = 3,
        BonusRolling = 4,
        BonusBlastbilize = 5,
        BlastRadiusIncrease = 6,
        BonusFullSend = 7,
        BombStandardSuper = 8,
        BonusLifeline = 9,
        BombLifesteal = 10,
        BonusLockOn = 11,
        ItemLifeup = 12,
        BombNemesis = 13,
        BombMirage = 14,
        BombSinker = 15,
        BonusWallstomp = 16,
        BombShrink = 17,
        BonusDiamondskin = 18
    }
}

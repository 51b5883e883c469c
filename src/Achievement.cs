namespace balmy
{
    // Steam achievement ids (the names are the Steam API names); GrantPlayerAchievement sends the value as int
    public enum Achievement
    {
        ACH_AIMBOT = 0,
        ACH_LICKITYSPLIT = 1,
        ACH_AIRBORNE = 2,
        ACH_ALIVENKICKIN = 3,
        ACH_CANTDROPTHIS = 4,
        ACH_HOLEIN1 = 5,
        ACH_ICEBREAKER = 6,
        ACH_LUCKYDRAW = 7,
        ACH_SPOOKYGHOST = 8,
        ACH_TWOBIRDSONEGIGANTICBOMB = 9
    }
}

/*
 * Mirrors six Steam stat counters in public fields that other code increments. Start loads them
 * from Steam. Update compares them with the last values pushed and sends only the ones that
 * changed, then calls StoreStats once for that frame. Achievements bypass the counters and are set
 * and stored immediately.
 */
using Steamworks;
using UnityEngine;

namespace balmy
{
    // Keeps the Steam stat counters: loaded from Steam at start, pushed to Steam in the frame they change
    public class SteamStatsAndAchievements : MonoBehaviour
    {
        [System.NonSerialized] public static SteamStatsAndAchievements instance;

        [System.NonSerialized] public int statPlayerKills;
        [System.NonSerialized] public int statPlayerKillsFly;
        [System.NonSerialized] public int statPlayerKillsSandWorm;
        [System.NonSerialized] public int statTurretKills;
        [System.NonSerialized] public int statSkinsUnlocked;
        [System.NonSerialized] public int statDiamondSkinDamage;

        static readonly string[] statNames = { "stat_PlayerKills", "stat_PlayerKillsFly", "stat_PlayerKillsSandWorm", "stat_TurretKills", "stat_SkinsUnlocked", "stat_DiamondSkinDamage" };
        /// <summary>
        /// Holds the last values known to Steam, in the same order as statNames and Stats(). The
        /// array size must match both.
        /// </summary>
        int[] statsStored = new int[6];

        void Awake()
        {
            instance = this;
        }

        void Start()
        {
            if (SteamManager.Initialized)
            {
                SteamUserStats.RequestCurrentStats();
                LoadStats();
            }
        }

        void Update()
        {
            if (SteamManager.Initialized)
            {
                // Stats() builds a new array on each call, so assigning it to statsStored
                // afterwards never aliases the live fields.
                int[] _stats = Stats();
                bool _changed = false;
                for (int i = 0; i < _stats.Length; i++)
                {
                    if (_stats[i] != statsStored[i])
                    {
                        SteamUserStats.SetStat(statNames[i], _stats[i]);
                        _changed = true;
                    }
                }

                // StoreStats is called once per frame with changes, however many stats changed in
                // that frame.
                if (_changed)
                {
                    SteamUserStats.StoreStats();
                    statsStored = _stats;
                }
            }
        }

        int[] Stats()
        {
            return new int[] { statPlayerKills, statPlayerKillsFly, statPlayerKillsSandWorm, statTurretKills, statSkinsUnlocked, statDiamondSkinDamage };
        }

        void LoadStats()
        {
            // Each index must pair with the field in the same position in Stats(). Otherwise
            // values would be stored under the wrong stat name.
            SteamUserStats.GetStat(statNames[0], out statPlayerKills);
            SteamUserStats.GetStat(statNames[1], out statPlayerKillsFly);
            SteamUserStats.GetStat(statNames[2], out statPlayerKillsSandWorm);
            SteamUserStats.GetStat(statNames[3], out statTurretKills);
            SteamUserStats.GetStat(statNames[4], out statSkinsUnlocked);
            SteamUserStats.GetStat(statNames[5], out statDiamondSkinDamage);
            // Snapshotting right after loading stops the next Update from pushing the loaded
            // values straight back.
            statsStored = Stats();
        }

        public void UnlockAchievementId(Achievement _id)
        {
            // The enum member's name is used as the Steam achievement API name, so the names must
            // match exactly.
            SteamUserStats.SetAchievement(_id.ToString());
            SteamUserStats.StoreStats();
        }

        public void ResetAchievements()
        {
            // Passing true resets the achievements as well as the stats. The reload then brings
            // the fields back in line.
            SteamUserStats.ResetAllStats(true);
            SteamUserStats.StoreStats();
            LoadStats();
        }
    }
}

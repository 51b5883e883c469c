// Stand-in for the Steam client's user stats and achievements (Steamworks.NET SteamUserStats), kept in memory
// by this process: every call answers false while no SteamManager is initialized. Cleared on Engine.reset.
using System.Collections.Generic;
using UnityEngine;

namespace Steamworks
{
    public static class SteamUserStats
    {
        static readonly Dictionary<string, int> stats = new Dictionary<string, int>();
        static readonly HashSet<string> achievements = new HashSet<string>();

        static SteamUserStats()
        {
            Engine.reset += () =>
            {
                stats.Clear();
                achievements.Clear();
            };
        }

        static bool Ready { get { return global::SteamManager.Initialized; } }

        // The stats are local, so they are available at once.
        public static bool RequestCurrentStats() { return Ready; }

        // A stat never set reads 0.
        public static bool GetStat(string name, out int data)
        {
            data = 0;
            if (!Ready) return false;
            stats.TryGetValue(name, out data);
            return true;
        }

        public static bool SetStat(string name, int data)
        {
            if (!Ready) return false;
            stats[name] = data;
            return true;
        }

        public static bool GetAchievement(string name, out bool achieved)
        {
            achieved = Ready && achievements.Contains(name);
            return Ready;
        }

        public static bool SetAchievement(string name)
        {
            if (!Ready) return false;
            achievements.Add(name);
            return true;
        }

        public static bool ClearAchievement(string name)
        {
            if (!Ready) return false;
            achievements.Remove(name);
            return true;
        }

        public static bool StoreStats() { return Ready; }

        public static bool ResetAllStats(bool achievementsToo)
        {
            if (!Ready) return false;
            stats.Clear();
            if (achievementsToo) achievements.Clear();
            return true;
        }
    }
}

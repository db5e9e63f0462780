// Stand-in for the Steamworks.NET subset the game calls: a store that, by default, answers that the game
// is not owned (SteamAPI.Init fails). Once a test sets SteamStandIn.Owned, stats and achievements are kept
// in memory and callbacks are queued until SteamAPI.RunCallbacks.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Steamworks
{
    public static class SteamStandIn
    {
        public static bool Owned { get; set; }
        public static IReadOnlySet<string> Achievements => sAchievements;   // unlocked
        public static IReadOnlyDictionary<string, int> Stats => sStats;
        public static int StoreCount { get; private set; }

        internal const uint cAppId = 480;
        internal static bool sInitialized, sStatsLoaded;
        static readonly HashSet<string> sAchievements = new HashSet<string>();
        static readonly List<string> sUnstored = new List<string>();
        static readonly Dictionary<string, int> sStats = new Dictionary<string, int>();
        static readonly List<object> sQueue = new List<object>();
        static readonly List<Action<object>> sHandlers = new List<Action<object>>();

        // Not owned, not initialized, nothing kept, queued or registered.
        public static void Reset()
        {
            Owned = false;
            Shutdown();
            sAchievements.Clear();
            sStats.Clear();
            StoreCount = 0;
        }

        internal static bool Ready => Owned && sInitialized;
        internal static bool Loaded => Ready && sStatsLoaded;
        internal static ulong GameId => cAppId;

        // Kept stats and achievements stay (they live on the store); registered callbacks go.
        internal static void Shutdown()
        {
            sInitialized = sStatsLoaded = false;
            sHandlers.Clear();
            sQueue.Clear();
            sUnstored.Clear();
        }

        internal static void Post(object callback) => sQueue.Add(callback);
        internal static void Register(Action<object> handler) => sHandlers.Add(handler);

        internal static void Run()
        {
            var items = sQueue.ToArray();
            sQueue.Clear();
            foreach (var item in items) {
                foreach (var h in sHandlers.ToArray()) {
                    try { h(item); } catch (Exception e) { Debug.LogException(e); }
                }
            }
        }

        internal static bool Unlock(string name)
        {
            if (!Loaded) return false;
            if (sAchievements.Add(name)) sUnstored.Add(name);
            return true;
        }

        internal static bool Store()
        {
            if (!Loaded) return false;
            StoreCount++;
            Post(new UserStatsStored_t { m_nGameID = GameId, m_eResult = EResult.k_EResultOK });
            foreach (var name in sUnstored) Post(new UserAchievementStored_t { m_nGameID = GameId, m_rgchAchievementName = name });
            sUnstored.Clear();
            return true;
        }

        internal static bool SetStat(string name, int value)
        {
            if (!Loaded) return false;
            sStats[name] = value;
            return true;
        }

        internal static bool GetStat(string name, out int value)
        {
            value = 0;
            if (!Loaded) return false;
            sStats.TryGetValue(name, out value);
            return true;
        }

        internal static bool GetAchievement(string name, out bool achieved)
        {
            achieved = Loaded && sAchievements.Contains(name);
            return Loaded;
        }

        internal static bool ResetAll(bool achievementsToo)
        {
            if (!Ready) return false;
            sStats.Clear();
            if (achievementsToo) { sAchievements.Clear(); sUnstored.Clear(); }
            return true;
        }
    }

    public struct AppId_t
    {
        internal uint m_AppId;
        internal AppId_t(uint value) { m_AppId = value; }
    }

    public struct CGameID
    {
        readonly ulong m_GameID;
        public CGameID(AppId_t nAppID) { m_GameID = nAppID.m_AppId; }
        public static explicit operator ulong(CGameID that) => that.m_GameID;
    }

    public enum EResult { k_EResultOK = 1, k_EResultInvalidParam = 8 }

    public struct UserStatsReceived_t
    {
        public ulong m_nGameID;
        public EResult m_eResult;
    }

    public struct UserStatsStored_t
    {
        public ulong m_nGameID;
        public EResult m_eResult;
    }

    public struct UserAchievementStored_t
    {
        public ulong m_nGameID;
        public string m_rgchAchievementName;
        public uint m_nCurProgress;
        public uint m_nMaxProgress;
    }

    public sealed class Callback<T>
    {
        public delegate void DispatchDelegate(T param);

        // The handler gets every queued callback of type T at SteamAPI.RunCallbacks, until shutdown.
        public static Callback<T> Create(DispatchDelegate func)
        {
            SteamStandIn.Register(o => { if (o is T t) func(t); });
            return new Callback<T>();
        }
    }

    public static class SteamAPI
    {
        public static bool Init() => SteamStandIn.sInitialized = SteamStandIn.Owned;
        public static bool RestartAppIfNecessary(AppId_t unOwnAppID) => false;
        public static void RunCallbacks() { if (SteamStandIn.Ready) SteamStandIn.Run(); }
    }

    public static class SteamUtils
    {
        public static AppId_t GetAppID() => new AppId_t(SteamStandIn.cAppId);
    }

    public static class SteamUserStats
    {
        // The stand-in holds the data locally, so it is loaded at once; the callback is delivered later.
        public static bool RequestCurrentStats()
        {
            if (!SteamStandIn.Ready) return false;
            SteamStandIn.sStatsLoaded = true;
            SteamStandIn.Post(new UserStatsReceived_t { m_nGameID = SteamStandIn.GameId, m_eResult = EResult.k_EResultOK });
            return true;
        }

        public static bool GetStat(string pchName, out int pData) => SteamStandIn.GetStat(pchName, out pData);
        public static bool SetStat(string pchName, int nData) => SteamStandIn.SetStat(pchName, nData);
        public static bool GetAchievement(string pchName, out bool pbAchieved) => SteamStandIn.GetAchievement(pchName, out pbAchieved);
        public static bool SetAchievement(string pchName) => SteamStandIn.Unlock(pchName);
        public static bool StoreStats() => SteamStandIn.Store();
        public static bool ResetAllStats(bool bAchievementsToo) => SteamStandIn.ResetAll(bAchievementsToo);
    }
}

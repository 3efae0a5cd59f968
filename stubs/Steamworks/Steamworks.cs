// Stand-in for Steamworks.NET (Steamworks): the platform service, not running here; a local user and in-memory stats.
using System;
using System.Collections.Generic;

namespace Steamworks
{
    public enum EResult
    {
        /// <summary>
        /// Only these three result codes exist here; the real enum has many more.
        /// </summary>
        k_EResultOK = 1,
        k_EResultFail = 2,
        k_EResultInvalidParam = 8
    }

    public struct AppId_t
    {
        public uint m_AppId;
        public AppId_t(uint value) { m_AppId = value; }
        public static explicit operator uint(AppId_t that) { return that.m_AppId; }
        public override string ToString() { return m_AppId.ToString(); }
    }

    public struct CSteamID
    {
        public ulong m_SteamID;
        public CSteamID(ulong id) { m_SteamID = id; }
        public static explicit operator ulong(CSteamID that) { return that.m_SteamID; }
        public override string ToString() { return m_SteamID.ToString(); }
    }

    public struct CGameID
    {
        public ulong m_GameID;
        public CGameID(ulong GameID) { m_GameID = GameID; }
        public CGameID(AppId_t nAppID) { m_GameID = nAppID.m_AppId; }
        public static explicit operator ulong(CGameID that) { return that.m_GameID; }
        public override string ToString() { return m_GameID.ToString(); }
    }

    public struct GameOverlayActivated_t
    {
        public byte m_bActive;
    }

    public struct UserStatsReceived_t
    {
        public ulong m_nGameID;
        public EResult m_eResult;
        public CSteamID m_steamIDUser;
    }

    public struct UserStatsStored_t
    {
        public ulong m_nGameID;
        public EResult m_eResult;
    }

    public struct UserAchievementStored_t
    {
        public ulong m_nGameID;
        public bool m_bGroupAchievement;
        public string m_rgchAchievementName;
        public uint m_nCurProgress;
        public uint m_nMaxProgress;
    }

    // A registered handler for one kind of result. Results are queued by the calls that produce them and
    // delivered by SteamAPI.RunCallbacks.
    public sealed class Callback<T> : SteamAPI.IDispatch
    {
        public delegate void DispatchDelegate(T param);

        event DispatchDelegate m_Func;

        Callback(DispatchDelegate func) { m_Func += func; }

        public static Callback<T> Create(DispatchDelegate func)
        {
            Callback<T> callback = new Callback<T>(func);
            SteamAPI.Register(typeof(T), callback);
            return callback;
        }

        public void Unregister() { SteamAPI.Unregister(typeof(T), this); }

        void SteamAPI.IDispatch.Dispatch(object param)
        {
            if (m_Func != null) m_Func((T)param);
        }
    }

    public static class SteamAPI
    {
        internal interface IDispatch { void Dispatch(object param); }

        static readonly Dictionary<Type, List<IDispatch>> s_Callbacks = new Dictionary<Type, List<IDispatch>>();
        static readonly Queue<object> s_Pending = new Queue<object>();

        static SteamAPI() { UnityEngine.Engine.Resetting += () => s_Pending.Clear(); }

        internal static void Register(Type type, IDispatch callback)
        {
            List<IDispatch> list;
            if (!s_Callbacks.TryGetValue(type, out list)) s_Callbacks[type] = list = new List<IDispatch>();
            list.Add(callback);
        }

        internal static void Unregister(Type type, IDispatch callback)
        {
            List<IDispatch> list;
            if (s_Callbacks.TryGetValue(type, out list)) list.Remove(callback);
        }

        internal static void Post(object result) { s_Pending.Enqueue(result); }

        // Delivers the queued results to the registered callbacks of their kind.
        public static void RunCallbacks()
        {
            int count = s_Pending.Count;
            for (int i = 0; i < count; i++)
            {
                object result = s_Pending.Dequeue();
                List<IDispatch> list;
                if (!s_Callbacks.TryGetValue(result.GetType(), out list)) continue;
                foreach (IDispatch callback in list.ToArray()) callback.Dispatch(result);
            }
        }
    }

    public static class SteamUser
    {
        // Default local user id when the environment variable STEAM_USER_ID is not set.
        public const ulong DefaultLocalSteamID = 76561197960265729UL;

        // The local user: STEAM_USER_ID from the environment, else DefaultLocalSteamID.
        public static CSteamID GetSteamID()
        {
            string value = Environment.GetEnvironmentVariable("STEAM_USER_ID");
            ulong id;
            if (!string.IsNullOrEmpty(value) && ulong.TryParse(value.Trim(), out id)) return new CSteamID(id);
            return new CSteamID(DefaultLocalSteamID);
        }
    }

    public static class SteamUtils
    {
        // The app id: STEAM_APP_ID from the environment, else 0 (no app).
        public static AppId_t GetAppID()
        {
            string value = Environment.GetEnvironmentVariable("STEAM_APP_ID");
            uint id;
            if (!string.IsNullOrEmpty(value) && uint.TryParse(value.Trim(), out id)) return new AppId_t(id);
            return new AppId_t(0);
        }
    }

    // Stats and achievements of the local user, kept in memory. A stat or achievement exists once it is set.
    public static class SteamUserStats
    {
        static readonly Dictionary<string, int> s_Stats = new Dictionary<string, int>();
        static readonly Dictionary<string, bool> s_Achievements = new Dictionary<string, bool>();
        static readonly HashSet<string> s_ChangedAchievements = new HashSet<string>();

        static SteamUserStats() { UnityEngine.Engine.Resetting += () => ResetAllStats(true); }

        static ulong GameID { get { return (ulong)new CGameID(SteamUtils.GetAppID()); } }

        /// <summary>
        /// This always posts a successful UserStatsReceived_t, which arrives on the next
        /// RunCallbacks; the real call asks the Steam servers, and its result can report a failure.
        /// </summary>
        public static bool RequestCurrentStats()
        {
            UserStatsReceived_t result = new UserStatsReceived_t();
            result.m_nGameID = GameID;
            result.m_eResult = EResult.k_EResultOK;
            result.m_steamIDUser = SteamUser.GetSteamID();
            SteamAPI.Post(result);
            return true;
        }

        public static bool GetStat(string pchName, out int pData)
        {
            return s_Stats.TryGetValue(pchName, out pData);
        }

        /// <summary>
        /// Any name that is not null is accepted and becomes a stat. With the real service, SetStat
        /// returns false for a name not defined for the app, or before the current stats have been
        /// received.
        /// </summary>
        public static bool SetStat(string pchName, int nData)
        {
            if (pchName == null) return false;
            s_Stats[pchName] = nData;
            return true;
        }

        public static bool GetAchievement(string pchName, out bool pbAchieved)
        {
            return s_Achievements.TryGetValue(pchName, out pbAchieved);
        }

        /// <summary>
        /// Any name that is not null is accepted and recorded as achieved; the real call returns
        /// false for an achievement not defined for the app, or before the stats have been
        /// received.
        /// </summary>
        public static bool SetAchievement(string pchName)
        {
            if (pchName == null) return false;
            bool achieved;
            if (!s_Achievements.TryGetValue(pchName, out achieved) || !achieved) s_ChangedAchievements.Add(pchName);
            s_Achievements[pchName] = true;
            return true;
        }

        /// <summary>
        /// This always reports success. It posts one UserAchievementStored_t for each achievement
        /// newly set since the last store, then forgets them. The real call uploads to the servers,
        /// and its UserStatsStored_t can carry a failure.
        /// </summary>
        public static bool StoreStats()
        {
            UserStatsStored_t stored = new UserStatsStored_t();
            stored.m_nGameID = GameID;
            stored.m_eResult = EResult.k_EResultOK;
            SteamAPI.Post(stored);
            foreach (string name in s_ChangedAchievements)
            {
                UserAchievementStored_t achievement = new UserAchievementStored_t();
                achievement.m_nGameID = GameID;
                achievement.m_rgchAchievementName = name;
                SteamAPI.Post(achievement);
            }
            s_ChangedAchievements.Clear();
            return true;
        }

        public static bool ResetAllStats(bool bAchievementsToo)
        {
            s_Stats.Clear();
            if (bAchievementsToo)
            {
                s_Achievements.Clear();
                s_ChangedAchievements.Clear();
            }
            return true;
        }
    }
}

// Stand-in for Steamworks.NET (user stats and callbacks): Steam is not running here, so stats are never available and no callback fires.
using System;

namespace Steamworks
{
    public enum EResult
    {
        k_EResultOK = 1
    }

    public struct CSteamID
    {
        public ulong m_SteamID;

        public override string ToString()
        {
            return m_SteamID.ToString();
        }
    }

    public struct UserStatsReceived_t
    {
        public EResult m_eResult;
        public CSteamID m_steamIDUser;
    }

    public sealed class Callback<T>
    {
        private readonly Action<T> mHandler;

        private Callback(Action<T> handler)
        {
            mHandler = handler;
        }

        /// <summary>
        /// Steamworks.NET registers the handler for dispatched Steam callbacks, but this stub only
        /// stores it and never calls it.
        /// </summary>
        public static Callback<T> Create(Action<T> handler)
        {
            return new Callback<T>(handler);
        }
    }

    public static class SteamUserStats
    {
        public static bool RequestCurrentStats()
        {
            return false;
        }

        public static bool GetStat(string name, out int data)
        {
            data = 0;
            return false;
        }

        public static bool SetStat(string name, int data)
        {
            return false;
        }

        public static bool StoreStats()
        {
            return false;
        }
    }
}

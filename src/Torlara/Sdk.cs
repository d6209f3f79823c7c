using System;
using System.Globalization;
using Torlara.DataAccess;

namespace Torlara
{
    /// <summary>
    /// The SDK's entry point: it loads the on-disk cache and records when this user and person
    /// were first seen.
    /// </summary>
    public static class Sdk
    {
        public static string GameID;

        /// <summary>
        /// Keeps appKey as GameID, reads the cache, sets the first-seen times and writes the cache
        /// back. A cache error is logged, not thrown, so it does not stop the caller.
        /// </summary>
        public static void Init(string appKey, bool flag)
        {
            GameID = appKey;
            try
            {
                CachedData.Init();
                CachedData.Read();
                var now = DateTime.UtcNow.ToString("o", CultureInfo.InvariantCulture);
                CachedData.User.TrySetUserSince(now);
                CachedData.Person.TrySetKnownSince(now);
                CachedData.Write();
            }
            catch (Exception e)
            {
                Console.Exception("COULD_NOT_INIT_TORLARA_CACHE", e);
            }
        }
    }
}

using System;
using System.Collections.Generic;
using Torlara.Utils.Json;

namespace Torlara.DataAccess
{
    /// <summary>
    /// Contains all static "about user" data for insight and reporting purposes.
    /// </summary>
    internal class UserInfo
    {
        /// <summary>
        /// Both fields default to "" rather than null, so a fresh instance serializes to empty
        /// strings.
        /// </summary>
        public string userSince = "";
        public string lastSessionTimestamp = "";

        /// <summary>
        /// This sets the value only once; the first non-empty value is kept.
        /// </summary>
        public void TrySetUserSince(string userSince)
        {
            if (this.userSince.IsNullOrEmpty())
                this.userSince = userSince;
        }

        /// <summary>
        /// Serializes this object to a string.
        ///
        /// Throws Exception if COULD_NOT_SERIALIZE_USER_INFO_OBJECT error occurs.
        /// </summary>
        public string ToJson()
        {
            try
            {
                return MiniJSON.Serialize(ToObjectDictionary());
            }
            catch (Exception e)
            {
                throw new Exception("COULD_NOT_SERIALIZE_USER_INFO_OBJECT", e);
            }
        }

        public Dictionary<string, object> ToObjectDictionary()
        {
            try
            {
                return new Dictionary<string, object>
                {
                    { "userSince", userSince },
                    { "lastSessionTimestamp", lastSessionTimestamp }
                };
            }
            catch (Exception e)
            {
                throw new Exception("COULD_NOT_CREATE_USER_INFO_OBJECT_DICTIONARY", e);
            }
        }

        /// <summary>
        /// Deserializes argument string to an instance of UserInfo class.
        ///
        /// Throws Exception if USER_INFO_OBJECT_DESERIALIZATION_FAILURE error occurs.
        /// </summary>
        public static UserInfo FromJson(string fileContents)
        {
            var u = new UserInfo();
            try
            {
                var j = new JsonObject(fileContents, -2, false, false);
                u.userSince = j.GetString("userSince");
                // This clears the field before the lookup. The value stored afterwards is whatever
                // GetString returns for a missing key.
                u.lastSessionTimestamp = "";
                u.lastSessionTimestamp = j.GetString("lastSessionTimestamp");
                return u;
            }
            catch (Exception e)
            {
                throw new Exception("USER_INFO_OBJECT_DESERIALIZATION_FAILURE", e);
            }
        }
    }
}

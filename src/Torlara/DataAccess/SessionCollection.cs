using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using Torlara.Utils.Json;

namespace Torlara.DataAccess
{
    /// <summary>
    /// The stored sessions. Each session is kept as the key/value record it was read as.
    /// </summary>
    internal class SessionCollection : List<Dictionary<string, object>>
    {
        public string ToJson()
        {
            return MiniJSON.Serialize(this);
        }

        /// <summary>
        /// Deserializes a JSON array of objects to a SessionCollection.
        ///
        /// Throws Exception if SESSION_COLLECTION_DESERIALIZATION_FAILURE error occurs.
        /// </summary>
        public static SessionCollection FromJson(string json)
        {
            try
            {
                var sessions = new SessionCollection();
                foreach (var item in MiniJSON.Deserialize<JArray>(json))
                    sessions.Add(item.ToObject<Dictionary<string, object>>());
                return sessions;
            }
            catch (Exception e)
            {
                throw new Exception("SESSION_COLLECTION_DESERIALIZATION_FAILURE", e);
            }
        }
    }
}

using System;
using System.Collections.Generic;
using Newtonsoft.Json;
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
                // Dates stay the strings they were written as.
                var settings = new JsonSerializerSettings { DateParseHandling = DateParseHandling.None };
                foreach (var item in JsonConvert.DeserializeObject<JArray>(json, settings))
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

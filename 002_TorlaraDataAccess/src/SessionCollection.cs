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
            return MiniJSON.Serialize(new List<Dictionary<string, object>>(this));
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
                    sessions.Add(ToDictionary((JObject)item));
                return sessions;
            }
            catch (Exception e)
            {
                throw new Exception("SESSION_COLLECTION_DESERIALIZATION_FAILURE", e);
            }
        }

        private static Dictionary<string, object> ToDictionary(JObject obj)
        {
            var dict = new Dictionary<string, object>();
            foreach (var property in obj.Properties())
                dict[property.Name] = ToValue(property.Value);
            return dict;
        }

        private static object ToValue(JToken token)
        {
            if (token is JObject)
                return ToDictionary((JObject)token);
            if (token is JArray)
            {
                var list = new List<object>();
                foreach (var item in (JArray)token)
                    list.Add(ToValue(item));
                return list;
            }
            return ((JValue)token).Value;
        }
    }
}

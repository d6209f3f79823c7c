using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Torlara.Utils.Json
{
    /// <summary>
    /// A parsed JSON object whose values are read by key. The parsing is done by Newtonsoft.Json.
    /// </summary>
    public class JsonObject
    {
        private readonly JObject obj;

        /// <summary>
        /// Parses json, which must hold one JSON object; anything else throws. The other
        /// parameters are accepted for the callers and not used.
        /// </summary>
        public JsonObject(string json, int maxDepth, bool storeExcessLevels, bool strict)
        {
            obj = MiniJSON.Deserialize<JObject>(json);
            if (obj == null)
                throw new JsonReaderException("JSON_OBJECT_EXPECTED");
        }

        /// <summary>
        /// Returns the value under key as a string, or null if the key is missing or its value is
        /// JSON null.
        /// </summary>
        public string GetString(string key)
        {
            JToken token;
            if (!obj.TryGetValue(key, out token) || token.Type == JTokenType.Null)
                return null;
            if (token.Type == JTokenType.String)
                return (string)token;
            return token.ToString(Formatting.None);
        }
    }

    public static class MiniJSON
    {
        public static string Serialize(object obj)
        {
            return JsonConvert.SerializeObject(obj);
        }

        /// <summary>
        /// Parses json with dates left as the strings they were written as, so an ISO 8601 time
        /// reads back unchanged.
        /// </summary>
        internal static T Deserialize<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json, new JsonSerializerSettings { DateParseHandling = DateParseHandling.None });
        }
    }

    public static class StringExtensions
    {
        public static bool IsNullOrEmpty(this string s)
        {
            return string.IsNullOrEmpty(s);
        }

        /// <summary>
        /// Joins count tokens, starting at start, with separator between them.
        /// </summary>
        public static string Merge(this string[] tokens, int start, int count, string separator)
        {
            return string.Join(separator, tokens, start, count);
        }
    }
}

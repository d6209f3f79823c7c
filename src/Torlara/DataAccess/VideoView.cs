/*
 * Holds one ad video view as six string fields and converts it to and from JSON. ToJson, and
 * ToString through it, serialize the dictionary built by ToObjectDictionary with MiniJSON.
 * FromJson parses with JsonObject and reads the same keys back. Duplicate builds a field-by-field
 * copy.
 */
using System;
using System.Collections.Generic;
using Torlara.Utils.Json;
namespace Torlara.DataAccess
{
    internal class VideoView
    {
        /// <summary>
        /// Every field is a string, including the duration and percentage, and starts empty rather
        /// than null.
        /// </summary>
        public string plackAdId = "";
        public string serveId = "";
        public string campaignId = "";
        public string watchDuration = "";
        public string watchPercentage = "";
        public string sdkVersion = "";

        /// <summary>
        /// Static, so it takes the source as an argument. Passing a null other throws a
        /// NullReferenceException when its first field is read.
        /// </summary>
        public static VideoView Duplicate(VideoView other)
        {
            return new VideoView
            {
                plackAdId = other.plackAdId,
                serveId = other.serveId,
                campaignId = other.campaignId,
                watchDuration = other.watchDuration,
                watchPercentage = other.watchPercentage,
                sdkVersion = other.sdkVersion
            };
        }

        /// <summary>
        /// Returns the JSON text, so logging or concatenating a view shows its serialized form.
        /// </summary>
        public override string ToString()
        {
            return ToJson();
        }

        /// <summary>
        /// There is no try/catch here, so any serialization exception reaches the caller without
        /// being wrapped.
        /// </summary>
        public string ToJson()
        {
            return MiniJSON.Serialize(ToObjectDictionary());
        }

        public Dictionary<string, object> ToObjectDictionary()
        {
            var dict = new Dictionary<string, object>();
            // The field plackAdId is written under the key "torlaraAdId". FromJson reads that
            // same key back, so the two must change together.
            dict.Add("torlaraAdId", plackAdId);
            dict.Add("serveId", serveId);
            dict.Add("campaignId", campaignId);
            dict.Add("watchDuration", watchDuration);
            dict.Add("watchPercentage", watchPercentage);
            dict.Add("sdkVersion", sdkVersion);
            return dict;
        }

        /// <summary>
        /// Deserializes argument string to an instance of VideoView class.
        ///
        /// Throws Exception if VIDEO_VIEW_OBJECT_DESERIALIZATION_FAILURE error occurs.
        /// </summary>
        /// <param name="json">String to deserialize</param>
        /// <returns>VideoView instance</returns>
        public static VideoView FromJson(string json)
        {
            try
            {
                var j = new JsonObject(json, -2, false, false);
                return new VideoView
                {
                    plackAdId = j.GetString("torlaraAdId"),
                    campaignId = j.GetString("campaignId"),
                    serveId = j.GetString("serveId"),
                    watchDuration = j.GetString("watchDuration"),
                    watchPercentage = j.GetString("watchPercentage"),
                    sdkVersion = j.GetString("sdkVersion")
                };
            }
            catch (Exception e)
            {
                // Any parse or key lookup failure is rethrown under this message, with the
                // original kept as the inner exception.
                throw new Exception("VIDEO_VIEW_OBJECT_DESERIALIZATION_FAILURE", e);
            }
        }
    }
}

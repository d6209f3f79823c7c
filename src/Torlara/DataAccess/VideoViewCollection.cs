using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Torlara.Utils.Json;

namespace Torlara.DataAccess
{
    /// <summary>
    /// The stored video views, written as a JSON array of VideoView dictionaries.
    /// </summary>
    internal class VideoViewCollection : List<VideoView>
    {
        public string ToJson()
        {
            var list = new List<Dictionary<string, object>>();
            foreach (var view in this)
                list.Add(view.ToObjectDictionary());
            return MiniJSON.Serialize(list);
        }

        /// <summary>
        /// Deserializes a JSON array of video views to a VideoViewCollection.
        ///
        /// Throws Exception if VIDEO_VIEW_COLLECTION_DESERIALIZATION_FAILURE error occurs.
        /// </summary>
        public static VideoViewCollection FromJson(string json)
        {
            try
            {
                var views = new VideoViewCollection();
                foreach (var item in MiniJSON.Deserialize<JArray>(json))
                    views.Add(VideoView.FromJson(item.ToString(Formatting.None)));
                return views;
            }
            catch (Exception e)
            {
                throw new Exception("VIDEO_VIEW_COLLECTION_DESERIALIZATION_FAILURE", e);
            }
        }
    }
}

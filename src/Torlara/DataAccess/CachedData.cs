using System;
using System.IO;
using Torlara.Utils.Json;
namespace Torlara.DataAccess
{
    /// <summary>
    /// Static holder for the cache file paths and their in-memory contents. Init must run before
    /// Read, Write or EnsureCampaignDirectories, since those use the paths it sets; before that
    /// every path is null.
    /// </summary>
    internal static class CachedData
    {
        public static string ImageDirectory { get; set; }
        public static string VideoDirectory { get; set; }

        private static string SessionCollectionFile { get; set; }
        private static string VideoViewCollectionFile { get; set; }
        private static string UserInfoFile { get; set; }
        private static string PersonInfoFile { get; set; }
        private static string LastUsedCampaignFile { get; set; }

        public static UserInfo User { get; set; }
        public static SessionCollection Sessions { get; set; }
        public static VideoViewCollection VideoViews { get; set; }
        public static PersonInfo Person { get; set; }
        public static string lastUsedCampaignJson { get; set; }

        /// <summary>
        /// Ensures directory structure for stored files exists and is available for permitted
        /// read/write operations, and sets pointers to paths and files.
        /// 
        /// </summary>
        public static void Init()
        {
            var gameId = Torlara.Sdk.GameID;
            try
            {
                var persistentDataPath = UnityEngine.Application.persistentDataPath + "/";
                var directory = persistentDataPath + "torlara/" + gameId + "/";
                ImageDirectory = directory + "images/";
                VideoDirectory = directory + "videos/";
                SessionCollectionFile = directory + "session_collection.txt";
                VideoViewCollectionFile = directory + "video_view_collection.txt";
                UserInfoFile = directory + "user_info.txt";

                var pDataPathTokens = persistentDataPath.Split('/');
                // The person file sits outside the per-game folder so it can be shared across
                // games. Dropping the last three tokens of the split persistent path climbs two
                // folders up, because the trailing "/" leaves an empty last token: "/a/b/c/d/"
                // splits into six tokens, and keeping the first three gives "/a/b", so the file is
                // "/a/b/torlara.txt".
                PersonInfoFile = pDataPathTokens.Merge(0, pDataPathTokens.Length-3, "/") + "/torlara.txt";
                LastUsedCampaignFile = directory + "last_campaign.txt";
                // The parents are created before the children, so each step has its own warning if
                // it fails. A failure here is only logged, so Init can return with the folders
                // missing.
                EnsureDirectory(persistentDataPath);
                EnsureDirectory(directory);
                EnsureDirectory(ImageDirectory);
                EnsureDirectory(VideoDirectory);
            }
            catch (Exception e)
            {
                // Only failures while building the paths reach this point, for example a failure
                // reading the persistent data path. The original error stays as the inner
                // exception.
                throw new Exception("COULD_NOT_INIT_CACHE_DIRECTORY", e);
            }
        }

        /// <summary>
        /// Creates directory for saved campaign assets.
        /// </summary>
        /// <param name="campaignId"></param>
        public static void EnsureCampaignDirectories(string campaignId)
        {
            // ImageDirectory already ends in "/", so this path holds a double slash, as in
            // ".../images//42".
            EnsureDirectory(ImageDirectory + "/" + campaignId);
            EnsureDirectory(VideoDirectory + "/" + campaignId);
        }

        /// <summary>
        /// Reads cached data file contents from storage.
        /// </summary>
        public static void Read()
        {
            Read("");
        }
        public static void Read(string gameID)
        {
            // An empty or null argument falls back to the SDK game id. The paths themselves come
            // from Init and do not change with this argument.
            if (gameID.IsNullOrEmpty())
                gameID = Torlara.Sdk.GameID;
            // This read is outside the try block, so an IO error here escapes without the
            // COULD_NOT_READ_SOME_CACHE_FILE(S) wrapper.
            if (File.Exists(LastUsedCampaignFile))
                lastUsedCampaignJson = File.ReadAllText(LastUsedCampaignFile);
            try
            {
                // Each object is reset to a fresh empty instance before its file is checked. A
                // missing file therefore gives defaults, while a read or parse failure stops the
                // load, so the objects after it keep their earlier values.
                Person = new PersonInfo();
                if (File.Exists(PersonInfoFile))
                    Person = PersonInfo.FromJson(TryReadFile(PersonInfoFile, "PERSON_INFO_FILE_READ_FAILURE"));

                User = new UserInfo();
                if (File.Exists(UserInfoFile))
                    User = UserInfo.FromJson(TryReadFile(UserInfoFile, "USER_INFO_FILE_READ_FAILURE"));

                Sessions = new SessionCollection();
                if (File.Exists(SessionCollectionFile))
                    Sessions = SessionCollection.FromJson(TryReadFile(SessionCollectionFile, "SESSION_COLLECTION_READ_FAILURE"));

                VideoViews = new VideoViewCollection();
                if (File.Exists(VideoViewCollectionFile))
                    VideoViews = VideoViewCollection.FromJson(TryReadFile(VideoViewCollectionFile, "VIDEO_VIEW_COLLECTION_READ_FAILURE"));
            }
            catch (Exception e)
            {
                throw new Exception("COULD_NOT_READ_SOME_CACHE_FILE(S)", e);
            }
        }

        /// <summary>
        /// Write in-memory representations to storage in json format.
        /// </summary>
        public static void Write()
        {
            // Each file is written on its own, and a failure is only logged. One bad file does not
            // stop the rest, so the files on disk can end up partly updated. ToJson exceptions are
            // not caught here and abort the remaining writes.
            TryWriteFile(UserInfoFile, User.ToJson(), "COULD_NOT_SAVE_DEVICE_INFO_FILE");
            TryWriteFile(PersonInfoFile, Person.ToJson(), "COULD_NOT_SAVE_PERSON_INFO_FILE");
            TryWriteFile(SessionCollectionFile, Sessions.ToJson(), "COULD_NOT_SAVE_STORED_SESSIONS_ARCHIVE_FILE");
            TryWriteFile(LastUsedCampaignFile, lastUsedCampaignJson, "COULD_NOT_SAVE_LAST_USED_CAMPAIGN_FILE");
            TryWriteFile(VideoViewCollectionFile, VideoViews.ToJson(), "COULD_NOT_SAVE_VIDEO_VIEW_ARCHIVE_FILE");
        }

        private static void TryWriteFile(string path, string contents, string error)
        {
            try
            {
                File.WriteAllText(path, contents);
            }
            catch (Exception e)
            {
                Console.Exception(error, e);
            }
        }

        private static string TryReadFile(string filePath, string error)
        {
            try
            {
                return File.ReadAllText(filePath);
            }
            catch
            {
                // The original exception is dropped; only the error code is kept.
                throw new Exception(error);
            }
        }

        private static void EnsureDirectory(string path)
        {
            try
            {
                if (!Directory.Exists(path))
                    Directory.CreateDirectory(path);
            }
            catch
            {
                Console.Warning("COULD_NOT_ENSURE_DIRECTORY: " + path);
            }
        }
    }

    /// <summary>
    /// Contains all static "about person" data for insight and reporting purposes.
    /// </summary>
    internal class PersonInfo
    {
        public string knownSince = "";
        public string torlaraAdId = "";
        public string clockAdjustment = "";

        /// <summary>
        /// This sets the value only once, so the first non-empty value is kept and later calls do
        /// nothing.
        /// </summary>
        public void TrySetKnownSince(string knownSince)
        {
            if (this.knownSince.IsNullOrEmpty())
                this.knownSince = knownSince;
        }

        public void TrySetTorlaraAdId(string _torlaraAdId)
        {
            // Null, empty and the literal "torlaraAdId" are ignored, so the stored id is kept in
            // those cases.
            if (_torlaraAdId.IsNullOrEmpty() || _torlaraAdId.Equals("torlaraAdId"))
                return;
            torlaraAdId = _torlaraAdId;
        }

        /// <summary>
        /// This uses only its argument, not this instance.
        /// </summary>
        public PersonInfo Duplicate(PersonInfo other)
        {
            return new PersonInfo
            {
                knownSince = other.knownSince,
                torlaraAdId = other.torlaraAdId,
                clockAdjustment = other.clockAdjustment
            };
        }

        /// <summary>
        /// Serializes this object to a string.
        /// 
        /// Throws Exception if COULD_NOT_SERIALIZE_PERSON_INFO_OBJECT error occurs.
        /// </summary>
        public string ToJson()
        {
            try
            {
                return MiniJSON.Serialize(ToObjectDictionary());
            }
            catch (Exception e)
            {
                throw new Exception("COULD_NOT_SERIALIZE_PERSON_INFO_OBJECT", e);
            }
        }

        public System.Collections.Generic.Dictionary<string, object> ToObjectDictionary()
        {
            try
            {
                return new System.Collections.Generic.Dictionary<string, object>
                {
                    { "knownSince", knownSince },
                    { "torlaraAdId", torlaraAdId },
                    { "clockAdjustment", clockAdjustment }
                };
            }
            catch (Exception e)
            {
                throw new Exception("COULD_NOT_CREATEPERSON_INFO_OBJECT_DICTIONARY", e);
            }
        }

        /// <summary>
        /// Deserializes argument string to an instance of PersonInfo class.
        /// 
        /// Throws Exception if PERSON_INFO_OBJECT_DESERIALIZATION_FAILURE error occurs.
        /// </summary>
        /// <param name="json">String to deserialize</param>
        /// <returns>PersonInfo instance</returns>
        public static PersonInfo FromJson(string json)
        {
            var p = new PersonInfo();
            try
            {
                // Parse failures are wrapped so that Read reports them with the rest of the cache
                // errors.
                var j = new JsonObject(json, -2, false, false);
                p.knownSince = j.GetString("knownSince");
                p.torlaraAdId = j.GetString("torlaraAdId");
                p.clockAdjustment = j.GetString("clockAdjustment");
                return p;
            }
            catch (Exception e)
            {
                throw new Exception("PERSON_INFO_OBJECT_DESERIALIZATION_FAILURE", e);
            }
        }
    }
}

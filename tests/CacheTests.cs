/*
 * Runs the SDK's cache (CachedData and its record and collection types) against a real temporary
 * folder. Each test first points Application.persistentDataPath at a fresh tree three levels deep
 * and clears the cache's static fields, because they are static and would otherwise carry over
 * from one test to the next. It also sends Console output into a StringWriter, so the tests can
 * read what the cache logs. Most tests call CachedData.Init before Read or Write, because Init
 * creates the game and person folders those calls use. Dispose restores the data path and the
 * console, then deletes the tree.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Torlara.DataAccess;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class CacheTests : IDisposable
    {
        /// <summary>
        /// Each test instance gets its own folder under the temp path, so files left by one test
        /// are never read by another.
        /// </summary>
        readonly string root = Path.Combine(Path.GetTempPath(), "Cache" + Guid.NewGuid());
        readonly string dataPath, gameDir, personFile;
        /// <summary>
        /// The data path and the console writer are process-wide, so both are saved here and put
        /// back in Dispose.
        /// </summary>
        readonly string oldPath = Application.persistentDataPath;
        readonly TextWriter stdout = System.Console.Out;
        readonly StringWriter log = new();

        public CacheTests()
        {
            // Three levels deep, so that "two up" lands inside the test folder: dataPath is
            // root/a/b/c and the person file is root/a/torlara.txt.
            dataPath = Path.Combine(root, "a", "b", "c");
            gameDir = Path.Combine(dataPath, "torlara", "g1");
            personFile = Path.Combine(root, "a", "torlara.txt");
            Application.persistentDataPath = dataPath;
            Torlara.Sdk.GameID = "g1";
            CachedData.User = null; CachedData.Person = null; CachedData.Sessions = null;
            CachedData.VideoViews = null; CachedData.lastUsedCampaignJson = null;
            // From here on, anything the cache prints goes into log, which the logging tests then
            // search.
            System.Console.SetOut(log);
        }

        public void Dispose()
        {
            System.Console.SetOut(stdout);
            Application.persistentDataPath = oldPath;
            if (Directory.Exists(root))
                Directory.Delete(root, true);
        }

        /// <summary>
        /// Only the person file lives outside the game folder; every other cache file name resolves
        /// inside gameDir.
        /// </summary>
        string FileOf(string name) => name == "torlara.txt" ? personFile : Path.Combine(gameDir, name);

        void Put(string name, string contents)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(FileOf(name)));
            File.WriteAllText(FileOf(name), contents);
        }

        [Fact]
        public void InitPutsTheCacheInTheGameFolderAndThePersonFileTwoUp()
        {
            // Init is given "g2" although the constructor set "g1", and every path below uses g2,
            // so Init's argument is what decides the game folder.
            Torlara.Sdk.Init("g2", false);

            // The expected paths are built by joining with "/" and end with one, so the directory
            // properties are compared as exact text, not as normalized paths.
            Assert.Equal(dataPath + "/torlara/g2/images/", CachedData.ImageDirectory);
            Assert.Equal(dataPath + "/torlara/g2/videos/", CachedData.VideoDirectory);
            Assert.True(Directory.Exists(CachedData.ImageDirectory));
            Assert.True(Directory.Exists(CachedData.VideoDirectory));
            Assert.True(File.Exists(personFile));
        }

        [Fact]
        public void ReadLoadsEachFileIntoItsObject()
        {
            Put("torlara.txt", "{\"knownSince\":\"k\",\"torlaraAdId\":\"ad\",\"clockAdjustment\":\"3\"}");
            Put("user_info.txt", "{\"userSince\":\"u\",\"lastSessionTimestamp\":\"t\"}");
            // Sessions are plain dictionaries, read back by key rather than through typed fields.
            Put("session_collection.txt", "[{\"id\":\"s1\"},{\"id\":\"s2\"}]");
            Put("video_view_collection.txt", "[{\"torlaraAdId\":\"ad\",\"campaignId\":\"7\"}]");
            Put("last_campaign.txt", "{\"id\":7}");
            CachedData.Init();

            CachedData.Read();

            var p = CachedData.Person;
            Assert.Equal(new[] { "k", "ad", "3" }, new[] { p.knownSince, p.torlaraAdId, p.clockAdjustment });
            Assert.Equal(new[] { "u", "t" }, new[] { CachedData.User.userSince, CachedData.User.lastSessionTimestamp });
            Assert.Equal("s2", CachedData.Sessions[1]["id"]);
            Assert.Equal("7", Assert.Single(CachedData.VideoViews).campaignId);
            // The last campaign is kept as the raw JSON text, not as a parsed object.
            Assert.Equal("{\"id\":7}", CachedData.lastUsedCampaignJson);
        }

        [Fact]
        public void ReadGivesFreshObjectsForMissingFiles()
        {
            CachedData.Init();

            CachedData.Read();

            // A missing file produces an object whose text fields are empty strings, and an empty
            // collection, rather than null.
            Assert.Equal("", CachedData.User.userSince);
            Assert.Equal("", CachedData.Person.torlaraAdId);
            Assert.Empty(CachedData.Sessions);
            Assert.Empty(CachedData.VideoViews);
        }

        [Theory]
        [InlineData("torlara.txt", "PERSON_INFO_OBJECT_DESERIALIZATION_FAILURE")]
        [InlineData("user_info.txt", "USER_INFO_OBJECT_DESERIALIZATION_FAILURE")]
        [InlineData("session_collection.txt", "SESSION_COLLECTION_DESERIALIZATION_FAILURE")]
        [InlineData("video_view_collection.txt", "VIDEO_VIEW_COLLECTION_DESERIALIZATION_FAILURE")]
        public void ReadOfABrokenFileThrowsWithThatFilesCode(string name, string code)
        {
            CachedData.Init();
            // Only this one file exists and it is broken. The other files are missing, and missing
            // files produce fresh objects, so the exception can only come from this file.
            Put(name, "{not json");

            // Assert.Throws needs the exact type Exception; a subclass would fail the test. The
            // file's own code is carried as the inner exception, under one shared outer message.
            var e = Assert.Throws<Exception>(CachedData.Read);

            Assert.Equal("COULD_NOT_READ_SOME_CACHE_FILE(S)", e.Message);
            Assert.Equal(code, e.InnerException.Message);
        }

        /// <summary>
        /// One item in each collection is enough for the checks below. VideoView's plackAdId field
        /// is written to JSON under the key torlaraAdId, which RecordsComeBackFromTheirJson checks.
        /// </summary>
        void Fill()
        {
            CachedData.User = new UserInfo { userSince = "u" };
            CachedData.Person = new PersonInfo { torlaraAdId = "ad" };
            CachedData.Sessions = new SessionCollection { new Dictionary<string, object> { { "id", "s1" } } };
            CachedData.VideoViews = new VideoViewCollection { new VideoView { plackAdId = "ad" } };
            CachedData.lastUsedCampaignJson = "{\"id\":7}";
        }

        [Fact]
        public void WriteSavesEveryObjectAndTheLastCampaign()
        {
            CachedData.Init();
            Fill();

            CachedData.Write();

            // Write stores exactly the ToJson text of each object; the collections come out as
            // compact JSON arrays of their items' JSON.
            Assert.Equal(CachedData.User.ToJson(), File.ReadAllText(FileOf("user_info.txt")));
            Assert.Equal(CachedData.Person.ToJson(), File.ReadAllText(personFile));
            Assert.Equal("[{\"id\":\"s1\"}]", File.ReadAllText(FileOf("session_collection.txt")));
            Assert.Equal("[" + CachedData.VideoViews[0].ToJson() + "]", File.ReadAllText(FileOf("video_view_collection.txt")));
            Assert.Equal("{\"id\":7}", File.ReadAllText(FileOf("last_campaign.txt")));
        }

        [Fact]
        public void WriteLogsAFileItCannotWriteAndWritesTheRest()
        {
            CachedData.Init();
            Fill();
            // A directory now sits at the user file's path, so writing that file fails. Write has
            // to log the failure and still write the files after it.
            Directory.CreateDirectory(FileOf("user_info.txt"));

            CachedData.Write();

            Assert.Contains("COULD_NOT_SAVE_DEVICE_INFO_FILE", log.ToString());
            Assert.True(File.Exists(personFile));
            Assert.True(File.Exists(FileOf("video_view_collection.txt")));
        }

        [Fact]
        public void InitKeepsTheFirstSeenTimesAcrossStarts()
        {
            Torlara.Sdk.Init("g1", false);
            var userSince = CachedData.User.userSince;
            var knownSince = CachedData.Person.knownSince;
            // The 20 ms pause means a second Init that stamped new times would produce different
            // text, so the equality checks below can fail when they should.
            System.Threading.Thread.Sleep(20);

            Torlara.Sdk.Init("g1", false);

            // The "o" round-trip format with RoundtripKind yields Utc only when the text ends in
            // Z, so the first-seen time is stored as UTC.
            var kind = DateTime.ParseExact(userSince, "o", CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind).Kind;
            Assert.Equal(DateTimeKind.Utc, kind);
            Assert.Equal(userSince, CachedData.User.userSince);
            Assert.Equal(knownSince, CachedData.Person.knownSince);
        }

        [Fact]
        public void InitLogsACacheErrorInsteadOfThrowing()
        {
            // This is written before Init into the g1 folder, which Init("g1") then reads. Init
            // must catch the exception and log the inner code instead of throwing it.
            Put("user_info.txt", "{not json");

            Torlara.Sdk.Init("g1", false);

            Assert.Contains("USER_INFO_OBJECT_DESERIALIZATION_FAILURE", log.ToString());
        }

        [Fact]
        public void TrySetTorlaraAdIdIgnoresNullEmptyAndThePlaceholder()
        {
            var person = new PersonInfo();
            person.TrySetTorlaraAdId("ad");

            // Null, the empty string and the literal "torlaraAdId" are all rejected, so the
            // earlier "ad" survives each call.
            foreach (var id in new[] { null, "", "torlaraAdId" })
                person.TrySetTorlaraAdId(id);

            Assert.Equal("ad", person.torlaraAdId);
        }

        [Fact]
        public void RecordsComeBackFromTheirJson()
        {
            // The timestamp has seven fractional digits, as the round-trip format writes them, so
            // it survives a JSON round trip as identical text.
            const string t = "2024-05-01T10:00:00.1000000Z";
            var user = new UserInfo { userSince = t, lastSessionTimestamp = "s" }.ToJson();
            var person = new PersonInfo { knownSince = t, torlaraAdId = "ad", clockAdjustment = "c" }.ToJson();
            var view = new VideoView { plackAdId = "ad", serveId = "s", campaignId = "7", watchDuration = "1", watchPercentage = "5", sdkVersion = "v" }.ToJson();

            Assert.Equal(user, UserInfo.FromJson(user).ToJson());
            Assert.Equal(person, PersonInfo.FromJson(person).ToJson());
            Assert.Equal(view, VideoView.FromJson(view).ToJson());
            Assert.StartsWith("{\"torlaraAdId\":\"ad\"", view);
        }

        [Fact]
        public void CollectionsComeBackFromTheirJson()
        {
            // A number and a null inside a session survive the round trip unchanged, and "at"
            // stays a string rather than being turned into a DateTime.
            const string json = "[{\"id\":\"s1\",\"at\":\"2024-05-01T10:00:00Z\",\"n\":3,\"x\":null}]";
            var views = new VideoViewCollection { new VideoView { plackAdId = "a" }, new VideoView { plackAdId = "b" } };

            var sessions = SessionCollection.FromJson(json);
            var back = VideoViewCollection.FromJson(views.ToJson());

            Assert.Equal(json, sessions.ToJson());
            Assert.Equal("2024-05-01T10:00:00Z", sessions[0]["at"]);
            Assert.Equal(new[] { "a", "b" }, new[] { back[0].plackAdId, back[1].plackAdId });
        }

        [Fact]
        public void EnsureCampaignDirectoriesMakesTheCampaignFolders()
        {
            CachedData.Init();

            // The campaign id becomes a subfolder under both the images and the videos folder.
            CachedData.EnsureCampaignDirectories("42");

            Assert.True(Directory.Exists(Path.Combine(gameDir, "images", "42")));
            Assert.True(Directory.Exists(Path.Combine(gameDir, "videos", "42")));
        }
    }
}

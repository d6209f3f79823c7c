/*
 * Runs the plugin manager's billing, advert, partner-app, notification and game-service handlers
 * by building the race scene and stepping its frames. Answers from billing and the connection
 * arrive on later frames, so each test advances frames before it checks PlayerPrefs flags and coin
 * totals. Garage() adds a garage manager whose label and buttons show what the manager changed in
 * the interface. MyPluginManager.instance is read only after a scene has been built.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    // MyPluginManager through its own code on the plugin stand-ins, in the race scene the example builds.
    public class PluginTests : IDisposable
    {
        readonly string root = Path.Combine(Path.GetTempPath(), "PluginTests_" + Guid.NewGuid().ToString("N"));
        readonly string dataPath;

        public PluginTests()
        {
            // Nested: the SDK puts its person file two folders above persistentDataPath.
            Application.persistentDataPath = dataPath = Path.Combine(root, "a", "b", "c");
            // Every test starts from the default race choices, saved before any scene is built.
            new RaceOptions().Save();
            // The fixed seed makes the random draws in the scene repeat from run to run.
            UnityEngine.Random.InitState(7);
        }

        public void Dispose()
        {
            if (Directory.Exists(root))
                Directory.Delete(root, true);
        }

        // Each product with its flag and coins.
        public static TheoryData<string, string, int> Skus = new TheoryData<string, string, int>
        {
            { "catr_rem_ads", "PREFS_IAP_REMADS", 0 }, { "catr_cash_pkg1", "PREFS_IS_PURCHASEDONEONCE", 100000 },
            { "catr_cash_dbl", "PREFS_IAP_DBLCASH", 0 }, { "catr_cash_600k", "PREFS_IAP_600k", 600000 },
            { "catr_cash_900k", "PREFS_IAP_900k", 900000 }, { "catr_cash_1500k", "PREFS_IAP_1500k", 1500000 },
            { "catr_cash_2000k", "PREFS_IAP_2000k", 2000000 },
        };

        static MyPluginManager P { get { return MyPluginManager.instance; } }
        static int Coins { get { return PlayerPrefs.GetInt("PREFS_TOT_COINS", 0); } }

        // Builds the race scene and runs the frames that bring the billing answers (connect, then products).
        static RaceScene Run(int frames = 3)
        {
            var scene = RaceScene.Build();
            for (int i = 0; i < frames; i++) scene.Frame();
            return scene;
        }

        // The garage scene's manager, with blank placeholders.
        static GarageManager Garage()
        {
            var go = new GameObject("Garage") { tag = "GarageM" };
            var g = go.AddComponent<GarageManager>();
            g.labelTotCoins = new GameObject("TotCoins", typeof(Text)).GetComponent<Text>();
            g.appButtons = new[] { new GameObject("App1"), new GameObject("App2"), new GameObject("App3") };
            g.buttonRemoveAds = new GameObject("RemoveAds");
            g.buttonDoubleCash = new GameObject("DoubleCash");
            return g;
        }

        [Theory]
        [InlineData(null)]
        [InlineData("PREFS_IAP_REMADS")]
        [InlineData("PREFS_IS_PURCHASEDONEONCE")]
        public void StartJoinsEveryServiceAndShowsATopBannerUnlessAdsAreOff(string adsOff)
        {
            // The flag is set before the scene starts, so Start already treats ads as off. Either
            // flag counts as ads off.
            if (adsOff != null) PlayerPrefs.SetInt(adsOff, 1);
            Run();

            Assert.True(Advertisement.IsReady());
            Assert.True(P.IsUnityAdReady());
            // The SDK folder is named after the placeholder app key and sits under
            // dataPath/torlara.
            var dir = Path.Combine(dataPath, "torlara", "YOUR_TORLARA_APP_KEY");
            Assert.True(File.Exists(Path.Combine(dir, "user_info.txt")));
            Assert.True(Directory.Exists(Path.Combine(dir, "images")));
            Assert.Equal(GPConnectionState.STATE_CONNECTED, GooglePlayConnection.State);
            var ads = AndroidAdMob.Client;
            Assert.Equal("YOUR_ADMOB_BANNER_AD_UNIT_ID", ads.bannersUnitId);
            Assert.Equal("YOUR_ADMOB_INTERSTITIAL_AD_UNIT_ID", ads.interstitialsUnitId);
            Assert.Contains("game", ads.keywords);
            // A top banner exists only when neither flag was set.
            Assert.Equal(adsOff == null, ads.banners.Values.Any(b => b.anchor == TextAnchor.UpperCenter));
            // Exactly one notification is scheduled, 14400 seconds (four hours) ahead.
            Assert.Equal(4 * 3600, Assert.Single(AndroidNotificationManager.instance.scheduled).Value);
            // Nothing was bought on this device, so billing restores nothing.
            Assert.Equal(0, PlayerPrefs.GetInt(GameData.PREFS_IAP_DBLCASH, 0));
            Assert.Equal(0, Coins);
        }

        [Theory]
        [MemberData(nameof(Skus))]
        public void StartRestoresWhatWasBoughtOnce(string sku, string flag, int coins)
        {
            // The purchase is recorded before the scene exists, so it is restored at startup
            // rather than bought live.
            AndroidInAppPurchaseManager.Client.MarkPurchased(sku);
            var scene = Run(2);
            Assert.Equal(0, PlayerPrefs.GetInt(flag, 0)); // products arrive a frame after the connection
            scene.Frame();
            Assert.Equal(1, PlayerPrefs.GetInt(flag, 0));
            // Every product except ad removal and the first cash package also sets the remove-ads
            // flag.
            if (sku != "catr_rem_ads" && sku != "catr_cash_pkg1")
                Assert.Equal(1, PlayerPrefs.GetInt(GameData.PREFS_IAP_REMADS, 0));
            Assert.Equal(coins, Coins);

            // A second start must not pay again: catr_cash_600k stays at 600000 rather than
            // becoming 1200000.
            Run(); // the game started again
            Assert.Equal(coins, Coins);
        }

        [Fact]
        public void AnUnpaidPurchaseChangesNothing()
        {
            var scene = Run();
            var g = Garage();
            // The purchase is requested but never marked paid, so after the frame no flag, coin or
            // button changes.
            P.InAppPurchaseItem("catr_cash_600k");
            scene.Frame();
            Assert.Equal(0, PlayerPrefs.GetInt(GameData.PREFS_IAP_600k, 0));
            Assert.Equal(0, PlayerPrefs.GetInt(GameData.PREFS_IAP_REMADS, 0));
            Assert.Equal(0, Coins);
            Assert.True(g.buttonRemoveAds.activeSelf);
        }

        [Theory]
        [MemberData(nameof(Skus))]
        public void APaidPurchaseSetsItsFlagsAddsItsCoinsAndHidesWhatWasBought(string sku, string flag, int coins)
        {
            Run();
            var g = Garage();
            // The banner is shown first, so the later check proves that the purchase hid it.
            P.BannerShow();
            var banner = AndroidAdMob.Client.banners.Values.Single();
            Assert.True(banner.IsVisible);

            // Marking the purchase while the scene runs pays at once, with no frame, unlike the
            // restore at startup.
            AndroidInAppPurchaseManager.Client.MarkPurchased(sku);

            Assert.Equal(1, PlayerPrefs.GetInt(flag, 0));
            Assert.Equal(coins, Coins);
            if (coins > 0) Assert.Equal(coins.ToString(), g.labelTotCoins.text);
            // Double cash hides only its own button. Every other product also removes ads, so its
            // button and the banner go, while double cash stays offered.
            if (sku == "catr_cash_dbl")
                Assert.False(g.buttonDoubleCash.activeSelf);
            else
            {
                Assert.Equal(1, PlayerPrefs.GetInt(GameData.PREFS_IAP_REMADS, 0));
                Assert.False(g.buttonRemoveAds.activeSelf);
                Assert.True(g.buttonDoubleCash.activeSelf);
                Assert.False(banner.IsVisible);
            }
        }

        [Fact]
        public void BannersShowHideRefreshAndMoveToTheBottom()
        {
            Run();
            var ads = AndroidAdMob.Client;
            // After startup exactly one banner exists, the top one.
            var top = ads.banners.Values.Single();
            P.BannerShow();
            Assert.True(top.IsVisible);
            P.BannerRefresh();
            Assert.Equal(1, top.refreshed);
            P.BannerHide();
            Assert.False(top.IsVisible);

            // After the bottom banner is created, Hide and Show act on it.
            P.CreateBannerBottomCenter();
            var bottom = ads.banners.Values.Single(b => b.anchor == TextAnchor.LowerCenter);
            P.BannerHide();
            Assert.False(bottom.IsVisible);
            P.BannerShow();
            Assert.True(bottom.IsVisible);
        }

        [Theory]
        [InlineData(null)]
        [InlineData("PREFS_IAP_REMADS")]
        [InlineData("PREFS_IS_PURCHASEDONEONCE")]
        public void AdsStopOnceAdsAreRemovedOrAPackageIsBought(string adsOff)
        {
            Run();
            var ads = AndroidAdMob.Client;
            var banner = ads.banners.Values.Single();
            Assert.False(banner.IsVisible); // the race hides it at its start
            // The flag is set after startup, so each call below has to check it at the moment it
            // is made.
            if (adsOff != null) PlayerPrefs.SetInt(adsOff, 1);
            bool on = adsOff == null;

            P.BannerShow();
            Assert.Equal(on, banner.IsVisible);
            P.LoadInterstitialAd();
            Assert.Equal(on, ads.interstitialLoaded);
            P.ShowInterstitialAd();
            P.StartInterstitialAd();
            // ShowInterstitialAd and StartInterstitialAd each show one interstitial, so two in all
            // when ads are on.
            Assert.Equal(on ? 2 : 0, ads.interstitialsShown);
            P.ShowChartboostInterstitialAd();
            Assert.Equal(on ? 1 : 0, ChartboostSDK.Chartboost.shown);
        }

        [Fact]
        public void ARewardVideoAddsAThousandCoinsInTheGarageWhenItEnds()
        {
            var scene = Run();
            var g = Garage();
            // The reward is paid on the next frame, when the video ends, and not when it starts.
            P.ShowUnityRewardAd();
            Assert.Equal(0, Coins);
            scene.Frame();
            Assert.Equal(1000, Coins);
            Assert.Equal("1000", g.labelTotCoins.text);
        }

        [Fact]
        public void AWatchedVideoDoublesTheRaceCoins()
        {
            var scene = Run(1);
            scene.Play(8, _ => { }); // drives until crashes end the race and its coins are counted
            Assert.True(scene.IsOver);
            // The race's earnings are read from the result label; they are already part of the
            // saved total.
            int earned = int.Parse(scene.game.labelResCoinsEarned.text), total = Coins;
            Assert.True(earned > 0);

            P.ShowUnityVideoAd();
            scene.Frame();

            // The label doubles while the total grows by one more earned amount: with 120 earned
            // and a total T, the label reads 240 and the total becomes T + 120.
            Assert.Equal((2 * earned).ToString(), scene.game.labelResCoinsEarned.text);
            Assert.Equal(total + earned, Coins);
            Assert.Equal((total + earned).ToString(), scene.game.labelResTotCoins.text);
        }

        [Fact]
        public void AnInstalledPartnerAppPaysOnceAndOneNotInstalledOpensItsStorePage()
        {
            // The number passed to CheckAppInstalation counts from 1, so 2 checks appBundleIds[1],
            // the app installed here.
            AndroidNativeUtility.Install(GameData.appBundleIds[1]);
            var scene = Run();
            var g = Garage();

            // A second tap before the answer arrives pays no more.
            P.CheckAppInstalation(2);
            P.CheckAppInstalation(2);
            scene.Frame();
            // Two checks on one frame still pay 10000 only once.
            Assert.Equal(10000, Coins);
            Assert.Equal("10000", g.labelTotCoins.text);
            Assert.False(g.appButtons[1].activeSelf);
            Assert.Equal(1, PlayerPrefs.GetInt(GameData.PREFS_APP2_INSTALLED, 0));
            Assert.Null(Application.openedURL);

            // App 3 is not installed, so its store page is opened, no coins are paid and its
            // button stays.
            P.CheckAppInstalation(3);
            scene.Frame();
            Assert.Equal("https://play.google.com/store/apps/details?id=" + GameData.appBundleIds[2], Application.openedURL);
            Assert.Equal(10000, Coins);
            Assert.True(g.appButtons[2].activeSelf);
            Assert.Equal(0, PlayerPrefs.GetInt(GameData.PREFS_APP3_INSTALLED, 0));
        }

        [Fact]
        public void GameServicesAreUsedOnlyWhileConnected()
        {
            // No frame has run yet, so the services are not connected; calls made now are dropped,
            // not queued, as the later counts of one show.
            var scene = RaceScene.Build();
            var gp = GooglePlayManager.instance;
            P.ShowLeaderboards();
            P.ShowAchievements();
            P.SubmitLeaderboardScore("LB", 42);
            P.SubmitAchievement("ACH");
            Assert.Equal(0, gp.leaderboardsShown + gp.achievementsShown);
            Assert.Empty(gp.scores);
            Assert.Empty(gp.achievements);

            scene.Frame();
            P.ShowLeaderboards();
            P.ShowAchievements();
            P.SubmitLeaderboardScore("LB", 42);
            P.SubmitAchievement("ACH");
            Assert.Equal(1, gp.leaderboardsShown);
            Assert.Equal(1, gp.achievementsShown);
            Assert.Contains(gp.scores, s => s.Key == "LB" && s.Value == 42);
            Assert.Equal(new[] { "ACH" }, gp.achievements);
        }

        [Fact]
        public void UpdateCoinsAddsToTheSavedTotal()
        {
            PlayerPrefs.SetInt("PREFS_TOT_COINS", 500);
            // UpdateCoins adds to the stored total: 500 + 250 = 750.
            MyPluginManager.UpdateCoins(250);
            Assert.Equal(750, Coins);
        }
    }
}

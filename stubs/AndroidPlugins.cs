// Stand-ins for the game's Android plugins (AdMob, Google Play game services, local notifications,
// native utility, Chartboost). No device or ad network is reached: each call keeps what it was asked,
// and an installed-package check answers on the next frame "not installed" unless a test's own call
// installs the package.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SA.Common.Pattern
{
    public static class Singleton<T> where T : new()
    {
        static T current;

        public static T Instance { get { if (current == null) current = new T(); return current; } }
        public static T instance { get { return Instance; } }

        internal static void Reset()
        {
            current = default(T);
        }
    }
}

namespace ChartboostSDK
{
    public class CBLocation
    {
        public static readonly CBLocation Default = new CBLocation();
    }

    public static class Chartboost
    {
        /// <summary>Host side: how many interstitials were shown.</summary>
        public static int shown;

        public static void showInterstitial(CBLocation location)
        {
            shown++;
        }
    }
}

public enum GADBannerSize { BANNER }
public enum GoogleGender { Male }
public enum AndroidMonth { MARCH }
public enum GPConnectionState { STATE_DISCONNECTED, STATE_CONNECTED }

public static class AndroidAdMob
{
    public static AdMobClient Client { get; internal set; } = new AdMobClient();
}

public class AdMobClient
{
    int nextBannerId = 1;
    public string bannersUnitId, interstitialsUnitId;
    public readonly List<string> keywords = new List<string>();
    public bool interstitialLoaded;
    /// <summary>Host side: the banners that exist, and how many interstitials were shown.</summary>
    public readonly Dictionary<int, GoogleMobileAdBanner> banners = new Dictionary<int, GoogleMobileAdBanner>();
    public int interstitialsShown;

    public event Action OnInterstitialLoaded = delegate { };
    public event Action OnInterstitialOpened = delegate { };

    public void Init(string bannersUnitId) { this.bannersUnitId = bannersUnitId; }
    public void SetInterstisialsUnitID(string unitId) { interstitialsUnitId = unitId; }
    /// <summary>
    /// SetGender, SetBirthday and TagForChildDirectedTreatment ignore their arguments here, so no
    /// targeting reaches an ad request, unlike the AdMob plugin.
    /// </summary>
    public void SetGender(GoogleGender gender) { }
    public void AddKeyword(string keyword) { keywords.Add(keyword); }
    public void SetBirthday(int year, AndroidMonth month, int day) { }
    public void TagForChildDirectedTreatment(bool tag) { }

    public void LoadInterstitialAd()
    {
        // The loaded event fires inside this call, before it returns, whereas a real AdMob load
        // answers later from the network; so StartInterstitialAd shows the ad at once here.
        interstitialLoaded = true;
        OnInterstitialLoaded();
    }

    public void ShowInterstitialAd()
    {
        if (!interstitialLoaded) return;
        interstitialLoaded = false;
        interstitialsShown++;
        OnInterstitialOpened();
    }

    // Loads one and shows it once loaded.
    public void StartInterstitialAd()
    {
        LoadInterstitialAd();
        ShowInterstitialAd();
    }

    public GoogleMobileAdBanner CreateAdBanner(TextAnchor anchor, GADBannerSize size)
    {
        var banner = new GoogleMobileAdBanner(nextBannerId++, anchor);
        banners[banner.id] = banner;
        return banner;
    }

    public void DestroyBanner(int id)
    {
        banners.Remove(id);
    }
}

public class GoogleMobileAdBanner
{
    public readonly int id;
    public readonly TextAnchor anchor;
    public bool IsVisible = true;
    public int refreshed;

    public GoogleMobileAdBanner(int id, TextAnchor anchor)
    {
        this.id = id;
        this.anchor = anchor;
    }

    public void Show() { IsVisible = true; }
    public void Hide() { IsVisible = false; }
    public void Refresh() { refreshed++; }
}

public class AndroidAdMobController
{
    public event Action OnRewardedVideoLoaded = delegate { };
    public event Action OnRewardedVideoAdClosed = delegate { };
}

public class GooglePlayConnection
{
    public static GPConnectionState State { get; internal set; }

    public void Connect()
    {
        // Connects at once with no sign-in or network round trip, unlike Google Play game
        // services, where connecting completes later.
        State = GPConnectionState.STATE_CONNECTED;
    }
}

public class GooglePlayManager
{
    public static GooglePlayManager instance { get; internal set; } = new GooglePlayManager();
    /// <summary>Host side: what was shown and sent.</summary>
    public int leaderboardsShown, achievementsShown;
    public readonly List<KeyValuePair<string, long>> scores = new List<KeyValuePair<string, long>>();
    public readonly List<string> achievements = new List<string>();

    public void ShowLeaderBoardsUI() { leaderboardsShown++; }
    public void ShowAchievementsUI() { achievementsShown++; }
    public void SubmitScoreById(string leaderboardId, long score) { scores.Add(new KeyValuePair<string, long>(leaderboardId, score)); }
    public void UnlockAchievementById(string achievementId) { achievements.Add(achievementId); }
}

public class AndroidNotificationManager
{
    public static AndroidNotificationManager instance { get; internal set; } = new AndroidNotificationManager();
    /// <summary>Host side: the notifications scheduled, with their delay in seconds.</summary>
    public readonly List<KeyValuePair<string, int>> scheduled = new List<KeyValuePair<string, int>>();

    public int ScheduleLocalNotification(string title, string message, int seconds)
    {
        scheduled.Add(new KeyValuePair<string, int>(title + ": " + message, seconds));
        return scheduled.Count;
    }
}

public class AN_PackageCheckResult
{
    public bool IsSucceeded;
}

public class AndroidNativeUtility
{
    static readonly HashSet<string> installed = new HashSet<string>();

    public static event Action<AN_PackageCheckResult> OnPackageCheckResult = delegate { };

    /// <summary>Host side: a test's own call installs a package on this device.</summary>
    public static void Install(string packageName)
    {
        installed.Add(packageName);
    }

    public void CheckIsPackageInstalled(string packageName)
    {
        var result = new AN_PackageCheckResult { IsSucceeded = installed.Contains(packageName) };
        Engine.NextFrame(() => OnPackageCheckResult(result));
    }

    internal static void Reset()
    {
        installed.Clear();
        OnPackageCheckResult = delegate { };
    }
}

/// <summary>Puts every plugin stand-in back as new; Engine.Reset calls it.</summary>
static class Plugins
{
    internal static void Reset()
    {
        SA.Common.Pattern.Singleton<GooglePlayConnection>.Reset();
        SA.Common.Pattern.Singleton<AndroidAdMobController>.Reset();
        SA.Common.Pattern.Singleton<AndroidNativeUtility>.Reset();
        AndroidAdMob.Client = new AdMobClient();
        GooglePlayConnection.State = GPConnectionState.STATE_DISCONNECTED;
        GooglePlayManager.instance = new GooglePlayManager();
        AndroidNotificationManager.instance = new AndroidNotificationManager();
        AndroidNativeUtility.Reset();
        ChartboostSDK.Chartboost.shown = 0;
        AndroidInAppPurchaseManager.Reset();
    }
}

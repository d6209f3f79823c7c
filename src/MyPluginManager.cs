/*
 * Connects the game to platform SDKs from one object kept alive across scenes: Unity Ads, Google
 * Play game services, AdMob banners and interstitials, Chartboost, Android billing, a reminder
 * notification and a partner-app check. Awake stores the singleton and reads two no-ads flags from
 * PlayerPrefs; Start, running after it, initializes SDKs, subscribes callbacks and creates a top
 * banner only when both flags are 0. Most ad methods re-read those flags first. Purchase and
 * restore callbacks set PlayerPrefs flags and add coins, through a GarageManager found by tag or
 * directly under PREFS_TOT_COINS.
 */
using UnityEngine;

public class MyPluginManager : MonoBehaviour {

	/// <summary>
	/// Only the first instance to run Awake is stored here; a later copy does not replace it but
	/// still survives scene loads and runs its own Start.
	/// </summary>
	public static MyPluginManager instance;
	
	private const string MY_BANNERS_AD_UNIT_ID = "YOUR_ADMOB_BANNER_AD_UNIT_ID";
	private const string MY_INTERSTISIALS_AD_UNIT_ID = "YOUR_ADMOB_INTERSTITIAL_AD_UNIT_ID";

	
	private GoogleMobileAdBanner banner1;
	private GoogleMobileAdBanner banner2;

	/// <summary>
	/// True from an interstitial's loaded callback until its opened callback.
	/// </summary>
	private bool IsInterstisialsAdReady;
	
	/// <summary>
	/// One-based index into GameData.appBundleIds, held between CheckAppInstalation and
	/// OnPackageCheckResult; -1 means no check has been started.
	/// </summary>
	private int currentAppId = -1;
	
	/// <summary>
	/// Cached 0/1 flags from PlayerPrefs; the ad methods refresh them first, since the purchase
	/// handlers update PlayerPrefs, not these fields.
	/// </summary>
	private int isRemAdsPurchased;
	private int isOldPkgPurchased;
	
	private string gameId = "YOUR_UNITY_ADS_GAME_ID";
	
	void Awake ()
	{
		if (instance == null) {
			instance = this;
		}
		// Keeps this object, and the SDK subscriptions made in Start, alive across scene loads.
		DontDestroyOnLoad (this);
		
		// Unity Ads is initialized only where the platform supports it; ShowUnityVideoAd and
		// ShowUnityRewardAd don't repeat this check.
		if (UnityEngine.Advertisements.Advertisement.isSupported)
			UnityEngine.Advertisements.Advertisement.Initialize (gameId);
		
		
	
		currentAppId = -1;
		
		// A missing key reads as 0, so a fresh install counts as not purchased and shows ads.
		isRemAdsPurchased = PlayerPrefs.GetInt (GameData.PREFS_IAP_REMADS, 0);
		
		isOldPkgPurchased = PlayerPrefs.GetInt (GameData.PREFS_IS_PURCHASEDONEONCE, 0);
		
	}
	
	// Use this for initialization
	void Start ()
	{
		
		Torlara.Sdk.Init ("YOUR_TORLARA_APP_KEY", false);
		
		//+++++++++++++++++++++++++++++ Service init
		// just connect, that's all
		SA.Common.Pattern.Singleton<GooglePlayConnection>.Instance.Connect ();

		// Google Mobile Ads
		AndroidAdMob.Client.Init (MY_BANNERS_AD_UNIT_ID);
		AndroidAdMob.Client.SetInterstisialsUnitID (MY_INTERSTISIALS_AD_UNIT_ID);
		AndroidAdMob.Client.SetGender (GoogleGender.Male);
		AndroidAdMob.Client.AddKeyword ("game");
		AndroidAdMob.Client.SetBirthday (1989, AndroidMonth.MARCH, 18);
		AndroidAdMob.Client.TagForChildDirectedTreatment (false);
		
		// These callbacks only toggle IsInterstisialsAdReady.
		AndroidAdMob.Client.OnInterstitialLoaded += OnInterstisialsLoaded;
		AndroidAdMob.Client.OnInterstitialOpened += OnInterstisialsOpen;
		
		// video callbacks
		SA.Common.Pattern.Singleton<AndroidAdMobController>.Instance.OnRewardedVideoLoaded += HandleOnRewardedVideoLoaded;
		SA.Common.Pattern.Singleton<AndroidAdMobController>.Instance.OnRewardedVideoAdClosed += HandleOnRewardedVideoAdClosed;
		
		// Listen to all incoming events
		AndroidInAppPurchaseManager.ActionProductPurchased += OnProductPurchased;
		AndroidInAppPurchaseManager.ActionBillingSetupFinished += OnBillingConnected;

		// The purchase and setup handlers are attached before Connect, so they are in place when
		// billing reports back.
		AndroidInAppPurchaseManager.Client.Connect ();
		
		// Uses the flags read in Awake, which Unity runs before Start; with either flag set,
		// banner1 stays null and BannerShow and BannerHide then do nothing.
		if (isRemAdsPurchased == 0 && isOldPkgPurchased == 0) {
			CreateBannerUpperCneter();
		}

		// To schedule a reminder notification
		AndroidNotificationManager.instance.ScheduleLocalNotification ("Pom-Pom",
		                                                              "Come on! Let's drive through the traffic...",
		                                                              4 * 3600);
		
	}

	
	//+++++++++++++ Game Services
	// Leaderboard and Achievements
	public void ShowLeaderboards() {
		// Each game service call is skipped silently unless Google Play is connected; a score or
		// achievement sent while disconnected is dropped, not queued.
		if (GooglePlayConnection.State == GPConnectionState.STATE_CONNECTED) {
			GooglePlayManager.instance.ShowLeaderBoardsUI ();
		}
	}
	
	public void ShowAchievements() {
		if (GooglePlayConnection.State == GPConnectionState.STATE_CONNECTED) {
			GooglePlayManager.instance.ShowAchievementsUI ();
		}
	}
	
	public void SubmitLeaderboardScore(string lbId, long score) {
		if (GooglePlayConnection.State == GPConnectionState.STATE_CONNECTED) {
			GooglePlayManager.instance.SubmitScoreById (lbId, score);
		}
	}
	
	public void SubmitAchievement(string achId) {
		if (GooglePlayConnection.State == GPConnectionState.STATE_CONNECTED) {
			GooglePlayManager.instance.UnlockAchievementById (achId);
		}
	}

	//+++++++++++ Google Interstisial Ad.................
	
	private void HandleOnRewardedVideoAdClosed() {
	}

	private void HandleOnRewardedVideoLoaded() {
	}

	// interstitial ad
	public void StartInterstitialAd() {

		// Re-reading PlayerPrefs lets a purchase made after Awake stop this ad without a restart.
		isRemAdsPurchased = PlayerPrefs.GetInt (GameData.PREFS_IAP_REMADS, 0);
		
		isOldPkgPurchased = PlayerPrefs.GetInt (GameData.PREFS_IS_PURCHASEDONEONCE, 0);
		
		if (isRemAdsPurchased == 0 && isOldPkgPurchased == 0){

			AndroidAdMob.Client.StartInterstitialAd ();
		}
	}

	// interstitial ad
	public void LoadInterstitialAd() {
		isRemAdsPurchased = PlayerPrefs.GetInt (GameData.PREFS_IAP_REMADS, 0);
		
		isOldPkgPurchased = PlayerPrefs.GetInt (GameData.PREFS_IS_PURCHASEDONEONCE, 0);
		
		if (isRemAdsPurchased == 0 && isOldPkgPurchased == 0){
			AndroidAdMob.Client.LoadInterstitialAd ();
		}
	}
	
	public void ShowInterstitialAd() {
		isRemAdsPurchased = PlayerPrefs.GetInt (GameData.PREFS_IAP_REMADS, 0);
		
		isOldPkgPurchased = PlayerPrefs.GetInt (GameData.PREFS_IS_PURCHASEDONEONCE, 0);
		
		if (isRemAdsPurchased == 0 && isOldPkgPurchased == 0) {
			AndroidAdMob.Client.ShowInterstitialAd ();
		}
	}

	/// <summary>
	/// Both create methods assign banner1, so Show, Hide, Refresh and BannerDestroy act on
	/// whichever banner was created last.
	/// </summary>
	public void CreateBannerUpperCneter() {
		// google mobile ad
		banner1 = AndroidAdMob.Client.CreateAdBanner(TextAnchor.UpperCenter, GADBannerSize.BANNER);
	}
	
	public void CreateBannerBottomCenter() {
		// google mobile ad
		banner1 = AndroidAdMob.Client.CreateAdBanner(TextAnchor.LowerCenter, GADBannerSize.BANNER);
	}
	
	/// <summary>
	/// Unlike BannerShow, this tests the flag values from the last re-read instead of reading
	/// PlayerPrefs again.
	/// </summary>
	public void BannerHide() {
		if (banner1 != null  && isRemAdsPurchased == 0 && isOldPkgPurchased == 0)
			banner1.Hide ();
	}
	
	public void BannerShow() {
		
		isRemAdsPurchased = PlayerPrefs.GetInt (GameData.PREFS_IAP_REMADS, 0);
		
		isOldPkgPurchased = PlayerPrefs.GetInt (GameData.PREFS_IS_PURCHASEDONEONCE, 0);
		
		if (banner1 != null && isRemAdsPurchased == 0 && isOldPkgPurchased == 0)
			banner1.Show ();
	}
	
	public void BannerRefresh() {
		// Requires a created banner: with banner1 null, as when ads were removed before Start,
		// this throws a NullReferenceException.
		banner1.Refresh ();
	}
	
	private void BannerDestroy() {
		// Destroys by the banner's id, then clears banner1 so BannerShow and BannerHide skip it
		// afterwards.
		AndroidAdMob.Client.DestroyBanner (banner1.id);
		banner1 = null;
	}

	// interstitial callbacks
	private void OnInterstisialsLoaded() {
		IsInterstisialsAdReady = true;
	}
	
	private void OnInterstisialsOpen() {
		IsInterstisialsAdReady = false;
	}
	
	// Chartboost
	public void ShowChartboostInterstitialAd() {
		
		isRemAdsPurchased = PlayerPrefs.GetInt (GameData.PREFS_IAP_REMADS, 0);
		
		isOldPkgPurchased = PlayerPrefs.GetInt (GameData.PREFS_IS_PURCHASEDONEONCE, 0);
		
		// Same two-flag gate as the AdMob interstitial methods, applied to Chartboost's default
		// location.
		if (isRemAdsPurchased == 0 && isOldPkgPurchased == 0)
			ChartboostSDK.Chartboost.showInterstitial (ChartboostSDK.CBLocation.Default);
	}
	

	// Unity
	public void ShowUnityVideoAd ()
	{
		UnityEngine.Advertisements.Advertisement.Show (new UnityEngine.Advertisements.ShowOptions { 
			resultCallback = HandleShowResult
		});
	}
	
	void HandleShowResult (UnityEngine.Advertisements.ShowResult result)
	{
		switch (result) {
			
		case UnityEngine.Advertisements.ShowResult.Finished:
			// Only a finished view gives a reward; the object tagged GameM must exist in the
			// current scene, since FindGameObjectWithTag returns null when none is found.
			GameObject.FindGameObjectWithTag("GameM").GetComponent<InfRacer_GameManager>().DoubleCoinsEarned();
			
			break;

		// Skipped and failed views are only logged and grant nothing.
		case UnityEngine.Advertisements.ShowResult.Skipped:
			Debug.LogWarning ("Video was skipped.");
			break;

		case UnityEngine.Advertisements.ShowResult.Failed:
			Debug.LogError ("Video failed to show.");
			break;
		}
	}


	// UnityReward
	public void ShowUnityRewardAd ()
	{
		UnityEngine.Advertisements.Advertisement.Show (new UnityEngine.Advertisements.ShowOptions { 
			resultCallback = HandleRewardShowResult
		});
	}
	
	void HandleRewardShowResult (UnityEngine.Advertisements.ShowResult result)
	{
		switch (result) {
			
		case UnityEngine.Advertisements.ShowResult.Finished:
			// A finished reward video adds 1000 coins through the GarageManager on the object
			// tagged GarageM, so that object must be loaded.
			GameObject.FindGameObjectWithTag("GarageM").GetComponent<GarageManager>().UpdateCoins(1000);
			break;

		case UnityEngine.Advertisements.ShowResult.Skipped:
			Debug.LogWarning ("Video was skipped.");
			break;

		case UnityEngine.Advertisements.ShowResult.Failed:
			Debug.LogError ("Video failed to show.");
			break;
		}
	}
	
	
	// don't use this. Instead, check this before calling video ad...
	public bool IsUnityAdReady() {
		// Returns Advertisement.IsReady() unchanged.
		if (UnityEngine.Advertisements.Advertisement.IsReady ())
				return true;
		else
			return false;
	}

	//+++++++++++++++++++++++++++ App Install check...........
	
	public void CheckAppInstalation(int appId) {
		
		// appId is one-based: appId 2 reads GameData.appBundleIds[1], com.example.partnerapp2;
		// values outside 1 to 3 fall outside the array and throw.
		currentAppId = appId;
		
		// Removing before adding leaves exactly one subscription, even when this is called again
		// before a result arrives.
		AndroidNativeUtility.OnPackageCheckResult -= OnPackageCheckResult;
		AndroidNativeUtility.OnPackageCheckResult += OnPackageCheckResult;
		SA.Common.Pattern.Singleton<AndroidNativeUtility>.instance.CheckIsPackageInstalled(GameData.appBundleIds[currentAppId-1]);
		
	}
	
	void OnPackageCheckResult(AN_PackageCheckResult res) {
		// On a succeeded check, 10000 coins are added and that app's button is disabled; otherwise
		// its store page opens, e.g. appId 1 opens ...details?id=com.example.partnerapp1.
		if(res.IsSucceeded) {
			GameObject.FindGameObjectWithTag("GarageM").GetComponent<GarageManager>().UpdateCoins(10000);
			GameObject.FindGameObjectWithTag("GarageM").GetComponent<GarageManager>().DisableAppButton(currentAppId);
		} else {
			Application.OpenURL("https://play.google.com/store/apps/details?id=" + GameData.appBundleIds[currentAppId-1]); 
		}
		
		// The handler unsubscribes after one result, so each check reports once.
		AndroidNativeUtility.OnPackageCheckResult -= OnPackageCheckResult;
	}

	//+++++++++++++++++++++++++++ in-app store...........
	
	private static void OnBillingConnected(BillingResult result) {
		
		// Remove the handler, since we don't want to retrieve inventory every time billing connection is resetted
		AndroidInAppPurchaseManager.ActionBillingSetupFinished -= OnBillingConnected;
		
		//Is Successfull???
		if(result.IsSuccess) {
			
			//Ok, now we should update UI to reflect changes, and let us load prodcut details
			AndroidInAppPurchaseManager.Client.RetrieveProducDetails();
			
			// We want retrieve product callback once, since we loaded product details
			AndroidInAppPurchaseManager.ActionRetrieveProducsFinished += OnRetrieveProductsFinished;
		}
		
		// Logged on both outcomes; after a failure no product retrieval starts, and since the
		// handler already unsubscribed, a later billing setup won't trigger it.
		Debug.Log ("Connection Responce: " + result.Response.ToString() + " " + result.Message);
	}
	
	/// <summary>
	/// Restores owned products at startup: each product is credited only while its PlayerPrefs flag
	/// is 0, then the flag is set. With the flag at 0, as on a fresh install, an owned
	/// catr_cash_600k sets PREFS_IAP_600k and PREFS_IAP_REMADS and adds 600000 coins; on the next
	/// launch the flag is 1 and the product is skipped.
	/// </summary>
	private static void OnRetrieveProductsFinished(BillingResult result) {
		// Remove the handler, since we don't want to retrieve inventory every time product details are retrieved
		AndroidInAppPurchaseManager.ActionRetrieveProducsFinished -= OnRetrieveProductsFinished;
		
		
		//Checking Operation Result...
		if(result.IsSuccess) {
			
			//Restoring pre-bought purchase properties using SharedPreferences if App was resstarted
			
			
			if(PlayerPrefs.GetInt(GameData.PREFS_IAP_REMADS)==0 && AndroidInAppPurchaseManager.Client.Inventory.IsProductPurchased("catr_rem_ads")) {
				PlayerPrefs.SetInt(GameData.PREFS_IAP_REMADS, 1);
			}

			if(PlayerPrefs.GetInt(GameData.PREFS_IS_PURCHASEDONEONCE)==0 && AndroidInAppPurchaseManager.Client.Inventory.IsProductPurchased("catr_cash_pkg1")) {
				PlayerPrefs.SetInt(GameData.PREFS_IS_PURCHASEDONEONCE, 1);
				// Coins go through the static UpdateCoins, which writes PREFS_TOT_COINS directly
				// and needs no GarageManager in the scene.
				MyPluginManager.UpdateCoins(100000);
			}

			// Restoring double cash also sets the remove-ads flag, while the purchase handler's
			// catr_cash_dbl case sets only PREFS_IAP_DBLCASH.
			if(PlayerPrefs.GetInt(GameData.PREFS_IAP_DBLCASH)==0 && AndroidInAppPurchaseManager.Client.Inventory.IsProductPurchased("catr_cash_dbl")) {
				PlayerPrefs.SetInt(GameData.PREFS_IAP_DBLCASH, 1);
				PlayerPrefs.SetInt(GameData.PREFS_IAP_REMADS, 1);
			}

			if(PlayerPrefs.GetInt(GameData.PREFS_IAP_600k)==0 && AndroidInAppPurchaseManager.Client.Inventory.IsProductPurchased("catr_cash_600k")) {
				PlayerPrefs.SetInt(GameData.PREFS_IAP_600k, 1);
				PlayerPrefs.SetInt(GameData.PREFS_IAP_REMADS, 1);
				MyPluginManager.UpdateCoins(600000);
			}

			if(PlayerPrefs.GetInt(GameData.PREFS_IAP_900k)==0 && AndroidInAppPurchaseManager.Client.Inventory.IsProductPurchased("catr_cash_900k")) {
				PlayerPrefs.SetInt(GameData.PREFS_IAP_900k, 1);
				PlayerPrefs.SetInt(GameData.PREFS_IAP_REMADS, 1);
				MyPluginManager.UpdateCoins(900000);
			}
			
			if(PlayerPrefs.GetInt(GameData.PREFS_IAP_1500k)==0 && AndroidInAppPurchaseManager.Client.Inventory.IsProductPurchased("catr_cash_1500k")) {
				PlayerPrefs.SetInt(GameData.PREFS_IAP_1500k, 1);
				PlayerPrefs.SetInt(GameData.PREFS_IAP_REMADS, 1);
				MyPluginManager.UpdateCoins(1500000);
			}
			
			if(PlayerPrefs.GetInt(GameData.PREFS_IAP_2000k)==0 && AndroidInAppPurchaseManager.Client.Inventory.IsProductPurchased("catr_cash_2000k")) {
				PlayerPrefs.SetInt(GameData.PREFS_IAP_2000k, 1);
				PlayerPrefs.SetInt(GameData.PREFS_IAP_REMADS, 1);
				MyPluginManager.UpdateCoins(2000000);
			}


			// Only logs each product's title, raw JSON, price, currency code and IsOpen; nothing
			// is stored.
			foreach(GoogleProductTemplate p in AndroidInAppPurchaseManager.Client.Inventory.Products) {
				Debug.Log (p.Title);
				Debug.Log (p.OriginalJson);
				Debug.Log(p.LocalizedPrice);
				Debug.Log (p.PriceCurrencyCode);
				Debug.Log (p.IsOpen);
			}

		}
		
		Debug.Log ("Connection Response: " + result.Response.ToString() +  " " + result.Message);
		
	}
	
	/// <summary>
	/// Only successful purchases are processed; failed results are only logged.
	/// </summary>
	private static void OnProductPurchased(BillingResult result) {
		
		//Checking Operation Result...
		if(result.IsSuccess) {
			//Operation successful;
			OnProcessingPurchasedProduct(result.Purchase);
		}
		
		Debug.Log ("Purchased Responce: " + result.Response.ToString() +  " " + result.Message);
		
	}

	/// <summary>
	/// Dispatches on SKU; an unlisted SKU changes nothing. Each case writes its PlayerPrefs flags
	/// before looking up the GarageManager on the object tagged GarageM, so the flags persist even
	/// if that object is absent and the later calls throw.
	/// </summary>
	private static void OnProcessingPurchasedProduct(GooglePurchaseTemplate purchase) {
		switch (purchase.SKU) {
		case "catr_rem_ads":
			//+++++ Removing Ads Account
			PlayerPrefs.SetInt (GameData.PREFS_IAP_REMADS, 1);
			GameObject.FindGameObjectWithTag("GarageM").GetComponent<GarageManager>().HideBannerAds();
			GameObject.FindWithTag("GarageM").GetComponent<GarageManager>().CheckPurchasedItems();
			break;
		case "catr_cash_pkg1":
			//+++++ Getting Special Package
			PlayerPrefs.SetInt (GameData.PREFS_IS_PURCHASEDONEONCE, 1);
			// The special package sets both no-ads flags and grants 100000 coins.
			PlayerPrefs.SetInt (GameData.PREFS_IAP_REMADS, 1);
			GameObject.FindGameObjectWithTag("GarageM").GetComponent<GarageManager>().HideBannerAds();
			GameObject.FindWithTag("GarageM").GetComponent<GarageManager>().CheckPurchasedItems();
			GameObject.FindGameObjectWithTag("GarageM").GetComponent<GarageManager>().UpdateCoins(100000);
			break;
		case "catr_cash_600k":
			//+++++ 600k
			PlayerPrefs.SetInt (GameData.PREFS_IAP_600k, 1);
			// Each cash pack also sets PREFS_IAP_REMADS, hides the banner and credits its amount,
			// here 600000, through GarageManager rather than the static UpdateCoins.
			PlayerPrefs.SetInt (GameData.PREFS_IAP_REMADS, 1);
			GameObject.FindGameObjectWithTag("GarageM").GetComponent<GarageManager>().HideBannerAds();
			GameObject.FindGameObjectWithTag("GarageM").GetComponent<GarageManager>().UpdateCoins(600000);
			GameObject.FindWithTag("GarageM").GetComponent<GarageManager>().CheckPurchasedItems();
			break;
			
		case "catr_cash_900k":
			//+++++ 900k
			PlayerPrefs.SetInt (GameData.PREFS_IAP_900k, 1);
			PlayerPrefs.SetInt (GameData.PREFS_IAP_REMADS, 1);
			GameObject.FindGameObjectWithTag("GarageM").GetComponent<GarageManager>().HideBannerAds();
			GameObject.FindGameObjectWithTag("GarageM").GetComponent<GarageManager>().UpdateCoins(900000);
			GameObject.FindWithTag("GarageM").GetComponent<GarageManager>().CheckPurchasedItems();
			break;
			
		case "catr_cash_1500k":
			//+++++ 1500k
			PlayerPrefs.SetInt (GameData.PREFS_IAP_1500k, 1);
			PlayerPrefs.SetInt (GameData.PREFS_IAP_REMADS, 1);
			GameObject.FindGameObjectWithTag("GarageM").GetComponent<GarageManager>().HideBannerAds();
			GameObject.FindGameObjectWithTag("GarageM").GetComponent<GarageManager>().UpdateCoins(1500000);
			GameObject.FindWithTag("GarageM").GetComponent<GarageManager>().CheckPurchasedItems();
			break;
			
		case "catr_cash_2000k":
			//+++++ 2000k
			PlayerPrefs.SetInt (GameData.PREFS_IAP_2000k, 1);
			PlayerPrefs.SetInt (GameData.PREFS_IAP_REMADS, 1);
			GameObject.FindGameObjectWithTag("GarageM").GetComponent<GarageManager>().HideBannerAds();
			GameObject.FindGameObjectWithTag("GarageM").GetComponent<GarageManager>().UpdateCoins(2000000);
			GameObject.FindWithTag("GarageM").GetComponent<GarageManager>().CheckPurchasedItems();
			break;
			
		case "catr_cash_dbl":
			//+++++ Double cash
			PlayerPrefs.SetInt (GameData.PREFS_IAP_DBLCASH, 1);
			// Double cash only records its flag and refreshes the garage's purchased items; ads
			// are left as they are.
			GameObject.FindWithTag("GarageM").GetComponent<GarageManager>().CheckPurchasedItems();
			break;
			
		}
	}

	public void InAppPurchaseItem(string sku) {
		// Starts a purchase; the outcome arrives later through OnProductPurchased, subscribed in
		// Start.
		AndroidInAppPurchaseManager.Client.Purchase (sku);
	}
	
	public static void UpdateCoins(int coins) {
		// Read-add-write on PREFS_TOT_COINS with a default of 0: 250 stored plus 600000 saves
		// 600250. The sum is an unchecked int, so totals above 2147483647 wrap negative.
		int coinsAvailable = PlayerPrefs.GetInt ("PREFS_TOT_COINS", 0);
		coinsAvailable += coins;
		PlayerPrefs.SetInt ("PREFS_TOT_COINS", coinsAvailable);
	}
}

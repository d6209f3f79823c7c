/*
 * Keeps the garage's coin label, partner-app buttons and purchase buttons in step with
 * PlayerPrefs. A coin change goes to MyPluginManager first, and the label then shows the stored
 * total. Installing a partner app or owning a purchase is stored as 1 in its pref, and the
 * matching button is hidden.
 */
using UnityEngine;
using UnityEngine.UI;

// The garage scene's manager (tag "GarageM"); here only the members that MyPluginManager calls.
public class GarageManager : MonoBehaviour
{
    public Text labelTotCoins;
    // The partner apps' buttons, by app id - 1.
    public GameObject[] appButtons;
    public GameObject buttonRemoveAds;
    public GameObject buttonDoubleCash;

    private string[] appInstalledPrefs = { GameData.PREFS_APP1_INSTALLED, GameData.PREFS_APP2_INSTALLED, GameData.PREFS_APP3_INSTALLED };

    public void UpdateCoins(int coins)
    {
        MyPluginManager.UpdateCoins(coins);
        // Shows the stored total after the call, not the coins argument.
        labelTotCoins.text = PlayerPrefs.GetInt("PREFS_TOT_COINS", 0).ToString();
    }

    public void DisableAppButton(int appId)
    {
        // appId is 1-based: app 1 uses slot 0. Only ids 1 to 3 have a pref key, so any other id
        // throws.
        PlayerPrefs.SetInt(appInstalledPrefs[appId - 1], 1);
        appButtons[appId - 1].SetActive(false);
    }

    public void HideBannerAds()
    {
        MyPluginManager.instance.BannerHide();
    }

    public void CheckPurchasedItems()
    {
        if (PlayerPrefs.GetInt(GameData.PREFS_IAP_REMADS, 0) == 1)
        {
            buttonRemoveAds.SetActive(false);
        }
        if (PlayerPrefs.GetInt(GameData.PREFS_IAP_DBLCASH, 0) == 1)
        {
            buttonDoubleCash.SetActive(false);
        }
    }
}

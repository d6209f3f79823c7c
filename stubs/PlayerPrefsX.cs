// Stand-in for the outside PlayerPrefsX script: arrays kept in PlayerPrefs, here as comma-separated
// strings. An unset key gives an empty array.
using System;
using System.Globalization;
using UnityEngine;

public class PlayerPrefsX
{
    static string[] Items(string key)
    {
        var s = PlayerPrefs.GetString(key, "");
        return s.Length == 0 ? new string[0] : s.Split(',');
    }

    public static float[] GetFloatArray(string key)
    {
        return Array.ConvertAll(Items(key), v => float.Parse(v, CultureInfo.InvariantCulture));
    }

    public static int[] GetIntArray(string key)
    {
        return Array.ConvertAll(Items(key), int.Parse);
    }

    public static bool SetFloatArray(string key, float[] values)
    {
        PlayerPrefs.SetString(key, string.Join(",", Array.ConvertAll(values, v => v.ToString(CultureInfo.InvariantCulture))));
        return true;
    }

    public static bool SetIntArray(string key, int[] values)
    {
        PlayerPrefs.SetString(key, string.Join(",", values));
        return true;
    }
}

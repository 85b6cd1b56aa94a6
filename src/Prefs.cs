using UnityEngine;

/// <summary>
/// Named values kept in PlayerPrefs: the tutorial step and plain flags and counters.
/// </summary>
public static class Prefs
{
    /// <summary>How far the player got in the tutorials; 0 before the first one.</summary>
    public static int tutorStep
    {
        get => PlayerPrefs.GetInt("tutorStep", 0);
        set => PlayerPrefs.SetInt("tutorStep", value);
    }

    public static bool GetBool(string key)
    {
        return PlayerPrefs.GetInt(key, 0) == 1;
    }

    public static void SetBool(string key, bool value)
    {
        PlayerPrefs.SetInt(key, value ? 1 : 0);
    }

    /// <summary>Adds amount to the counter named key and returns its new value.</summary>
    public static int Increase(string key, int amount)
    {
        var value = PlayerPrefs.GetInt(key, 0) + amount;
        PlayerPrefs.SetInt(key, value);
        return value;
    }
}

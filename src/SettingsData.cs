/*
 * Describes one row of the settings list and maps each row type to its name, its localized title
 * and value texts and, for Music and SFX only, a PlayerPrefs flag. The name from GetName builds
 * every key: Music gives the title key settings_music, the value key settings_music_value and the
 * prefs key musicIsMute.
 */
using System;
using UnityEngine;

[Serializable]
public class SettingsData
{
    public enum Type
    {
        SFX,
        Music, Terms, Support, Instagram, Telegram
    }
    public Sprite icon;
    public Type type;
    public bool isToggleMode;
}
public static class SettingsExtensions
{
    public static SettingsData.Type minPassing = SettingsData.Type.Instagram;

    public static string GetName(this SettingsData.Type type)
    {
        switch(type)
        {
            case SettingsData.Type.Instagram:
                return "instagram";
            case SettingsData.Type.Music:
                return "music";
            case SettingsData.Type.SFX:
                return "sfx";
            case SettingsData.Type.Support:
                return "support";
            case SettingsData.Type.Telegram:
                return "telegram";
            case SettingsData.Type.Terms:
                return "terms";
        }
        // Every current type has a case; a type without one gives null, and its title key becomes
        // just settings_.
        return null;
    }
    public static string GetTitle(this SettingsData.Type type)
    {
        return ("settings_" + type.GetName()).L();
    }
    public static string GetValue(this SettingsData.Type type)
    {
        return ("settings_" + type.GetName() + "_value").L();
    }

    public static string GetPrefsKey(this SettingsData.Type type)
    {
        switch(type)
        {
            case SettingsData.Type.Music:
            case SettingsData.Type.SFX:
                return type.GetName() + "IsMute";
        }
        // Only Music and SFX have a key; for the other types GetPrefs reads false and SetPrefs
        // stores nothing.
        return null;
    }
    public static bool GetPrefs(this SettingsData.Type type)
    {
        var key = type.GetPrefsKey();
        // A key never set reads as false, since Prefs.GetBool defaults to 0.
        return key != null && Prefs.GetBool(key);
    }
    public static void SetPrefs(this SettingsData.Type type, bool value)
    {
        var key = type.GetPrefsKey();
        if(key != null)
            Prefs.SetBool(key, value);
    }
}

using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

/// <summary>
/// Texts by key from the locale of the remote configs, and numbers as display texts in the
/// locale's digits.
/// </summary>
public static class LocalizationExt
{
    /// <summary>The texts that RemoteConfigs starts with, used until the remote configs exist.</summary>
    private static readonly Dictionary<string, string> builtInLocale = new RemoteConfigs().locale;

    private static Dictionary<string, string> Locale => NakamaConnection.Instance.remoteConfigs?.locale ?? builtInLocale;

    /// <summary>
    /// The locale's text for key, filled with args as string.Format does; a key that the locale
    /// lacks is its own text.
    /// </summary>
    public static string L(this string key, params object[] args)
    {
        var text = Locale.TryGetValue(key, out var value) ? value : key;
        return args.Length > 0 ? string.Format(text, args) : text;
    }

    /// <summary>The number as text, its thousands grouped when separate is set: 12500 gives "12,500".</summary>
    public static string N(this int value, bool separate = false)
    {
        return Digits(value.ToString(separate ? "#,0" : "0", CultureInfo.InvariantCulture));
    }

    public static string N(this float value, bool separate = false)
    {
        return Digits(((double)value).ToString(separate ? "#,0.##" : "0.##", CultureInfo.InvariantCulture));
    }

    /// <summary>The text with its digits in the locale's, and with separate each whole number's thousands grouped.</summary>
    public static string N(this string text, bool separate = false)
    {
        if (separate)
            text = Regex.Replace(text, @"(?<![\d.,])\d{4,}", m => Group(m.Value));
        return Digits(text);
    }

    private static string Group(string digits)
    {
        for (var i = digits.Length - 3; i > 0; i -= 3)
            digits = digits.Insert(i, ",");
        return digits;
    }

    /// <summary>Western digits turned into Persian ones for a "fa" locale and Arabic ones for "ar".</summary>
    private static string Digits(string text)
    {
        Locale.TryGetValue("code", out var code);
        var zero = code == "fa" ? '\u06F0' : code == "ar" ? '\u0660' : '0';
        return zero == '0' ? text : new string(text.Select(c => c >= '0' && c <= '9' ? (char)(zero + c - '0') : c).ToArray());
    }
}

using UnityEngine;

/// <summary>
/// The project's log front: it stands before UnityEngine.Debug for every script, takes the same
/// calls plus a colour and a text size for the console, and passes each on to UnityEngine.Debug.
/// </summary>
public static class Debug
{
    public static void Log(object message)
    {
        UnityEngine.Debug.Log(message);
    }

    /// <summary>Logs the message in the given colour and, when size is above 0, at that text size.</summary>
    public static void Log(object message, Color color, float size = 0, Object context = null)
    {
        var text = size > 0 ? $"<size={size}>{message}</size>" : $"{message}";
        UnityEngine.Debug.Log($"<color=#{Hex(color.r)}{Hex(color.g)}{Hex(color.b)}>{text}</color>", context);
    }

    public static void LogWarning(object message)
    {
        UnityEngine.Debug.LogWarning(message);
    }

    public static void LogError(object message)
    {
        UnityEngine.Debug.LogError(message);
    }

    public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration)
    {
        UnityEngine.Debug.DrawLine(start, end, color, duration);
    }

    private static string Hex(float channel)
    {
        return ((int)(Mathf.Clamp01(channel) * 255 + 0.5f)).ToString("X2");
    }
}

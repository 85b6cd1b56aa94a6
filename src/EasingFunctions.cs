using UnityEngine;

/// <summary>
/// Easing curves for counting values up or down over a ratio from 0 to 1.
/// </summary>
public static class EasingFunctions
{
    public enum EasingType
    {
        EaseOutSin
    }

    /// <summary>The eased value between 0 and 1 at ratio t (clamped to 0..1).</summary>
    private static float Ease(float t, EasingType type)
    {
        t = Mathf.Clamp01(t);
        switch (type)
        {
            case EasingType.EaseOutSin:
                return Mathf.Sin(t * Mathf.PI / 2);
            default:
                return t;
        }
    }

    /// <summary>The whole number between from and to at ratio t along the eased curve.</summary>
    public static int LerpInt(float t, EasingType type, int from, int to)
    {
        return Mathf.RoundToInt(from + (to - from) * Ease(t, type));
    }
}

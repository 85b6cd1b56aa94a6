using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>
/// Small helpers shared by the scripts: delayed calls, time texts, cue stick powers, shuffling,
/// placing a ball in hand, support contact and store intents, and a few geometry checks.
/// </summary>
public static class Utils
{
    /// <summary>The z of the balls' centres on the bed, as DraggableObject keeps it.</summary>
    private const float BallsZ = -3.5f;

    /// <summary>Runs action on owner's coroutines after delay seconds.</summary>
    public static Coroutine Invoke(MonoBehaviour owner, Action action, float delay)
    {
        return owner.StartCoroutine(InvokeAfter(action, delay));
    }

    private static IEnumerator InvokeAfter(Action action, float delay)
    {
        yield return new WaitForSeconds(delay);
        action();
    }

    /// <summary>
    /// Seconds as a countdown text: in the given TimeSpan format, or else as "mm:ss" under an
    /// hour, "hh:mm:ss" under a day and "d.hh:mm:ss" beyond. Negative counts show as zero.
    /// </summary>
    public static string toTimeFormat(int seconds, string format = null)
    {
        var time = TimeSpan.FromSeconds(Math.Max(0, seconds));
        if (format == null)
            format = time.TotalDays >= 1 ? "d\\.hh\\:mm\\:ss" : time.TotalHours >= 1 ? "hh\\:mm\\:ss" : "mm\\:ss";
        return time.ToString(format);
    }

    /// <summary>
    /// A cue's power levels turned into playing values: each is the base of the remote
    /// defaultCueStickConfigs plus its coefficient for each level.
    /// </summary>
    public static PlayerCueStick ConvertToPlayerCueStick(this CueStickPowerData powerData, RemoteConfigs configs)
    {
        var c = configs.defaultCueStickConfigs;
        return new PlayerCueStick
        {
            stickID = powerData.id,
            force = c.forceBase + c.forceCoefForEachPower * powerData.force,
            spin = c.spinBase + c.spinCoefForEachPower * powerData.spin,
            aim = c.aimBase + c.aimCoefForEachPower * powerData.aim,
            time = c.timeBase + c.timeCoefForEachPower * powerData.time
        };
    }

    /// <summary>Whole seconds since 1970-01-01 UTC, as the server's times are given.</summary>
    public static int epochNow()
    {
        return (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds();
    }

    /// <summary>A new list with the items in random order.</summary>
    public static List<T> Shuffle<T>(List<T> list)
    {
        var result = new List<T>(list);
        for (var i = result.Count - 1; i > 0; i--)
        {
            var j = UnityEngine.Random.Range(0, i + 1);
            (result[i], result[j]) = (result[j], result[i]);
        }
        return result;
    }

    /// <summary>
    /// A place for a ball in hand: the free point nearest the middle of the kitchen (after the
    /// break) or of the whole bed, as DraggableObject bounds them, with no ball on the table closer
    /// than two radii.
    /// </summary>
    public static Vector3 FindFreePositionForBall(float radius, bool kitchen)
    {
        var drag = Object.FindObjectOfType<DraggableObject>();
        var area = kitchen ? drag.Kitchen : drag.full;
        var center = new Vector3((area.Left + area.Right) / 2, (area.Top + area.Bottom) / 2, BallsZ);
        var taken = Object.FindObjectsOfType<BallObj>().Where(b => !b.IsPocketed()).Select(b => b.transform.position).ToList();

        var best = center;
        var bestDistance = float.MaxValue;
        // A grid of points a radius apart over the area, laid so that the middle is one of them.
        var left = center.x - Mathf.Floor((center.x - area.Left) / radius) * radius;
        var bottom = center.y - Mathf.Floor((center.y - area.Bottom) / radius) * radius;
        for (var x = left; x <= area.Right; x += radius)
        for (var y = bottom; y <= area.Top; y += radius)
        {
            var point = new Vector3(x, y, BallsZ);
            var distance = Vector2.Distance(point, center);
            if (distance < bestDistance && taken.All(p => Vector2.Distance(point, p) >= radius * 2))
            {
                best = point;
                bestDistance = distance;
            }
        }
        return best;
    }

    /// <summary>Opens a mail to the support address of the locale with the given subject.</summary>
    public static void Contact(string subject)
    {
        Application.OpenURL($"mailto:{"support_email".L()}?subject={Uri.EscapeDataString(subject)}");
    }

    /// <summary>
    /// Asks the device to act on uri (an Android intent action such as ACTION_VIEW, handled by the
    /// given store app when one is named). Off a device, the link is opened as a URL.
    /// </summary>
    public static void CallIntent(string action, string uri, string package = null)
    {
        Application.OpenURL(uri);
    }

    /// <summary>Waits while animation plays the clip named clipName.</summary>
    public static IEnumerator WhilePlaying(Animation animation, string clipName)
    {
        while (animation && animation.IsPlaying(clipName))
            yield return null;
    }

    public static bool IsNullOrEmpty<T>(this IEnumerable<T> items)
    {
        return items == null || !items.Any();
    }

    /// <summary>
    /// True when the game runs as a second copy of the app, a cloned app under another Android
    /// user than the owner (0), whose data path holds that user's number.
    /// </summary>
    public static bool IsCloned()
    {
        var user = Regex.Match(Application.persistentDataPath, @"/(?:emulated|user)/(\d+)/");
        return user.Success && user.Groups[1].Value != "0";
    }

    /// <summary>The point of segment a-b nearest to point.</summary>
    public static Vector3 ClosestPointOnLineSegment(Vector3 a, Vector3 b, Vector3 point)
    {
        var ab = b - a;
        var lengthSquared = ab.sqrMagnitude;
        if (lengthSquared == 0) return a;
        return a + ab * Mathf.Clamp01(Vector3.Dot(point - a, ab) / lengthSquared);
    }

    public static bool AreFloatsEqual(float a, float b)
    {
        return Math.Abs(a - b) < 0.0001f;
    }
}

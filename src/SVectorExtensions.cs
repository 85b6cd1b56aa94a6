using UnityEngine;

/// <summary>
/// Turns a Vector3 into the SVector that match messages carry.
/// </summary>
public static class SVectorExtensions
{
    public static SVector ToSVector(this Vector3 v)
    {
        return new SVector(v.x, v.y, v.z);
    }
}

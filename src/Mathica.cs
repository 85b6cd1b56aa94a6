using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Vector helpers for the table's plane (x right, y up; z is depth and is kept as it is).
/// </summary>
public static class Mathica
{
    /// <summary>v turned counterclockwise by angle radians.</summary>
    public static Vector3 RotateVector(Vector3 v, float angle)
    {
        var cos = Mathf.Cos(angle);
        var sin = Mathf.Sin(angle);
        return new Vector3(v.x * cos - v.y * sin, v.x * sin + v.y * cos, v.z);
    }

    public static Vector3 Rotate180(Vector3 v)
    {
        return new Vector3(-v.x, -v.y, v.z);
    }

    /// <summary>v turned a quarter clockwise.</summary>
    public static Vector3 Rotate90Ck(Vector3 v)
    {
        return new Vector3(v.y, -v.x, v.z);
    }

    /// <summary>v turned a quarter counterclockwise.</summary>
    public static Vector3 Rotate90CCk(Vector3 v)
    {
        return new Vector3(-v.y, v.x, v.z);
    }

    /// <summary>The angle in degrees (0 to 180) between a and b, from their dot product.</summary>
    public static float Angle(Vector3 a, Vector3 b)
    {
        return Vector3.Angle(a, b);
    }

    /// <summary>The mirror image of point in the plane through planePoint with the given normal.</summary>
    public static Vector3 ReflectPoint(Vector3 point, Vector3 normal, Vector3 planePoint)
    {
        var n = normal.normalized;
        return point - 2 * Vector3.Dot(point - planePoint, n) * n;
    }

    /// <summary>
    /// Cuts the segment from-to into parts + 1 equal pieces and gives the middle of each, so
    /// that none lies on the ends: 0 parts give the segment's middle.
    /// </summary>
    public static List<Vector3> VectorDevider(Vector3 from, Vector3 to, int parts)
    {
        var points = new List<Vector3>();
        for (var i = 0; i <= parts; i++)
            points.Add(Vector3.Lerp(from, to, (i + 0.5f) / (parts + 1)));
        return points;
    }
}

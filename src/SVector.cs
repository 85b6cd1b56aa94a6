using System;
using UnityEngine;

/// <summary>
/// A plain serialisable x, y, z triple, the form in which positions and directions travel in match
/// messages. It converts to a Vector3 implicitly, so it can be passed where a Vector3 is expected.
/// </summary>
[Serializable]
public class SVector
{
    public float x, y, z;

    public SVector() { }

    public SVector(float x, float y, float z)
    {
        this.x = x;
        this.y = y;
        this.z = z;
    }

    public Vector3 ToVector3()
    {
        return new Vector3(x, y, z);
    }

    public static implicit operator Vector3(SVector v)
    {
        return v.ToVector3();
    }
}

/*
 * Serializable records for a shot: per-object position and rotation states, the shot's impulse,
 * spin, rule state, snapshots, collisions and pocketing data. It also holds small messages for
 * acknowledgements, timeouts, pings and opponent settings.
 */
using System;
using System.Collections.Generic;

[Serializable]
public struct ObjectState
{
    /// <summary>
    /// Position and rotation are stored as plain floats and converted to and from Unity types by
    /// the methods below. tm is not part of GeoEquals.
    /// </summary>
    public float px, py, pz;
    public float qx, qy, qz, qw;
    public float tm;

    /// <summary>
    /// Exact float comparison, so tiny differences count as unequal.
    /// </summary>
    public static bool GeoEquals(ObjectState o1, ObjectState o2)
    {
        return (
            (o1.px == o2.px) &&
            (o1.py == o2.py) &&
            (o1.pz == o2.pz) &&
            (o1.qx == o2.qx) &&
            (o1.qy == o2.qy) &&
            (o1.qz == o2.qz) &&
            (o1.qw == o2.qw)
        );
    }

    public UnityEngine.Vector3 GetPosition()
    {
        return new UnityEngine.Vector3(this.px, this.py, this.pz);
    }

    public UnityEngine.Quaternion GetRotation()
    {
        // Components are passed straight through without normalizing.
        return new UnityEngine.Quaternion(this.qx, this.qy, this.qz, this.qw);
    }

    public void SetRotation(UnityEngine.Quaternion q)
    {
        this.qx = q.x;
        this.qy = q.y;
        this.qz = q.z;
        this.qw = q.w;
    }

    public void SetPosition(UnityEngine.Vector3 v)
    {
        this.px = v.x;
        this.py = v.y;
        this.pz = v.z;
    }
}

[Serializable]
public class ShotData
{
    public int shotNumber;
    public SVector impulse;
    public SVector spin;
    public EightRule rule;
    public List<ObjectState>[] snapshots;
    public List<BallCollision> collisions;
    public Dictionary<Ball, float> pocketeds;
}

[Serializable]
public class ShotAckData
{
    public int shotNumber;
}

[Serializable]
public class Ping
{
    public int number;
    public DateTime timestamp;
}

[Serializable]
public class ShotTimeoutData
{
    public int shotNumber;
}

[Serializable]
public class OtherPlayerGameData
{
    public float timeoutLength;
    public bool shouldUpdateAccount;

    public OtherPlayerGameData(float timeoutLength, bool shouldUpdateAccount)
    {
        this.timeoutLength = timeoutLength;
        this.shouldUpdateAccount = shouldUpdateAccount;
    }
}

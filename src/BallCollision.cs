/*
 * Records one shot collision by kind, ball, time and severity.
 */
using System;

[Serializable]
public class BallCollision
{
    public enum Type
    {
        Ball,
        Cushion,
        Cue
    }

    public Type  type;
    public Ball  ball;
    public float time;
    public float severity;
}

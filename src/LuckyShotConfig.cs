/*
 * Lucky shot layout: starting positions of the balls and the target position.
 */
using System;
using UnityEngine;

[Serializable]
public class LuckyShotConfig
{
    public bool isDoubleBall;
    public Vector2 cueBallPosition;
    public Vector2 goldenBallPosition;
    public Vector2 redBallPosition;
    public Vector2 targetPosition;
}

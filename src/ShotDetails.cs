/*
 * Data holder for one candidate shot: direction, distance, collision point, shot type, target ball
 * and shot angle. The constructor sets every field, and all stay public and writable.
 */
using UnityEngine;

public class ShotDetails
{
    public Vector3 direction;
    public float distance;
    public Vector3 collisionPoint;
    public ShotType shotType;
    public BallObj ball;
    public float shotAngle;
    public ShotDetails(Vector3 direcion, float distance, Vector3 collisionPoint, ShotType shotType, BallObj ball, float shotAngle)
    {
        this.direction = direcion;
        this.distance = distance;
        this.collisionPoint = collisionPoint;
        this.shotType = shotType;
        this.ball = ball;
        this.shotAngle = shotAngle;
    }
}

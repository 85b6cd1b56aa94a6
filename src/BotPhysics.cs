using UnityEngine;

public class BotPhysics : MonoBehaviour
{
    public Rigidbody rigid;
    public Transform ball;
    public float bounciness; // that's the combination of bounciness of the ball and the table

    public float teta; // angle between X axis and ball collider normal position and impulse vector
    public float alpha; //  is the ratio of the object's mass to its drag. a higher alpha value means the object are influenced more significantly by friction, which can lead to faster deceleration and quicker stopping in real life.
    public float beta;

    public float distance1; // distance between start point and ball
    public float distance2; // distance between ball and target
    public float distance3; // distance between target and end point

    public float velocity; // main impulse of rigidbody for reach from point A to point C or X
    public float vf; // final velocity near end point
    [ContextMenu("Calc")]
    public void Calculate()
    {
        rigid.position = new Vector3(-80, rigid.position.y, rigid.position.z);
        ball.position = new Vector3(-35, ball.position.y, ball.position.z);
        alpha = rigid.mass / rigid.drag;
        teta = 0;
        beta = Mathf.Cos(teta) * bounciness;
        velocity = ((alpha * distance2) + vf) / beta + alpha * distance1;
        rigid.AddForce(Vector3.right * velocity, ForceMode.VelocityChange);
    }
}

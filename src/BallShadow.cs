/*
 * In Awake, finds every object tagged "Ball" and parents one shadow prefab instance to each, so
 * every shadow follows its ball.
 */
using UnityEngine;

public class BallShadow : MonoBehaviour
{
    [SerializeField]
    private GameObject ballShadowPrefab;
    private GameObject[] balls;
    private void Awake()
    {
        balls = GameObject.FindGameObjectsWithTag(Tags.BALL);
        for (int i = 0; i < balls.Length; i++)
        {
            var ball = balls[i];
            Instantiate(ballShadowPrefab, ball.transform);
        }
    }
}

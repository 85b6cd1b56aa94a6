/*
 * Animates a returning ball or card once. Play shrinks it, waits, then enables its Animator.
 * Update snaps it to a fixed destination once it falls below the target height. The state field
 * drives Update: -1 is idle, 0 watches the fall, 1 settles for one more frame, and 2 holds the
 * position. Once the animation is done, Play is ignored until ResetState runs.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class ReturnAnimController : MonoBehaviour
{
    private int state = -1;
    private Vector3      destination;
    private Animator     animator;
    private bool         isPlayDone = false;
    private bool         isPlaying  = false;
    private bool         isFirst    = false;

    public void Play(float destination, bool isFirst, float delay = 0f)
    {
        if (isPlayDone || isPlaying)
        {
            return;
        }
        isPlaying = true;
        this.isFirst = isFirst;
        // Only the y coordinate comes from the caller; x and z are fixed at 140 and 40.
        this.destination = new Vector3(140, destination, 40);
        this.animator    = GetComponent<Animator>();
        StartCoroutine(EnableAnimatorDelayed(delay));
        state = -1;
    }

    private IEnumerator EnableAnimatorDelayed(float delay)
    {
        // Waits at least 0.2 seconds, so the 0.2 second shrink tween can finish before it is
        // killed and the scale restored.
        if (delay < .2f) delay = .2f;
        transform.DOScale(Vector3.zero, 0.2f);
        yield return new WaitForSeconds(delay);
        transform.DOKill();
        transform.localScale = Vector3.one;
        this.animator.enabled = true;
        ResetState();
    }

    public void ResetState()
    {
        state = 0;
        isPlayDone = false;
    }

    private void Update()
    {
        switch (state)
        {
            case 0:
                if (this.transform.position.y < destination.y)
                {
                    transform.position = destination;
                    animator.enabled = false;
                    isPlayDone = true;
                    Singleton<Sounds>.Instance.StopSound();
                    Singleton<Sounds>.Instance.PlaySound(this.isFirst ? AudioClips.card : AudioClips.ball_return, 1f);
                    isPlaying = false;
                    state = 1;
                }
                break;
            case 1:
                transform.position = destination;
                isPlayDone = true;
                Singleton<Sounds>.Instance.StopSound();
                isPlaying = false;
                state = 2;
                break;
            case 2:
                transform.position = destination;
                break;
        }
    }
}

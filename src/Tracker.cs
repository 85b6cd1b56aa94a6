/*
 * Records the pose of each ball's rigidbody during a shot and replays it as generated legacy
 * animation clips, with collision sounds and pocketing animations. A shot runs StartRecord, then
 * TakeSnapshot each step, then StopRecord, and after that TakeCollisions and TakePockets;
 * alternatively, Load supplies the same data remotely. StartReplay rewinds the balls, and Replay
 * is called each frame until it returns true. balls[i] is expected to be the object for Ball value
 * i, since arrays and the pocket dictionary are indexed that way.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using Random = System.Random;

public class Tracker : MonoBehaviour
{
    public BallObj[] BallsObject => balls;

    public event Action onSimulationDone;

    public event Action onLoadDataFromRemote;

    /// <summary>
    /// Pocket time per ball. A value of exactly 0 makes Replay count the ball as finished without
    /// animating it, and the pocket pass writes -1 once a ball's return animation has started.
    /// </summary>
    public Dictionary<Ball, float> pottedBalls;

    public List<BallCollision> collidedBalls;

    public List<ObjectState>[] snapshots;

    private BallObj[] balls;

    private float recordTime;

    private bool replaying;

    private float replayTime;

    private float replayDelay;

    private int replayedBalls;

    private int replayedCollisions;

    private int replayedPockets;

    private EightRule rule;

    private float timeSkipper;

    private float lastPocketedBallTime;

    /// <summary>
    /// Counts pocketings that follow each other within 0.4 s; it is used to stagger their return
    /// animations.
    /// </summary>
    private int replayPocketedBallAtOnceCount;

    public void Init(BallObj[] balls, EightRule rule)
    {
        this.balls = balls;
        this.rule = rule;
        pottedBalls = new Dictionary<Ball, float>(balls.Length);
    }

    public void TakeSnapshot(float deltaTime, bool force = false)
    {
        // After the first 0.2 s of recording, unforced calls store a snapshot only once at least
        // 0.05 s has built up. At 60 steps per second, that is roughly every third or fourth step,
        // with the timestamp advancing by the whole accumulated time.
        timeSkipper += deltaTime;

        if (!force && recordTime > .2f && timeSkipper < .05f) return;
        recordTime += timeSkipper;
        timeSkipper = 0;

        for (var i = 0; i < balls.Length; i++)
        {
            var snapshot = new ObjectState();
            snapshot.SetPosition(balls[i].rigidBody.position);
            snapshot.SetRotation(balls[i].rigidBody.rotation);
            snapshot.tm = recordTime;
            if (snapshots[i].Count == 0)
            {
                snapshots[i].Add(snapshot);
                continue;
            }

            var previousSnapshot = snapshots[i][snapshots[i].Count - 1];
            // Once a ball's last stored snapshot has a positive tm and a positive pz, nothing more
            // is stored for that ball.
            if (previousSnapshot.tm > 0 && previousSnapshot.pz > 0)
                continue;
            // An unchanged pose moves the last snapshot's time forward instead of adding a key, so
            // a resting ball costs one entry that holds until recordTime.
            if (previousSnapshot.tm > 0 && ObjectState.GeoEquals(previousSnapshot, snapshot))
            {
                previousSnapshot.tm = recordTime;
                snapshots[i][snapshots[i].Count - 1] = previousSnapshot;
                continue;
            }

            snapshots[i].Add(snapshot);
        }
    }

    public void StartRecord()
    {
        recordTime = 0;
        // The lists are created on first use with room for 250 entries, and cleared on later
        // recordings so their storage is reused.
        if (snapshots == null) snapshots = new List<ObjectState>[balls.Length];
        if (snapshots[0] == null)
        {
            for (var i = 0; i < snapshots.Length; i++) snapshots[i] = new List<ObjectState>(250);
        }
        else
        {
            for (var i = 0; i < snapshots.Length; i++) snapshots[i].Clear();
        }

        // A forced snapshot at time 0 gives every ball a starting key, which StartReplay reads.
        TakeSnapshot(0, true);
    }

    public void StopRecord() { TakeSnapshot(0, true); }

    public void StartReplay(float delay = 1)
    {
        replayedBalls = 0;
        replaying = true;
        replayTime = 0;
        replayedCollisions = 0;
        replayDelay = delay;
        for (var i = 0; i < balls.Length; i++)
        {
            if (snapshots[i] == null) continue;
            balls[i].transform.position = snapshots[i][0].GetPosition();
            balls[i].transform.rotation = snapshots[i][0].GetRotation();
        }
    }


    public bool Replay(float deltaTime)
    {
        if (!replaying) return true;
        // The delay, 1 s by default, is counted down before anything plays, and Replay keeps
        // returning false meanwhile.
        if (replayDelay > 0)
        {
            replayDelay -= deltaTime;
            return false;
        }

        // replayTime is still 0 only on the first frame after the delay, so each ball's animation
        // coroutine is started once.
        if (replayTime == 0)
        {
            for (var i = 0; i < balls.Length; i++)
            {
                // A ball with a pocket time of exactly 0 gets no animation and counts as finished
                // straight away.
                if (pottedBalls.ContainsKey((Ball)i) && pottedBalls[(Ball)i] == 0)
                {
                    replayedBalls++;
                    continue;
                }
                if (snapshots[i].Count <= 0) continue;
                StartCoroutine(AnimateObject(i));
            }
        }

        replayTime += deltaTime;
        ReplaySounds();
        ReplayPocketAnimations();

        // replayedBalls rises as skipped balls are counted and as each AnimateObject coroutine
        // finishes. The replay ends when that count equals balls.Length.
        if (replayedBalls != balls.Length) return false;
        StopReplay();
        return true;
    }

    private bool ReplayPocketAnimations()
    {
        // Iterating a copy lets the loop write -1 into pottedBalls without breaking the
        // enumeration.
        foreach (var pottedBall in pottedBalls.ToList())
        {
            var (ball, pocketTime) = (pottedBall.Key, pottedBall.Value);
            if (pocketTime <= 0) continue;
            // The cue ball, and the 8 ball when the foul is EightBallPocketInBreakShot, shrink
            // away from 0.1 s before their pocket time. Both are removed from the dictionary after
            // the loop, so these tweens are scheduled on the first pass only.
            if (ball == Ball.Cue)
                balls[0].transform.DOScale(0, 0.5f)
                    .SetDelay(pocketTime - 0.1f)
                    .OnStart(() => { Sounds.Instance.PlaySound(AudioClips.BallOnTableLow); });
            else if (ball == Ball.N8 && rule.foul == EightRule.Foul.EightBallPocketInBreakShot)
                balls[8].transform.DOScale(0, 0.5f)
                    .SetDelay(pocketTime - 0.1f)
                    .OnStart(() => { Sounds.Instance.PlaySound(AudioClips.BallOnTableLow); });
            else if (pocketTime <= replayTime && pottedBalls[ball] != -1)
            {
                // This branch is reached only once replay time passes the ball's pocket time and
                // the ball isn't already marked -1.
                var ballObj = balls[(int)ball];
                // Each pocketed ball sits one diameter further along the rack. Example: with
                // radius 0.5 and two balls already shown, the destination is -52.8 + 2 * 0.5 * 2 =
                // -50.8.
                var destination = -52.8f + replayedPockets * ballObj.radius * 2;

                ballObj.GetComponent<Animation>()?.Stop();

                // Pocketings less than 0.4 s apart queue up: the third in a quick run gets a count
                // of 2 and starts 0.8 s late.
                if (pocketTime - lastPocketedBallTime < 0.4f)
                    replayPocketedBallAtOnceCount++;
                else
                    replayPocketedBallAtOnceCount = 0;

                ballObj.GetComponent<ReturnAnimController>().Play(destination, replayedPockets == 0, replayPocketedBallAtOnceCount * 0.4f);

                lastPocketedBallTime = pocketTime;

                Sounds.Instance.PlaySound(AudioClips.PocketRun);
                pottedBalls[ball] = -1;
                replayedPockets++;
            }
        }

        if (pottedBalls.ContainsKey(Ball.Cue)) pottedBalls.Remove(Ball.Cue);
        if (pottedBalls.ContainsKey(Ball.N8) && rule.foul == EightRule.Foul.EightBallPocketInBreakShot)
            pottedBalls.Remove(Ball.N8);

        return false;
    }

    private bool ReplaySounds()
    {
        // collidedBalls is sorted by time, so the loop stops at the first collision still in the
        // future and resumes from replayedCollisions on the next frame.
        while (replayedCollisions < collidedBalls.Count)
        {
            var collided = collidedBalls[replayedCollisions];
            if (collided.time > replayTime) break;
            var audioType = AudioClips.CushionCollision;
            if (collided.type == BallCollision.Type.Cushion)
                audioType = AudioClips.CushionCollision;
            else if (collided.type == BallCollision.Type.Ball) audioType = AudioClips.BallCollision;
            // Volume is severity / 300, so a severity of 150 gives 0.5, unless Sounds holds an
            // override for the clip.
            Sounds.Instance.PlaySound(audioType, collided.severity / 300);
            replayedCollisions++;
        }

        return replayedCollisions >= collidedBalls.Count;
    }


    private IEnumerator AnimateObject(int index)
    {
        // Seven curves are built per ball, three for position and four for the rotation
        // quaternion, each keyed at every snapshot's tm.
        var n = snapshots[index].Count;
        var xKeys = new Keyframe[n];
        var yKeys = new Keyframe[n];
        var zKeys = new Keyframe[n];
        var rxKeys = new Keyframe[n];
        var ryKeys = new Keyframe[n];
        var rzKeys = new Keyframe[n];
        var rwKeys = new Keyframe[n];

        for (var i = 0; i < snapshots[index].Count; i++)
        {
            xKeys[i] = new Keyframe(snapshots[index][i].tm, snapshots[index][i].px);
            yKeys[i] = new Keyframe(snapshots[index][i].tm, snapshots[index][i].py);
            zKeys[i] = new Keyframe(snapshots[index][i].tm, snapshots[index][i].pz);
            rxKeys[i] = new Keyframe(snapshots[index][i].tm, snapshots[index][i].qx);
            ryKeys[i] = new Keyframe(snapshots[index][i].tm, snapshots[index][i].qy);
            rzKeys[i] = new Keyframe(snapshots[index][i].tm, snapshots[index][i].qz);
            rwKeys[i] = new Keyframe(snapshots[index][i].tm, snapshots[index][i].qw);
        }

        // The ends are flat: the first key's inTangent and the last key's outTangent are 0, and a
        // single snapshot gets 0 for both.
        xKeys[0].inTangent = 0;
        yKeys[0].inTangent = 0;
        zKeys[0].inTangent = 0;
        rxKeys[0].inTangent = 0;
        ryKeys[0].inTangent = 0;
        rzKeys[0].inTangent = 0;
        rwKeys[0].inTangent = 0;

        // Each inner key takes the slope to the previous key as inTangent and the slope to the
        // next key as outTangent, so motion between snapshots is close to linear. Example: x going
        // from 0 at 0.1 s to 2 at 0.3 s gives a slope of 10.
        for (var i = 1; i < xKeys.Length - 1; i++)
        {
            xKeys[i].inTangent = (xKeys[i].value - xKeys[i - 1].value) / (xKeys[i].time - xKeys[i - 1].time);
            yKeys[i].inTangent = (yKeys[i].value - yKeys[i - 1].value) / (yKeys[i].time - yKeys[i - 1].time);
            zKeys[i].inTangent = (zKeys[i].value - zKeys[i - 1].value) / (zKeys[i].time - zKeys[i - 1].time);
            rxKeys[i].inTangent = (rxKeys[i].value - rxKeys[i - 1].value) / (rxKeys[i].time - rxKeys[i - 1].time);
            ryKeys[i].inTangent = (ryKeys[i].value - ryKeys[i - 1].value) / (ryKeys[i].time - ryKeys[i - 1].time);
            rzKeys[i].inTangent = (rzKeys[i].value - rzKeys[i - 1].value) / (rzKeys[i].time - rzKeys[i - 1].time);
            rwKeys[i].inTangent = (rwKeys[i].value - rwKeys[i - 1].value) / (rwKeys[i].time - rwKeys[i - 1].time);
            xKeys[i].outTangent = (xKeys[i + 1].value - xKeys[i].value) / (xKeys[i + 1].time - xKeys[i].time);
            yKeys[i].outTangent = (yKeys[i + 1].value - yKeys[i].value) / (yKeys[i + 1].time - yKeys[i].time);
            zKeys[i].outTangent = (zKeys[i + 1].value - zKeys[i].value) / (zKeys[i + 1].time - zKeys[i].time);
            rxKeys[i].outTangent = (rxKeys[i + 1].value - rxKeys[i].value) / (rxKeys[i + 1].time - rxKeys[i].time);
            ryKeys[i].outTangent = (ryKeys[i + 1].value - ryKeys[i].value) / (ryKeys[i + 1].time - ryKeys[i].time);
            rzKeys[i].outTangent = (rzKeys[i + 1].value - rzKeys[i].value) / (rzKeys[i + 1].time - rzKeys[i].time);
            rwKeys[i].outTangent = (rwKeys[i + 1].value - rwKeys[i].value) / (rwKeys[i + 1].time - rwKeys[i].time);
        }

        xKeys[xKeys.Length - 1].outTangent = 0;
        yKeys[xKeys.Length - 1].outTangent = 0;
        zKeys[xKeys.Length - 1].outTangent = 0;
        rxKeys[xKeys.Length - 1].outTangent = 0;
        ryKeys[xKeys.Length - 1].outTangent = 0;
        rzKeys[xKeys.Length - 1].outTangent = 0;
        rwKeys[xKeys.Length - 1].outTangent = 0;

        var clip = new AnimationClip();
        clip.name = "replay:" + index.ToString();
        clip.legacy = true;
        clip.SetCurve("", typeof(Transform), "localPosition.x", new AnimationCurve(xKeys));
        clip.SetCurve("", typeof(Transform), "localPosition.y", new AnimationCurve(yKeys));
        clip.SetCurve("", typeof(Transform), "localPosition.z", new AnimationCurve(zKeys));
        clip.SetCurve("", typeof(Transform), "localRotation.x", new AnimationCurve(rxKeys));
        clip.SetCurve("", typeof(Transform), "localRotation.y", new AnimationCurve(ryKeys));
        clip.SetCurve("", typeof(Transform), "localRotation.z", new AnimationCurve(rzKeys));
        clip.SetCurve("", typeof(Transform), "localRotation.w", new AnimationCurve(rwKeys));


        var animation = balls[index].gameObject.GetComponent<Animation>();
        if (animation == null) animation = balls[index].gameObject.AddComponent<Animation>();
        animation.AddClip(clip, clip.name);
        animation.Play(clip.name);
        yield return Utils.WhilePlaying(animation, clip.name);
        animation.RemoveClip(clip.name);
        replayedBalls++;
    }

    public void SimulationIsDone()
    {
        for (var i = 0; i < balls.Length; i++) balls[i].SimulationIsDone();
        onSimulationDone?.Invoke();
    }

    public void StopReplay()
    {
        replaying = false;
        replayPocketedBallAtOnceCount = 0;
    }

    public void TakeCollisions()
    {
        // Touches from every ball are merged, and one whose time equals an already kept entry is
        // dropped, so simultaneous touches produce a single sound.
        collidedBalls = new List<BallCollision>();
        foreach (var ball in balls)
        foreach (var t in ball.touches)
            if (collidedBalls.Find(c => Utils.AreFloatsEqual(c.time, t.time)) == null)
                collidedBalls.Add(t);
        // Sorting by time is what lets ReplaySounds stop at the first entry still in the future.
        collidedBalls = collidedBalls.OrderBy(c => c.time).ToList();
    }

    public void TakePockets()
    {
        lastPocketedBallTime = 0;
        // Rebuilt from each ball's pocketTime; Add throws if two balls share a Ball value.
        pottedBalls.Clear();

        foreach (var ball in balls) pottedBalls.Add(ball.ball, ball.pocketTime);
    }

    public void Load(List<ObjectState>[] snapshots, Dictionary<Ball, float> pocketedBalls,
                     List<BallCollision> ballCollisions)
    {
        this.snapshots = snapshots;
        pottedBalls = pocketedBalls;
        collidedBalls = ballCollisions;
        onLoadDataFromRemote?.Invoke();
    }

    public void SetPocketNum(int num) { replayedPockets = num; }
}

/*
 * Positions and rotates a cue around the cue ball and keeps an aiming hint line in step with it.
 * Init must run first, since nearly every method reads the cue ball and the layer masks that Init
 * sets. Rotation can come from mouse drags in Update while in the ShowActive state. It can also
 * come from eased coroutine aims started by Aim, AimToDirection and AimRotation, or from a tap
 * that aims at the clicked point. Each of these ends in SphereCollider, which sphere-casts along
 * the cue direction, redraws the hint line and raises OnAimBall. Each player's sprite and hint
 * length are stored separately and applied on turn changes.
 */
using System;
using System.Collections;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class CueStick : MonoBehaviour
{
    [SerializeField] private Transform cueStick;
    [SerializeField] private SpriteRenderer cueStickRenderer;
    [SerializeField] private Transform cuePoint;
    [SerializeField] private HintLine line;
    [SerializeField] private Transform hand;
    [SerializeField] private Transform handPoint;

    /// <summary>
    /// Total length shared by the two deflection hint lines in SphereCollider; each branch splits
    /// it between the cue ball line and the object ball line.
    /// </summary>
    [SerializeField] private float aimDist;
    /// <summary>
    /// Base multiplier on mouse rotation; RotateCue lowers it as the pointer moves away from the
    /// pivot.
    /// </summary>
    [SerializeField] private float rotateSpeedCoef = 1.3f;

    private BallObj cueBall;
    private EightRule rule;

    /// <summary>
    /// Maximum length of every sphere cast and raycast made here.
    /// </summary>
    private float rayDistance = 300f;

    private LayerMask ballMask,
        wallMask,
        pocketMask;

    /// <summary>
    /// Target direction accumulated during a drag; reset to the current up vector on each press so
    /// rotation continues from where the cue already points.
    /// </summary>
    private Vector3 lastDirection;
    private float timer;
    /// <summary>
    /// Set on press and cleared once the press outlasts 0.2 seconds; if it is still set on release,
    /// the press counts as a tap.
    /// </summary>
    private bool isDown;
    private bool isMouseDown;
    private Vector3 lastMousePos = Vector3.zero;
    /// <summary>
    /// Reads the cue ball, so it is only valid after Init.
    /// </summary>
    private float radius => cueBall.radius;
    /// <summary>
    /// Cleared by MouseDown, AimPrecision and OnSlideDown; while false, Update ignores mouse
    /// rotation until MouseUp or a turn change sets it again.
    /// </summary>
    private bool canRotate = true;

    private SpritesName.Cues playerACueStickSprite;
    private float playerAAimDist;
    private SpritesName.Cues playerBCueStickSprite;
    private float playerBAimDist;
    private float screenSquarDistance;
    private bool isPlayerATurn;

    /// <summary>
    /// Last direction that HasLargeMovement reported as changed.
    /// </summary>
    private Vector3 directionCache;

    private States state;

    private float cuestickDefaultZ;

    public enum States
    {
        Deactive = 0,
        ShowActive = 1,
        Show = 2
    }

    public event Action<Ball> OnAimBall;

    /// <summary>
    /// Points from cuePoint toward the cue ball, flattened to the XY plane and normalised, so it is
    /// the direction the ball would travel.
    /// </summary>
    public Vector3 CueDirection
    {
        get
        {
            var direction = (cueBall.transform.position - cuePoint.transform.position);
            direction.z = 0;
            direction = direction.normalized;
            return direction;
        }
    }

    private event Action<SVector> SendBallDrag;


    public event Action sendOnCueDragEnd;

    private event Action SendStartBallDrag, SendEndBallDrag;


    #region Aim Distanse

    public void SetHintLineAimDistance(float value)
    {
        aimDist = value;
    }

    #endregion


    #region initialize

    public void Init(BallObj cueBall, EightRule rule)
    {
        // Remembers the stick's resting z so later position resets keep it.
        cuestickDefaultZ = cueStick.position.z;
        Vector3 pos = Camera.main.ScreenToWorldPoint(new Vector3(Screen.width, Screen.height));
        // Twice the distance from the world origin to the top-right screen corner; RotateCue
        // divides by it to scale rotation speed.
        screenSquarDistance = Mathf.Sqrt(pos.x * pos.x + pos.y * pos.y) * 2;
        wallMask = LayerMask.GetMask(Tags.CUSHION);
        ballMask = LayerMask.GetMask(Tags.BALL);
        pocketMask = LayerMask.GetMask(Tags.POCKET);
        // Pushes pending transform changes to physics so the first sphere cast below sees current
        // positions.
        Physics.SyncTransforms();
        this.cueBall = cueBall;
        this.rule = rule;
        SphereCollider();
    }

    #endregion

    #region SetStickProperties

    /// <summary>
    /// cueSprite is one-based, hence the minus one. A null playerID falls to the default branch and
    /// is stored for player B. Visuals refresh only when the stored player is the one whose turn it
    /// is.
    /// </summary>
    public void SetPlayerCueStick(PlayerId? playerID, int cueSprite, float aimDistance)
    {
        switch (playerID)
        {
            case PlayerId.A:
                playerACueStickSprite = (SpritesName.Cues)(cueSprite - 1);
                playerAAimDist = aimDistance;

                if (isPlayerATurn)
                    UpdateStickVisual(true);
                break;
            default:
                playerBCueStickSprite = (SpritesName.Cues)(cueSprite - 1);
                playerBAimDist = aimDistance;

                if (!isPlayerATurn)
                    UpdateStickVisual(false);
                break;
        }
    }

    #endregion

    #region On Game State Change

    public void OnGameTurnChange(PlayerId playerId)
    {
        // A new turn re-enables mouse rotation even if a slider left it locked.
        canRotate = true;
        isPlayerATurn = playerId == PlayerId.A;

        UpdateStickVisual(isPlayerATurn);
    }

    #endregion

    #region UpdateVisualFor

    private void UpdateStickVisual(bool shouldSetToPlayerA)
    {
        if (shouldSetToPlayerA)
        {
            SpriteManager.SetCuesSprite(playerACueStickSprite, cueStickRenderer);
            SetHintLineAimDistance(playerAAimDist);
        }
        else
        {
            SpriteManager.SetCuesSprite(playerBCueStickSprite, cueStickRenderer);
            SetHintLineAimDistance(playerBAimDist);
        }
    }

    #endregion


    public void AimPrecision(Slider slide)
    {
        MouseDown();
    }

    public void MouseDown()
    {
        canRotate = false;
    }

    public void MouseUp()
    {
        canRotate = true;
    }

    /// <param name="slider">Значение от 1 до -1 (по оси Y)</param>
    public void OnSlideDown(Slider slider)
    {
        canRotate = false;
        // Maps the slider to the stick's local y. A value of 0 gives -7, the resting y used by
        // Activation; 1 gives -77 and -1 gives 63.
        cueStick.localPosition =
            new Vector3(cueStick.localPosition.x, -7 - slider.value * 70, cuestickDefaultZ);
    }

    #region Update

    public void Update()
    {
        // Checked before the state and rotation guards so the drag-end event fires on every
        // release, even when the cue is not interactive.
        if (Input.GetMouseButtonUp(0))
        {
            sendOnCueDragEnd?.Invoke();
            isMouseDown = false;
        }

        if (state != States.ShowActive) return;
        if (!canRotate) return;

        if (Input.GetMouseButtonDown(0))
        {
            isDown = true;
            isMouseDown = true;
            Physics.SyncTransforms();
            lastMousePos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
            timer = Time.time;
            lastDirection = transform.up;
        }

        if (Input.GetMouseButtonUp(0))
        {
            isMouseDown = false;
            // A release before RotateCue cleared isDown is a tap, so the cue aims at the tapped
            // point instead of rotating.
            if (isDown)
            {
                RayCastToPos();
                isDown = false;
            }
        }

        if (isMouseDown)
        {
            RotateCue();
            SphereCollider();
        }
    }

    #endregion

    #region cuestick state

    public void Activation(States state)
    {
        // Stored first because SphereCollider returns early in the Deactive state.
        this.state = state;
        Physics.SyncTransforms();
        switch (state)
        {
            // Show and ShowActive differ only in alpha (0.65 vs 1) and hint transparency. Both
            // reset the stick to its rest offset, point it right and centre it on the cue ball.
            // Only ShowActive lets Update rotate it.
            case States.Show:
                // Kills any running fade so the new one does not compete with it.
                cueStickRenderer.DOKill();
                cueStickRenderer.DOFade(0.65f, 0.3f);
                cueStick.localPosition = new Vector3(cueStick.localPosition.x, -7, cuestickDefaultZ);
                transform.up = Vector3.right;
                transform.position = cueBall.transform.position;
                cueStick.gameObject.SetActive(true);
                line.SetCueBallHint(cueBall.transform.position, Vector2.right, 0, Vector3.zero);
                line.Activation(true);
                line.Transparency(0.5f);
                SphereCollider();
                break;
            case States.ShowActive:
                cueStickRenderer.DOKill();
                cueStickRenderer.DOFade(1f, 0.3f);
                cueStick.localPosition = new Vector3(cueStick.localPosition.x, -7, cuestickDefaultZ);
                transform.up = Vector3.right;
                transform.position = cueBall.transform.position;
                cueStick.gameObject.SetActive(true);
                line.SetCueBallHint(cueBall.transform.position, Vector2.right, 0, Vector3.zero);
                line.Activation(true);
                line.Transparency(1);
                SphereCollider();
                break;
            case States.Deactive:
                cueStick.gameObject.SetActive(false);
                line.Activation(false);
                // Hiding the cue also hides the drag hand.
                HandDrag(false);
                break;
            default:
                return;
        }
    }

    #endregion

    public void Move(bool active)
    {
        HandDrag(active);
        // HandDrag runs before Activation, and Deactive also calls HandDrag(false), so Move(false)
        // leaves the hand hidden while Move(true) shows it along with an interactive cue.
        Activation(active ? States.ShowActive : States.Deactive);
    }

    /// <summary>
    /// Сделать так, чтобы кий можно было только крутить, а не двигать с битой
    /// </summary>
    public void ShowHandPoint(bool showHand)
    {
        handPoint.gameObject.SetActive(showHand);
    }

    public void HandDrag(bool active)
    {
        hand.gameObject.SetActive(active);
        // Centres the hand on the cue ball in XY while keeping its own depth.
        hand.position = new Vector3(cueBall.transform.position.x, cueBall.transform.position.y, hand.position.z);
    }


    /// <summary>
    /// Вызывать только для таргетинга на шары
    /// </summary>
    public void Aim(Vector3 toPos, int fps = 20, UnityAction action = null, float wait = 0)
    {
        // The direction is taken from the cue ball rather than the stick pivot; the coroutine
        // flattens it to XY.
        var direction = (toPos - cueBall.transform.position).normalized;
        StartCoroutine(AimToDirectionCo(direction, fps, action, wait));
    }

    #region Aim To Direction

    /// <summary>
    /// Точный отсчет с начала и до конца
    /// </summary>
    public void AimToDirection(Vector3 direction, int fps, UnityAction action = null, float wait = 0)
    {
        StartCoroutine(AimToDirectionCo(direction, fps, action, wait));
    }

    public void AimToDirection(Vector3 direction, int fps, AnimationCurve timing, UnityAction action = null)
    {
        // Uses no wait; the curve remaps linear progress before interpolation.
        StartCoroutine(AimToDirectionCo(direction, fps, action, 0, timing));
    }

    /// <summary>
    /// fps is a step count, not a rate: the loop runs fps + 1 frames with t rising from 0 to 1 in
    /// steps of 1/fps. With fps 5, t takes 0, 0.2, 0.4, 0.6, 0.8 and 1 over six frames, and each
    /// step refreshes the hint line.
    /// </summary>
    private IEnumerator AimToDirectionCo(Vector3 direction, int fps = 20, UnityAction action = null,
        float waitForAction = 0, AnimationCurve timing = null)
    {
        var oldDirection = transform.up;
        direction.z = 0;
        direction = direction.normalized;
        for (int i = 0; i <= fps; i++)
        {
            var time = timing != null ? timing.Evaluate((i + 0f) / fps) : (i + 0f) / fps;
            transform.up = Vector3.Lerp(oldDirection, direction, time);
            SphereCollider();
            yield return new WaitForEndOfFrame();
        }

        // Snaps to the exact target so the final direction does not depend on the curve's last
        // value.
        transform.up = direction;
        if (action != null)
        {
            // The callback runs only after the full rotation plus this wait.
            yield return new WaitForSeconds(waitForAction);
            action.Invoke();
        }
    }

    #endregion

    private void RotateCue()
    {
        if (timer + 0.2f <
            Time.time) //так как за 0.2 с палец точно успеет переместиться на позицию выше чем первоначальную  
            isDown = false;

        var currentMousePos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
        Vector3 vector1 = currentMousePos - transform.position;
        Vector3 vector2 = lastMousePos - transform.position;

        // speedCoef falls linearly with the previous pointer's distance from the pivot. At a
        // quarter of screenSquarDistance it is 1.3 × 0.75 = 0.975, so pointer motion far from the
        // cue turns it more finely.
        var speedCoef =
            rotateSpeedCoef * (1 - Vector3.Distance(transform.position, lastMousePos) / screenSquarDistance);

        // Converts the signed angle from degrees to radians before scaling: a 10 degree sweep with
        // speedCoef 0.975 gives about 0.170.
        float angle = Vector3.SignedAngle(vector1, vector2, Vector3.back) *
                      (2 * Mathf.PI) / 360 * speedCoef;

        var rotatedDirection = Mathica.RotateVector(lastDirection, angle);
        // lastDirection holds the exact accumulated target, while the last line only eases
        // transform.up toward it by 10 × deltaTime per frame, smoothing the visible motion.
        lastDirection = rotatedDirection;

        lastMousePos = currentMousePos;

        transform.up = Vector3.Lerp(transform.up, rotatedDirection, 10 * Time.deltaTime);
    }

    private void SphereCollider()
    {
        if (state == States.Deactive) return;

        var ray = new Ray(cueBall.transform.position, CueDirection);
        bool isLegalBall = false;

        Vector3 pos = Vector3.zero;

        // The cast stops at the first ball or cushion; if that is a cushion, no BallObj is found
        // and the else branch casts again.
        if (Physics.SphereCast(ray, radius, out var hit, rayDistance, ballMask | wallMask) &&
            hit.collider.GetComponent<BallObj>())
        {
            // The cue ball's centre at the moment of contact, which the hint draws as a ghost
            // ball.
            pos = cueBall.transform.position + CueDirection * hit.distance;
            line.SetCueBallHint(cueBall.transform.position, CueDirection, hit.distance, pos);
            var vector1 = (hit.collider.GetComponent<Rigidbody>().position - pos).normalized;
            var vector2 = Mathica.Rotate180(CueDirection);
            float angle = Mathica.Angle(vector1, vector2);
            pos.z = transform.position.z; // keep pos z pos same
            // Both branches split aimDist so the two hint line lengths sum to aimDist. Below 90,
            // the cue ball line gets aimDist × (1 − angle/90) and the object ball line the rest;
            // an angle of 30 gives two thirds and one third.
            if (angle < 90)
            {
                var vector2R = Mathica.Rotate180(vector1);
                float res = aimDist * (1 - angle / 90);
                line.SetCueBallColideHint(pos, Mathica.Rotate90Ck(vector2R), res, vector2R);
                res = aimDist * (1 - (1 - (angle / 90)));
                line.SetBallColideHint(hit.collider.GetComponent<Rigidbody>().position, Mathica.Rotate90CCk(vector1),
                    res, Mathica.Rotate90CCk(vector1));
            }
            else
            {
                // Here the cue ball line gets aimDist × (angle/90 − 1) and the object ball line
                // aimDist × (2 − angle/90). An angle of 135 gives half each; 180 gives the whole
                // length to the cue ball line.
                float res = aimDist * (Mathf.Abs(angle / 90) - 1);
                var dir = (hit.collider.GetComponent<Rigidbody>().position - pos).normalized;
                line.SetCueBallColideHint(pos, Mathica.Rotate90Ck(dir), res, dir);
                res = aimDist * (1 - (Mathf.Abs(angle / 90) - 1));
                line.SetBallColideHint(hit.collider.GetComponent<Rigidbody>().position, Mathica.Rotate90CCk(dir), res,
                    Mathica.Rotate90CCk(dir));
            }

            // Вызывать только при выборе шара
            var aimedBall = hit.collider.GetComponent<BallObj>().ball;
            isLegalBall = rule.IsLegalToTouch(aimedBall);

            // Raised on every refresh, including each frame of a drag.
            OnAimBall?.Invoke(aimedBall);
        }
        else
        {
            // SphereCastAll returns hits in no set order, so the nearest is picked by distance.
            var hits = Physics.SphereCastAll(ray, radius, rayDistance, pocketMask | wallMask);
            if (hits.Length != 0)
            {
                var hitLine = hits.OrderBy(x => x.distance).ToList()[0];
                // If the nearest hit is a pocket, the shot is marked not legal and the wall line
                // is shortened by 1; a cushion keeps the full length.
                isLegalBall = !hitLine.collider.CompareTag(Tags.POCKET);
                var position = cueBall.transform.position + CueDirection * hitLine.distance;
                float dist = isLegalBall ? 0f : 1;
                line.SetToWall(position, hitLine.distance - dist);
                position.z = transform.position.z; // keep pos z pos same
                pos = position;

                // With no ball in the path, the cue ball itself is reported.
                OnAimBall?.Invoke(Ball.Cue);
            }
        }

        // If nothing was hit at all, pos stays zero, isLegalBall stays false and OnAimBall is not
        // raised.
        line.SetHint(pos, isLegalBall);

        //keeping path ignosr rotation

        if (handPoint.gameObject.activeSelf)
            handPoint.rotation = Quaternion.identity;
    }


    public bool HasLargeMovement()
    {
        // The cache updates only when a change is reported, so slow drift accumulates until it
        // passes 0.03 and is then reported once.
        if (Vector3.Distance(transform.up, directionCache) < 0.03f) return false;
        directionCache = transform.up;
        return true;
    }


    public void SendCueBallPosition(SVector pos)
    {
        SendBallDrag?.Invoke(pos);
    }

    public void SendDragStart()
    {
        SendStartBallDrag?.Invoke();
    }

    public void SendDragEnd()
    {
        SendEndBallDrag?.Invoke();
    }

    public void SetPos(Vector3 position)
    {
        transform.position = position;
        // Moving the pivot shifts the cast origin, so the hint is recomputed at once.
        SphereCollider();
    }

    public void AimRotation(Vector3 direction)
    {
        // Ignored while the local player controls the cue. StopAllCoroutines cancels any earlier
        // aim so only the latest one animates, over 5 steps.
        if (state == States.ShowActive) return;
        StopAllCoroutines();
        AimToDirection(direction, 5);
        SphereCollider();
    }
    
    private void RayCastToPos()
    {
        var mask = LayerMask.GetMask(Tags.HOLE) + ballMask +
                   LayerMask.GetMask(Tags.POCKET) + LayerMask.GetMask(Tags.CUSHION);
        if (Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out var hit, rayDistance,
                mask))
        {
            // A tap on a pocketed ball is ignored; any other hit on the listed layers aims the cue
            // at the tapped world point over 10 steps.
            var ball = hit.collider.GetComponent<BallObj>();
            if (ball != null)
                if (ball.IsPocketed())
                    return;
            Aim(Camera.main.ScreenToWorldPoint(Input.mousePosition), 10);
        }
    }
}

/*
 * Drives a computer opponent in an eight-ball pool game: given the table's balls, cue stick and
 * rule state, it picks a shot, animates the aim and fires it through the supplied shot callback.
 * Init must run first, because it caches the object balls, the eight and cue balls, the layer
 * masks and the subdivided pocket points that every search reads. On each turn BotTurn narrows the
 * target list. It then either plans a ball-in-hand placement through FindPositionToDragCueBall and
 * MoveCueBallToPosition, or calls FindBalls, which tries the shot finders in ShootPriority order,
 * fills the shared possibleShots map and bestShot, may perturb the aim, and hands off to the
 * Simulate coroutine. The finders test candidate paths with sphere casts the size of the cue ball,
 * and the coloured point lists they fill are drawn only as editor gizmos.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using Random = UnityEngine.Random;

/// <summary>
/// Holds per-table state between turns: balls is rebuilt and filtered each turn, while
/// possibleShots and bestShot are cleared in BotTurn and then written by the finders, so they only
/// reflect the current turn.
/// </summary>
public class BotBrain : MonoBehaviour
{

    /// <summary>
    /// When set, the finders draw their candidate lines with Debug.DrawLine and DrawRay for 20
    /// seconds and record marker points; the choice of shot does not change.
    /// </summary>
    [SerializeField] bool debugMode = false;

    /// <summary>
    /// Pools of timing curves passed to CueStick aim calls. Simulate picks one at random per aim:
    /// the WithStop set for large turns, the WithoutStop set when the stick is already within 30
    /// degrees, and OnBall for the fine aim onto the ball. Each array needs at least one entry, and
    /// Simulate also reads aimTimingWithStop[0] directly.
    /// </summary>
    [SerializeField] AnimationCurve[] aimTimingWithStop;
    [SerializeField] AnimationCurve[] aimTimingWithoutStop;
    [SerializeField] AnimationCurve[] aimTimingOnBall;

    /// <summary>
    /// Masks resolved from tag names in Init. tableContentMask is the union of balls, soft
    /// cushions, hard cushions and pockets, and most path checks cast against it; holeMask is kept
    /// separate and is only used in the bank fallback of JustShoot.
    /// </summary>
    LayerMask ballMask;
    LayerMask cushionMask;
    LayerMask holeMask;
    LayerMask hardCushionMask;
    LayerMask pocketMask;
    LayerMask tableContentMask;

    /// <summary>
    /// Found in Init and kept out of balls; its radius sets the sphere-cast size and every
    /// ghost-ball offset in the finders.
    /// </summary>
    [SerializeField] private BallObj cueBall;
    CueStick cueStick;
    DraggableObject draggableBall;

    EightRule rule;
    /// <summary>
    /// Object balls the bot may aim at this turn. Init removes the eight and cue balls, and BotTurn
    /// drops pocketed ones, filters by suit and shuffles. When the list empties it falls back to
    /// the eight alone.
    /// </summary>
    [SerializeField] private List<BallObj> balls;
    /// <summary>
    /// Built fresh in MoveCueBallToPosition from the current object balls and passed to
    /// DraggableObject.ForceBall while the cue ball is dragged.
    /// </summary>
    KdTree<BallObj> ballsTree;

    [SerializeField] PlayerId? id;

    /// <summary>
    /// Groups of target points, one group per pocket. Init subdivides each with
    /// HoleDivider(precision), and BotTurn shuffles the group order so the pocket that is tried
    /// first changes between turns.
    /// </summary>
    [SerializeField] List<HolePoints> holesPoints = new List<HolePoints>();
    /// <summary>
    /// Candidate shots keyed by the ball the cue is sent toward (for combinations, the intermediate
    /// ball). A key is only added with a non-empty list, and the searches stop once any key exists,
    /// so it normally holds shots from a single strategy.
    /// </summary>
    Dictionary<BallObj, List<ShotDetails>> possibleShots = new Dictionary<BallObj, List<ShotDetails>>();

    /// <summary>
    /// Serves both as the default sphere-cast length and as the divisor for shot power: a path
    /// length of 250 gives half of full force before the later multipliers.
    /// </summary>
    float maxDistance = 500;
    ShotDetails bestShot;

    /// <summary>
    /// Largest cut angle, in degrees, that StraightShoot accepts; the combination and bank finders
    /// use a fixed 70 instead.
    /// </summary>
    float angleCondition = 80f;

    Player.ShotMethod shotMethod;


    /// <summary>
    /// Order in which ExecuteMethods tries the strategies. The strings must match the case labels
    /// there; an entry with no matching label is passed over.
    /// </summary>
    List<string> ShootPriority = new List<string>();

    Suit suit;

    BallObj eightBall;

    /// <summary>
    /// Chance, taken from BotOptions, that a chosen straight shot is deliberately mis-aimed. The
    /// min and max values bound the random fraction that FindBalls turns into a sideways offset
    /// across the target.
    /// </summary>
    float mistakeProbability;
    float mistakeMinRageNormalized;
    float mistakeMaxRageNormalized;

    PlayerCueStick botCueStick;

    /// <summary>
    /// Passed to HolePoints.HoleDivider for every pocket; Configuration overwrites it from the
    /// options before Init uses it.
    /// </summary>
    [SerializeField] private int precision;

    List<Vector3> redSphere = new List<Vector3>(); // spheres in the directions of collisions
    /// <summary>
    /// The magenta, yellow and cyan lists hold further debug positions. All four are drawn in
    /// OnDrawGizmos at the cue ball's radius and are replaced with empty lists at the start of
    /// FindBalls.
    /// </summary>
    List<Vector3> magentaSphere = new List<Vector3>();
    List<Vector3> yellowSphere = new List<Vector3>();
    List<Vector3> cyanSphere = new List<Vector3>();

    /// <summary>
    /// Must be called before any other entry point. ballsTable has to contain both the cue ball and
    /// the eight ball, since LINQ First throws when no element matches.
    /// </summary>
    public void Init(HashSet<BallObj> ballsTable, CueStick cueStick, EightRule rule, Player.ShotMethod shotMethod, BotOptions options, PlayerId? id,
        PlayerCueStick playerCueStick, DraggableObject draggableObject)
    {
        this.id = id;

        // Runs before the HoleDivider calls below because it assigns precision from the options.
        Configuration(options);

        this.rule = rule;
        this.botCueStick = playerCueStick;
        this.draggableBall = draggableObject;

        // balls starts as a copy of the full set and then loses the eight and cue balls, leaving
        // only the object balls.
        balls = new List<BallObj>(ballsTable);
        eightBall = ballsTable.First(x => x.ball == Ball.N8);
        balls.Remove(balls.First(x => x.ball == Ball.N8));
        balls.Remove(balls.First(x => x.ball == Ball.Cue));

        ballMask = LayerMask.GetMask(Tags.BALL);
        holeMask = LayerMask.GetMask(Tags.HOLE);
        cushionMask = LayerMask.GetMask(Tags.CUSHION);
        pocketMask = LayerMask.GetMask(Tags.POCKET);
        hardCushionMask = LayerMask.GetMask(Tags.HARDCUSHION);
        tableContentMask = ballMask | hardCushionMask | cushionMask | pocketMask;

        this.shotMethod = shotMethod;

        this.cueStick = cueStick;
        cueBall = ballsTable.First(x => x.ball == Ball.Cue);


        // Subdivides every pocket into its candidate target points at the configured precision.
        holesPoints.ForEach(x =>
        {
            x.HoleDivider(precision);
        });
    }

    /// <summary>
    /// Copies the mistake and precision settings and appends the five strategy names in fixed
    /// order: straight, combination, cue bank, object-ball bank, then the fallback. Each call
    /// appends again, so a repeated Init repeats the list, and ExecuteMethods would then revisit
    /// strategies after an empty result.
    /// </summary>
    void Configuration(BotOptions options)
    {
        this.mistakeProbability = options.mistakePercent;
        this.mistakeMinRageNormalized = options.mistakeMinRageNormalized;
        this.mistakeMaxRageNormalized = options.mistakeMaxRageNormalized;
        this.precision = options.precision;

        ShootPriority.Add("StraightShoot");
        ShootPriority.Add("CombineShoot");
        ShootPriority.Add("CueWallShoot");
        ShootPriority.Add("BallWallShoot");
        ShootPriority.Add("JustShoot");
    }

    /// <summary>
    /// Starts the opening shot as a coroutine; leftTop and rightBottom bound the area where the cue
    /// ball may be placed.
    /// </summary>
    public void FirstShoot(Vector2 leftTop, Vector2 rightBottom)
    {

        StartCoroutine(InitShoot(leftTop, rightBottom));
    }

    /// <summary>
    /// Opening-shot sequence: a pause with the stick shown, one or more random cue-ball placements,
    /// then an aim at a random object ball and a shot at full stick force.
    /// </summary>
    IEnumerator InitShoot(Vector2 leftTop, Vector2 rightBottom)
    {
        // random waiting before first moving
        cueStick.Activation(CueStick.States.Show);
        yield return new WaitForSeconds(Random.Range(2f, 3.5f));
        cueStick.Activation(CueStick.States.Deactive);

        // The placement repeats with probability 0.3 each time, so there is a second move about
        // 30% of the time and a third about 9%.
        do
        {
            Vector3 fromPosition = cueBall.transform.position;
            Vector3 toPosition = FindPosition(leftTop, rightBottom);
            // Each placement slides both the cue ball and the stick over 20 frames. t goes 0, 0.05
            // … 0.95, so the last frame stops 5% short of the chosen point.
            for (int i = 0; i < 20; i++)
            {
                yield return new WaitForEndOfFrame();

                cueBall.transform.position = Vector3.Lerp(fromPosition, toPosition, (float)i / 20);
                cueStick.transform.position = Vector3.Lerp(fromPosition, toPosition, (float)i / 20);
            }

            yield return new WaitForSeconds(Random.Range(0.5f, 1.5f));
        } while (Random.Range(0f, 1f) < 0.3f);

        cueStick.Activation(CueStick.States.Show);

        // Random.Range with integer arguments excludes the upper bound, giving 1 to 15. A value
        // equal to Ball.N8 is moved to the next number, since the eight is no longer in balls.
        int ballNum = Random.Range(1, 16);

        if (ballNum == (int)Ball.N8) ballNum++;

        BallObj targetBall = balls.First(x => (int)x.ball == ballNum);

        // Stick animation speed for this aim, 40 to 119. The callback fires along the stick
        // direction at full force, passing Vector3.zero, false and a default vector for the
        // remaining arguments.
        int fps = Random.Range(40, 120);
        cueStick.Aim(targetBall.transform.position, fps, () =>
        {
            shotMethod?.Invoke(cueStick.CueDirection * botCueStick.force, Vector3.zero, false, default(Vector3));
        }, Random.Range(0.3f, 0.8f));

    }

    /// <summary>
    /// Picks a uniform random point in the rectangle. y is drawn between rightBottom.y and
    /// leftTop.y, so leftTop.y is expected to be the larger one; z stays at the cue ball's current
    /// depth.
    /// </summary>
    Vector3 FindPosition(Vector2 leftTop, Vector2 rightBottom)
    {
        return new Vector3(
            Random.Range(leftTop.x, rightBottom.x),
            Random.Range(rightBottom.y, leftTop.y),
            cueBall.transform.position.z);
    }

    /// <summary>
    /// Entry point for each bot turn. pocketed lists the balls sunk on the previous shot; if the
    /// eight is among them the turn ends with no action.
    /// </summary>
    public void BotTurn(List<Ball> pocketed)
    {
        // Suit filtering runs before the pocketed balls are removed, and both narrow the same
        // list.
        SetSuit();

        if (pocketed.Contains(Ball.N8))
        {
            // finish game
            return;
        }

        // Pocketed balls are removed from balls for good, so later turns never consider them
        // again.
        IEnumerable<BallObj> remaining = balls.Where(x => !pocketed.Contains(x.ball));
        balls = new List<BallObj>(remaining);

        // Shuffling changes which equally good candidate wins between turns, because the finders
        // stop at the first ball that yields a good shot.
        balls = Utils.Shuffle(balls);
        possibleShots.Clear();
        bestShot = null;

        // With none of the bot's own balls left, the eight becomes the only target.
        if (balls.Count == 0)
        {
            Debug.Log("Bot balls are pocketed and eight is exist", Color.yellow);
            balls = new List<BallObj> { eightBall };
        }

        // to toss for best answer
        holesPoints = Utils.Shuffle(holesPoints);

        // A foul gives ball in hand, so the bot first looks for a placement. A Vector3.zero result
        // means none was found, and the bot then shoots from where the cue ball lies.
        if (rule.foul != EightRule.Foul.Ok)
        {
            Vector3 positionToDrag = FindPositionToDragCueBall();

            if (positionToDrag == Vector3.zero)
            {
                positionToDrag = cueBall.transform.position;
                FindBalls();
            }
            else
            {
                StartCoroutine(MoveCueBallToPosition(positionToDrag));
            }
        }
        else
        {
            FindBalls();
        }
    }

    /// <summary>
    /// Animates a ball-in-hand placement and then fires the shot that FindPositionToDragCueBall
    /// stored as the single entry in possibleShots; it relies on that entry existing.
    /// </summary>
    IEnumerator MoveCueBallToPosition(Vector3 dragPosition)
    {
        Vector3 cuePosition = cueBall.transform.position;

        Vector3 fromPosition = cueBall.transform.position;

        yield return new WaitForSeconds(Random.Range(.7f, 1.7f));

        // The tree holds only the object balls. UpdatePositions refreshes it each frame before
        // ForceBall checks the dragged cue ball against them.
        ballsTree = new KdTree<BallObj>();
        ballsTree.Clear();
        ballsTree.AddAll(balls.ToList());

        float fps = 100;

        // Runs 101 steps because the bound is inclusive, so t = i / 100 reaches exactly 1.
        // ForceBall returns a code: 0 keeps the interpolated point, 2 substitutes its returned
        // position, and any other code leaves the cue ball where it was for that frame.
        for (int i = 0; i <= fps; i++)
        {
            ballsTree.UpdatePositions();

            cuePosition = Vector3.Lerp(fromPosition, dragPosition, i / fps);

            var (op, pos) = draggableBall.ForceBall(cuePosition, ballsTree);
            cyanSphere.Clear();
            cyanSphere.Add(cuePosition);

            if (op == 0)
            {
                cueBall.transform.position = cuePosition;
            }
            else if (op == 2)
            {
                cueBall.transform.position = pos.Value;
            }

            yield return new WaitForEndOfFrame();
        }

        // Snaps to the exact target whatever ForceBall did during the slide.
        cueBall.transform.position = dragPosition;

        cueStick.Activation(CueStick.States.Show);

        yield return new WaitForSeconds(Random.Range(.7f, 1.7f));


        // possibleShots was cleared in BotTurn and then given one StraightShot entry by
        // FindPositionToDragCueBall, so this is the shot planned for the placement.
        ShotDetails mainShot = possibleShots.First().Value.First();

        float power = 60f;
        var timingCurve = aimTimingWithStop[Random.Range(0, aimTimingWithStop.Length)];

        if (mainShot.shotType == ShotType.FakeShot)
        {
            power = Random.Range(5f, 15f);
        }
        else
        {
            // Power grows with total path length. With distance 300, maxDistance 500 and force 50,
            // the ratio 0.6 gives 30, and short paths still get at least 15% of force. Combination
            // and bank shot types get a further 20%, kept between 5 and force.
            power = Mathf.Clamp(mainShot.distance / maxDistance, 0.15f, 1) * botCueStick.force;

            if (mainShot.shotType == ShotType.CombineShot || mainShot.shotType == ShotType.CueWallShot || mainShot.shotType == ShotType.CueToBallWallShot)
            {
                power = Mathf.Clamp(power * 1.2f, 5f, botCueStick.force);
            }
        }

        cyanSphere = new List<Vector3>();
        cyanSphere.Clear();



        // Aims at 60 frames with the chosen stop-style curve and fires from the completion
        // callback along the stick's final direction.
        cueStick.AimToDirection(mainShot.direction, 60, timingCurve, () =>
        {
            shotMethod?.Invoke(cueStick.CueDirection * power, Vector3.zero, false, default(Vector3));
        });
    }

    /// <summary>
    /// Player A takes suitPlayerA and any other id takes its toggle. While that suit is None the
    /// list is left unfiltered; otherwise only balls of that suit remain.
    /// </summary>
    public void SetSuit()
    {
        suit = (id == PlayerId.A) ? rule.suitPlayerA : rule.suitPlayerA.GetToggle();

        if (suit == Suit.None) return;

        balls = new List<BallObj>(balls.Where(x => EightRule.BallSuit(x.ball) == suit).ToArray());
    }

    /// <summary>
    /// Chooses and launches this turn's regular shot. bestShot may already be set by a finder that
    /// met its early-exit angle; otherwise BestShot picks the candidate with the smallest angle.
    /// </summary>
    private void FindBalls()
    {
        redSphere = new List<Vector3>();
        magentaSphere = new List<Vector3>();
        yellowSphere = new List<Vector3>();
        cyanSphere = new List<Vector3>();


        ExecuteMethods();

        if (bestShot == null)
        {
            bestShot = BestShot();
        }

        // shot have more mistake
        if (bestShot != null && Random.Range(0f, 1f) < mistakeProbability && bestShot.shotType == ShotType.StraightShot)
        {
            // Mistake branch, only for straight shots and with probability mistakeProbability. The
            // ray starts half a radius to one side of the ghost point along the perpendicular, and
            // the point is taken at radius × fraction, so the sideways offset is radius ×
            // (fraction − 0.5). A fraction of 0.5 leaves the aim unchanged; 0.9 moves it 0.4
            // radius to the side.
            float distanceCueToHole = bestShot.distance;
            float distanceCueToBall = Vector2.Distance(bestShot.collisionPoint, cueBall.transform.position);

            Vector3 realDirection = (bestShot.collisionPoint - cueBall.transform.position).normalized;
            Vector3 changeDirection = Quaternion.Euler(0, 0, 90) * realDirection * cueBall.radius;

            float changeDirectionDistance = cueBall.radius * 2f;

            Ray newDirectionRay = new Ray(bestShot.collisionPoint - changeDirection, changeDirection);

            float newDirectionPercent = 0f;

            Vector3 newDirection = bestShot.direction;
            RaycastHit colliderBall;

            // Retries up to 10 random offsets while the sweep from the cue ball first hits some
            // ball other than the target. It keeps the last try once the sweep misses, hits the
            // target, or the limit is reached.
            int counter = 0;
            do
            {
                counter++;

                newDirectionPercent = Random.Range(mistakeMinRageNormalized, mistakeMaxRageNormalized);

                newDirectionRay = new Ray(bestShot.collisionPoint - changeDirection * .5f, changeDirection);

                changeDirectionDistance = cueBall.radius;

                newDirection = (newDirectionRay.GetPoint(changeDirectionDistance * newDirectionPercent) - cueBall.transform.position).normalized;

            } while (SphereCast(cueBall.transform.position, newDirection, out colliderBall, ballMask) && colliderBall.transform != bestShot.ball.transform && counter < 10);


            bestShot.direction = newDirection;

        }//if best shot != null


        // The stick is shown even when no shot was found.
        cueStick.Activation(CueStick.States.Show);

        // No candidate from any strategy: a FakeShot in a random direction, which Simulate fires
        // at low power.
        if (bestShot == null)
        {
            bestShot = new ShotDetails(Quaternion.Euler(0, 0, Random.Range(0f, 360f)) * Vector3.up, 0, Vector3.zero, ShotType.FakeShot, cueBall, 0);
        }

        StartCoroutine(Simulate(bestShot));
    }

    /// <summary>
    /// Tries strategies in ShootPriority order and stops at the first that leaves anything in
    /// possibleShots. JustShoot writes possibleShots itself rather than going through
    /// FindPossibilities.
    /// </summary>
    private void ExecuteMethods()
    {
        for (int i = 0; i < ShootPriority.Count; ++i)
        {
            switch (ShootPriority[i])
            {
                case "StraightShoot":
                    {
                        FindPossibilities(StraightShoot);
                        break;
                    }

                case "CombineShoot":
                    {
                        FindPossibilities(CombineShoot);
                        break;
                    }

                case "CueWallShoot":
                    {
                        FindPossibilities(CueWallShoot);
                        break;
                    }

                case "BallWallShoot":
                    {
                        FindPossibilities(BallWallShoot);
                        break;
                    }

                case "JustShoot":
                    {
                        JustShoot();
                        break;
                    }
            }
            if (possibleShots.Keys.Count > 0) break;
        }
    }

    /// <summary>
    /// Runs one finder over every target ball and every pocket group, and only while nothing has
    /// been found. For each ball it collects shots from the pockets until a finder has set
    /// bestShot, then stores that ball's list. Once bestShot exists it also stops visiting further
    /// balls.
    /// </summary>
    private void FindPossibilities(System.Func<BallObj, HolePoints, List<ShotDetails>> ShootAction)
    {
        if (ShootAction == null) return;

        Debug.Log("[BOT]: Checking for Possible Ball Shot.\n" + "MODE: " + ShootAction.Method.Name, Color.yellow);
        if (possibleShots.Keys.Count == 0)
        {
            foreach (BallObj ball in balls)
            {
                List<ShotDetails> potentialShots = new List<ShotDetails>();
                for (int i = 0; i < holesPoints.Count; i++)
                {
                    // Finders return null rather than an empty list when they have no shot, so
                    // null results are skipped.
                    List<ShotDetails> shots = ShootAction(ball, holesPoints[i]);
                    if (shots != null)
                    {
                        potentialShots.AddRange(shots);
                        if (bestShot != null) break;
                    }
                }
                if (potentialShots.Count > 0)
                {

                    possibleShots.Add(ball, potentialShots);
                    if (bestShot != null) break;
                }
            }
        }
    }

    /// <summary>
    /// Plays out the aim and fires the shot. With probability 0.3 it first aims at a decoy
    /// direction, and it pauses 1 to 3 seconds after each aim in that case. Straight and
    /// combination shots get an extra fine aim at an offset on the ball before the return to the
    /// true direction.
    /// </summary>
    IEnumerator Simulate(ShotDetails shot)
    {
        float timeToStart = Random.Range(1f, 2f);
        yield return new WaitForSeconds(timeToStart);
        float randomChange = Random.Range(0f, 1f);

        int tryAiming = 1;
        float stopChangeAim = 0f;

        List<Vector3> directions = new List<Vector3>();
        directions.Add(shot.direction);


        if (randomChange < 0.3f)
        {
            Vector3 cuePosition = cueBall.transform.position;

            // Decoy aim: a random object ball's centre, shifted sideways to a random side by 0.1
            // up to one radius. It is inserted at index 0 so it plays before the real direction.
            Vector3 ballPosition = balls.ElementAt(Random.Range(0, balls.Count)).transform.position;

            Vector3 realDirection = (ballPosition - cuePosition).normalized;

            Vector3 direction = ((ballPosition + Quaternion.Euler(0, 0, 90 * (Random.Range(0f, 1f) < 0.5f ? 1 : -1)) * realDirection * Random.Range(0.1f, cueBall.radius)) - cuePosition).normalized;

            tryAiming = 2;

            directions.Insert(0, direction);

            stopChangeAim = Random.Range(1f, 3f);
        }

        int fps = 0;
        var timing = aimTimingWithStop[0];

        for(int i = 0; i < tryAiming; i++)
        {

            Vector3 direction = directions[i];


            // Small turns under 30 degrees use a smooth curve at about 65 to 94 frames; larger
            // turns use a stop curve at about 135 to 164. The wait is frames over 60 plus 0.7 s,
            // so 80 frames gives about 2.03 s.
            if (Vector3.Angle(cueStick.CueDirection, direction) < 30)
            {
                fps = 80 + Random.Range(-15, 15);
                timing = aimTimingWithoutStop[Random.Range(0, aimTimingWithoutStop.Length)];
            }
            else
            {
                fps = 150 + Random.Range(-15, 15);
                timing = aimTimingWithStop[Random.Range(0, aimTimingWithStop.Length)];
            }


            cueStick.AimToDirection(direction, fps, timing, null);
            float wait = (fps / 60f) + 0.7f;

            yield return new WaitForSeconds(wait);

            yield return new WaitForSeconds(stopChangeAim);
        }

        if (shot.shotType == ShotType.CombineShot || shot.shotType == ShotType.StraightShot)
        {

            // The fine aim uses 130 to 169 frames, and this fps and curve are reused for the final
            // aim below.
            fps = 150 + Random.Range(-20, 20);
            Vector3 dir = FindPositionOnBall(shot);


            timing = aimTimingOnBall[Random.Range(0, aimTimingOnBall.Length)];

            cueStick.AimToDirection(dir, fps, timing, null);
            float wait = (fps / 60f);

            yield return new WaitForSeconds(wait);
        }

        yield return new WaitForSeconds(Random.Range(0.5f, 1.5f));

        // Fake shots get 5 to 15; other shots get distance / maxDistance clamped to 0.15..1 times
        // force. Both are then raised by 70% and kept between 5 and force. A 200-unit path with
        // force 50 gives 0.4 × 50 = 20, then 34.
        float power = 60;

        if (shot.shotType == ShotType.FakeShot)
        {
            power = Random.Range(5f, 15f);
        }
        else
        {
            power = Mathf.Clamp(shot.distance / maxDistance, 0.15f, 1);
            power *= botCueStick.force;
        }

        power = Mathf.Clamp(power * 1.7f, 5f, botCueStick.force);

        // The final aim returns to the exact shot direction, reusing the last fps and curve, and
        // the callback fires with the computed power.
        cueStick.AimToDirection(shot.direction, fps, timing, () =>
        {
            shotMethod?.Invoke(cueStick.CueDirection * power, Vector3.zero, false, default(Vector3));
        });
    }

    /// <summary>
    /// Returns a direction from the cue ball's rigidbody to a point beside the shot's collision
    /// point. The point is offset sideways, to a random side, by 0.3 up to half the target ball's
    /// radius. Simulate uses it only as an intermediate aim.
    /// </summary>
    Vector3 FindPositionOnBall(ShotDetails shot)
    {
        float t = Random.Range(0, 1f);
        Vector3 perpendDirection = Quaternion.Euler(0, 0, 90 * (t < .5f ? 1 : -1)) * shot.direction;
        float distanceFromCenter = Random.Range(0.3f, shot.ball.radius * .5f);

        Vector3 potentialPoint = shot.collisionPoint + (perpendDirection * distanceFromCenter);
        Vector3 shotDirection = (potentialPoint - cueBall.rigidBody.position).normalized;
        redSphere.Add(potentialPoint);

        // for debug
        UnityEngine.Debug.DrawRay(shot.ball.transform.position, perpendDirection, Color.yellow, 20);
        UnityEngine.Debug.DrawRay(shot.ball.transform.position, -shot.direction, Color.red, 20);

        return shotDirection;
    }

    /// <summary>
    /// Takes each ball's smallest-angle shot and returns the smallest of those, so the thinnest cut
    /// across all candidates wins. OrderBy is stable, so on ties the earlier candidate stays first.
    /// Returns null when possibleShots is empty.
    /// </summary>
    private ShotDetails BestShot()
    {
        if (possibleShots.Keys.Count == 0)
        {
            Debug.Log("[BOT]: No BestShot has been found.", Color.yellow);
            return null;
        }
        List<ShotDetails> bestShots = new List<ShotDetails>();

        foreach (KeyValuePair<BallObj, List<ShotDetails>> pair in possibleShots)
        {
            bestShots.Add(pair.Value.OrderBy(x => x.shotAngle).First());
        }

        return bestShots.OrderBy(x => x.shotAngle).First();
    }

    /// <summary>
    /// Editor-only display of the debug point lists, each drawn as a wire sphere the size of the
    /// cue ball.
    /// </summary>
    private void OnDrawGizmos()
    {
        Gizmos.color = Color.red;
        for (int i = 0; i < redSphere.Count; i++)
        {
            Gizmos.DrawWireSphere(redSphere[i], cueBall.radius);
        }

        Gizmos.color = Color.magenta;
        for (int i = 0; i < magentaSphere.Count; i++)
        {
            Gizmos.DrawWireSphere(magentaSphere[i], cueBall.radius);
        }

        Gizmos.color = Color.yellow;
        for (int i = 0; i < yellowSphere.Count; i++)
        {
            Gizmos.DrawWireSphere(yellowSphere[i], cueBall.radius);
        }
        Gizmos.color = Color.cyan;
        for (int i = 0; i < cyanSphere.Count; i++)
        {
            Gizmos.DrawWireSphere(cyanSphere[i], cueBall.radius);
        }
    }

    #region raycast&sphereCast

    /// <summary>
    /// All sweeps use a sphere of the cue ball's radius, so a hit means a ball-sized body would
    /// touch something along the path. Overloads without a distance use maxDistance.
    /// </summary>
    bool SphereCast(Vector3 origin, Vector3 direction, LayerMask mask)
    {
        Ray ray = new Ray(origin, direction);
        return Physics.SphereCast(ray, cueBall.radius, maxDistance, mask);
    }

    bool SphereCast(Vector3 origin, Vector3 direction, float distance, LayerMask mask)
    {
        Ray ray = new Ray(origin, direction);
        return Physics.SphereCast(ray, cueBall.radius, distance, mask);
    }

    bool SphereCast(Vector3 origin, Vector3 direction, out RaycastHit raycast, LayerMask mask)
    {
        return Physics.SphereCast(origin, cueBall.radius, direction, out raycast, maxDistance, mask);
    }

    bool SphereCast(Vector3 origin, Vector3 direction, out RaycastHit raycast, float distance, LayerMask mask)
    {
        return Physics.SphereCast(origin, cueBall.radius, direction, out raycast, distance, mask);
    }

    /// <summary>
    /// Sweeps from origin toward target but is not limited to the distance to target: it continues
    /// up to maxDistance, so hits beyond target also count.
    /// </summary>
    bool SphereCastWithoutDirection(Vector3 origin, Vector3 target, out RaycastHit raycast, LayerMask mask)
    {
        Vector3 direction = (target - origin).normalized;
        return Physics.SphereCast(origin, cueBall.radius, direction, out raycast, maxDistance, mask);
    }

    #endregion

    #region prediction methods

    /// <summary>
    /// Direct pot. For each point of a pocket group it places the ghost ball two radii behind the
    /// target, opposite the pocket, and measures the cut angle between the cue-to-ghost line and
    /// the ball-to-pocket line. An angle of 0 is a dead-straight pot; angles above angleCondition
    /// are skipped.
    /// </summary>
    List<ShotDetails> StraightShoot(BallObj targetBall, HolePoints holes)
    {
        Vector3 ballPosition = targetBall.transform.position;
        Vector3 cuePosition = cueBall.transform.position;

        List<ShotDetails> shotDetailsList = new List<ShotDetails>();

        List<Vector3> holePoints = holes.points;

        for (int j = 0; j < holePoints.Count; j++)
        {
            Vector3 holePosition = holePoints[j];

            Vector3 ballToHoleDirection = (holePosition - ballPosition).normalized;
            Vector3 virtualBallPos = ballPosition - ballToHoleDirection * cueBall.radius * 2;
            Vector3 cueToVirtualBallDirection = (virtualBallPos - cuePosition).normalized;

            float angle = Mathf.Abs(Vector3.SignedAngle(cueToVirtualBallDirection, ballToHoleDirection, Vector3.forward));

            if (angle > angleCondition) continue;

            RaycastHit raycast;
            // The ball-to-pocket sweep must first meet something that is neither a ball nor a soft
            // cushion. A total miss passes this test but is skipped at the raycast.collider check
            // below, so only paths ending on a pocket or hard cushion survive.
            if (!SphereCast(ballPosition, ballToHoleDirection, out raycast, tableContentMask) ||
                (!raycast.collider.CompareTag(Tags.BALL) && !raycast.collider.CompareTag(Tags.CUSHION)))
            {
                // Rejects ghost positions that overlap a cushion, where the cue ball could not sit
                // at impact.
                Collider[] overColliders = Physics.OverlapSphere(virtualBallPos, cueBall.radius, cushionMask);
                if (overColliders.Length == 0)
                {
                    RaycastHit raycastHit; // from cue to virtual position
                    if (SphereCastWithoutDirection(cuePosition, virtualBallPos, out raycastHit, tableContentMask))
                    {
                        // The cue's path to the ghost may only be stopped by the target itself or
                        // by content that is not a ball.
                        if (raycastHit.collider.CompareTag(Tags.BALL) && raycastHit.transform != targetBall.transform)
                        {
                            continue;
                        }
                    }

                    // Skips shots where the cue ball's path after impact is predicted to reach a
                    // pocket, a hard cushion, or no ball or cushion at all.
                    if (CueWillPocket(virtualBallPos, ballToHoleDirection, ballPosition)) continue;
                    if (raycast.collider == null) continue;

                    if (debugMode)
                    {
                        UnityEngine.Debug.DrawRay(ballPosition, ballToHoleDirection * cueBall.radius * -2 * Vector3.Distance(holePosition, ballPosition), Color.red, 20);
                        UnityEngine.Debug.DrawLine(ballPosition, holePosition, Color.green, 20);
                        UnityEngine.Debug.DrawRay(cuePosition, (virtualBallPos - cuePosition) * maxDistance, Color.blue, 20);

                        magentaSphere.Add(virtualBallPos);
                        redSphere.Add(holePosition);
                    }

                    // The stored distance is cue to ball plus ball to pocket, and it later drives
                    // shot power. An angle under 45 makes this bestShot and ends the scan of this
                    // pocket group.
                    float cueToBallDistance = Vector3.Distance(cuePosition, ballPosition);
                    float ballToHoleDistance = Vector3.Distance(ballPosition, holePosition);
                    shotDetailsList.Add(new ShotDetails(cueToVirtualBallDirection, cueToBallDistance + ballToHoleDistance, virtualBallPos, ShotType.StraightShot, targetBall, angle));

                    if (angle < 45)
                    {
                        bestShot = shotDetailsList.Last();
                        break;
                    }
                }
            }

        }//loop for

        return shotDetailsList.Count <= 0 ? null : shotDetailsList;

    }//StraightShoot

    /// <summary>
    /// Combination shot: the cue strikes another object ball, which then drives the target into the
    /// pocket. For each other ball it places that ball's own ghost behind the target's ghost. Both
    /// the deflection from the combine ball to the target and the cut at the combine ball must be
    /// at most 70 degrees.
    /// </summary>
    public List<ShotDetails> CombineShoot(BallObj targetBall, HolePoints holes)
    {

        Vector3 ballPosition = targetBall.transform.position;
        Vector3 cuePosition = cueBall.transform.position;

        List<ShotDetails> shotDetailsList = new List<ShotDetails>();

        List<Vector3> holePoints = holes.points;

        for (int j = 0; j < holePoints.Count; j++)
        {
            Vector3 holePosition = holePoints[j];

            // A fresh copy of balls for each pocket point, including the target, which the inner
            // loop skips.
            List<BallObj> balllsCombine = balls.ToList();

            Vector3 ballToHoleDirection = (holePosition - ballPosition).normalized;
            Vector3 ballVirtualPosition = ballPosition - ballToHoleDirection * cueBall.radius * 2;
            RaycastHit raycastHit;
            // Unlike StraightShoot, a sweep that hits nothing also passes here.
            if (!SphereCast(ballPosition, ballToHoleDirection, out raycastHit, tableContentMask) ||
                (raycastHit.collider != null &&
                !raycastHit.collider.CompareTag(Tags.BALL) &&
                !raycastHit.collider.CompareTag(Tags.CUSHION)))
            {
                Collider[] overCollidersVirtual = Physics.OverlapSphere(ballVirtualPosition, cueBall.radius, cushionMask);
                if (overCollidersVirtual.Length != 0) continue;

                for (int i = 0; i < balllsCombine.Count; i++)
                {
                    Vector3 combineBallPosition = balllsCombine[i].transform.position;
                    Vector3 combineBallToVirtualBallDirection = (ballVirtualPosition - combineBallPosition).normalized;

                    Vector3 combineVirtualBallPosition = combineBallPosition - combineBallToVirtualBallDirection * cueBall.radius * 2;

                    Vector3 cueToCombineVirtualBallDirection = (combineVirtualBallPosition - cuePosition).normalized;

                    float angle = Mathf.Abs(Vector3.SignedAngle(cueToCombineVirtualBallDirection, combineBallToVirtualBallDirection, Vector3.forward));
                    if (balllsCombine[i].transform == targetBall.transform) continue;

                    if (Mathf.Abs(Vector3.SignedAngle(combineBallToVirtualBallDirection, ballToHoleDirection, Vector3.forward)) > 70) continue;

                    if (angle > 70) continue;

                    // Both legs are checked against balls only: the combine ball's sweep toward
                    // the target ghost must meet the target first, and the cue's sweep toward the
                    // combine ghost must meet the combine ball first.
                    if (SphereCastWithoutDirection(combineBallPosition, ballVirtualPosition, out raycastHit, ballMask))
                    {
                        if (raycastHit.transform != targetBall.transform) continue;
                    }

                    if (SphereCastWithoutDirection(cuePosition, combineVirtualBallPosition, out raycastHit, ballMask))
                    {
                        if (raycastHit.transform != balllsCombine[i].transform) continue;
                    }

                    Collider[] collider = Physics.OverlapSphere(combineVirtualBallPosition, cueBall.radius, cushionMask);
                    if (collider.Length != 0) continue;

                    if (CueWillPocket(combineVirtualBallPosition, combineBallToVirtualBallDirection, combineBallPosition)) continue;

                    float cueToBallDistance = Vector3.Distance(cuePosition, combineVirtualBallPosition);
                    float ballToCombineBallDistance = Vector3.Distance(combineVirtualBallPosition, ballVirtualPosition);
                    float ballToHoleDistance = Vector3.Distance(ballVirtualPosition, holePosition);
                    // The shot's ball is the combine ball, not the target. Its collision point is
                    // the combine ball's surface point facing the target ghost, and the distance
                    // sums all three legs.
                    shotDetailsList.Add(new ShotDetails(cueToCombineVirtualBallDirection, cueToBallDistance + ballToCombineBallDistance + ballToHoleDistance, combineBallPosition - (combineBallToVirtualBallDirection * cueBall.radius),
                        ShotType.CombineShot, balllsCombine[i], angle));

                    if (debugMode)
                    {
                        UnityEngine.Debug.DrawLine(cuePosition, combineVirtualBallPosition, Color.yellow, 20);
                        UnityEngine.Debug.DrawLine(combineVirtualBallPosition, ballVirtualPosition, Color.magenta, 20);
                        UnityEngine.Debug.DrawLine(ballVirtualPosition, holePosition, Color.cyan, 20);

                        magentaSphere.Add(ballVirtualPosition);
                        redSphere.Add(holePosition);
                    }

                    yellowSphere.Add(combineVirtualBallPosition); //virtualBall & where cue want to stay

                    // An angle under 45 makes this bestShot; the break leaves the ball loop, and
                    // the check below then leaves the pocket loop too.
                    if (angle < 45)
                    {
                        bestShot = shotDetailsList.Last();
                        break;
                    }
                }
                if (bestShot != null) break;

            }
        }

        return shotDetailsList.Count <= 0 ? null : shotDetailsList;

    }//CombineShoot

    /// <summary>
    /// Cue-ball bank: the cue ball rebounds off a cushion and then strikes the target toward the
    /// pocket. A ray cast backward from the target, away from the pocket and ignoring balls, must
    /// find a soft cushion or nothing; its hit point and normal describe the cushion.
    /// </summary>
    List<ShotDetails> CueWallShoot(BallObj targetBall, HolePoints holes)
    {

        Vector3 ballPosition = targetBall.transform.position;
        Vector3 cuePosition = cueBall.transform.position;

        List<ShotDetails> shotDetailsList = new List<ShotDetails>();

        List<Vector3> holePoints = holes.points;

        for (int j = 0; j < holePoints.Count; j++)
        {
            Vector3 holePosition = holePoints[j];

            Vector3 ballToHoleDirection = (holePosition - ballPosition).normalized;

            RaycastHit raycastHit;
            if (!Physics.Raycast(ballPosition, -ballToHoleDirection, out raycastHit, Mathf.Infinity, tableContentMask & ~ballMask) ||
                (raycastHit.collider != null && raycastHit.collider.CompareTag(Tags.CUSHION)))
            {
                // Mathica.ReflectPoint is given the cue position pulled one radius along the
                // reversed normal, the normal and the hit point, and returns the aim target. The
                // line from it to the ghost, traced back to a cushion, gives the bank point
                // reflectRayPoint.
                Vector3 cueTargetPosition = Mathica.ReflectPoint(cuePosition - raycastHit.normal * cueBall.radius, raycastHit.normal, raycastHit.point);
                Vector3 virtualBallPos = ballPosition - ballToHoleDirection * cueBall.radius * 2;
                Vector3 direction = (virtualBallPos - raycastHit.normal * cueBall.radius - cueTargetPosition).normalized;

                RaycastHit reflectRay;
                if (Physics.Raycast(virtualBallPos - raycastHit.normal * cueBall.radius, -direction, out reflectRay, Mathf.Infinity, cushionMask))
                {
                    Vector3 reflectRayPoint = reflectRay.point;
                    Vector3 sendCueDirection = (reflectRayPoint - (cuePosition - reflectRay.normal * cueBall.radius)).normalized;
                    // Reflecting the cue-to-bank direction about the cushion normal gives the
                    // rebound path. The dot check below needs it within about 25.8 degrees of the
                    // intended line to the ghost, since cos 25.8° ≈ 0.9.
                    Vector3 virtualCueDirection = Vector3.Reflect(sendCueDirection, reflectRay.normal);

                    float dotValue = Vector3.Dot(virtualCueDirection, direction);

                    // Each check below skips this pocket point: the target's path to the pocket
                    // blocked by a ball or soft cushion; the cue's path to the bank blocked by a
                    // ball, hard cushion or pocket; the rebound path back from the ghost blocked
                    // in the same way.
                    RaycastHit ballToHoleHit;

                    //pocket check
                    if (SphereCast(ballPosition, ballToHoleDirection, out ballToHoleHit, tableContentMask))
                    {
                        if (ballToHoleHit.collider.CompareTag(Tags.BALL) || ballToHoleHit.collider.CompareTag(Tags.CUSHION)) continue;
                    }

                    RaycastHit sendPoint;
                    if (SphereCastWithoutDirection(cuePosition, reflectRayPoint + raycastHit.normal * cueBall.radius, out sendPoint, tableContentMask))
                    {
                        if (sendPoint.collider.CompareTag(Tags.BALL) || sendPoint.collider.CompareTag(Tags.HARDCUSHION) || sendPoint.collider.CompareTag(Tags.POCKET)) continue;
                    }

                    RaycastHit reflectPoint;
                    if (SphereCast(virtualBallPos, -virtualCueDirection, out reflectPoint, tableContentMask))
                    {
                        if (reflectPoint.collider.CompareTag(Tags.BALL) || reflectPoint.collider.CompareTag(Tags.HARDCUSHION) || reflectPoint.collider.CompareTag(Tags.POCKET)) continue;
                    }

                    float angle = Mathf.Abs(Vector3.SignedAngle(virtualCueDirection, ballToHoleDirection, Vector3.forward));
                    if (angle > 70) continue;

                    // The ghost spot must be free of balls and cushions, and the rebound must line
                    // up with the ghost line (dot of at least 0.9).
                    if (Physics.OverlapSphere(virtualBallPos, cueBall.radius, ballMask | cushionMask).Length != 0) continue;
                    if (dotValue < 0.9f) continue;

                    float cueToWallDistance = Vector3.Distance(cuePosition, reflectRayPoint);
                    float wallToCueVirtualBallDistance = Vector3.Distance(reflectRayPoint, virtualBallPos);
                    float cueVirtualBallToHoleDistance = Vector3.Distance(virtualBallPos, holePosition);

                    // Direction points toward the bank, and the stored collision point is the bank
                    // point itself; the distance sums cue to bank, bank to ghost and ghost to
                    // pocket.
                    shotDetailsList.Add(new ShotDetails(sendCueDirection, cueToWallDistance + wallToCueVirtualBallDistance + cueVirtualBallToHoleDistance,
                        reflectRayPoint, ShotType.CueWallShot, targetBall, angle));

                    if (debugMode)
                    {
                        UnityEngine.Debug.DrawLine(holePosition, ballPosition, Color.yellow, 20);
                        UnityEngine.Debug.DrawLine(virtualBallPos, cueTargetPosition - reflectRay.normal * cueBall.radius, Color.magenta, 20);
                        redSphere.Add(cueTargetPosition - reflectRay.normal * cueBall.radius);
                        UnityEngine.Debug.DrawLine(cuePosition, reflectRayPoint + reflectRay.normal * cueBall.radius, Color.cyan, 20);
                        UnityEngine.Debug.DrawLine(cuePosition, cueTargetPosition, Color.green, 20);
                        UnityEngine.Debug.DrawRay(reflectRayPoint + reflectRay.normal * cueBall.radius, Vector3.Reflect(sendCueDirection, raycastHit.normal) * 100, Color.red, 20);

                        magentaSphere.Add(virtualBallPos);
                        magentaSphere.Add(reflectRay.point + reflectRay.normal * cueBall.radius);
                    }

                    // Only the first accepted bank per pocket group is kept: the break ends the
                    // point loop as soon as one shot exists.
                    if (shotDetailsList.Count > 0) break;
                }
            }//prime if
        }

        return shotDetailsList.Count <= 0 ? null : shotDetailsList;
    }//CueWallShoot

    /// <summary>
    /// Object-ball bank: the cue hits the target toward a cushion point from which it rebounds into
    /// the pocket. A backward ray from the target finds the cushion, ReflectPoint gives a target
    /// point, and a ray from the pocket toward that point locates the bank hitPoint.
    /// </summary>
    List<ShotDetails> BallWallShoot(BallObj targetBall, HolePoints holes)
    {

        Vector3 ballPosition = targetBall.transform.position;
        Vector3 cuePosition = cueBall.transform.position;

        List<ShotDetails> shotDetailsList = new List<ShotDetails>();

        List<Vector3> holePoints = holes.points;

        for (int j = 0; j < holePoints.Count; j++)
        {
            Vector3 holePosition = holePoints[j];

            Vector3 ballToHoleDirection = (holePosition - ballPosition).normalized;

            RaycastHit wallFromBallRaycast;
            if (!Physics.Raycast(ballPosition, -ballToHoleDirection, out wallFromBallRaycast, Mathf.Infinity, tableContentMask & ~ballMask) ||
                (wallFromBallRaycast.collider != null && wallFromBallRaycast.collider.CompareTag(Tags.CUSHION)))
            {
                Vector3 ballTargetPosition = Mathica.ReflectPoint(ballPosition - wallFromBallRaycast.normal * cueBall.radius, wallFromBallRaycast.normal, wallFromBallRaycast.point);

                RaycastHit wallFromHoleRaycast;
                // If this ray meets anything other than a soft cushion, the pocket point is
                // skipped.
                if (Physics.Raycast(holePosition, -(holePosition - ballTargetPosition).normalized, out wallFromHoleRaycast, Mathf.Infinity, tableContentMask & ~ballMask))
                {// to check if hole have raycast
                    if (!wallFromHoleRaycast.collider.CompareTag(Tags.CUSHION)) continue;
                }


                Vector3 hitPoint = wallFromHoleRaycast.point;


                Vector3 ballToWallDirection = (hitPoint - (ballPosition - wallFromBallRaycast.normal * cueBall.radius)).normalized;

                Vector3 ballVirtualPointDirection = Vector3.Reflect(ballToWallDirection, wallFromBallRaycast.normal);

                // The cue's ghost sits two radii behind the target on the ball-to-bank line, and
                // angle is the cut between the cue's approach and that line.
                Vector3 cueTargetPosition = ballPosition - ballToWallDirection * cueBall.radius * 2;
                Vector3 cueToVirtualBallDirection = (cueTargetPosition - cuePosition).normalized;

                float angle = Mathf.Abs(Vector3.SignedAngle(cueToVirtualBallDirection, ballToWallDirection, Vector3.forward));

                // to virtual ball & reflect point is free
                if (!SphereCast(ballPosition, hitPoint + wallFromBallRaycast.normal * cueBall.radius - ballPosition, ballMask))
                {
                    RaycastHit freeCastHitPoint;

                    //place away from virtual ball is free & no pocket near virtual ball position
                    if (SphereCastWithoutDirection(cuePosition, cueTargetPosition, out freeCastHitPoint, tableContentMask))
                    {
                        if (freeCastHitPoint.collider.CompareTag(Tags.BALL) && freeCastHitPoint.collider.transform != targetBall.transform ||
                            (freeCastHitPoint.collider.CompareTag(Tags.HARDCUSHION) || freeCastHitPoint.collider.CompareTag(Tags.POCKET))) continue;
                    }

                    RaycastHit virtualPointCollider;
                    // The sweep from the bank point along the reflected direction must be clear of
                    // balls and cushions or meet the cue ball itself first.
                    if (SphereCast(hitPoint + wallFromBallRaycast.normal * cueBall.radius, ballVirtualPointDirection, out virtualPointCollider, ballMask | cushionMask))
                    {
                        if (virtualPointCollider.collider.transform != cueBall.transform) continue;
                    }


                    if (angle > 70) continue;
                    if (Physics.OverlapSphere(cueTargetPosition, cueBall.radius, ballMask | cushionMask).Length != 0) continue;

                    // The distance here sums cue to ball, ball to bank and bank to pocket. Shots
                    // under 45 degrees become bestShot and stop the point loop.
                    float cueToBallDistance = Vector3.Distance(cuePosition, ballPosition);
                    float ballToWallDistance = Vector3.Distance(hitPoint, ballPosition);
                    float wallToHoleDistance = Vector3.Distance(hitPoint, holePosition);

                    shotDetailsList.Add(new ShotDetails(cueToVirtualBallDirection, cueToBallDistance + ballToWallDistance + wallToHoleDistance,
                    cueTargetPosition, ShotType.CueToBallWallShot, targetBall, angle));

                    if (debugMode)
                    {
                        UnityEngine.Debug.DrawLine(cuePosition, cueTargetPosition, Color.cyan, 20);
                        UnityEngine.Debug.DrawLine(ballPosition, ballTargetPosition - wallFromBallRaycast.normal * cueBall.radius, Color.magenta, 20);
                        UnityEngine.Debug.DrawLine(ballPosition, hitPoint + wallFromBallRaycast.normal * cueBall.radius, Color.blue, 20);
                        UnityEngine.Debug.DrawLine(holePosition, hitPoint + wallFromBallRaycast.normal * cueBall.radius, Color.yellow, 20);

                        redSphere.Add(ballTargetPosition - wallFromBallRaycast.normal * cueBall.radius);
                        magentaSphere.Add(cueTargetPosition);
                        cyanSphere.Add(hitPoint + wallFromBallRaycast.normal * cueBall.radius);
                    }

                    if (angle < 45)
                    {
                        bestShot = shotDetailsList.Last();
                        break;
                    }


                }

            }//prime if
        }

        return shotDetailsList.Count <= 0 ? null : shotDetailsList;
    }//BallWallShoot

    /// <summary>
    /// Fallback that only aims to touch a ball. It first looks for a direct line to any part of a
    /// ball and, failing that, searches one-cushion banks. Results go straight into possibleShots,
    /// and the search stops at the first ball that yields one.
    /// </summary>
    void JustShoot()
    {
        Debug.Log("[BOT]: Checking for Possible Ball Shot.\n" + "MODE: JustShoot", Color.yellow);
        Vector3 cuePosition = cueBall.transform.position;

        foreach (BallObj ball in balls)
        {
            Vector3 ballPosition = ball.transform.position;
            Vector3 directionVector = (ballPosition - cuePosition).normalized;

            Vector3 perpendDirection = Quaternion.Euler(0, 0, 90) * directionVector;

            // Aim points fan across the ball along the perpendicular to the cue line, out to 1.9
            // radii. With dist = range / 8, a = 1 is the centre, then −dist, +dist, −2·dist,
            // +2·dist, up to ±7·dist (about ±1.66 radii). The first point whose sweep is clear or
            // hits this ball is used.
            float range = cueBall.radius * 2 - cueBall.radius * .1f;

            int count = 16;
            int sign = -1;
            float dist = range / (count / 2);
            List<ShotDetails> parallelShots = new List<ShotDetails>();

            for (int a = 1; a < count; a++)
            {
                sign *= -1;
                Vector3 endPoint = ballPosition + perpendDirection * (a / 2) * sign * dist;
                RaycastHit raycastHit;
                if (!SphereCastWithoutDirection(cuePosition, endPoint, out raycastHit, ballMask) || raycastHit.collider.transform == ball.transform)
                {
                    parallelShots.Add(new ShotDetails((endPoint - cuePosition).normalized, Vector3.Distance(cuePosition, endPoint), raycastHit.point, ShotType.JustShot, ball, 0));

                    if (debugMode)
                    {
                        UnityEngine.Debug.DrawLine(cuePosition, endPoint, Color.magenta, 20);
                        UnityEngine.Debug.DrawLine(ballPosition - perpendDirection * range, ballPosition + perpendDirection * range, Color.red, 20);
                    }
                    break;
                }

            }//a<count loop

            if (parallelShots.Count > 0)
            {
                possibleShots.Add(ball, parallelShots);
            }


            if (possibleShots.Keys.Count > 0)
            {
                break;
            }

        }//foreach (BallObj ball in balls)


        // Bank fallback. centerHoleLine takes the x midway between the first points of the first
        // two pocket groups, with y 0 and z one radius back, and is the origin for the cushion
        // raycasts; it follows the current group order.
        if (possibleShots.Count == 0)
        {
            Vector3 directionVector;

            Vector3 perpendWallVirtualBallPosition = Vector3.zero;

            Vector3 centerHoleLine = new Vector3((holesPoints[0].points[0].x + holesPoints[1].points[0].x) / 2f, 0, -cueBall.radius);

            yellowSphere.Add(centerHoleLine);

            List<ShotDetails> possibleWallPoint = new List<ShotDetails>();

            foreach (BallObj ball in balls)
            {
                Vector3 ballPosition = ball.transform.position;

                // Each case names a cushion by its inward normal direct. The ray from
                // centerHoleLine goes along −direct to reach it, and the cue-to-cushion hit must
                // have a normal within about 25.8 degrees of direct. perpend is the axis along
                // which aim points fan across the ball.
                for (int direction = 0; direction < 4; direction++)
                {
                    Vector3 direct = Vector3.zero, perpend = Vector3.zero;


                    switch (direction)
                    {
                        case 0:
                            direct = Vector3.down;
                            perpend = Vector3.left;
                            break;
                        case 1:
                            direct = Vector3.up;
                            perpend = Vector3.right;
                            break;
                        case 2:
                            direct = Vector3.right;
                            perpend = Vector3.down;
                            break;
                        case 3:
                            direct = Vector3.left;
                            perpend = Vector3.up;
                            break;
                    }

                    float range = cueBall.radius * 2 - cueBall.radius * .1f;

                    int count = 16;
                    int sign = -1;
                    float dist = range / (count / 2);


                    // Starts at a = 0, so the centre offset is tried twice (a = 0 and a = 1)
                    // before the offsets move outward to ±7·dist.
                    for (int a = 0; a < count; a++)
                    {
                        sign *= -1;
                        perpendWallVirtualBallPosition = ballPosition + perpend * (a / 2) * sign * dist;
                        RaycastHit cushionHit;

                        Physics.Raycast(centerHoleLine, -direct, out cushionHit, Mathf.Infinity, cushionMask);
                        // Aims at the point ReflectPoint returns for the offset ball point pulled
                        // in one radius, with direct as the normal and the cushion hit, measured
                        // from the cue position pulled in the same way.
                        directionVector = (Mathica.ReflectPoint(perpendWallVirtualBallPosition - (direct * cueBall.radius), direct, cushionHit.point) - (cuePosition - (direct * cueBall.radius))).normalized;
                        RaycastHit cueToCushionHit, bankToBallHit, cueToBankHit;

                        if (Physics.Raycast(cuePosition, directionVector, out cueToCushionHit, Mathf.Infinity, cushionMask))
                        {
                            if (Vector3.Dot(direct, cueToCushionHit.normal) >= 0.9f)
                            {
                                // virtualPosition is where the cue ball's centre would be at the
                                // cushion, one radius off the hit. Acceptance needs a clear or
                                // cushion-first path from the cue, a path from there to the ball
                                // clear of other balls, no cushion at the ball-side spot, no hole
                                // at the bank spot, and a rebound within about 25.8 degrees of the
                                // bank-to-ball line.
                                Vector3 virtualPosition = cueToCushionHit.point + direct * cueBall.radius;

                                if (!SphereCastWithoutDirection(cuePosition, virtualPosition, out cueToBankHit, tableContentMask | holeMask) ||
                                    cueToBankHit.collider.CompareTag(Tags.CUSHION))
                                {
                                    if (!SphereCastWithoutDirection(virtualPosition, perpendWallVirtualBallPosition, out bankToBallHit, ballMask) || bankToBallHit.collider.transform == ball.transform)
                                    {
                                        if (Physics.OverlapSphere(perpendWallVirtualBallPosition, cueBall.radius, cushionMask).Length == 0 &&
                                            Physics.OverlapSphere(virtualPosition, cueBall.radius, holeMask).Length == 0)
                                        {
                                            Vector3 wallReflectOfCueToReal = Vector3.Reflect(directionVector, direct);
                                            Vector3 realAndVirtualDirection = (perpendWallVirtualBallPosition - virtualPosition).normalized;

                                            if (Vector3.Dot(wallReflectOfCueToReal, realAndVirtualDirection) < 0.9f)
                                            {
                                                continue;
                                            }


                                            possibleWallPoint.Add(new ShotDetails(directionVector, Vector3.Distance(cuePosition, virtualPosition) + Vector3.Distance(virtualPosition, perpendWallVirtualBallPosition), perpendWallVirtualBallPosition, ShotType.JustShot, ball, 0));


                                            if (debugMode)
                                            {
                                                UnityEngine.Debug.DrawLine(cuePosition, virtualPosition, Color.yellow, 20);
                                                UnityEngine.Debug.DrawLine(virtualPosition, perpendWallVirtualBallPosition, Color.cyan, 20);

                                                redSphere.Add(perpendWallVirtualBallPosition);
                                                cyanSphere.Add(virtualPosition);
                                            }

                                            // The first accepted aim point ends the offset loop,
                                            // then the direction loop, then the ball loop.
                                            break;
                                        }
                                    }//if no hit by sphereCast from cue
                                }
                            }
                        }
                    }//loop for RaycastCounter

                    if (possibleWallPoint.Count > 0)
                        break;


                }//directions for

                if (possibleWallPoint.Count > 0)
                {
                    possibleShots.Add(ball, possibleWallPoint);
                }

                if (possibleShots.Keys.Count > 0)
                {
                    break;
                }

            }//foreach balls
        }
    }//JustShoot

    /// <summary>
    /// Ball-in-hand placement. For the first ball and pocket point whose path is clear of balls and
    /// cushions, it puts the cue ball a random 3 to 10 radii behind the ball on the pocket line.
    /// Anything in that range pulls it to 1.5 radii in front of the hit, and pockets, hard
    /// cushions, overlaps and spots closer than 3 radii are rejected. Vector3.zero means no spot
    /// was found.
    /// </summary>
    Vector3 FindPositionToDragCueBall()
    {
        Vector3 ballPosition;
        Vector3 directionVector;
        RaycastHit ballToHolePositionRaycast;
        Vector3 virtualCueBallPosition;
        RaycastHit wallRaycast;

        foreach (BallObj ball in balls)
        {
            ballPosition = ball.transform.position;

            foreach (HolePoints points in holesPoints)
            {
                foreach (Vector3 holePosition in points.points)
                {
                    directionVector = (holePosition - ballPosition).normalized;

                    if (SphereCastWithoutDirection(ballPosition, holePosition, out ballToHolePositionRaycast, ballMask | cushionMask)) continue;


                    virtualCueBallPosition = ballPosition - (directionVector * cueBall.radius * Random.Range(3f, 10f));
                    magentaSphere.Add(virtualCueBallPosition);

                    if (SphereCast(ballPosition, -directionVector, out wallRaycast, Vector3.Distance(ballPosition, virtualCueBallPosition), tableContentMask))
                    {
                        if (wallRaycast.collider.CompareTag(Tags.POCKET) || wallRaycast.collider.CompareTag(Tags.HARDCUSHION)) continue;
                        virtualCueBallPosition = wallRaycast.point + directionVector * cueBall.radius * 1.5f;
                    }

                    if (Physics.OverlapSphere(virtualCueBallPosition, cueBall.radius, ballMask | cushionMask).Length != 0) continue;

                    if (Vector3.Distance(virtualCueBallPosition, ballPosition) < cueBall.radius * 3) continue;

                    Vector3 cueTakerPosition = ballPosition - directionVector * cueBall.radius;
                    redSphere.Add(virtualCueBallPosition);
                    UnityEngine.Debug.DrawLine(virtualCueBallPosition, cueTakerPosition, Color.yellow, 20);
                    UnityEngine.Debug.DrawLine(ballPosition, holePosition, Color.magenta, 20);
                    UnityEngine.Debug.DrawRay(virtualCueBallPosition, (cueTakerPosition - virtualCueBallPosition).normalized * 5, Color.blue, 20);


                    // Stored as the only possibleShots entry: the aim runs from the placed spot to
                    // the point one radius behind the ball centre, and the placement-to-pocket
                    // distance sets the power.
                    possibleShots.Add(ball, new List<ShotDetails> { new ShotDetails((cueTakerPosition - virtualCueBallPosition).normalized, Vector3.Distance(virtualCueBallPosition, holePosition), cueTakerPosition, ShotType.StraightShot, ball, 0) });
                    return virtualCueBallPosition;
                }
            }
        }

        return Vector3.zero;

    }

    /// <summary>
    /// Predicts the cue ball's path after contact as perpendicular to the target's travel, the
    /// usual tangent-line rule for equal balls. The side comes from the sign of the dot product
    /// between the rotated cue-to-target vector and the ghost offset. Meeting a ball or soft
    /// cushion in the sweep means the cue ball is stopped (false); a pocket, hard cushion or
    /// nothing counts as a pocketing risk (true).
    /// </summary>
    bool CueWillPocket(Vector3 cueBallPositionAfterCollide, Vector3 targetBallDirection, Vector3 targetBallPosition)
    {
        Vector3 direction = (Quaternion.Euler(0, 0, 90) * targetBallDirection * (System.Math.Sign(Vector3.Dot(Quaternion.Euler(0, 0, 90) * (targetBallPosition - cueBall.transform.position),
            (cueBallPositionAfterCollide - targetBallPosition))))).normalized;

        RaycastHit cueRaycastCollider;
        if (SphereCast(cueBallPositionAfterCollide, direction, out cueRaycastCollider, tableContentMask))
        {
            if (cueRaycastCollider.collider.CompareTag(Tags.BALL) || cueRaycastCollider.collider.CompareTag(Tags.CUSHION))
            {
                UnityEngine.Debug.DrawLine(cueBallPositionAfterCollide, cueRaycastCollider.point, Color.cyan, 10);
                return false;
            }
        }

        UnityEngine.Debug.DrawRay(cueBallPositionAfterCollide, direction * 100, Color.magenta, 10);
        return true;
    }
    #endregion
}

/*
 * Runs a single-player lucky-shot mini game. Init gives every pocket the "Caushion" layer, hides
 * chat and scoreboard and stores four ring radii. Ready and AnimateEnd call InitTarget, which
 * places the target and balls from GameData.fortuneLuckyShotData and restores rings whose prize is
 * not yet won. ShotEnd maps the golden ball's distance from the target to a ring, fills the popup
 * text and reports the prize to the server. AnimateEnd hides the won ring, and Complete returns
 * the turn to player A and shows the popup footer or body.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class GoldenShotPlayer : Player
{
    FortuneLuckyShot fortuneLuckyShot { get => GameData.fortuneLuckyShotData; }

    GoldenShotPopUp goldenShotPopUp;
    /// <summary>
    /// Indexed by ring, innermost first. A won ring is set to -1 so no distance can match it again.
    /// </summary>
    List<float> radiuses = new List<float>(4);

    int prize;

    public override void Init(BallObj[] balls, EightRule rule, ShotMethod shotMethod, AbortGameMethod abortGameMethod, object[] args)
    {
        base.Init(balls, rule, shotMethod, abortGameMethod, args);

        CloseHoles();
        GameObject.Find("ChatPanel")?.SetActive(false);
        scoreBoard.gameObject.SetActive(false);
        dragBall.Movable(DraggableObject.MoveState.Disable);

        for (int i = 0; i < 4; i++)
        {
            radiuses.Add(RingRadius(i));
        }
    }

    /// <summary>
    /// Ring 0 gives 7.4 and ring 3 gives 28.4.
    /// </summary>
    static float RingRadius(int ring) => 7 * (ring + 1) + .4f;

    void CloseHoles()
    {
        var holes = GameObject.FindGameObjectsWithTag(Tags.HOLE);
        int layer = LayerMask.NameToLayer("Caushion");

        foreach (var hole in holes)
        {
            hole.layer = layer;
        }
    }

    public void InitTarget()
    {
        dragBall.Movable(DraggableObject.MoveState.Disable);
        Transform target = GameObject.FindGameObjectWithTag("Target").transform;
        // The target takes x and y from the config and z from the golden ball.
        target.position = new Vector3(fortuneLuckyShot.item.targetPosition.x, fortuneLuckyShot.item.targetPosition.y, balls[1].transform.position.z);

        // Child i stands for prize 4 - i. Rings whose prize is not in gotPrizes are shown again
        // with their radius restored. SetGoldenPopUp must run first, because goldenShotPopUp is
        // read here.
        for (int i = 0; i < target.childCount; i++)
        {
            if (!goldenShotPopUp.gotPrizes.Contains(4 - i))
            {
                target.GetChild(i).GetComponent<MeshRenderer>().enabled = true;
                radiuses[i] = RingRadius(i);
            }
        }

        LuckyShotConfig item = fortuneLuckyShot.item;
        // Index 0 is the cue ball and 1 the golden ball. Every higher ball is deactivated, except
        // ball 3 in double-ball mode.
        for (int i = 2; i < balls.Length; i++)
        {
            if (!(item.isDoubleBall && i == 3))
                balls[i].Activation(false);
        }
        InitBall(0, new Vector3(item.cueBallPosition.x, item.cueBallPosition.y, -3.5f));
        InitBall(1, new Vector3(item.goldenBallPosition.x, item.goldenBallPosition.y, -3.5f));
        cueStick.Activation(CueStick.States.ShowActive);
        // In double-ball mode the aim is moved from the golden ball to ball 3.
        cueStick.Aim(balls[1].transform.position);
        if (item.isDoubleBall)
        {
            InitBall(3, new Vector3(item.redBallPosition.x, item.redBallPosition.y, -3.5f));
            cueStick.Aim(balls[3].transform.position);
        }
        rule.StartTimeout(Time.realtimeSinceStartup, 3000, 15);
    }

    /// <summary>
    /// Must be called before Ready, since InitTarget and ShotEnd use the popup.
    /// </summary>
    public void SetGoldenPopUp(GoldenShotPopUp popUp)
    {
        goldenShotPopUp = popUp;
        goldenShotPopUp.gameObject.SetActive(true);
        goldenShotPopUp.Init();
        goldenShotPopUp.ShowBody(true);
    }

    public override void Ready()
    {
        InitTarget();
    }

    private void InitBall(int index, Vector3 position)
    {
        balls[index].transform.position = position;
        balls[index].ClearPocketTime();
        balls[index].ClearTouches();
    }

    public override void RunAiming()
    {

    }

    public override void StopAiming()
    {


    }

    public override void ShotBegin(Vector3 impulse, Vector3 spin)
    {

    }

    public override void ShotEnd()
    {
        prize = CheckResult();
        if (prize > 0)
        {
            goldenShotPopUp.gotPrizes.Add(prize);
            // The first entry of the prize's list is used, multiplied by vipCoef for VIP and
            // truncated: value 100 with coef 1.5 gives 150.
            var result = fortuneLuckyShot.prizes[prize - 1].ElementAt(0);
            var count = (int)(result.Value * (fortuneLuckyShot.isVIP ? fortuneLuckyShot.vipCoef : 1));
            goldenShotPopUp.prizeText.text = count.N();
            goldenShotPopUp.prizeTextAd.text = (count.ToString() + " + " + goldenShotPopUp.adPrize).N();

            AnalyticsController.LogCoinChange(count, AnalyticsController.ResourceItemType.Minigames, AnalyticsController.ResourceItemID.LuckyShot);
        }
        // The result is sent even on a miss, as -1.
        SendResult(prize);
    }

    private async void SendResult(int prize)
    {
        // ShotEnd does not wait for this reply. Only a reply with Error.None replaces the stored
        // lucky-shot data.
        var result = await NakamaConnection.Instance.PerformFortune<Result<FortuneLuckyShot>>(Fortune.Type.luckyShot, prize);
        if (result != null && result.response == Error.None)
        {
            GameData.fortuneLuckyShotData = result.data;
        }
    }

    public override void AnimateBegin()
    {
    }

    public override void AnimateEnd()
    {
        InitTarget();
        AnimatePrize(prize);
    }

    private int CheckResult()
    {
        var target = fortuneLuckyShot.item.targetPosition;
        // Converting the position to Vector2 drops z, so only table-plane distance counts.
        var distance = Vector2.Distance(target, balls[1].transform.position);
        // FirstOrDefault finds the first, innermost ring whose radius exceeds the distance. A
        // distance of 10 matches 14.4 at index 1, giving prize 3. With no match it returns 0,
        // which is not in the list, so IndexOf gives -1 and there is no prize.
        var index = radiuses.IndexOf(radiuses.FirstOrDefault(x => distance < x));

        int prize = -1;
        if (index >= 0)
        {
            radiuses[index] = -1;
            prize = 4 - index;
        }

        return prize;
    }

    private void AnimatePrize(int prize)
    {
        if (prize < 0)
            return;

        var target = GameObject.FindGameObjectWithTag("Target").transform;
        // Child 4 - prize reverses prize = 4 - index.
        var ring = target.GetChild(4 - prize).GetComponent<MeshRenderer>();
        ring.enabled = false;

    }

    public override void Complete()
    {
        // Giving the turn back to player A lets the same player shoot again.
        rule.turn = PlayerId.A;
        if (prize > -1)
        {
            goldenShotPopUp.ShowFooter(true);
        }
        else
        {
            goldenShotPopUp.ShowBody(true);

        }
    }

    public override bool EndGame()
    {
        return false;
    }

    public override bool IsAvailable()
    {
        return true;
    }
}

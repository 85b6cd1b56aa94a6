/*
 * Loads the wheel of fortune and lucky shot data from the server on every open. For each one it
 * shows either a play counter or a countdown, and then opens the first fortune that still has
 * plays and has not been checked yet. Countdowns tick in Update and reopen the page at zero, which
 * loads both fortunes again.
 */
using RTLTMPro;
using System;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;

public class MiniGamesPanel : Page
{
    [SerializeField] private Transform loadingTransform;
    [SerializeField] private Transform indexTransform;
    [SerializeField] private WheelOfFortune wheelOfFortune;

    [SerializeField] private RTLTextMeshPro availableCounterWheelOfFortune;
    [SerializeField] private RTLTextMeshPro timerTextWheelOfFortune;

    [SerializeField] private RTLTextMeshPro availableCounterLuckyShot;
    [SerializeField] private RTLTextMeshPro timerTextLuckyShot;

    public Action onLoadingFinished;
    float wheelOfFortuneTimer;
    float luckyshotTimer;

    /// <summary>
    /// The init methods set these when no plays are left, and Update ticks a timer only while its
    /// flag is true.
    /// </summary>
    bool isCountingDownWheelOfFortune;
    bool isCountingDownLuckyShot;

    private FortuneWheelData wheelOfFortuneData;

    /// <summary>
    /// Write-only property that stores the timer and redraws its label. The value is truncated to
    /// whole seconds, so 59.9 is formatted as 59.
    /// </summary>
    private float wheelOfFortuneTimeShow
    {
        set
        {
            wheelOfFortuneTimer = value;
            timerTextWheelOfFortune.text = Utils.toTimeFormat((int)wheelOfFortuneTimer, "hh\\:mm\\:ss");
        }
    }

    private float luckyshotTimeShow
    {
        set
        {
            luckyshotTimer = value;
            timerTextLuckyShot.text = Utils.toTimeFormat((int)luckyshotTimer, "hh\\:mm\\:ss");
        }
    }
    
    /// <summary>
    /// These are static, so they outlive this panel and scene loads such as the Game load that
    /// lucky shot starts. Nothing here sets them back to false.
    /// </summary>
    private static bool isWheelChecked;
    private static bool isLuckyShotChecked;

    /// <summary>
    /// Setting any value marks both fortunes checked, and reading is true only when both are.
    /// </summary>
    public bool isFortunesPlayChecked
    {
        set
        {
            isWheelChecked = isLuckyShotChecked = true;
        }

        get
        {
            return isWheelChecked && isLuckyShotChecked;
        }   
    }

    public override void Open(Data data)
    {
        base.Open(data);
        SetIndexPosition((Vector3)data.metadata);
        StartCoroutine(Init());
    }

    /// <summary>
    /// Both server loads start together. The coroutine polls every 0.1 s until each has called
    /// back, then hides the loading overlay, notifies listeners, and after another 0.3 s runs the
    /// auto-play check.
    /// </summary>
    private IEnumerator Init()
    {
        var isWheelInit = false;
        InitWheelOfFortune(() => isWheelInit = true);

        var isLuckyShotInit = false;
        InitLuckyShot(() => isLuckyShotInit = true);

        while (!isWheelInit || !isLuckyShotInit)
        {
            yield return new WaitForSeconds(0.1f);
        }

        loadingTransform.gameObject.SetActive(false);
        onLoadingFinished?.Invoke();
        yield return new WaitForSeconds(0.3f);
        CheckAndPlayFortunes();
    }

    public void CheckAndPlayFortunes()
    {
        // A null fortune makes the lifted comparison false, so that fortune is skipped. The wheel
        // goes first, and lucky shot is tried only when the wheel is not opened.
        if (wheelOfFortuneData?.availables > 0 && !isWheelChecked)
        {
            BtnWheelOfFourtune();
        }
        else if(GameData.fortuneLuckyShotData?.availables > 0 && !isLuckyShotChecked)
        {
            BtnLuckyShot();
        }

        if (isWheelChecked && GameData.fortuneLuckyShotData?.availables <= 0)
        {
            isFortunesPlayChecked = true;
        }

        // This is set on every call, so from the second call on the wheel is never opened
        // automatically, even if it had no plays the first time.
        isWheelChecked = true;
    }

    private async void InitLuckyShot(Action onComplete = null)
    {
        GameData.fortuneLuckyShotData =
            await Singleton<NakamaConnection>.Instance.GetFortune<FortuneLuckyShot>(Fortune.Type.luckyShot);
        if (GameData.fortuneLuckyShotData?.availables > 0)
        {
            availableCounterLuckyShot.text = GameData.fortuneLuckyShotData.availables.N();
            timerTextLuckyShot.transform.parent.gameObject.SetActive(false);
            isCountingDownLuckyShot = false;
        }
        else
        {
            availableCounterLuckyShot.transform.parent.gameObject.SetActive(false);
            timerTextLuckyShot.transform.parent.gameObject.SetActive(true);
            isCountingDownLuckyShot = true;

            // With no plays, or with null data, a countdown starts from the remaining wait. Null
            // gives 0, so the next Update reopens the page and loads again.
            luckyshotTimeShow = GameData.fortuneLuckyShotData?.RemainWaitTimeSeconds() ?? 0;
        }

        onComplete?.Invoke();
    }

    private async void InitWheelOfFortune(Action onComplete = null)
    {
        wheelOfFortuneData =
            await Singleton<NakamaConnection>.Instance.GetFortune<FortuneWheelData>(Fortune.Type.wheel);
        if (wheelOfFortuneData?.availables > 0)
        {
            availableCounterWheelOfFortune.text = wheelOfFortuneData.availables.N();
            timerTextWheelOfFortune.transform.parent.gameObject.SetActive(false);
            isCountingDownWheelOfFortune = false;
        }
        else
        {
            availableCounterWheelOfFortune.transform.parent.gameObject.SetActive(false);
            timerTextWheelOfFortune.transform.parent.gameObject.SetActive(true);
            isCountingDownWheelOfFortune = true;
            wheelOfFortuneTimeShow = wheelOfFortuneData?.RemainWaitTimeSeconds() ?? 0;
        }

        onComplete?.Invoke();
    }

    /// <summary>
    /// Each active timer loses the frame time. At zero its flag is cleared before Open, so the
    /// reload runs once even though Init may set the flag again.
    /// </summary>
    private void Update()
    {
        if (isCountingDownWheelOfFortune)
        {
            wheelOfFortuneTimeShow = wheelOfFortuneTimer - Time.deltaTime;
            if (wheelOfFortuneTimer <= 0)
            {
                isCountingDownWheelOfFortune = false;
                Open(data);
            }
        }

        if (isCountingDownLuckyShot)
        {
            luckyshotTimeShow = luckyshotTimer - Time.deltaTime;
            if (luckyshotTimer <= 0)
            {
                isCountingDownLuckyShot = false;
                Open(data);
            }
        }
    }

    public void SetIndexPosition(Vector3 position)
    {
        // Only x comes from the given point; y and z keep the marker's own values.
        indexTransform.position = new Vector3(position.x, indexTransform.position.y, indexTransform.position.z);
    }

    /// <summary>
    /// Hides the wheel panel and reruns the loading coroutine, which also repeats the auto-play
    /// check.
    /// </summary>
    public void BtnCloseMiniGamesBasePanel()
    {
        wheelOfFortune.transform.parent.gameObject.SetActive(false);
        StartCoroutine(Init());
    }

    public void BtnWheelOfFourtune()
    {
        isWheelChecked = true;
        wheelOfFortune.transform.parent.gameObject.SetActive(true);
        wheelOfFortune.SetFortuneWheel(wheelOfFortuneData);
        Analytics.GUI(Analytics.GUIMode.Click, Analytics.Page.MiniGames, "WheelOfFourtun");
    }

    public void BtnLuckyShot()
    {
        // Marked before leaving for the Game scene, so the check on return does not launch it
        // again.
        isLuckyShotChecked = true;
        Analytics.GUI(Analytics.GUIMode.Click, Analytics.Page.MiniGames, "LuckyShot");
        GameData.playMode = PlayMode.LuckyShot;
        SceneManager.LoadScene("Game");
    }
}

/*
 * Shows tower progress. Open stores any tower passed in the page data on the shared
 * NakamaConnection, then draws the lives, countdown, next prize and one step item per tower step,
 * and starts one outcome animation chosen by the response code. Fill and ReduceHealth reveal that
 * outcome after a delay, and Collect marks the reached step's prize as taken.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using RTLTMPro;
using Nakama.TinyJson;
using UnityEngine;
using UnityEngine.UI;

public class TowerPanel : Page
{
    [SerializeField] private RTLTextMeshPro prizeText;
    [SerializeField] private RTLTextMeshPro coinsText;
    [SerializeField] private RTLTextMeshPro countdownText;
    [SerializeField] private List<Image> healthes;
    [SerializeField] private Transform stepsContainer;
    [SerializeField] private TowerStepItem stepTemplate;
    [SerializeField] private GameObject continueButton;
    [SerializeField] private GameObject exitButton;

    private Tower currentTower;
    private List<TowerStepItem> steps = new List<TowerStepItem>();

    public override void Open(Data data)
    {
        base.Open(data);
        exitButton.SetActive(false);

        // Without metadata the response stays -5, which later leaves only the exit button.
        var result = new Result<Tower>
        {
            response = -5
        };

        if (data != null && data.metadata != null)
            result = (Result<Tower>) data.metadata;

        // Current Unix time in seconds, compared against expireAt.
        var now = (int) ((DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds);

        if (result.data != null)
            Singleton<NakamaConnection>.Instance.currentTower = result.data;

        currentTower = Singleton<NakamaConnection>.Instance.currentTower;
        
        // On success the newly reached step is held back so Fill can animate it; e.g. step 3 gives
        // currentStep 2, so items 0 and 1 start filled and item 2 animates.
        var currentStep = Mathf.Clamp(currentTower.step - (result.response == Error.None ? 1 : 0), 0, currentTower.steps.Count);

        // With response -7 one life is added back so ReduceHealth can animate its loss; e.g. tower
        // health 1 becomes 2, and healthes[1] is then revealed.
        var health = currentTower.health + (result.response == -7 ? 1 : 0);

        countdownText.text = Utils.toTimeFormat(currentTower.expireAt - now);

        UpdateNextPrize(currentStep);

        for (var h = 0; h < healthes.Count; h++)
        {
            // Only images at index health or above show; with three images and health 2, only the
            // last one is visible.
            healthes[h].gameObject.SetActive(h > (health - 1));
        }

        for (var t = 0; t < currentTower.steps.Count; t++)
        {
            // Items are created only when the list is too short, so reopening reuses the earlier
            // ones.
            if (steps.Count <= t)
                steps.Add(Instantiate(stepTemplate, stepsContainer));

            var align = t == 0 ? TowerStepItem.Align.left : (t == currentTower.steps.Count - 1 ? TowerStepItem.Align.right : TowerStepItem.Align.center);
            steps[t].Init("coin", currentTower.GetCoins(t), t < currentStep, align);
        }

        // An expired tower or missing data leaves only the exit button; otherwise the response
        // code picks the animation.
        if (currentTower.IsExpire(now, currentStep, health) || result.response == -5)
        {
            continueButton.SetActive(false);
            exitButton.SetActive(true);
        }
        else if (result.response == Error.None)
            StartCoroutine(Fill(currentStep));
        else if (result.response == -7)
            StartCoroutine(ReduceHealth(healthes[health - 1]));
    }

    private void UpdateNextPrize(int step)
    {
        coinsText.text = (Singleton<NakamaConnection>.Instance.account.wallet["coin"] - currentTower.GetCoins(step)).N(true);

        var prizeStep = step;
        // Steps without a prize are null and are skipped; e.g. starting from step 2 with steps 2
        // and 3 null, step 4's coins are shown.
        while (prizeStep < currentTower.steps.Count && currentTower.steps[prizeStep] == null)
            prizeStep++;

        if (prizeStep >= currentTower.steps.Count)
        {
            prizeText.text = "tower_passed".L();
        }
        else
        {
            prizeText.text = "<sprite name=\"coins\"> +" + currentTower.steps[prizeStep]["coin"].N(true);
        }

    }
    
    private IEnumerator ReduceHealth(Image health)
    {
        exitButton.SetActive(true);
        Singleton<Sounds>.Instance.PlaySound(AudioClips.LoseTour, 1f);
        yield return new WaitForSeconds(.5f);
        health.gameObject.SetActive(true);
        health.transform.localScale = new Vector3(3, 3, 3);
        health.transform.DOScale(Vector3.one, .5f);
    }

    private IEnumerator Fill(int index)
    {
        Singleton<Sounds>.Instance.PlaySound(AudioClips.LuckyShotGoldPopupIn, 1f);
        var step = steps[index];
        var duration = .9f;
        yield return new WaitForSeconds(.5f);
        // Init left this bar at zero width, so the tween grows it across the step in 0.9 seconds.
        step.bar.DOScale(Vector3.one, duration);
        yield return new WaitForSeconds(duration + .1f);
        // The balloon is active only for steps with a positive value, so the continue button
        // appears only when there is a prize.
        if (step.prize.gameObject.activeSelf)
        {
            step.prize.localScale = new Vector3(1.5f, 1.5f);
            step.prize.DOScale(Vector3.one, .7f).SetEase(Ease.OutBack);
            continueButton.SetActive(true);
            exitButton.SetActive(false);
        }
        else
        {
            exitButton.SetActive(true);
        }
    }
    
    public void Collect()
    {
        // Finds by child index the same item that Fill animated after a successful response.
        var step = stepsContainer.GetChild(currentTower.step - 1).GetComponent<TowerStepItem>();
        step.Check(true);
        step.prize.localScale = new Vector3(1.5f, 1.5f);
        step.prize.DOScale(Vector3.one, .7f).SetEase(Ease.OutBack);
        continueButton.SetActive(false);
        exitButton.SetActive(true);
        // After the pop, the prize line moves one step past where Open left it.
        Utils.Invoke(this, () => UpdateNextPrize(currentTower.step), .9f);
    }
}

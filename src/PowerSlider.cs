/*
 * Drives the cue power slider. Releasing it above threshold while active reports the power scaled
 * by coef; otherwise the slider snaps back to zero. It also shows a tutorial hint until pressed,
 * plays a timed demo stroke, and can hide and disable itself through a CanvasGroup.
 */
using System;
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class PowerSlider : MonoBehaviour
{
    public float threshold = 0.05f;

    public float coef = 1.0f;

    [SerializeField] private Slider slider;

    [SerializeField] private GameObject tutorHint;

    private bool activation = true;

    public float value => slider.value * coef;

    private void OnEnable()
    {
        slider.value = 0;
    }

    public event Action<float> OnMouseUp;

    public void ShowHint()
    {
        tutorHint.SetActive(true);
    }


    public void MouseDown()
    {
        tutorHint.SetActive(false);
    }

    public void MouseUp()
    {
        // Example: with threshold 0.05, a release at 0.03 resets the slider, while a release at
        // 0.6 reports 0.6 * coef and leaves the slider where it is.
        if (slider.value > threshold && activation)
            OnMouseUp?.Invoke(value);
        else
            slider.value = 0;
    }


    public float AnimateCue(Action action)
    {
        slider.DOComplete();
        slider.DOValue(0, 0.5f).SetDelay(0.3f).OnComplete(() => {
            slider.DOValue(1, 0.5f).OnComplete(() => {
                slider.DOValue(0, 0.15f).OnComplete(() => {
                    slider.value = 0;
                    action?.Invoke();
                });
            });
        });
        // Matches the chained timing: a 0.3 s delay plus 0.5 + 0.5 + 0.15 s of tweening, 1.45 s in
        // total.
        return 1.4499999f;
    }


    public void StopAnimateCue() { slider.DOComplete(); }


    private IEnumerator AnimateSlider(float to = 0.0f, float fps = 10.0f, IEnumerator routin = null,
                                      Action action = null)
    {
        var from = slider.value;
        // With fps 10, the value steps through fractions 0 to 0.9 over ten frames and then lands
        // exactly on the target.
        for (var i = 0; i < fps; i++)
        {
            slider.value = Mathf.Lerp(from, to, i / fps);
            yield return new WaitForEndOfFrame();
        }

        slider.value = to;
        if (routin != null)
            StartCoroutine(routin);
        action?.Invoke();
    }

    public void Activate(bool active)
    {
        var cg = GetComponent<CanvasGroup>();
        cg.alpha = active ? 1 : 0;
        cg.interactable = active;
        slider.interactable = active;
        // With activation false, MouseUp only resets the slider and reports nothing.
        activation = active;
    }
}

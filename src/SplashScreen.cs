/*
 * Plays a spinning ball and a dot animation while the next scene loads additively. It then waits
 * for a NakamaConnection connect event, or at most 10 seconds, before fading out and unloading its
 * own scene. The tweens run on unscaled time and loop until they are killed in that last step.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
public class SplashScreen : MonoBehaviour
{
    [SerializeField] private Image loadingImage;
    [SerializeField] private Transform dotsContainer;
    [SerializeField] private Transform ballTransform;
    [SerializeField] private CanvasGroup loadingGroup;
    [SerializeField] private string nextSceneToLoadName = "Menu";

    private string splashScreenSceneName;
    private Sequence dotsAnimSequence;
    void Start()
    {
        splashScreenSceneName = SceneManager.GetActiveScene().name;
        
        ballTransform.DORotate(new Vector3(0, 180, 0), 2f, RotateMode.FastBeyond360).SetUpdate(true).SetLoops(int.MaxValue, LoopType.Restart);
        //*** dots animation
        dotsAnimSequence = DOTween.Sequence();
        //dots on
        for (var i = 0; i < dotsContainer.childCount; i++)
        {
            var dot = dotsContainer.GetChild(i);
            dot.localScale = Vector3.zero;
            dotsAnimSequence.Append(dot.DOScale(1.0f, 0.5f));
        }
        //dots off
        for (var i = 0; i < dotsContainer.childCount; i++)
        {
            var dot = dotsContainer.GetChild(i);
            dot.localScale = Vector3.zero;
            dotsAnimSequence.Append(dot.DOScale(0f, 0.5f));
        }
        dotsAnimSequence.SetUpdate(true).SetLoops(int.MaxValue, LoopType.Restart)
            .SetEase(Ease.Linear).Play();
        StartCoroutine(LoadNextSceneAsync());
    }

    private IEnumerator LoadNextSceneAsync()
    {
        yield return new WaitForSeconds(0.5f);
        var sceneAsync = SceneManager.LoadSceneAsync(nextSceneToLoadName, LoadSceneMode.Additive);
        sceneAsync.allowSceneActivation = true;
        sceneAsync.completed += LoadCompleted;
    }

    private void LoadCompleted(AsyncOperation op)
    {
        op.completed -= LoadCompleted;
        // The subscription starts only after the next scene has loaded. The 10 s timer still
        // finishes the splash if no connect event arrives.
        Singleton<NakamaConnection>.Instance.OnConnect += ConnectedAndLoaded;
        StartCoroutine(FinishAllDelayed());
    }

    private IEnumerator FinishAllDelayed()
    {
        yield return new WaitForSeconds(10);
        ConnectedAndLoaded(true);
    }

    private void ConnectedAndLoaded(bool firstConnection)
    {
        Singleton<NakamaConnection>.Instance.OnConnect -= ConnectedAndLoaded;
        // The fade starts after 1 s and lasts 0.5 s. The tweens are killed before the splash
        // scene, whose name was captured in Start, is unloaded.
        loadingGroup.DOFade(0, 0.5f).SetDelay(1.0f).OnComplete(() =>
        {
            ballTransform.DOKill();
            dotsAnimSequence.Kill();
            SceneManager.UnloadSceneAsync(splashScreenSceneName);
        });
    }
}

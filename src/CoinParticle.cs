/*
 * Moves one coin image along a path at constant speed over the given time, offset randomly within
 * pathWidth, fading in and out, then deactivates it.
 */
using System;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using PathCreation;

public class CoinParticle : MonoBehaviour
{
    private const int fadeRate = 10;

    private Image image;

    public async void PlayAlongPath(PathCreator pathCreator, float time, float pathWidth)
    {
        if (image == null)
            image = GetComponent<Image>();

        Color color = Color.white;
        color.a = 0;
        image.color = color;
        image.DOFade(1, time / fadeRate);
        // Each fade takes a tenth of the time: time 2 gives 0.2s to fade in, and the fade out
        // starts at 1.8s.
        image.DOFade(0, time / fadeRate).SetDelay(time - time / fadeRate);

        Vector3 offset = UnityEngine.Random.insideUnitCircle * pathWidth;
        float distanceTravelled = 0f;
        float speed = pathCreator.path.length / time;

        // Ends at the path's end, or once the path or transform is gone.
        while (pathCreator != null &&
               pathCreator.path != null &&
               transform != null &&
               distanceTravelled < pathCreator.path.length)
        {
            distanceTravelled += speed * Time.deltaTime;
            var pointOnPath = pathCreator.path.GetPointAtDistance(distanceTravelled, EndOfPathInstruction.Stop);
            transform.position = pointOnPath + offset;
            await UniTask.WaitForEndOfFrame();
        }
        
        gameObject.SetActive(false);
    }
}

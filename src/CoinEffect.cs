/*
 * Plays a burst of coin particles along a path, reusing a pooled list of CoinParticle objects that
 * starts with the serialized template. PlayAlongPath grows the pool to the requested count and
 * waits a frame. It then starts the coins one by one with a short delay between them. After the
 * last coin starts, the callback fires once that coin's travel time has passed.
 */
using System;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using UnityEngine;
using OpenJuice;
using PathCreation;

public class CoinEffect : Effect
{
    [SerializeField]
    [Range(0.0f, 0.1f)]
    private float delayBetweenParticles = 0.02f;

    [SerializeField]
    private CoinParticle coinInstance;

    private List<CoinParticle> coinList = new List<CoinParticle>(0);

    private void Init(int coinCount)
    {
        // The template itself becomes the first pooled coin, so only coinCount - 1 copies are
        // made: 30 coins yields 29 clones.
        if (coinList.Count == 0)
        {
            coinInstance.gameObject.SetActive(false);
            coinList.Add(coinInstance);

            for (int i = 0; i < coinCount - 1; i++)
            {
                CoinParticle coin = Instantiate(coinInstance, transform);
                coinList.Add(coin);
            }
        }
        else if (coinList.Count < coinCount)
        {
            int needCount = coinCount - coinList.Count;
            for (int i = 0; i < needCount; i++)
            {
                CoinParticle coin = Instantiate(coinInstance, transform);
                coinList.Add(coin);
            }
        }

        // Hides all pooled coins, including surplus ones left from an earlier, larger run.
        foreach (CoinParticle coin in coinList)
            coin.gameObject.SetActive(false);
    }

    public async void PlayAlongPath(PathCreator pathCreator, float time, float pathWidth, int coinCount, Action onComplete)
    {
        Init(coinCount);
        
        await UniTask.WaitForEndOfFrame();

        for (int i = 0; i < coinCount; i++)
        {
            var coin = coinList[i].gameObject;
            coin.SetActive(true);
            var coinParticle = coin.GetComponent<CoinParticle>();
            coinParticle.PlayAlongPath(pathCreator, time, pathWidth);
            if (i == coinCount - 1 && onComplete != null)
                Release(time, onComplete);
            await UniTask.Delay(TimeSpan.FromSeconds(delayBetweenParticles));
        }
    }

    private async void Release(float time, Action onComplete)
    {
        await UniTask.Delay(TimeSpan.FromSeconds(time));
        onComplete?.Invoke();
    }
}

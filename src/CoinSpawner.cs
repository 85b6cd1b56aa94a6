/*
 * Counts two coin labels from their start values to new values along an ease-out curve, advancing
 * one step per frame. ButtonPlay runs a sample animation from the inspector.
 */
using System.Collections;
using RTLTMPro;
using UnityEngine;
using PathCreation;
using NaughtyAttributes;

[ExecuteInEditMode]
public partial class CoinSpawner : MonoBehaviour
{
    [SerializeField]
    private GameObject coinEffect;

    [SerializeField]
    private RTLTextMeshPro fromText;

    [SerializeField]
    private RTLTextMeshPro toText;

    [SerializeField]
    private float pathWidth = 50;

    [SerializeField]
    private int coinCount = 30;

    [SerializeField]
    private PathCreator path;

    public float pathTime = 2f;

    [Button]
    public void ButtonPlay()
    {
        Play(0, 1000, 1100, 2100);
    }

    public void Play(int startCoinFrom, int currentCoinFrom, int startCoinTo, int currentCoinTo)
    {
        StartCoroutine(AniamteValue(startCoinFrom, currentCoinFrom, startCoinTo, currentCoinTo));
    }

    private IEnumerator AniamteValue(int startCoinFrom, int currentCoinFrom, int startCoinTo, int currentCoinTo)
    {
        // Assumes about 60 frames per second: pathTime 2 gives 120 steps, so the real duration
        // depends on the frame rate.
        float length = pathTime * 60;

        // When length is a whole number, the inclusive bound makes the last step use ratio 1,
        // which lands exactly on the target values.
        for (int i = 0; i <= length; i++)
        {
            float ratio = i / length;

            // Either label may be left unassigned, and its counter is then skipped.
            if (fromText != null)
            {
                int curvedValue = EasingFunctions.LerpInt(ratio, EasingFunctions.EasingType.EaseOutSin, startCoinFrom, currentCoinFrom);
                fromText.text = curvedValue.ToString().N(); ;
            }

            if (toText != null)
            {
                int curvedValue = EasingFunctions.LerpInt(ratio, EasingFunctions.EasingType.EaseOutSin, startCoinTo, currentCoinTo);
                toText.text = curvedValue.ToString().N(); ;
            }

            yield return new WaitForEndOfFrame();
        }
    }
}

/*
 * Loops a tutorial handle up and down with a DOTween yoyo while an arrow rides on it. The arrow is
 * attached and the loop started after the first frame once enabled. On disable the tween is
 * killed, the handle restored and the arrow hidden.
 */
using UnityEngine;
using System.Collections;
using DG.Tweening;

public class TutorialPowerSlider : MonoBehaviour
{
	[SerializeField]
	private RectTransform handle;
	[SerializeField]
	private RectTransform verticalArrow;

	[SerializeField]
	private float verticalOffset = -200f;

	[SerializeField]
	private float Duration = 0.3f;

	private Tween moveTween;

	private Vector3 handleStartPosition;

	void Awake()
	{
		handleStartPosition = handle.transform.position;
	}

	void OnEnable()
	{
		verticalArrow.gameObject.SetActive(true);
		StartCoroutine(Activate());
	}

	IEnumerator Activate()
	{
		yield return new WaitForEndOfFrame();

		verticalArrow.transform.SetParent(handle.transform);
		// Relative move by verticalOffset, yoyo forever: a handle at y = 500 goes to 300 and back,
		// each leg taking Duration.
		moveTween = handle.transform.DOMove(new Vector3(0, verticalOffset, 0), Duration).SetRelative().SetLoops(-1, LoopType.Yoyo);
	}

	void OnDisable()
	{
		if (moveTween != null)
		{
			moveTween.Kill();
			handle.transform.position = handleStartPosition;
		}

		verticalArrow.gameObject.SetActive(false);
	}
}

/*
 * Draws one tower step: a bar whose width shows whether the step is passed, an optional prize
 * balloon, and prize text that Check swaps for a checked image.
 */
using RTLTMPro;
using Nakama.TinyJson;
using UnityEngine;
using UnityEngine.UI;

public class TowerStepItem : MonoBehaviour
{
    [SerializeField] private Image backgroundImage;
    [SerializeField] private GameObject balloonImage;
    [SerializeField] private GameObject checkedImage;
    [SerializeField] private RTLTextMeshPro prizeText;

    public enum Align
    {
        left,
        center,
        right
    }

    public Transform bar => backgroundImage.transform;

    public Transform prize => balloonImage.transform;

    public void Init(string key, int value, bool passed, TowerStepItem.Align align)
    {
        // The align value is passed to the sprite loader as an int, and the sprite is assigned in
        // the callback.
        Singleton<AddressableManager>.Instance.LoadSprite(SpritesName.WinStreak.WinStreakProgress.ToString(), (sprite) =>
        {
            backgroundImage.sprite = sprite;
        }, (int)align);

        // Passed steps start at full width and the others at zero, so a tween can grow them later.
        bar.localScale = new Vector3(passed ? 1 : 0, 1);
        balloonImage.SetActive(value > 0);

        Check(passed);
        prizeText.text = "<sprite name=\"coin\">" + value.N(false);

        // The last step hides its second child.
        if(align == Align.right)
            transform.GetChild(1).gameObject.SetActive(false);
    }

    public void Check(bool check)
    {
        checkedImage.SetActive(check);
        prizeText.gameObject.SetActive(!check);
    }
}

/*
 * Pops up a tooltip at a world position that holds one of three contents: an image, a text or a
 * Spine animation. Each Show variant activates its own display, deactivates the other two when
 * they are assigned, then moves the rect and sets its size. The image and text variants return
 * early when the same content is already visible.
 */
using RTLTMPro;
using Spine;
using Spine.Unity;
using UnityEngine;
using UnityEngine.UI;

public class Tooltip : MonoBehaviour
{
    [SerializeField] private Animator animator;
    [SerializeField] private Image imageDisplay;
    [SerializeField] private RTLTextMeshPro textDisplay;
    [SerializeField] private SkeletonGraphic spineDisplay;
    [SerializeField] private RectTransform rectTransform;

    public void Show(Sprite sprite, Vector3 position)
    {
        // The trigger fires before the duplicate check, so showing the same sprite again replays
        // the animation without reassigning anything.
        animator.SetTrigger("start");
        if (imageDisplay.gameObject.activeInHierarchy && imageDisplay.sprite == sprite)
            return;
        gameObject.SetActive(true);
        if (textDisplay != null)
            textDisplay.gameObject.SetActive(false);
        if (spineDisplay != null)
            spineDisplay.gameObject.SetActive(false);
        imageDisplay.gameObject.SetActive(true);
        imageDisplay.sprite = sprite;
        rectTransform.position = position;
        // Image and animation tooltips are 150 by 150, while text tooltips use a wider 500 by 100
        // box.
        rectTransform.sizeDelta = new Vector2(150, 150);
    }

    public void Show(string text, Vector3 position)
    {
        // Unlike the image variant, this sets no animator trigger, so repeating the same text
        // leaves the tooltip untouched.
        if (textDisplay.gameObject.activeInHierarchy && textDisplay.text == text)
            return;
        gameObject.SetActive(true);
        if (imageDisplay != null)
            imageDisplay.gameObject.SetActive(false);
        if (spineDisplay != null)
            spineDisplay.gameObject.SetActive(false);
        textDisplay.gameObject.SetActive(true);
        textDisplay.text = text;
        rectTransform.position = position;
        rectTransform.sizeDelta = new Vector2(500, 100);
    }
    
    public void ShowAnimation(int animationIndex, Vector3 position)
    {
        animator.SetTrigger("start");
        gameObject.SetActive(true);
        if (imageDisplay != null)
            imageDisplay.gameObject.SetActive(false);
        if (textDisplay != null)
            textDisplay.gameObject.SetActive(false);
        spineDisplay.gameObject.SetActive(true);
        // animationIndex counts into the skeleton's animations in their stored order and must be
        // below their count; the animation then loops on track 0.
        var animations = spineDisplay.skeletonDataAsset.GetSkeletonData(false).Animations.ToArray();
        spineDisplay.AnimationState.SetAnimation(0, animations[animationIndex], true);
        rectTransform.position = position;
        rectTransform.sizeDelta = new Vector2(150, 150);
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }
}

/*
 * Sets up a reusable button's label, click handler and sprite; the sprite arrives asynchronously
 * by name from AddressableManager.
 */
using RTLTMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class ButtonManager : MonoBehaviour
{
    [SerializeField]
    private Image image;

    [SerializeField]
    private Button button;

    [SerializeField]
    private RTLTextMeshPro label;

    public void Init(string text, SpritesName.Buttons spriteName, UnityAction onClick)
    {
        label.text = text;
        Singleton<AddressableManager>.Instance.LoadSprite(spriteName.ToString(),
            (sprite) => { image.sprite = sprite; });
        // Clearing the listeners first keeps a handler from an earlier Init from still firing.
        button.onClick.RemoveAllListeners();
        button.onClick.AddListener(onClick);
    }
}

/*
 * Static helpers that load a sprite by name through AddressableManager and assign it to a UI Image
 * or SpriteRenderer inside the load callback. The enum overloads use the enum member's name as the
 * key.
 */
using UnityEngine;
using UnityEngine.UI;

public class SpriteManager : MonoBehaviour
{
    public static void SetPrizeSprite(string name, Image image) => SetSprite(name, image);
    public static void SetPrizeSprite(SpritesName.Prizes name, Image image) => SetSprite(name.ToString(), image);
    public static void SetCuesSprite(SpritesName.Cues name, Image image) => SetSprite(name.ToString(), image);
    public static void SetCuesSprite(SpritesName.Cues name, SpriteRenderer image) => Singleton<AddressableManager>.Instance.LoadSprite(name.ToString(), sprite =>
    {
        image.sprite = sprite;
    });
    public static void SetAvatarSprite(SpritesName.Avatars name, Image image) => SetSprite(name.ToString(), image);
    /// <summary>
    /// The image is assigned when the callback runs, not when this call returns.
    /// </summary>
    static void SetSprite(string name, Image image) => Singleton<AddressableManager>.Instance.LoadSprite(name, sprite =>
    {
        image.sprite = sprite;
    });
	
}

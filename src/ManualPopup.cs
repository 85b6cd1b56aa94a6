/*
 * Opens without the base Show: it stores the data, activates, plays a swoosh and caches its
 * Animator.
 */
using UnityEngine;

public class ManualPopup : Popup
{
    public override void Show(Data data)
    {
        this.data = data;
        gameObject.SetActive(true);
        Singleton<Sounds>.Instance.PlaySound(AudioClips.Swoosh);
        animator = GetComponent<Animator>();
    }
}

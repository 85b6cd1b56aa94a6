/*
 * Drives a modal dialog. Show fills the title, message, button labels and button colors from a
 * Data object, activates the object and fires an animator trigger chosen by which buttons were
 * given. The button and overlay handlers run the stored callbacks and call Hide, which only starts
 * the hide animation and sound. ImmediateHide deactivates the object, raises OnHide and reports to
 * PopUpManager. Every handler reads the data field that Show stores, so Show must run first.
 */
using System;
using DG.Tweening;
using RTLTMPro;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(CanvasGroup))]
[RequireComponent(typeof(Animator))]
public class Popup : MonoBehaviour
{
    public Data data;
    /// <summary>
    /// Each value packs a color as 0xRRGGBB, which GetColor unpacks.
    /// </summary>
    public enum Colors
    {
        None = 0xFFFFFF, Green = 0x32DE55, Blue = 0x0092FF, Red = 0xFF1434, Yellow = 0xFFCE00
    }

    public enum Mode
    {
        SimplePopup,
        MaintenancePopup,
        RatingPopup,
        LevelupPopup,
        SelectAvatarPopup,
        SelectNamePopup,
        BoardPrizePopup,
        TermsPopup
    }

    #region Components

    [SerializeField] RTLTextMeshPro titleText, messageText;
    [SerializeField] Image acceptImage;
    [SerializeField] RTLTextMeshPro acceptText;
    [SerializeField] Image declineImage;
    [SerializeField] RTLTextMeshPro declineText;
    protected Animator animator;


    #endregion

    #region Events

    public event Action OnHide;

    #endregion
    public class Data
    {
        public Mode mode;
        public string message;
        public string title;
        public string accept;
        public Colors acceptColor = Colors.Green;
        public OnAccept onAccept;
        public delegate void OnAccept();
        public string decline;
        public Colors declineColor = Colors.Blue;
        public OnDecline onDecline;
        public delegate void OnDecline();

        /// <summary>
        /// closable decides whether an overlay click hides the popup; closeAfterClickButton decides
        /// whether either button hides it after running its callback.
        /// </summary>
        public bool closable = true;
        public bool closeAfterClickButton = true;
        public object metadata;
    }

    #region Operational Methods

    public virtual void Show(Data data)
    {
        if (data.message != null)
            messageText.text = data.message;

        if (data.title != null)
            titleText.text = data.title;

        if (acceptText != null)
            acceptText.text = data.accept ?? "ok_l".L();

        if (declineText != null)
            declineText.text = data.decline ?? "ok_l".L();

        if (acceptImage != null)
            acceptImage.color = GetColor(data.acceptColor);

        if (declineImage != null)
            declineImage.color = GetColor(data.declineColor);

        gameObject.SetActive(true);
        animator = GetComponent<Animator>();
        // This checks the raw Data, not the label fallbacks: "confirm" needs both accept and
        // decline set, and any other case gives "info".
        animator.SetTrigger(data.accept != null && data.decline != null ? "confirm" : "info");

        this.data = data;

        Singleton<Sounds>.Instance.PlaySound(AudioClips.Swoosh);
    }
    /// <summary>
    /// Splits the packed value by shifts, so Green 0x32DE55 gives r 50, g 222, b 85. Alpha is
    /// always 255.
    /// </summary>
    public static Color32 GetColor(Popup.Colors color)
    {
        var colorInt = (int)color;
        return new Color32{
            b = (byte)(colorInt & 0xFF),
            g = (byte)((colorInt >> 8) & 0xFF),
            r = (byte)((colorInt >> 16) & 0xFF),
            a = 255
            };
    }
    public void OnAccept(){
        // The callback runs before Hide, while the popup is still shown.
        data.onAccept?.Invoke();
        if (data.closeAfterClickButton)
            Hide();
    }
    public void OnDecline(){
        data.onDecline?.Invoke();
        if (data.closeAfterClickButton)
            Hide();
    }
    public void OnOverlayClick(){
        if (data.closable)
            Hide();
    }
    public virtual void Hide()
    {
        animator.SetTrigger("hide");
        Singleton<Sounds>.Instance.PlaySound(AudioClips.SwooshOut);
    }
    protected virtual void ImmediateHide()
    {
        gameObject.SetActive(false);
        OnHide?.Invoke();
        Singleton<PopUpManager>.Instance.HidePopup(this);
    }
    #endregion
}

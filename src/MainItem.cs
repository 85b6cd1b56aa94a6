/*
 * Sets up one main-menu entry in a Swiper from its Card. It chooses the label layout and badge,
 * and decides from play mode and tutorial progress whether the entry can be tapped. Entries that
 * cannot be tapped are dimmed to grey.
 */
using UnityEngine;
using UnityEngine.UI;

public class MainItem : SwipeItem
{
    [SerializeField] private Image image;
    [SerializeField] private GameObject arrow;
    [SerializeField] private RTLTMPro.RTLTextMeshPro title;
    [SerializeField] private RTLTMPro.RTLTextMeshPro towerTitle;
    [SerializeField] private RTLTMPro.RTLTextMeshPro towerMessage;
    [SerializeField] private Image badgeImage;
    [SerializeField] private RTLTMPro.RTLTextMeshPro badgeValueText;

    private Card data;

    private bool _interactable = true;

    public bool interactable
    {
        get { return _interactable; }
        private set
        {
            // Returns early when nothing changes, so the button and colors are written only when
            // the value flips.
            if (_interactable == value)
                return;

            _interactable = value;
            button.interactable = value;

            Color color = value ? Color.white : new Color(0.7f, 0.7f, 0.7f, 1f);
            title.color = color;
            badgeImage.color = color;
            badgeValueText.color = color;
        }
    }
    public override void Init(Swiper owner, int index, string id)
    {
        base.Init(owner, index, id);

        data = owner.dataProvider[index];
        // Offline, only the tutorials entry is usable. Online before tutorial step 20, only boards
        // is usable, and it shows the mentor. From step 20 on, the value set by any earlier Init
        // is kept.
        switch (GameData.playMode)
        {
            case PlayMode.Offline: interactable = data.id == "tutorials"; break;
            default: if (Prefs.tutorStep < 20)
                {
                    interactable = id == "boards";
                    if (interactable) Mentor.Show(Mentor.Figure.Smile, "tutor_welcome".L(), data.id, Mentor_onTapHandler);
                }break;
        }
        if (data.id == "towers")
        {
            title.text = "";
            towerTitle.text = "menu_towers_title".L();
            towerMessage.text = "menu_towers_message".L();
        }
        else
        {
            towerTitle.text = "";
            towerMessage.text = "";
            title.text = $"menu_{data.id}".L();
        }
        image.sprite = data.sprite;
        UpdateBadge();
    }
    void Mentor_onTapHandler(Mentor.Figure figure, object data)
    {
        arrow.SetActive(true);
    }
    public void UpdateBadge()
    {
        // The badge is hidden when the count is zero or less.
        badgeImage.gameObject.SetActive(data.badge > 0);
        badgeValueText.text = data.badge.N();
    }
}

/*
 * Renders one cue card: Init copies the cue's sprite, title, coin price and four power bars into
 * the widgets, sets the action button by ownership state, and rewires the Button to report clicks
 * to the caller's callback. A tutorial check then runs for shop cards only, letting just the first
 * card be clicked and pointed at while the tutorial is at step 22.
 */
using System;
using RTLTMPro;
using UnityEngine;
using UnityEngine.UI;

public class ShopCueTemplate : MonoBehaviour
{
    [SerializeField] private RTLTextMeshPro costText;
    [SerializeField] private RTLTextMeshPro buttonText;
    [SerializeField] private RTLTextMeshPro titleText;
    
    [SerializeField] private Image cueImage;
    [SerializeField] private Image iconImage;
    [SerializeField] private Image coinImage;
    [SerializeField] private GameObject badgeObject;
    [SerializeField] private Image forceFill;
    [SerializeField] private Image aimFill;
    [SerializeField] private Image timeFill;
    [SerializeField] private Image spinFill;

    [SerializeField] private GameObject tutorArrow;
    
    /// <summary>
    /// Found in Awake as the Image on buttonText's parent; Init and the interactable setter both
    /// write its color, so Awake must run before either.
    /// </summary>
    private Image buttonImage;
    private int index;
    private CueItem cueItem;
    private State state;
    private Action<int, CueItem, bool> onClickCallback;
    private bool _interactable = true;

    public bool interactable
    {
        get => _interactable;
        private set
        {
            // Returning on an unchanged value keeps the colors set by Init's state switch in place
            // until the tutorial check actually toggles the card.
            if (_interactable == value) return;
            
            _interactable = value;
            GetComponent<Button>().interactable = value;
            
            // Disabled cards are tinted to 70% gray rather than hidden.
            Color tint = value ? Color.white : new Color(0.7f,0.7f,0.7f,1.0f);
            buttonImage.color = tint;
            buttonText.color = tint;
            costText.color = tint;
            coinImage.color = tint;
        }
    }

    private void Awake()
    {
        buttonImage = buttonText.transform.parent.GetComponent<Image>();
    }

    public void Init(int index, CueItem cueItem, State state, Action<int, CueItem, bool> onClickCallback)
    {
        this.index = index;
        this.cueItem = cueItem;
        this.state = state;
        this.onClickCallback = onClickCallback;

        SpriteManager.SetCuesSprite(cueItem.sprite, cueImage);
        
        titleText.text = cueItem.powersData.idString.L();
        // Cards without a shop item keep the prefab's cost text; a shop item must carry a "coin"
        // cost key or the lookup throws.
        if(cueItem.shopItem != null)
            costText.text = cueItem.shopItem.costs["coin"].N();
        
        // Powers run on a 0 to 10 scale: a force of 7 fills 0.7 of the bar.
        forceFill.fillAmount = cueItem.powersData.force/10f;
        aimFill.fillAmount = cueItem.powersData.aim/10f;
        timeFill.fillAmount = cueItem.powersData.time/10f;
        spinFill.fillAmount = cueItem.powersData.spin/10f;

        switch (state)
        {
            case State.InHand:
                costText.gameObject.SetActive(false);
                buttonImage.color = Color.gray;
                buttonText.text = "cue_inuse".L();
                buttonText.alignment = TMPro.TextAlignmentOptions.Bottom;
                break;
            case State.Owned:
                costText.gameObject.SetActive(false);
                buttonImage.color = Color.white;
                buttonText.text = "cue_select".L();
                buttonText.alignment = TMPro.TextAlignmentOptions.Bottom;
                break;
            case State.InShop:
                costText.gameObject.SetActive(true);
                buttonImage.color = Color.white;
                buttonText.text = "shop_buy".L();
                buttonText.alignment = TMPro.TextAlignmentOptions.Top;
                break;
        }
        
        // Clearing first keeps a re-initialized card from firing the callback once per Init call.
        GetComponent<Button>().onClick.RemoveAllListeners();
        GetComponent<Button>().onClick.AddListener(OnClickHandler);

        // Step 0 only reads the stored tutorial step and never writes Prefs.
        UpdateTutorHints(0);
    }

    private void UpdateTutorHints(int step)
    {
        if(state != State.InShop) return;
        if (step > 0) Prefs.tutorStep = step;
        if (state == State.InShop)
        {
            // At step 22 only index 0 stays clickable; at any other step every shop card is
            // enabled.
            interactable = Prefs.tutorStep != 22 || index == 0;
            tutorArrow.SetActive(Prefs.tutorStep == 22 && index == 0);
        }
    }

    public class CueItem
    {
        public ShopItem shopItem;
        public CueStickPowerData powersData;
        public SpritesName.Cues sprite;

        public CueItem(ShopItem shopItem, CueStickPowerData powersData, SpritesName.Cues cueSprite)
        {
            this.shopItem = shopItem;
            this.powersData = powersData;
            this.sprite = cueSprite;
        }
    }

    public enum State
    {
        InHand,
        Owned,
        InShop,
        InGameSelected
    }

    private void OnClickHandler()
    {
        // This handler always passes false as the third argument.
        onClickCallback?.Invoke(index, cueItem, false);
    }
}

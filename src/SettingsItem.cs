/*
 * One settings row. In toggle mode the switch shows the inverse of the stored preference, and a
 * click flips both, so the stored value always stays the opposite of the switch.
 */
using System;
using UnityEngine;

public class SettingsItem : MonoBehaviour
{
    [SerializeField] UnityEngine.UI.Image iconImage;
    [SerializeField] RTLTMPro.RTLTextMeshPro titleText;
    [SerializeField] ToggleSwitch toggleSwitch;
    private Action<SettingsData, bool> onclick;
    SettingsData data;
    public void Init(SettingsData data, Action<SettingsData, bool> onclick)
    {
        this.data = data;
        this.onclick = onclick;

        toggleSwitch.gameObject.SetActive(data.isToggleMode);
        if(data.isToggleMode)
            toggleSwitch.toggle = ! data.type.GetPrefs();

        titleText.text = data.type.GetTitle();
        iconImage.sprite = data.icon;
    }

    public void OnClick()
    {
        if(data.isToggleMode)
        {
            toggleSwitch.toggle = ! toggleSwitch.toggle;
            data.type.SetPrefs(!toggleSwitch.toggle);
        }

        // Rows that are not in toggle mode still pass the hidden switch's current state.
        onclick?.Invoke(data, toggleSwitch.toggle);
    }
}

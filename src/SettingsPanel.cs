/*
 * Rebuilds one row per configured setting on each Open and handles clicks. The sound rows mute
 * when their switch is off, the link rows open the value from their type, and support opens a mail
 * draft.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class SettingsPanel : Page
{
    [SerializeField] List<SettingsData> settigsData;
    [SerializeField] SettingsItem itemTemplate;
    [SerializeField] Transform container;
    public override void Open(Data data = null)
    {
        base.Open(data);
        DestroyRows(container);
        
        for (var i = 0; i < settigsData.Count; i++)
            Instantiate(itemTemplate, container).Init(settigsData[i], OnItemClick);
    }

    void OnItemClick(SettingsData data, bool toggle)
    {
        switch (data.type)
        {
            case SettingsData.Type.SFX:
                // Switch on means unmuted, so the mute flag is the inverse of the switch.
                Singleton<Sounds>.Instance.MuteSound(!toggle);
                break;
            case SettingsData.Type.Music:
                Singleton<Sounds>.Instance.MuteMusic(!toggle);
                break;
            case SettingsData.Type.Terms:
                Application.OpenURL(data.type.GetValue());
                break;
            case SettingsData.Type.Instagram:
                Application.OpenURL(data.type.GetValue());
                break;
            case SettingsData.Type.Telegram:
                Application.OpenURL(data.type.GetValue());
                break;
            case SettingsData.Type.Support:
                // The type's value is used as the mail address, and the body carries the recent
                // log text.
                Application.OpenURL($"mailto:{data.type.GetValue()}?subject=support&body=" + WriteLogToFile._instance.LastLogs());
                break;
        }
    }
}

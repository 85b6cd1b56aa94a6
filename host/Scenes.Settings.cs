// The host's Menu scene, settings and tower: the settings entries and the rows' and buttons' wiring,
// the tower page's lives, buttons and steps.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

static partial class Scenes
{
    static partial void SettingsDetails(Transform ui)
    {
        var settings = ui.Find("SettingsPanel").GetComponent<SettingsPanel>();
        Build.Set(settings, "settigsData", Enum.GetValues(typeof(SettingsData.Type)).Cast<SettingsData.Type>().Select(type => new SettingsData
        {
            type = type,
            icon = new Sprite { name = type.GetName() },
            isToggleMode = type == SettingsData.Type.SFX || type == SettingsData.Type.Music
        }).ToList());
        var item = Build.Get<SettingsItem>(settings, "itemTemplate");
        Clicks(item.gameObject, item, "OnClick");

        var tower = ui.Find("TowerPanel").GetComponent<TowerPanel>();
        var lives = Build.Node("healthes", tower.transform);
        Build.Set(tower, "healthes", Enumerable.Range(0, 3).Select(i => Build.Node("health" + i, lives.transform, typeof(Image)).GetComponent<Image>()).ToList());
        var collect = Build.Get<GameObject>(tower, "continueButton");
        Clicks(collect, tower, "Collect");
        collect.SetActive(false);
        Clicks(Build.Get<GameObject>(tower, "exitButton"), tower, "Close");
        // A step's child 1 is the separator that the right-end step hides; the prize balloon, holding its text, comes after it.
        var step = Build.Get<TowerStepItem>(tower, "stepTemplate");
        Build.Node("separator", step.transform, typeof(Image)).transform.SetSiblingIndex(1);
        Within(step, "balloonImage", "prizeText");
    }

    /// <summary>A button on <paramref name="go"/> whose click calls <paramref name="method"/> of <paramref name="target"/>.</summary>
    static void Clicks(GameObject go, UnityEngine.Object target, string method) =>
        (go.GetComponent<Button>() ?? go.AddComponent<Button>()).onClick.AddPersistentListener(target, method);
}

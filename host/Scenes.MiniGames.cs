// The Menu scene's mini-games page: the cards with their counters and timers, the wheel of fortune
// (a common and a golden wheel, each with its slices, arrow, stopper and lights) and its prize panel.
using System.Linq;
using RTLTMPro;
using UnityEngine;
using UnityEngine.UI;

static partial class Scenes
{
    const int WheelSlices = 8;

    static partial void MiniGamesDetails(Transform ui)
    {
        var panel = ui.GetComponentInChildren<MiniGamesPanel>(true);
        // Each card shows its count or its timer: the page hides the holder of the one not shown.
        Within(panel, "wheelCard/counter", "availableCounterWheelOfFortune");
        Within(panel, "wheelCard/timer", "timerTextWheelOfFortune");
        Within(panel, "luckyShotCard/counter", "availableCounterLuckyShot");
        Within(panel, "luckyShotCard/timer", "timerTextLuckyShot");

        // The wheel opens in its own panel over the cards.
        var wheel = Within(panel, "wheelPanel", "wheelOfFortune").GetComponent<WheelOfFortune>();
        wheel.transform.parent.gameObject.SetActive(false);
        var wheels = new[] { "commonWheelRoot", "goldenWheelRoot" }.Select(root =>
        {
            var at = Build.Get<Transform>(wheel, root);
            var turning = Build.Node("wheel", at).transform;
            var items = Build.Node("items", turning).transform;
            for (var i = 0; i < WheelSlices; i++) Build.Node("item" + i, items, typeof(RTLTextMeshPro));
            return new
            {
                turning, items, arrow = Build.Node("arrow", at).transform, stopper = Build.Node("stopper", at).transform,
                purple = Build.Make<Image>("purpleLight", at), yellow = Build.Make<Image>("yellowLight", at), beneath = Build.Make<Image>("beneathLight", at),
                sprite = new Sprite { name = root.Replace("Root", "MiddleGround") }
            };
        }).ToArray();
        Build.Set(wheel, "wheelToRotate", wheels.Select(w => w.turning).ToArray());
        Build.Set(wheel, "ItemsContainer", wheels.Select(w => w.items).ToArray());
        Build.Set(wheel, "arrowRoot", wheels.Select(w => w.arrow).ToArray());
        Build.Set(wheel, "stopper", wheels.Select(w => w.stopper).ToArray());
        Build.Set(wheel, "wheelPurpleLight", wheels.Select(w => w.purple).ToArray());
        Build.Set(wheel, "wheelYellowLight", wheels.Select(w => w.yellow).ToArray());
        Build.Set(wheel, "wheelBeneathLight", wheels.Select(w => w.beneath).ToArray());
        Build.Set(wheel, "wheelMidleGroundSprite", wheels.Select(w => w.sprite).ToArray());
        Within(wheel, "commonWheelRoot/spinButton", "spinCounter");
        Within(wheel, "goldenWheelRoot/wheel", "goldenWheelOnArrowCoefCount");
        Within(wheel, "goldenWheelRoot/goldenSpinButton", "goldenWheelPriceCount");
        Build.Get<Transform>(wheel, "wheelSideEdge").gameObject.SetActive(false);

        // The prize panel: the won coins, and the button that doubles up with a rewarded ad.
        foreach (var field in new[] { "winPrizeText", "winPrizeButtonAd", "winPrizeAdText" }) Within(wheel, "winPrizePanel", field);
        Build.Get<Transform>(wheel, "winPrizePanel").gameObject.SetActive(false);
    }

    /// <summary>Moves the object of <paramref name="owner"/>'s field under the path (made as needed) below the owner.</summary>
    static Transform Within(Component owner, string path, string field)
    {
        var at = owner.transform;
        foreach (var name in path.Split('/')) at = at.Find(name) ?? Build.Node(name, at).transform;
        var value = Build.Get<object>(owner, field);
        var moved = value is GameObject go ? go.transform : ((Component)value).transform;
        moved.SetParent(at, false);
        return moved;
    }
}

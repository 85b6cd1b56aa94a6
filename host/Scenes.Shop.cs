// The Menu scene's shop and cue stick pages as the scene sets them: each page's own coin indicator and tab
// buttons, the cards' buttons (a cue card's action button holds its text), power bars that fill,
// and the waiting panels and tutorial arrows hidden until the pages show them.
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

static partial class Scenes
{
    static partial void ShopDetails(Transform ui)
    {
        var shop = ui.GetComponentInChildren<ShopPanel>(true);
        PageParts(shop, "coinsTab", "cuesTab");
        Build.Get<GameObject>(shop, "errorPanel").SetActive(false);
        var coin = Build.Get<ShopCoinTemplate>(shop, "coinItemtemplate");
        coin.gameObject.AddComponent<Button>();
        Build.Get<Component>(coin, "badgeText").transform.SetParent(Build.Get<GameObject>(coin, "badgeObject").transform, false);
        CueCard(Build.Get<ShopCueTemplate>(shop, "cueItemtemplate"));

        var cues = ui.GetComponentInChildren<CueStickPanel>(true);
        PageParts(cues, "ownedTab", "standardTab");
        Build.Get<GameObject>(cues, "tutorOverlay").SetActive(false);
        Build.Get<GameObject>(cues, "tutorArrow").SetActive(false);
        CueCard(Build.Get<ShopCueTemplate>(cues, "ownedCueItemtemplate"));
        CueCard(Build.Get<ShopCueTemplate>(cues, "cueItemtemplate"));
    }

    static void PageParts(Page page, params string[] tabs)
    {
        Build.Set(page, "coinIndicator", Build.Make<Indicator>("coinIndicator", page.transform));
        Build.Set(page, "tabs", tabs.Select(t => Build.Node(t, page.transform, typeof(Image), typeof(Button)).GetComponent<Button>()).ToArray());
        Build.Get<GameObject>(page, "waitingPanel").SetActive(false);
    }

    static void CueCard(ShopCueTemplate card)
    {
        card.gameObject.AddComponent<Button>();
        Build.Get<Component>(card, "buttonText").transform.SetParent(Build.Node("button", card.transform, typeof(Image)).transform, false);
        foreach (var bar in new[] { "forceFill", "aimFill", "timeFill", "spinFill" }) Build.Get<Image>(card, bar).type = Image.Type.Filled;
        Build.Get<GameObject>(card, "tutorArrow").SetActive(false);
    }
}

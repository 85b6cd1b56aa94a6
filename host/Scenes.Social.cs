// The Menu scene's social pages as the scene sets them up: the friends page's tabs, pages and lists, the
// ranking tabs (named after the server's leaderboards), the profile's prizes and cue card, the message box's
// row and buttons, the main page's counters, and the avatar popup's choices.
using System;
using System.Collections.Generic;
using System.Linq;
using RTLTMPro;
using UnityEngine;
using UnityEngine.UI;

static partial class Scenes
{
    static partial void SocialDetails(Transform ui)
    {
        var friends = ui.GetComponentInChildren<FriendsPanel>(true);
        var states = new[] { FriendAccount.State.Normal, FriendAccount.State.RequestPending, FriendAccount.State.Block };
        Build.Set(friends, "tabs", Tabs(friends, states.Select(s => s.ToString())));
        var pages = states.Select(s => Build.Node(s + "Page", friends.transform)).ToList();
        var searchBox = Build.Get<GameObject>(friends, "searchBox");
        Build.Node("input", searchBox.transform, typeof(TMPro.TMP_InputField));
        Build.Set(friends, "pages", pages.ToArray());
        Build.Set(friends, "lists", pages.Append(searchBox).Select(p => Build.Make<ListContainer>("list", p.transform)).ToArray());
        foreach (var list in friends.GetComponentsInChildren<ListContainer>(true)) list.errorFallback.SetActive(false);
        foreach (var page in pages) page.SetActive(false);

        var ranking = ui.GetComponentInChildren<RankingPanel>(true);
        Build.Set(ranking, "tabs", Tabs(ranking, new[] { "Main", "Weekly" }));
        var row = Build.Get<RankingItem>(ranking, "itemTemplate");
        Build.Set(row, "backgroundSprites", Sprites("RowOther", "RowMine"));
        Build.Set(row, "medalSprites", Sprites("MedalGold", "MedalSilver", "MedalBronze"));
        Build.Set(row, "scoreSprites", Sprites("Trophy", "Point"));

        var profile = ui.GetComponentInChildren<ProfilePanel>(true);
        var prizes = Build.Get<Transform>(profile, "prizeContainer");
        foreach (var prize in Sprites(Enum.GetNames(typeof(SpritesName.Prizes))))
            Build.Node(prize.name, prizes, typeof(Image)).GetComponent<Image>().sprite = prize;
        var cue = Build.Get<ShopCueTemplate>(profile, "selectedCueStick");
        CueCard(cue);
        Build.Get<Transform>(profile, "selectCueStickButton").SetParent(cue.transform, false);

        var box = ui.GetComponentInChildren<MessageBoxPanel>(true);
        var messageRow = Prefab(box, "messageRow", Build.Prefab<MessageRow>("messageRow"));
        Prefab(messageRow, "button", Build.Prefab<ButtonManager>("button"));

        var main = ui.GetComponentInChildren<MainPage>(true);
        foreach (var counter in new[] { "friendsPending", "messagesPending" })
        {
            var badge = Build.Node(counter + "Badge", main.transform);
            Build.Get<RTLTextMeshPro>(main, counter).transform.SetParent(badge.transform, false);
            badge.SetActive(false);
        }

        var avatarPopup = Resources.Load<UpdateProfilePopup>("Popups/" + Popup.Mode.SelectAvatarPopup).transform;
        if (avatarPopup.Find("avatars") != null) return;
        var avatars = Build.Node("avatars", avatarPopup).transform;
        foreach (SpritesName.Avatars avatar in Enum.GetValues(typeof(SpritesName.Avatars)))
            Build.Node("avatar_" + (int)avatar, avatars, typeof(Image), typeof(Button)).GetComponent<Image>().sprite = new Sprite { name = avatar.ToString() };
    }

    /// <summary>Tab buttons under a "tabs" object, each named as given and labelled by a child text.</summary>
    static Button[] Tabs(Component page, IEnumerable<string> names)
    {
        var tabs = Build.Node("tabs", page.transform).transform;
        return names.Select(name =>
        {
            var tab = Build.Node(name, tabs, typeof(Button));
            Build.Node("label", tab.transform, typeof(RTLTextMeshPro));
            return tab.GetComponent<Button>();
        }).ToArray();
    }

    static List<Sprite> Sprites(params string[] names) => names.Select(name => new Sprite { name = name }).ToList();

    /// <summary>Puts a prefab in place of the child that the automatic wiring made for a row's field.</summary>
    static T Prefab<T>(Component owner, string field, T prefab) where T : Component
    {
        UnityEngine.Object.DestroyImmediate(Build.Get<T>(owner, field).gameObject);
        Build.Set(owner, field, prefab);
        return prefab;
    }
}

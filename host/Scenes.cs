// The host's scenes and assets: what the Unity project's scenes, prefabs and asset folders hold,
// made from the game's classes. Art and sounds are blank placeholders named after what they stand for.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.EventSystems;
using UnityEngine.UI;

static partial class Scenes
{
    /// <summary>
    /// Values set by the caller that Option looks up by key each time MenuScene builds; a key that
    /// is absent falls back to the literal passed with it.
    /// </summary>
    public static Dictionary<string, string> Options = new Dictionary<string, string>();
    static string Option(string key, string fallback) => Options.TryGetValue(key, out var v) ? v : fallback;

    /// <summary>
    /// Assets are made and registered once, before the three scene builders are handed to Engine by
    /// name, so popups, sounds and sprites are in place first.
    /// </summary>
    public static void Register()
    {
        Assets();
        Engine.RegisterScene("SplashScreen", SplashScreenScene);
        Engine.RegisterScene("Menu", MenuScene);
        Engine.RegisterScene("Game", GameScene);
    }

    static void Assets()
    {
        // Every AudioClips member becomes a blank clip at Assets/Sounds/<member>.mp3 under the
        // Sounds label.
        foreach (AudioClips clip in Enum.GetValues(typeof(AudioClips)))
            Addressables.Register("Assets/Sounds/" + clip + ".mp3", new AudioClip { name = clip.ToString() }, "Sounds");
        // Each enum nested in SpritesName is a folder and each of its members a sprite, so a
        // member M of SpritesName.Avatars is found at Assets/Sprites/Avatars/M.png; nested types
        // that are not enums are skipped.
        foreach (var group in typeof(SpritesName).GetNestedTypes().Where(t => t.IsEnum))
            foreach (var name in Enum.GetNames(group))
                Addressables.Register("Assets/Sprites/" + group.Name + "/" + name + ".png", new Sprite { name = name }, "Sprites");
        Resources.Register("Sounds", ScriptableObject.CreateInstance<NamedAudioData>());

        var tooltip = Build.Prefab<Tooltip>("Tooltip");
        var skeleton = Build.Get<Spine.Unity.SkeletonGraphic>(tooltip, "spineDisplay");
        skeleton.skeletonDataAsset = ScriptableObject.CreateInstance<Spine.Unity.SkeletonDataAsset>();
        // The tooltip's skeleton gets twelve animations, emoji_0 to emoji_11, each one unit long.
        for (var i = 0; i < 12; i++) skeleton.skeletonDataAsset.skeletonData.Animations.Add(new Spine.Animation("emoji_" + i, 1));
        Addressables.Register("Assets/Prefabs/InGame/Tooltip.prefab", tooltip.gameObject, "Prefabs");

        // Every Popup.Mode gets a prefab named after it and loadable from Popups/<mode>; modes
        // without a class of their own get the plain Popup. The avatar and name popups share
        // UpdateProfilePopup, and only the avatar one has its type field set to 1, so the name one
        // keeps the field's default.
        foreach (Popup.Mode mode in Enum.GetValues(typeof(Popup.Mode)))
        {
            var type = mode switch
            {
                Popup.Mode.MaintenancePopup => typeof(MaintenancePopup),
                Popup.Mode.RatingPopup => typeof(RatingPopup),
                Popup.Mode.LevelupPopup => typeof(LevelupPopup),
                Popup.Mode.SelectAvatarPopup or Popup.Mode.SelectNamePopup => typeof(UpdateProfilePopup),
                Popup.Mode.BoardPrizePopup => typeof(BoardPrizePopup),
                Popup.Mode.TermsPopup => typeof(ManualPopup),
                _ => typeof(Popup)
            };
            var popup = Build.Prefab(type, mode.ToString());
            if (mode == Popup.Mode.SelectAvatarPopup) Build.Set(popup, "type", 1);
            if (mode == Popup.Mode.TermsPopup)
                foreach (var (field, text) in new[] { ("titleText", "Terms"), ("messageText", "By playing you accept our terms, found under Settings > Terms."), ("acceptText", "Accept"), ("declineText", "Decline") })
                    Build.Get<RTLTMPro.RTLTextMeshPro>(popup, field).text = text;
            Build.Animate(popup.gameObject);
            // SocialDetails later loads Popups/SelectAvatarPopup from here to add the avatar
            // choices, so this registration has to happen before MenuScene runs.
            Resources.Register("Popups/" + mode, popup.gameObject);
        }
    }

    /// <summary>
    /// Each call adds its own EventSystem at the scene root beside the canvas object, so a scene
    /// calls this once.
    /// </summary>
    static Transform Canvas(string name = "UI")
    {
        var ui = new GameObject(name, true);
        ui.AddComponent<Canvas>();
        new GameObject("EventSystem").AddComponent<EventSystem>();
        return ui.transform;
    }

    /// <summary>
    /// Shared is cleared first so lookups made while building this scene find none of the previous
    /// scene's components.
    /// </summary>
    static void SplashScreenScene()
    {
        Build.Shared.Clear();
        Build.Make<WriteLogToFile>(null);
        Build.Make<Sounds>(null);
        var splash = Build.Make<SplashScreen>(Canvas("SplashCanvas"));
        var dots = Build.Get<Transform>(splash, "dotsContainer");
        for (var i = 0; i < 3; i++) Build.Node("dot" + i, dots, typeof(Image));
    }

    /// <summary>
    /// MenuScene makes the pages in this order and casts the first made page to MainPage, so Main
    /// must stay the first entry; the same order becomes the navigator's page list.
    /// </summary>
    static readonly Dictionary<Page.Mode, Type> pages = new Dictionary<Page.Mode, Type>
    {
        [Page.Mode.Main] = typeof(MainPage), [Page.Mode.Board] = typeof(BoardPanel), [Page.Mode.MiniGames] = typeof(MiniGamesPanel),
        [Page.Mode.Friends] = typeof(FriendsPanel), [Page.Mode.Tower] = typeof(TowerPanel), [Page.Mode.Profile] = typeof(ProfilePanel),
        [Page.Mode.CueStick] = typeof(CueStickPanel), [Page.Mode.Ranking] = typeof(RankingPanel), [Page.Mode.Shop] = typeof(ShopPanel),
        [Page.Mode.MessageBox] = typeof(MessageBoxPanel), [Page.Mode.Settings] = typeof(SettingsPanel),
    };

    static void MenuScene()
    {
        Build.Shared.Clear();
        var config = Build.Make<NakamaConfig>(null);
        // The server option is parsed as a URI and split into scheme, host and port; a URI without
        // an explicit port gets the scheme's default, e.g. 80 for http.
        var server = new Uri(Option("server", "http://127.0.0.1:7350"));
        config.scheme = server.Scheme;
        config.host = server.Host;
        config.port = server.Port;
        config.serverKey = "defaultkey";
        var loading = Build.Make<Loading>(null);
        // The three version numbers default to 0 when their option is absent; a present value that
        // is not an integer makes int.Parse throw and stops the scene build.
        Build.Set(loading, "untilMaintain", int.Parse(Option("until-maintain", "0")));
        Build.Set(loading, "forceVersion", int.Parse(Option("force-version", "0")));
        Build.Set(loading, "noticeVersion", int.Parse(Option("notice-version", "0")));
        Build.Make<Messaging>(null);
        Build.Make<MainmenuEffects>(null);
        var ads = Build.Make<Ads>(null);
        Build.Set(ads, "sdkKeys", new List<Ads.SDKKey> { new Ads.SDKKey { sdk = Ads.SDK.Adivery, key = "adivery-app" }, new Ads.SDKKey { sdk = Ads.SDK.Google, key = "google-app" } });
        // Each of the two placements gets its three key fields set to the placement, a dash and
        // the field name, e.g. Rewarded-adiveryKey.
        Build.Set(ads, "initialAds", new[] { Ads.Placement.Interstitial, Ads.Placement.Rewarded }.Select(p =>
        {
            var ad = new Ads.Ad { placement = p };
            foreach (var key in new[] { "googleAndroidKey", "googleIOSKey", "adiveryKey" }) Build.Set(ad, key, p + "-" + key);
            return ad;
        }).ToList());

        var ui = Canvas();
        var navigator = ui.gameObject.AddComponent<Navigator>();
        Build.Bare("Header", ui, typeof(Header));
        var made = pages.Select(p => Build.Bare(p.Key + "Panel", ui, p.Value).GetComponent<Page>()).ToList();
        Build.Bare("Mentor", ui, typeof(Mentor)).SetActive(false);
        Build.Bare("NetworkHandlingPanel", ui, typeof(NetworkHandlingPanel));
        // Header and pages were made bare, with their fields unset; Wire fills them for every
        // component whose class lives in the game's assembly, and the hidden Mentor is included
        // because inactive children are searched too.
        foreach (var c in ui.GetComponentsInChildren<MonoBehaviour>(true).Where(c => c.GetType().Assembly == typeof(Game).Assembly).ToList()) Build.Wire(c);
        Build.Set(navigator, "pages", made);
        // Pages are hidden only after wiring and after the navigator has received its list.
        foreach (var page in made) page.gameObject.SetActive(false);

        var main = (MainPage)made[0];
        var swiper = Build.Get<Swiper>(main, "swiper");
        swiper.gameObject.AddComponent<Animator>().OnTrigger("close", "ImmediateClose");
        swiper.gameObject.SetActive(false);
        swiper.itemTemplate = Build.Prefab<MainItem>("itemTemplate");
        swiper.OnChanged.AddPersistentListener(main, nameof(MainPage.OnMenuSelect));
        swiper.dataProvider = new[] { "boards", "miniGames", "towers", "tutorials" }.Select(id => new Card { id = id, sprite = new Sprite { name = id } }).ToList();
        Build.Get<GameObject>(ui.GetComponentInChildren<NetworkHandlingPanel>(true), "friendlyMatchPanel").SetActive(false);
        Build.Animate(ui.gameObject);
        // The area details run last because they read, move and replace the objects that Wire put
        // in fields, and Within, Prefab and the others expect those fields filled.
        BoardDetails(ui); MiniGamesDetails(ui); ShopDetails(ui); SocialDetails(ui); SettingsDetails(ui);
    }

    // The scene's inspector values of the pages that the automatic wiring can't guess, one file an area.
    static partial void BoardDetails(Transform ui);
    static partial void MiniGamesDetails(Transform ui);
    static partial void ShopDetails(Transform ui);
    static partial void SocialDetails(Transform ui);
    static partial void SettingsDetails(Transform ui);
}

using System;
using System.Globalization;
using System.Threading.Tasks;
using Nakama.TinyJson;
using UnityEngine;

/// <summary>
/// The menu's start: loads the assets, hands the server settings to the connection and connects.
/// When connected (or sent to Offline mode) it opens the main page and fills the header.
/// </summary>
public class Loading : MonoBehaviour
{
    // The maintenance time (epoch seconds) and the versions that the build was given.
    [SerializeField] int untilMaintain, forceVersion, noticeVersion;

    async void Start()
    {
        // The menu starts online; the match just played no longer sets the mode.
        GameData.playMode = null;
        Analytics.Init();
        await Singleton<AddressableManager>.Instance.LoadAssets();
        // Lets every other Start of the scene subscribe to the connection's events first.
        await Task.Yield();

        var config = Singleton<NakamaConfig>.Instance;
        NakamaConnection.Instance.configs = new Configs
        {
            scheme = config.scheme,
            host = config.host,
            port = config.port,
            serverKey = config.serverKey,
            untilMaintain = untilMaintain,
            forceVersion = forceVersion,
            noticeVersion = noticeVersion,
            timezone = TimeZoneInfo.Local.Id,
            location = RegionInfo.CurrentRegion.TwoLetterISORegionName
        };
        NakamaConnection.Instance.OnConnect += OnNakamaConnect;
        await NakamaConnection.Instance.Connect();
    }

    // The variant (of GameAnalytics' remote configs) is looked up once a second until known.
    void Update()
    {
        Analytics.UpdateVariantIDs();
    }

    public async void OnNakamaConnect(bool firstConnection)
    {
        NakamaConnection.Instance.OnConnect -= OnNakamaConnect;

        if (GameData.playMode == PlayMode.Offline)
        {
            // Offline mode plays on the account and configs stored at the last sign-in.
            NakamaConnection.Instance.account = PlayerPrefs.GetString("account").FromJson<Account>();
            NakamaConnection.Instance.remoteConfigs = PlayerPrefs.GetString("remoteConfigs").FromJson<RemoteConfigs>();
            NakamaConnection.Instance.remoteConfigs.Init();
        }
        else
            // The main page counts the friend requests from this list.
            await NakamaConnection.Instance.FetchFriends();

        Navigator.instance.OpenPage(Page.Mode.Main);
        Navigator.instance.UpdateHeader();
    }
}

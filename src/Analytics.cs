/*
 * Sends game events to several analytics services: GameAnalytics, Firebase, AppMetrica, Metrix and
 * AppsFlyer. Extension methods map the Ads states and placements to GameAnalytics enums and turn
 * string dictionaries into Firebase parameters. Most public methods build a string dictionary of
 * fields, often adding wallet figures from the Nakama account, then call Design, which sends the
 * same event to GameAnalytics and AppMetrica. Funnel adds per-name counters kept in Prefs that
 * fire extra milestone events. UpdateVariantIDs resolves the tutorial variant from stored prefs or
 * remote config.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using GameAnalyticsSDK;
using ir.metrix.unity;
using Firebase.Analytics;
using GoogleMobileAds.Api;
using AppsFlyerSDK;

static public class AdsExtensions {
    /// <summary>
    /// Impression maps to RewardReceived, so Analytics.Ad treats each recorded impression as a
    /// reward; LoadFail and ShowFail share FailedShow, and Close, Paid and None fall to Undefined.
    /// </summary>
    public static GAAdAction GA (this Ads.State state) 
    {
        switch (state)
        {
            case Ads.State.Click: return GAAdAction.Clicked;
            case Ads.State.Load: return GAAdAction.Loaded;
            case Ads.State.Impression: return GAAdAction.RewardReceived;
            case Ads.State.Request: return GAAdAction.Request;
            case Ads.State.Show: return GAAdAction.Show;
            case Ads.State.LoadFail: 
            case Ads.State.ShowFail: return GAAdAction.FailedShow;

            default: return GAAdAction.Undefined;
        }
    }
    public static GAAdType GA (this Ads.Placement placement) 
    {
        switch (placement)
        {
            case Ads.Placement.Banner: return GAAdType.Banner;
            case Ads.Placement.Interstitial: return GAAdType.Interstitial;

            // Rewarded, and any other value, is reported as RewardedVideo.
            default: return GAAdType.RewardedVideo;
        }
    }
}
public static class AnalyticsExtensions {
    public static Parameter[] ToParams (this Dictionary<string, string> args) 
    {
        // Builds one Parameter per pair, in the dictionary's enumeration order.
        var pargs = new Parameter[args.Count];
        int i = 0;
        foreach (var pair in args)
        {
            pargs[i] = new Parameter(pair.Key, pair.Value);
            i++;
        }
        return pargs;
    }
}
internal class Analytics
{
	// 0 for unknown
	public static int variant = 0;

	/// <summary>
	/// Metrix event ids indexed by play number, for play starts and completions; empty strings mark
	/// numbers with no event, and Progress skips them.
	/// </summary>
	static Dictionary<GAProgressionStatus, string[]> metrixPlaysIDs = new Dictionary<GAProgressionStatus, string[]>{
		{GAProgressionStatus.Start, new string[]{"","rprfj","tpqss","cvljc","iyybc","","shwkc","","","lrfhk"}},
		{GAProgressionStatus.Complete, new string[]{"","ccgym","vkkov","epmpv","jordj","","yjezg","","","cuzlx"}}
	};
	static Dictionary<int, string> metrixLevelups = new Dictionary<int, string> {
		{2, "dbzfn"},
		{5, "xpudo"},
		{8, "rkmex"},
		{10, "zmdeq"},
		{15, "bjxjm"},
		{20, "xdilx"}
	};

	public static void Init () {
		GameAnalytics.Initialize ();

		if (Application.platform == RuntimePlatform.Android)
			Metrix.Initialize ("YOUR_METRIX_APP_ID");
	}
	/// <summary>
	/// Whole second of Time.time at the last UpdateVariantIDs pass, so the method does its work at
	/// most once per second.
	/// </summary>
	static int lastCheck = -1;
	static Dictionary<string, List<int>> funnelConfigs = new Dictionary<string, List<int>> {
		{"sessionStart", new List<int> {1}},
		{"has_purchase", new List<int> {1}},
		{"levelup", new List<int> {2, 4, 5, 6}}
	};
	
	public static void UpdateVariantIDs () 
	{
		int cycle = Mathf.FloorToInt(Time.time);
		if (cycle == lastCheck) 
			return;

		lastCheck = cycle;

		int prefVersion = PlayerPrefs.HasKey ("prefVersion") ? PlayerPrefs.GetInt("prefVersion") : 0;
		int curVersion = 100200;

		// A stored version that differs from curVersion forces variant 1 instead of reusing the
		// stored variant.
		if (prefVersion > 0 && prefVersion != curVersion) {
			variant = 1;
			return;
		}

		int preffVariant = PlayerPrefs.HasKey ("prefVariant") ? PlayerPrefs.GetInt ("prefVariant") : 0;
		if (preffVariant > 0) {
			variant = preffVariant;
			return;
		}

		// Update game analytics if ready
		if (!GameAnalytics.IsRemoteConfigsReady ())
			return;

		// The remote tut_camp value defaults to 1, and int.Parse throws if it is not an integer;
		// until remote configs are ready, variant keeps its value and a later call tries again.
		// Saving both prefs lets later sessions skip the remote lookup.
		string variantId = GameAnalytics.GetRemoteConfigsValueAsString ("tut_camp", "1");
		variant = int.Parse (variantId);
		PlayerPrefs.SetInt ("prefVariant", variant);
		PlayerPrefs.SetInt ("prefVersion", curVersion);
		Debug.Log ("variantId " + variantId + "variant " + variant + " version " + curVersion);
	}

	public static void SetCustomId (string id)
	{
		GameAnalytics.SetCustomId (id);
	}

	public enum GUIMode { Route, Click }
	public enum Page { MainPage, HeaderPanel, MiniGames, ShopPanel, CuePanel, CitySelectPanel, RateUsPopup }

	public static void GUI (GUIMode mode, Page page, string buttonName = "")
	{	
		// The event name joins mode and page with an underscore, for example Click_ShopPanel, and
		// carries the button name as a field.
		Design (string.Format ("{0}_{1}", mode, page), new Dictionary<string, string> {{ "button", buttonName }});

		// The shop panel also goes to AppsFlyer in either mode, and to Metrix on clicks.
		if(page == Page.ShopPanel)
		{
			if (mode == GUIMode.Click)
						Metrix.NewEvent("gnipe");
			AppsFlyer.sendEvent (string.Format ("{0}_{1}", mode, page), null);
		}
	}

    public static void Progress (string type, GameAnalyticsSDK.GAProgressionStatus status, int index, PlayMode mode)
	{
		string eventname = type;
		// Offline events carry only the type and the status.
		if (type != PlayMode.Offline.ToString().ToLower ()) {
			eventname = type + "_" + index;
			GameAnalytics.NewProgressionEvent (status, eventname, mode.ToString());

			eventname = type + ">";
			// Online indexes are bucketed for the design name: with type play, index 345 gives
			// play>300, 12 gives play>10, and 7 gives play_7. The status is appended after that,
			// as in play>300_start.
			if (index > 1000)
				index = Mathf.FloorToInt (index / 1000) * 1000;
			else if (index > 100)
				index = Mathf.FloorToInt (index / 100) * 100;
			else if (index > 10)
				index = Mathf.FloorToInt (index / 10) * 10;
			else
				eventname = type + "_";
			eventname += index;
		}

		eventname += "_" + status.ToString().ToLower();

        var design = new Dictionary<string, string>{{ "mode", mode.ToString()},{"board", GameData.selectedBoard?.order.ToString()} };
		Design (eventname, design);
        if(type=="play")AppsFlyer.sendEvent (eventname, new Dictionary<string, string>{{ "mode", mode.ToString()},{"board", GameData.selectedBoard.order.ToString()} });

        if(type=="play" && (status == GAProgressionStatus.Start ||status == GAProgressionStatus.Complete))
        {
            // Uses the bucketed index, so only play numbers below the array length of 10 can reach
            // Metrix.
            if(index < metrixPlaysIDs[status].Length && !string.IsNullOrEmpty(metrixPlaysIDs[status][index]))         
            Metrix.NewEvent(metrixPlaysIDs[status][index],design);   
        }
	}
    // Measures player level progress by levelups
    // Sends an analytics event by level
    public static void LevelUp (int index, Dictionary<string, int> rewards)
    {
        var args = new Dictionary<string, string> ();
        foreach (var r in rewards)
            args.Add (r.Key, r.Value.ToString ());

        var wallet = Singleton<NakamaConnection>.Instance.account.wallet;
        // Wallet fields are set by indexer, so they overwrite any reward that has the same key.
        args["player_coin"] = wallet["coin"].ToString();
        args["player_maxTrophy"] = wallet["maxTrophy"].ToString();
        args["player_matchs"] = wallet["matchs"].ToString();
        args["player_wins"] = wallet["wins"].ToString();
        
        // Levels 2 and 5 also go to AppsFlyer and Metrix.
        if (index == 2) {
            AppsFlyer.sendEvent(string.Format("levelup_{0}", index), null);
            Metrix.NewEvent("iqzhu", args);
        }
        if (index == 5) {
            AppsFlyer.sendEvent(string.Format("levelup_{0}", index), null);
            Metrix.NewEvent("sqhyd", args);
        }

        // With offset 1, the levelup milestones 2, 4, 5 and 6 are matched against the stored
        // counter plus one.
        Funnel("levelup", null, args, 1);
	}

	public static void Purchase (string currency, int count, string itemType, string itemId, string cartType)
	{
        float amount = count;
        // IRR is scaled down by one million, and GameAnalytics then gets the amount in hundredths,
        // so 25,000,000 IRR becomes 25 and is sent as 2500.
        if(currency=="IRR")
            amount = count / 1000000f;
		GameAnalytics.NewBusinessEvent (currency, Mathf.RoundToInt (amount * 100), itemType, itemId, cartType);

		var wallet = Singleton<NakamaConnection>.Instance.account.wallet;
		Dictionary<string, string> args = new Dictionary<string, string> ();
		args ["currency"] = currency;
		args ["amount"] = amount.ToString ();
		args ["itemType"] = itemType;
		args ["itemId"] = itemId;
		args ["cartType"] = cartType;
		args ["player_level"] = wallet["level"].ToString();
		args ["player_coin"] = wallet["coin"].ToString();
		args ["player_maxTrophy"] = wallet["maxTrophy"].ToString();
		args ["player_matchs"] = wallet["matchs"].ToString();
		args ["player_wins"] = wallet["wins"].ToString();
		AppsFlyer.sendEvent("af_purchase", args);
		AppsFlyer.sendEvent("has_purchase", args);
		Funnel("af-purchase-ir", null, args);
		Funnel("has_purchase", null);
		// Currencies other than USD and EUR go to Metrix as code 0.
		int metrixCurrency = 0;
		if(currency=="USD")metrixCurrency=1;
		else if(currency=="EUR")metrixCurrency=2;
        Metrix.NewRevenue("fxsnj", amount, metrixCurrency, itemId);

        Metrix.NewEvent("xpful", args);
	}
    public static void Ad(GAAdAction adAction, GAAdType adType, string adSdkName, string adPlacement, long duration) 
    {
        // GameAnalytics
        GameAnalytics.NewAdEvent(adAction, adType, adSdkName, adPlacement, duration);
        // Firebase
        var args = new Dictionary<string, string> ();
        args ["adAction"] = adAction.ToString();
        args ["adType"] = adType.ToString();
        args ["adSdkName"] = adSdkName;
        args ["adPlacement"] = adPlacement;
        args ["duration"] = duration.ToString();
        // Firebase gets the same fields under the name ad_ plus the placement text.
        FirebaseAnalytics.LogEvent("ad_"+adPlacement, args.ToParams());
        
		// Only RewardReceived, which Ads sends for impressions, also reaches AppsFlyer, the
		// rewarded-ad funnel and Metrix.
		if(adAction == GAAdAction.RewardReceived)
		{
			AppsFlyer.sendEvent("ad_"+adPlacement, args);
			Funnel("rewarded-ad", null, args);

			if(adType == GAAdType.RewardedVideo)
				Metrix.NewEvent("kzmrt", args);
			else if(adType == GAAdType.Interstitial)
				Metrix.NewEvent("dxgoe", args);
		}
    }
	public static void Design (string name, Dictionary<string, string> customFields)
	{
		Dictionary<string, object> extends = new Dictionary<string, object>();
		// A null field dictionary sends the event with no fields.
		if (customFields != null)
			foreach (var field in customFields)
				extends.Add (field.Key, field.Value);

		GameAnalytics.NewDesignEvent (name, extends);
		AppMetrica.Instance.ReportEvent (name, extends);
	}

	public static void Funnel (string type, string name = null, Dictionary<string, string> args = null, int offset = 0)
	{
		// The counter key is the type alone or type_name, but milestones are looked up by type
		// only.
		name = name == null ? type : type + "_" + name;
		int index = Prefs.Increase (name, 1);
		index += offset;
		// Only the first matching milestone emits name_index, such as has_purchase_1, and it is
		// sent before the plain event for name.
		if (funnelConfigs.ContainsKey (type))
			foreach (var c in funnelConfigs[type])
				if (c == index)
				{
					Design(string.Format("{0}_{1}", name, index),null);
					break;
				}
		Design (name, args);
	}
}

using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;

/// <summary>
/// Per store: the package name of the store's installer and the address of the game's page, to which
/// the Google Play address needs the application id appended.
/// </summary>
public class StoreData
{
    public string installer;
    public string downloadURL;

    public static readonly Dictionary<AppStore, StoreData> data = new Dictionary<AppStore, StoreData>
    {
        { AppStore.GooglePlay, new StoreData { installer = "com.android.vending", downloadURL = "https://play.google.com/store/apps/details?id=" } },
        { AppStore.Bazaar, new StoreData { installer = "com.farsitel.bazaar", downloadURL = "https://cafebazaar.ir/app/" + Application.identifier } },
        { AppStore.Myket, new StoreData { installer = "ir.mservices.market", downloadURL = "https://myket.ir/app/" + Application.identifier } }
    };

    /// <summary>
    /// The store that installed the game; Google Play when it is none of them.
    /// </summary>
    public static AppStore LoadStore()
    {
        foreach (var store in data)
        {
            if (store.Value.installer == Application.installerName)
                return store.Key;
        }
        return AppStore.GooglePlay;
    }
}

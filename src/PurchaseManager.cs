/*
 * Init registers each shop item that has a real-money cost as a consumable product and starts
 * Unity IAP, which answers through the IStoreListener methods; OnInitialized keeps the controller
 * that Purchase, GetPrice and GetCurrency depend on. Purchase holds one callback at a time,
 * answered by ProcessPurchase or OnPurchaseFailed, so a second purchase started before the first
 * answers replaces its callback. Verify is a separate call that sends the bought product's receipt
 * to the server.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Nakama.TinyJson;
using UnityEngine.Purchasing;

/// <summary>
/// Sells the shop's real-money items through the billing of the store the game came from (Unity
/// IAP), and has the server verify what was bought.
/// </summary>
public class PurchaseManager : IStoreListener
{
    /// <summary>
    /// The one instance holds the shared controller and callbacks for the whole game.
    /// </summary>
    public static readonly PurchaseManager instance = new PurchaseManager();

    /// <summary>
    /// Read once, when the instance is made; it picks the purchasing module and is the market name
    /// sent by Verify.
    /// </summary>
    public AppStore appStore { get; } = StoreData.LoadStore();

    IStoreController controller;
    Action<IAPResponse<bool>> onInit;
    Action<IAPResponse<Product>> onPurchase;

    public void Init(Action<IAPResponse<bool>> onInit)
    {
        this.onInit = onInit;
        var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance(appStore));
        foreach (var item in NakamaConnection.Instance.remoteConfigs.shop.items.Values)
        {
            // Only items priced in real money become store products, and as consumables they can
            // be bought again.
            if (item.costs.ContainsKey("real"))
                builder.AddProduct(item.id, ProductType.Consumable);
        }
        UnityPurchasing.Initialize(this, builder);
    }

    public void Purchase(string sku, Action<IAPResponse<Product>> onFinish)
    {
        // Before a successful initialization there is no controller, so the purchase fails at once
        // and its callback is not kept.
        if (controller == null)
        {
            onFinish?.Invoke(new IAPResponse<Product> { isSucceed = false });
            return;
        }

        onPurchase = onFinish;
        controller.InitiatePurchase(sku);
    }

    /// <summary>
    /// The server checks the receipt with the store and credits the purchase; 200 means credited.
    /// </summary>
    public async Task<Result<Dictionary<string, int>>> Verify(Product product)
    {
        var payload = new Dictionary<string, string>
        {
            { "market", appStore.ToString() },
            { "sku", product.definition.id },
            { "receipt", product.receipt }
        };
        var response = await NakamaConnection.Instance.RPC("purchase_verify", payload.ToJson());
        // A null RPC answer becomes a result with response -1, so callers get a failure code
        // instead of null.
        return response == null
            ? new Result<Dictionary<string, int>> { response = -1 }
            : response.Payload.FromJson<Result<Dictionary<string, int>>>();
    }

    /// <summary>
    /// The store's price for the item, or its price in the shop config when the store gives none.
    /// </summary>
    public string GetPrice(ShopItem item)
    {
        var product = controller?.products.WithID(item.id);
        // A store price of 0 or a missing product falls back to the config's real cost; the store
        // price is written in invariant culture.
        return product != null && product.metadata.localizedPrice > 0
            ? product.metadata.localizedPrice.ToString(System.Globalization.CultureInfo.InvariantCulture)
            : item.costs["real"].ToString();
    }

    public string GetCurrency(ShopItem item)
    {
        var product = controller?.products.WithID(item.id);
        // Without a currency code from the store, the locale's shop_currency text is shown.
        return product != null && !string.IsNullOrEmpty(product.metadata.isoCurrencyCode)
            ? product.metadata.isoCurrencyCode
            : "shop_currency".L();
    }

    #region IStoreListener

    public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {
        this.controller = controller;
        onInit?.Invoke(new IAPResponse<bool> { isSucceed = true, data = true });
    }

    public void OnInitializeFailed(InitializationFailureReason error)
    {
        // A failed start leaves controller null, so every later Purchase fails at once and
        // GetPrice and GetCurrency use the config.
        onInit?.Invoke(new IAPResponse<bool> { isSucceed = false, data = false });
    }

    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs purchaseEvent)
    {
        onPurchase?.Invoke(new IAPResponse<Product> { isSucceed = true, data = purchaseEvent.purchasedProduct });
        // Complete tells Unity IAP the transaction is finished once the callback returns; the
        // product handed to the callback carries the receipt that Verify sends.
        return PurchaseProcessingResult.Complete;
    }

    public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
    {
        onPurchase?.Invoke(new IAPResponse<Product> { isSucceed = false, data = product });
    }

    #endregion
}

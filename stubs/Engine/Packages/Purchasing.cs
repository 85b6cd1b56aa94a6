// Stand-in for Unity IAP (UnityEngine.Purchasing): the store's catalog from the configuration builder,
// initialization, and a billing that answers unpaid — a purchase fails with UserCancelled — unless a
// test sets UnityPurchasing.paid, when the purchase is processed with a receipt.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Purchasing
{
    public enum AppStore { NotSpecified, GooglePlay, Bazaar, Myket }
    public enum ProductType { Consumable, NonConsumable, Subscription }
    public enum PurchaseProcessingResult { Complete, Pending }
    public enum InitializationFailureReason { PurchasingUnavailable, NoProductsAvailable, AppNotKnown }
    public enum PurchaseFailureReason { PurchasingUnavailable, ExistingPurchasePending, ProductUnavailable, SignatureInvalid, UserCancelled, PaymentDeclined, DuplicateTransaction, Unknown }

    public class ProductDefinition
    {
        public string id { get; }
        public string storeSpecificId { get; }
        public ProductType type { get; }
        public ProductDefinition(string id, ProductType type) : this(id, id, type) { }
        public ProductDefinition(string id, string storeSpecificId, ProductType type) { this.id = id; this.storeSpecificId = storeSpecificId; this.type = type; }
    }

    /// <summary>What the store tells of a product; this store knows no prices.</summary>
    public class ProductMetadata
    {
        public decimal localizedPrice { get; internal set; }
        public string isoCurrencyCode { get; internal set; } = "";
    }

    public class Product
    {
        public ProductDefinition definition { get; }
        public ProductMetadata metadata { get; } = new ProductMetadata();
        public string receipt { get; internal set; }
        public string transactionID { get; internal set; }
        internal Product(ProductDefinition definition) { this.definition = definition; }
    }

    public class ProductCollection
    {
        public Product[] all { get; }
        internal ProductCollection(IEnumerable<Product> products) { all = products.ToArray(); }
        public Product WithID(string id) => all.FirstOrDefault(p => p.definition.id == id);
    }

    public class PurchaseEventArgs
    {
        public Product purchasedProduct { get; }
        internal PurchaseEventArgs(Product product) { purchasedProduct = product; }
    }

    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(Product product);
        void InitiatePurchase(string productId);
        void ConfirmPendingPurchase(Product product);
    }
    public interface IExtensionProvider { T GetExtension<T>() where T : class; }
    public interface IStoreListener
    {
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs purchaseEvent);
        void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason);
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
    }

    public class StandardPurchasingModule
    {
        public AppStore appStore { get; private set; }
        public static StandardPurchasingModule Instance() => Instance(AppStore.GooglePlay);
        public static StandardPurchasingModule Instance(AppStore store) => new StandardPurchasingModule { appStore = store };
    }

    public class ConfigurationBuilder
    {
        internal readonly List<ProductDefinition> products = new List<ProductDefinition>();
        internal StandardPurchasingModule module;
        public static ConfigurationBuilder Instance(StandardPurchasingModule module) => new ConfigurationBuilder { module = module };
        public ConfigurationBuilder AddProduct(string id, ProductType type) { products.Add(new ProductDefinition(id, type)); return this; }
    }

    public static class UnityPurchasing
    {
        /// <summary>The billing's answer: false (unpaid) unless a test sets it.</summary>
        public static bool paid;

        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            var store = new Store(listener, builder);
            // Initialization always ends in OnInitialized on a later pumped frame, even when the
            // builder holds no products. Unity reports OnInitializeFailed when no products are
            // available.
            Engine.Context.Post(_ => listener.OnInitialized(store, store), null);
        }

        sealed class Store : IStoreController, IExtensionProvider
        {
            readonly IStoreListener listener;
            readonly AppStore appStore;
            public ProductCollection products { get; }
            public Store(IStoreListener listener, ConfigurationBuilder builder)
            {
                this.listener = listener;
                appStore = builder.module?.appStore ?? AppStore.NotSpecified;
                products = new ProductCollection(builder.products.Select(d => new Product(d)));
            }
            public T GetExtension<T>() where T : class => this as T;
            public void InitiatePurchase(string productId) => InitiatePurchase(products.WithID(productId));
            public void InitiatePurchase(Product product)
            {
                Console.WriteLine($"[Billing] Purchase {product?.definition.id}: {(product == null ? "unknown product" : paid ? "paid" : "not paid")}");
                Engine.Context.Post(_ =>
                {
                    if (product == null) { listener.OnPurchaseFailed(null, PurchaseFailureReason.ProductUnavailable); return; }
                    if (!paid) { listener.OnPurchaseFailed(product, PurchaseFailureReason.UserCancelled); return; }
                    product.transactionID = Guid.NewGuid().ToString("N");
                    // The receipt's Payload is only the product's store-specific id, not the
                    // signed purchase data a real store returns.
                    product.receipt = Newtonsoft.Json.JsonConvert.SerializeObject(new { Store = appStore.ToString(), TransactionID = product.transactionID, Payload = product.definition.storeSpecificId });
                    // The listener's answer is ignored here, and ConfirmPendingPurchase does
                    // nothing. Unity keeps a purchase answered with Pending pending until it is
                    // confirmed; here nothing stays pending.
                    listener.ProcessPurchase(new PurchaseEventArgs(product));
                }, null);
            }
            public void ConfirmPendingPurchase(Product product) { }
        }
    }
}

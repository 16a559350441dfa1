// Stand-in for Unity IAP (UnityEngine.Purchasing), a billing service that is not rebuilt. It
// answers unpaid: initialization never succeeds by itself, so a purchase in a run ends in the
// game's "not initialized" branch. Only a test's own call (TestStore.Open) sets a store up; then
// products exist with the price the test gives and InitiatePurchase completes at once.
using System;
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
    public enum ProductType { Consumable, NonConsumable, Subscription }
    public enum PurchaseProcessingResult { Complete, Pending }
    public enum InitializationFailureReason { PurchasingUnavailable, NoProductsAvailable, AppNotKnown }
    public enum PurchaseFailureReason { PurchasingUnavailable, ExistingPurchasePending, ProductUnavailable, SignatureInvalid, UserCancelled, PaymentDeclined, DuplicateTransaction, Unknown }

    public interface IStoreListener
    {
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
        void OnPurchaseFailed(Product i, PurchaseFailureReason p);
    }

    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(Product product);
    }

    public interface IStoreExtension { }
    public interface IAppleExtensions : IStoreExtension
    {
        void RestoreTransactions(Action<bool> callback);
    }

    public interface IExtensionProvider
    {
        T GetExtension<T>() where T : IStoreExtension;
    }

    public class ProductDefinition
    {
        public string id;
        public string storeSpecificId;
        public ProductType type;
    }

    public class ProductMetadata
    {
        public string localizedPriceString = "";
        public string localizedTitle = "";
    }

    public class Product
    {
        public ProductDefinition definition;
        public ProductMetadata metadata = new ProductMetadata();
        public bool availableToPurchase;
    }

    public class ProductCollection
    {
        internal readonly List<Product> all = new List<Product>();
        public Product WithID(string id) { return all.Find(p => p.definition.id == id); }
    }

    public class PurchaseEventArgs
    {
        public Product purchasedProduct { get; private set; }
        internal PurchaseEventArgs(Product p) { purchasedProduct = p; }
    }

    public interface IPurchasingModule { }

    public class StandardPurchasingModule : IPurchasingModule
    {
        public static StandardPurchasingModule Instance() { return new StandardPurchasingModule(); }
    }

    public class ConfigurationBuilder
    {
        internal readonly List<ProductDefinition> products = new List<ProductDefinition>();
        public static ConfigurationBuilder Instance(IPurchasingModule module) { return new ConfigurationBuilder(); }
        public ConfigurationBuilder AddProduct(string id, ProductType type)
        {
            products.Add(new ProductDefinition { id = id, storeSpecificId = id, type = type });
            return this;
        }
    }

    public static class UnityPurchasing
    {
        internal static IStoreListener listener;
        internal static ConfigurationBuilder builder;

        /// <summary>Remembers the listener; no store answers, so it is never told that initialization succeeded.</summary>
        public static void Initialize(IStoreListener storeListener, ConfigurationBuilder configuration)
        {
            listener = storeListener;
            builder = configuration;
            Debug.Log("UnityPurchasing.Initialize: no store is available here");
        }
    }

    /// <summary>For tests only: a store that a test sets up by its own call.</summary>
    public static class TestStore
    {
        class Controller : IStoreController, IExtensionProvider, IAppleExtensions
        {
            readonly ProductCollection collection = new ProductCollection();
            public ProductCollection products { get { return collection; } }
            public void InitiatePurchase(Product product) { lastResult = UnityPurchasing.listener.ProcessPurchase(new PurchaseEventArgs(product)); }
            public T GetExtension<T>() where T : IStoreExtension { return this is T t ? t : default(T); }
            public void RestoreTransactions(Action<bool> callback) { callback(true); }
        }

        /// <summary>What ProcessPurchase answered for the last purchase.</summary>
        public static PurchaseProcessingResult? lastResult;

        /// <summary>Initializes the game's listener with the products it asked for, each at the given price.</summary>
        public static void Open(string price)
        {
            Controller c = new Controller();
            foreach (ProductDefinition d in UnityPurchasing.builder.products)
                c.products.all.Add(new Product { definition = d, availableToPurchase = true, metadata = new ProductMetadata { localizedPriceString = price, localizedTitle = d.id } });
            UnityPurchasing.listener.OnInitialized(c, c);
        }

        internal static void Reset() { lastResult = null; UnityPurchasing.listener = null; UnityPurchasing.builder = null; }
    }
}

// Stand-in for Unity IAP (UnityEngine.Purchasing): a store that takes no payment. Initialize hands the
// listener a controller holding the products the builder named (no price: the store here has none; the
// currency code is the machine's region's); every InitiatePurchase ends in the listener's OnPurchaseFailed
// with PaymentDeclined. Only a test may change that, with UnityPurchasing.PayNextPurchaseForTestsOnly.
// The listener is called at once, inside the call that caused it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace UnityEngine.Purchasing
{
    public enum ProductType { Consumable, NonConsumable, Subscription }
    public enum PurchaseFailureReason { PurchasingUnavailable, ExistingPurchasePending, ProductUnavailable, SignatureInvalid, UserCancelled, PaymentDeclined, DuplicateTransaction, Unknown }
    public enum InitializationFailureReason { PurchasingUnavailable, NoProductsAvailable, AppNotKnown }
    public enum PurchaseProcessingResult { Complete, Pending }

    public class ProductDefinition
    {
        public string id { get; private set; }
        public ProductType type { get; private set; }
        public ProductDefinition(string id, ProductType type) { this.id = id; this.type = type; }
    }

    public class ProductMetadata
    {
        public string localizedPriceString { get; internal set; } = "";
        public string isoCurrencyCode { get; internal set; } = "";
        public decimal localizedPrice { get; internal set; }
    }

    public class Product
    {
        public ProductDefinition definition { get; private set; }
        public ProductMetadata metadata { get; private set; }
        public bool availableToPurchase { get { return true; } }
        public string receipt { get; internal set; }
        public string transactionID { get; internal set; }
        public bool hasReceipt { get { return !string.IsNullOrEmpty(receipt); } }
        internal Product(ProductDefinition d, ProductMetadata m) { definition = d; metadata = m; }
    }

    public class ProductCollection
    {
        readonly List<Product> list;
        internal ProductCollection(List<Product> list) { this.list = list; }
        public Product[] all { get { return list.ToArray(); } }
        public Product WithID(string id) { return list.FirstOrDefault(p => p.definition.id == id); }
    }

    public class PurchaseEventArgs
    {
        public Product purchasedProduct { get; private set; }
        internal PurchaseEventArgs(Product p) { purchasedProduct = p; }
    }

    public interface IExtensionProvider { }
    public interface IPurchasingModule { }

    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(Product product);
        void InitiatePurchase(string productId);
        void InitiatePurchase(Product product, string payload);
        void ConfirmPendingPurchase(Product product);
    }

    public interface IStoreListener
    {
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
        void OnPurchaseFailed(Product i, PurchaseFailureReason p);
    }

    public class StandardPurchasingModule : IPurchasingModule
    {
        static readonly StandardPurchasingModule instance = new StandardPurchasingModule();
        public static StandardPurchasingModule Instance() { return instance; }
    }

    public class ConfigurationBuilder
    {
        internal readonly List<ProductDefinition> definitions = new List<ProductDefinition>();
        public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest) { return new ConfigurationBuilder(); }
        public ConfigurationBuilder AddProduct(string id, ProductType type)
        {
            definitions.Add(new ProductDefinition(id, type));
            return this;
        }
    }

    public static class UnityPurchasing
    {
        /// For tests only: when true, the next purchase is paid (ProcessPurchase gets a receipt); it then resets.
        public static bool PayNextPurchaseForTestsOnly;

        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            var currency = CurrencyCode();
            var products = builder.definitions.Select(d => new Product(d, new ProductMetadata { isoCurrencyCode = currency })).ToList();
            if (products.Count == 0) { listener.OnInitializeFailed(InitializationFailureReason.NoProductsAvailable); return; }
            listener.OnInitialized(new Controller(listener, new ProductCollection(products)), new Extensions());
        }

        static string CurrencyCode()
        {
            try { return RegionInfo.CurrentRegion.ISOCurrencySymbol; } catch (ArgumentException) { return ""; }
        }

        class Extensions : IExtensionProvider { }

        class Controller : IStoreController
        {
            readonly IStoreListener listener;
            readonly HashSet<Product> pending = new HashSet<Product>();
            public ProductCollection products { get; private set; }
            public Controller(IStoreListener l, ProductCollection p) { listener = l; products = p; }

            public void InitiatePurchase(string productId) { InitiatePurchase(products.WithID(productId)); }
            // the developer payload (the game passes the user's id) changes nothing here: still unpaid
            public void InitiatePurchase(Product product, string payload) { InitiatePurchase(product); }
            public void InitiatePurchase(Product product)
            {
                if (product == null) { listener.OnPurchaseFailed(null, PurchaseFailureReason.ProductUnavailable); return; }
                if (pending.Contains(product)) { listener.OnPurchaseFailed(product, PurchaseFailureReason.ExistingPurchasePending); return; }
                if (!PayNextPurchaseForTestsOnly) { listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined); return; }
                PayNextPurchaseForTestsOnly = false;
                product.transactionID = Guid.NewGuid().ToString("N");
                product.receipt = "{\"Store\":\"StandIn\",\"TransactionID\":\"" + product.transactionID + "\",\"Payload\":\"\"}";
                if (listener.ProcessPurchase(new PurchaseEventArgs(product)) == PurchaseProcessingResult.Pending) pending.Add(product);
            }
            public void ConfirmPendingPurchase(Product product) { pending.Remove(product); }
        }
    }
}

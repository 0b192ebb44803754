// Stand-in for Unity IAP (namespace UnityEngine.Purchasing): builder, products, store controller,
// listener callbacks and MiniJson. There is no store behind it: products are known but have no
// price (localizedPrice 0, empty localizedPriceString and currency), and every purchase is
// declined (OnPurchaseFailed with PaymentDeclined). Store answers arrive on the next frame, as a
// real store's do. Only a test can make a purchase succeed, through UnityPurchasing.TestCompletePurchase.
using System;
using System.Collections.Generic;
using System.Text.Json;

namespace UnityEngine.Purchasing
{
    public enum ProductType { Consumable, NonConsumable, Subscription }
    public enum PurchaseProcessingResult { Complete, Pending }
    public enum PurchaseFailureReason { PurchasingUnavailable, ExistingPurchasePending, ProductUnavailable, SignatureInvalid, UserCancelled, PaymentDeclined, DuplicateTransaction, Unknown }
    public enum InitializationFailureReason { PurchasingUnavailable, NoProductsAvailable, AppNotKnown }

    public interface IPurchasingModule { }
    public interface IExtensionProvider { }

    public interface IStoreListener
    {
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
        void OnPurchaseFailed(Product product, PurchaseFailureReason reason);
    }

    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(Product product);
    }

    public class StandardPurchasingModule : IPurchasingModule
    {
        static StandardPurchasingModule instance;
        public static StandardPurchasingModule Instance() { return instance ?? (instance = new StandardPurchasingModule()); }
    }

    public class ConfigurationBuilder
    {
        internal readonly List<ProductDefinition> products = new List<ProductDefinition>();

        public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest)
        {
            // The modules passed in are ignored here, unlike Unity IAP, which builds the
            // configuration from them; every call gives a new, empty builder.
            return new ConfigurationBuilder();
        }

        public ConfigurationBuilder AddProduct(string id, ProductType type)
        {
            products.RemoveAll(p => p.id == id);
            products.Add(new ProductDefinition(id, type));
            return this;
        }
    }

    public class ProductDefinition
    {
        public string id { get; private set; }
        public string storeSpecificId { get; private set; }
        public ProductType type { get; private set; }

        public ProductDefinition(string id, ProductType type) { this.id = storeSpecificId = id; this.type = type; }
    }

    public class ProductMetadata
    {
        public decimal localizedPrice { get; internal set; }
        public string localizedPriceString { get; internal set; } = "";
        public string isoCurrencyCode { get; internal set; } = "";
    }

    public class Product
    {
        public ProductDefinition definition { get; private set; }
        public ProductMetadata metadata { get; private set; }
        public bool availableToPurchase { get; internal set; }
        public string receipt { get; internal set; }
        public string transactionID { get; internal set; }
        public bool hasReceipt { get { return !string.IsNullOrEmpty(receipt); } }

        internal Product(ProductDefinition definition)
        {
            this.definition = definition;
            metadata = new ProductMetadata();
            // Every product is marked available to purchase, whereas in Unity IAP this flag comes
            // from the store's answer for that product.
            availableToPurchase = true;
        }
    }

    public class ProductCollection
    {
        public Product[] all { get; private set; }

        internal ProductCollection(Product[] products) { all = products; }

        public Product WithID(string id)
        {
            foreach (var p in all) if (p.definition.id == id || p.definition.storeSpecificId == id) return p;
            return null;
        }
    }

    public class PurchaseEventArgs
    {
        public Product purchasedProduct { get; private set; }
        internal PurchaseEventArgs(Product product) { purchasedProduct = product; }
    }

    public static class UnityPurchasing
    {
        static IStoreListener listener;
        static StoreController controller;

        class StoreController : IStoreController, IExtensionProvider
        {
            public ProductCollection products { get; set; }

            public void InitiatePurchase(Product product)
            {
                Debug.Log("IAP: purchase of '" + product.definition.id + "' declined: no payment (stand-in store)");
                var l = listener;
                NextFrame.Run(() => l.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined));
            }
        }

        public static void Initialize(IStoreListener storeListener, ConfigurationBuilder builder)
        {
            listener = storeListener;
            var defs = builder.products;
            if (defs.Count == 0)
            {
                NextFrame.Run(() => storeListener.OnInitializeFailed(InitializationFailureReason.NoProductsAvailable));
                return;
            }
            // With at least one product added, initialization always succeeds here, since there is
            // no store to reach; Unity IAP can instead report failures such as
            // PurchasingUnavailable or AppNotKnown.
            var c = new StoreController { products = new ProductCollection(defs.ConvertAll(d => new Product(d)).ToArray()) };
            controller = c;
            NextFrame.Run(() => storeListener.OnInitialized(c, c));
        }

        /// <summary>
        /// Stand-in for tests only: completes a purchase of the product as if paid, giving it a
        /// receipt, and calls the listener's ProcessPurchase at once.
        /// </summary>
        public static PurchaseProcessingResult TestCompletePurchase(string productId)
        {
            var product = controller == null ? null : controller.products.WithID(productId);
            if (product == null) throw new InvalidOperationException("IAP not initialized or unknown product " + productId);
            product.transactionID = Guid.NewGuid().ToString("N");
            string payload = JsonSerializer.Serialize(new Dictionary<string, string>
            {
                { "json", JsonSerializer.Serialize(new Dictionary<string, string> { { "productId", productId }, { "orderId", product.transactionID } }) },
                { "signature", "" }
            });
            product.receipt = JsonSerializer.Serialize(new Dictionary<string, string>
            {
                { "Store", "TestStore" }, { "TransactionID", product.transactionID }, { "Payload", payload }
            });
            return listener.ProcessPurchase(new PurchaseEventArgs(product));
        }

        /// <summary>Stand-in: forgets the listener and controller (for tests).</summary>
        public static void Reset() { listener = null; controller = null; }
    }

    /// <summary>Unity IAP's JSON helper: JsonDecode gives Dictionary&lt;string, object&gt;, List&lt;object&gt;, string, double, bool or null.</summary>
    public class MiniJson
    {
        public static object JsonDecode(string json)
        {
            if (string.IsNullOrEmpty(json)) return null;
            try
            {
                using (var doc = JsonDocument.Parse(json)) return Convert(doc.RootElement);
            }
            catch (JsonException) { return null; }
        }

        static object Convert(JsonElement e)
        {
            switch (e.ValueKind)
            {
                case JsonValueKind.Object:
                    var d = new Dictionary<string, object>();
                    foreach (var p in e.EnumerateObject()) d[p.Name] = Convert(p.Value);
                    return d;
                case JsonValueKind.Array:
                    var l = new List<object>();
                    foreach (var i in e.EnumerateArray()) l.Add(Convert(i));
                    return l;
                case JsonValueKind.String: return e.GetString();
                case JsonValueKind.Number: return e.GetDouble();
                case JsonValueKind.True: return true;
                case JsonValueKind.False: return false;
                default: return null;
            }
        }
    }

    /// <summary>Runs store answers on the next frame, from a hidden behaviour kept across scene loads.</summary>
    internal class NextFrame : MonoBehaviour
    {
        static NextFrame runner;

        internal static void Run(Action action)
        {
            if (runner == null)
            {
                var go = new GameObject("IAP store (stand-in)");
                DontDestroyOnLoad(go);
                runner = go.AddComponent<NextFrame>();
            }
            runner.StartCoroutine(After(action));
        }

        static System.Collections.IEnumerator After(Action action)
        {
            yield return null;
            action();
        }
    }
}

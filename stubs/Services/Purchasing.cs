// Stand-in for Unity IAP's codeless API (UnityEngine.Purchasing): the store initialises with no receipts and never completes a purchase.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.Purchasing
{
    public enum ProductType { Consumable, NonConsumable, Subscription }

    public enum PurchaseFailureReason
    {
        PurchasingUnavailable, ExistingPurchasePending, ProductUnavailable, SignatureInvalid, UserCancelled,
        PaymentDeclined, DuplicateTransaction, Unknown,
    }

    public class ProductDefinition
    {
        public string id { get; private set; }
        public string storeSpecificId { get; private set; }
        public ProductType type { get; private set; }
        public bool enabled => true;
        public ProductDefinition(string id, ProductType type) : this(id, id, type) { }
        public ProductDefinition(string id, string storeSpecificId, ProductType type) { this.id = id; this.storeSpecificId = storeSpecificId; this.type = type; }
    }

    public class ProductMetadata
    {
        public string localizedPriceString { get; internal set; } = "";
        public string localizedTitle { get; internal set; } = "";
        public string localizedDescription { get; internal set; } = "";
        public string isoCurrencyCode { get; internal set; } = "";
        public decimal localizedPrice { get; internal set; }
    }

    public class Product
    {
        internal Product(ProductDefinition definition) { this.definition = definition; }
        public ProductDefinition definition { get; }
        public ProductMetadata metadata { get; } = new ProductMetadata();
        public bool availableToPurchase => true;
        public bool hasReceipt => receipt != null;
        /// <summary>Never set by the stand-in (no purchase completes); only a test may give one, by reflection.</summary>
        public string receipt { get; private set; }
        public string transactionID => null;
    }

    /// <summary>The codeless IAP component: registers with the store while enabled and hears purchase results.</summary>
    public class IAPListener : MonoBehaviour
    {
        [Serializable] public class OnPurchaseCompletedEvent : UnityEvent<Product> { }
        [Serializable] public class OnPurchaseFailedEvent : UnityEvent<Product, PurchaseFailureReason> { }

        public bool consumePurchase = true;
        public bool dontDestroyOnLoad = true;
        public OnPurchaseCompletedEvent onPurchaseComplete;
        public OnPurchaseFailedEvent onPurchaseFailed;

        void OnEnable()
        {
            if (dontDestroyOnLoad) DontDestroyOnLoad(gameObject);
            CodelessIAPStoreListener.Instance.AddListener(this);
        }

        void OnDisable() => CodelessIAPStoreListener.Instance.RemoveListener(this);
    }

    public class CodelessIAPStoreListener
    {
        static CodelessIAPStoreListener instance;
        readonly Dictionary<string, Product> products = new Dictionary<string, Product>();
        readonly List<IAPListener> listeners = new List<IAPListener>();

        /// <summary>Host setting: whether the store has finished initialising (it has, unless the host says otherwise).</summary>
        public static bool initializationComplete { get; set; } = true;
        public static CodelessIAPStoreListener Instance => instance ??= new CodelessIAPStoreListener();

        public Product GetProduct(string productID)
        {
            if (string.IsNullOrEmpty(productID)) return null;
            if (!products.TryGetValue(productID, out Product p)) products[productID] = p = new Product(new ProductDefinition(productID, ProductType.NonConsumable));
            return p;
        }

        public bool HasProductInCatalog(string productID) => !string.IsNullOrEmpty(productID);
        public void AddListener(IAPListener listener) { if (!listeners.Contains(listener)) listeners.Add(listener); }
        public void RemoveListener(IAPListener listener) => listeners.Remove(listener);

        /// <summary>No payment is taken: every purchase fails on the next frame as cancelled by the user.</summary>
        public void InitiatePurchase(string productID, string developerPayload = "")
        {
            Product product = GetProduct(productID);
            NextFrame.Post(() =>
            {
                foreach (IAPListener l in listeners.ToArray())
                    if (l) l.onPurchaseFailed?.Invoke(product, PurchaseFailureReason.UserCancelled);
            });
        }
    }
}

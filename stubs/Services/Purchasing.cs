// Stand-in for Unity IAP's codeless API (UnityEngine.Purchasing): the store is ready at once, holds no receipts and
// never completes a purchase: each one the game starts fails as cancelled.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.Purchasing
{
    public enum PurchaseFailureReason { UserCancelled }

    public class ProductDefinition
    {
        public string id { get; }
        public ProductDefinition(string id) => this.id = id;
    }

    public class Product
    {
        internal Product(string id) => definition = new ProductDefinition(id);
        public ProductDefinition definition { get; }
        public bool hasReceipt => receipt != null;
        /// <summary>Never set by the stand-in (no purchase completes); only a test may give one, by reflection.</summary>
        public string receipt { get; private set; }
    }

    /// <summary>The codeless IAP component: hears the store's purchase results while enabled.</summary>
    public class IAPListener : MonoBehaviour
    {
        [Serializable] public class OnPurchaseCompletedEvent : UnityEvent<Product> { }
        [Serializable] public class OnPurchaseFailedEvent : UnityEvent<Product, PurchaseFailureReason> { }

        public bool dontDestroyOnLoad = true;
        public OnPurchaseCompletedEvent onPurchaseComplete;
        public OnPurchaseFailedEvent onPurchaseFailed;

        void OnEnable()
        {
            if (dontDestroyOnLoad) DontDestroyOnLoad(gameObject);
            CodelessIAPStoreListener.Instance.listeners.Add(this);
        }

        void OnDisable() => CodelessIAPStoreListener.Instance.listeners.Remove(this);
    }

    public class CodelessIAPStoreListener
    {
        static CodelessIAPStoreListener instance;
        readonly Dictionary<string, Product> products = new Dictionary<string, Product>();
        internal readonly List<IAPListener> listeners = new List<IAPListener>();

        public static bool initializationComplete => true;
        public static CodelessIAPStoreListener Instance => instance ??= new CodelessIAPStoreListener();

        /// <summary>The store's product of that id, the same object each time.</summary>
        public Product GetProduct(string productID)
        {
            if (!products.TryGetValue(productID, out Product p)) products[productID] = p = new Product(productID);
            return p;
        }

        /// <summary>No payment is taken: the purchase fails on the next frame, as cancelled by the user.</summary>
        public void InitiatePurchase(string productID)
        {
            Product product = GetProduct(productID);
            NextFrame.Post(() =>
            {
                foreach (IAPListener l in listeners.ToArray())
                    if (l) l.onPurchaseFailed.Invoke(product, PurchaseFailureReason.UserCancelled);
            });
        }
    }
}

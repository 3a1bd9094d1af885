// Stand-in for Unity IAP (UnityEngine.Purchasing) and, in the namespace Stores, the stand-in's own store.
// Billing is not rebuilt: every product the builder added is on sale, a purchase answers unpaid unless a
// test sets Store.pays, and restoring finds nothing.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;

namespace UnityEngine.Purchasing
{
    public enum ProductType
    {
        Consumable,
        NonConsumable
    }

    public enum PurchaseProcessingResult
    {
        Complete
    }

    public enum PurchaseFailureReason
    {
        ProductUnavailable,
        PaymentDeclined
    }

    public enum InitializationFailureReason
    {
        PurchasingUnavailable
    }

    public class ProductDefinition
    {
        public string id { get; internal set; }
        public string storeSpecificId { get; internal set; }
    }

    public class Product
    {
        public ProductDefinition definition { get; internal set; }
        public bool availableToPurchase { get; internal set; }
    }

    public class PurchaseEventArgs
    {
        public Product purchasedProduct { get; internal set; }
    }

    public class ProductCollection
    {
        internal readonly Dictionary<string, Product> products = new Dictionary<string, Product>();

        public Product WithID(string id) => products.TryGetValue(id, out var product) ? product : null;
    }

    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(Product product);
    }

    public interface IStoreExtension
    {
    }

    public interface IAppleExtensions : IStoreExtension
    {
        void RestoreTransactions(Action<bool> callback);
    }

    public interface IExtensionProvider
    {
        T GetExtension<T>() where T : IStoreExtension;
    }

    public interface IStoreListener
    {
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args);
        void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason);
    }

    public interface IPurchasingModule
    {
    }

    public class StandardPurchasingModule : IPurchasingModule
    {
        public static StandardPurchasingModule Instance() => new StandardPurchasingModule();
    }

    /// <summary>Each id is added once, whatever it is added again with.</summary>
    public class ConfigurationBuilder
    {
        internal readonly Dictionary<string, ProductType> products = new Dictionary<string, ProductType>();

        public static ConfigurationBuilder Instance(IPurchasingModule module) => new ConfigurationBuilder();

        public ConfigurationBuilder AddProduct(string id, ProductType type)
        {
            products[id] = type;
            return this;
        }
    }

    public static class UnityPurchasing
    {
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            var store = new Stores.Store(listener, builder.products.Keys);
            // OnInitialized is called before Initialize returns, where Unity IAP calls back later,
            // once the store has answered.
            listener.OnInitialized(store, store);
        }
    }
}

namespace Stores
{
    public class Store : IStoreController, IExtensionProvider, IAppleExtensions
    {
        /// <summary>Unpaid unless a test sets it.</summary>
        public static bool pays;
        readonly IStoreListener listener;

        internal Store(IStoreListener listener, IEnumerable<string> ids)
        {
            this.listener = listener;
            foreach (var id in ids)
            {
                products.products[id] = new Product
                {
                    definition = new ProductDefinition { id = id, storeSpecificId = id },
                    availableToPurchase = true
                };
            }
        }

        public ProductCollection products { get; } = new ProductCollection();

        public void InitiatePurchase(Product product)
        {
            if (pays)
            {
                // The result of ProcessPurchase is ignored, and the outcome reaches the listener
                // before InitiatePurchase returns, where Unity IAP reports it later.
                listener.ProcessPurchase(new PurchaseEventArgs { purchasedProduct = product });
            }
            else
            {
                listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
            }
        }

        public T GetExtension<T>() where T : IStoreExtension => (T)(object)this;

        public void RestoreTransactions(Action<bool> callback)
        {
            Debug.Log("RestoreTransactions: nothing to restore");
            callback(true);
        }
    }
}

// Stand-in for Unity IAP (UnityEngine.Purchasing): the types that the game's store listener (IAPUnityWrapper) is
// written against, with the members it reads. Nothing here reaches a store, and nothing here makes a product, a
// controller or a purchase: the game never initialises Unity IAP (its purchases go through the channel SDK, see
// stubs/GarleTraSDK), so the listener's callbacks are never called.
using System;

namespace UnityEngine.Purchasing {
    /// <summary>What a store calls back: initialised or not, a purchase to process, a purchase that failed.</summary>
    public interface IStoreListener {
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
        void OnPurchaseFailed(Product i, PurchaseFailureReason p);
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
    }

    public interface IStoreController {
        ProductCollection products { get; }
    }

    public interface IExtensionProvider {
        T GetExtension<T>();
    }

    public interface IAppleExtensions {
        /// <summary>Registers what runs for a purchase that waits for approval ("Ask to buy").</summary>
        void RegisterPurchaseDeferredListener(Action<Product> callback);
    }

    public class ProductCollection {
        public Product[] all { get; }
    }

    public class Product {
        public ProductDefinition definition { get; }
        public ProductMetadata metadata { get; }
        public bool availableToPurchase { get; }
        /// <summary>The store's receipt of a purchase, or null.</summary>
        public string receipt { get; }
    }

    public class ProductDefinition {
        public string id { get; }
    }

    public class ProductMetadata {
        public string localizedPriceString { get; }
        public string localizedTitle { get; }
        public string localizedDescription { get; }
        public string isoCurrencyCode { get; }
        public decimal localizedPrice { get; }
    }

    public class PurchaseEventArgs {
        public Product purchasedProduct { get; }
    }

    public enum PurchaseProcessingResult {
        Complete,
    }

    /// <summary>Why a purchase failed (the game reads no reason).</summary>
    public enum PurchaseFailureReason {
    }

    public enum InitializationFailureReason {
        PurchasingUnavailable,
        NoProductsAvailable,
        AppNotKnown,
    }
}

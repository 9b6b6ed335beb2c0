// Stand-in for the Unity IAP service (UnityEngine.Purchasing): the store lists the products that
// were added and answers every purchase unpaid (OnPurchaseFailed); it never calls ProcessPurchase.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Purchasing
{
    public enum ProductType { Consumable }
    public enum InitializationFailureReason { PurchasingUnavailable }
    public enum PurchaseProcessingResult { Complete, Pending }
    public enum PurchaseFailureReason { PaymentDeclined }

    public class ProductDefinition
    {
        public string id;
        public string storeSpecificId;
    }

    public class ProductMetadata
    {
        public string localizedPriceString;
    }

    public class Product
    {
        public ProductDefinition definition;
        /// <summary>
        /// Every product's price text is n/a; Unity IAP fills it in from the store.
        /// </summary>
        public ProductMetadata metadata = new ProductMetadata { localizedPriceString = "n/a" };
        public bool availableToPurchase = true;

        public Product(string _id) { definition = new ProductDefinition { id = _id, storeSpecificId = _id }; }
    }

    public class ProductCollection
    {
        public List<Product> all = new List<Product>();

        public Product WithID(string _id) => all.FirstOrDefault(p => p.definition.id == _id);
    }

    public class PurchaseEventArgs
    {
        public Product purchasedProduct;
    }

    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(Product _product);
    }

    public interface IExtensionProvider { }

    public interface IStoreListener
    {
        void OnInitialized(IStoreController _controller, IExtensionProvider _extensions);
        void OnInitializeFailed(InitializationFailureReason _error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs _args);
        void OnPurchaseFailed(Product _product, PurchaseFailureReason _reason);
    }

    public class StandardPurchasingModule
    {
        public static StandardPurchasingModule Instance() => new StandardPurchasingModule();
    }

    public class ConfigurationBuilder
    {
        internal ProductCollection products = new ProductCollection();

        public static ConfigurationBuilder Instance(StandardPurchasingModule _module) => new ConfigurationBuilder();

        /// <summary>
        /// The product type is dropped.
        /// </summary>
        public void AddProduct(string _id, ProductType _type) => products.all.Add(new Product(_id));
    }

    public static class UnityPurchasing
    {
        public static void Initialize(IStoreListener _listener, ConfigurationBuilder _builder)
        {
            // OnInitialized runs at once, inside Initialize; Unity IAP answers later, when the
            // store replies, or calls OnInitializeFailed.
            _listener.OnInitialized(new Store { listener = _listener, products = _builder.products }, new Store());
        }

        class Store : IStoreController, IExtensionProvider
        {
            public IStoreListener listener;
            public ProductCollection products { get; set; }

            public void InitiatePurchase(Product _product)
            {
                Debug.Log("[store] purchase of " + _product.definition.id + " not paid");
                listener.OnPurchaseFailed(_product, PurchaseFailureReason.PaymentDeclined);
            }
        }
    }
}

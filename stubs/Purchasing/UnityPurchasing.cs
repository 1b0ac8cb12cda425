// Stand-in for Unity IAP, UnityEngine.Purchasing (in-app billing, not rebuilt): Initialize hands the listener,
// on a later frame (UnityEngine.Engine.Post), a controller holding the configured products; a purchase is
// never paid here: InitiatePurchase answers OnPurchaseFailed (PaymentDeclined) on a later frame.
// Hooks (not Unity's): UnityPurchasing.ApprovePurchaseForTest(productId), which only a test calls, delivers an
// approved purchase to the listener's ProcessPurchase; UnityPurchasing.Reset() forgets the listener.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
	public enum ProductType { Consumable, NonConsumable, Subscription }
	public enum PurchaseProcessingResult { Complete, Pending }
	public enum InitializationFailureReason { PurchasingUnavailable, NoProductsAvailable, AppNotKnown }
	public enum PurchaseFailureReason
	{
		PurchasingUnavailable, ExistingPurchasePending, ProductUnavailable, SignatureInvalid,
		UserCancelled, PaymentDeclined, DuplicateTransaction, Unknown
	}

	public class AppleAppStore { public const string Name = "AppleAppStore"; }
	public class GooglePlay { public const string Name = "GooglePlay"; }

	// A product's id in each store: store name -> store-specific id.
	public class IDs : IEnumerable<KeyValuePair<string, string>>
	{
		readonly Dictionary<string, string> m_ids = new Dictionary<string, string>();

		public void Add(string id, params string[] stores)
		{
			foreach (string store in stores)
				m_ids[store] = id;
		}

		internal string ForStore(string store, string fallback)
		{
			string id;
			return m_ids.TryGetValue(store, out id) ? id : fallback;
		}

		public IEnumerator<KeyValuePair<string, string>> GetEnumerator() { return m_ids.GetEnumerator(); }
		IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
	}

	public interface IPurchasingModule { }

	// The device's store: this stand-in plays an Android phone, so Google Play.
	public class StandardPurchasingModule : IPurchasingModule
	{
		internal readonly string StoreName = GooglePlay.Name;

		public static StandardPurchasingModule Instance() { return new StandardPurchasingModule(); }
	}

	public class ConfigurationBuilder
	{
		internal readonly StandardPurchasingModule Module;
		internal readonly List<ProductDefinition> Products = new List<ProductDefinition>();

		ConfigurationBuilder(IPurchasingModule module)
		{
			Module = module as StandardPurchasingModule ?? StandardPurchasingModule.Instance();
		}

		public static ConfigurationBuilder Instance(IPurchasingModule module) { return new ConfigurationBuilder(module); }

		public ConfigurationBuilder AddProduct(string id, ProductType type, IDs storeIDs)
		{
			string storeId = storeIDs == null ? id : storeIDs.ForStore(Module.StoreName, id);
			Products.RemoveAll(p => p.id == id);
			Products.Add(new ProductDefinition(id, storeId, type));
			return this;
		}
	}

	public class ProductDefinition
	{
		internal ProductDefinition(string id, string storeSpecificId, ProductType type)
		{
			this.id = id;
			this.storeSpecificId = storeSpecificId;
			this.type = type;
		}

		public string id { get; private set; }
		public string storeSpecificId { get; private set; }
		public ProductType type { get; private set; }
	}

	/// <summary>
	/// Carries only its definition and availability here; Unity IAP's Product also has metadata,
	/// receipt and transactionID.
	/// </summary>
	public class Product
	{
		internal Product(ProductDefinition definition, bool availableToPurchase)
		{
			this.definition = definition;
			this.availableToPurchase = availableToPurchase;
		}

		public ProductDefinition definition { get; private set; }
		public bool availableToPurchase { get; private set; }
	}

	public class ProductCollection
	{
		readonly List<Product> m_products;

		internal ProductCollection(List<Product> products) { m_products = products; }

		public Product WithID(string id) { return m_products.Find(p => p.definition.id == id); }
	}

	public class PurchaseEventArgs
	{
		internal PurchaseEventArgs(Product purchasedProduct) { this.purchasedProduct = purchasedProduct; }

		public Product purchasedProduct { get; private set; }
	}

	public interface IStoreListener
	{
		void OnInitializeFailed(InitializationFailureReason error);
		PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
		void OnPurchaseFailed(Product i, PurchaseFailureReason p);
		void OnInitialized(IStoreController controller, IExtensionProvider extensions);
	}

	public interface IStoreController
	{
		ProductCollection products { get; }
		void InitiatePurchase(Product product);
	}

	// Store-specific extensions: none in this stand-in.
	public interface IExtensionProvider { }

	public static class UnityPurchasing
	{
		static readonly object s_lock = new object();
		static IStoreListener s_listener;
		static StoreController s_controller;

		public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
		{
			List<Product> products = new List<Product>();
			// Every configured product is marked available here, whereas in Unity IAP the store's
			// answer sets availableToPurchase.
			foreach (ProductDefinition definition in builder.Products)
				products.Add(new Product(definition, true));
			Engine.Post(() => {
				if (products.Count == 0) {
					listener.OnInitializeFailed(InitializationFailureReason.NoProductsAvailable);
					return;
				}
				StoreController controller = new StoreController(listener, new ProductCollection(products));
				lock (s_lock) {
					s_listener = listener;
					s_controller = controller;
				}
				listener.OnInitialized(controller, new ExtensionProvider());
			});
		}

		// Hook for tests only: the store approves a purchase of productId (a product not configured comes as an
		// unknown product); the listener's ProcessPurchase gets it on a later frame.
		public static void ApprovePurchaseForTest(string productId)
		{
			IStoreListener listener;
			Product product;
			lock (s_lock) {
				if (s_listener == null)
					throw new InvalidOperationException("UnityPurchasing is not initialized");
				listener = s_listener;
				product = s_controller.products.WithID(productId)
					?? new Product(new ProductDefinition(productId, productId, ProductType.Consumable), false);
			}
			// The value ProcessPurchase returns is dropped. A Pending answer is never confirmed or
			// delivered again, unlike Unity IAP, which keeps pending purchases until
			// ConfirmPendingPurchase.
			Engine.Post(() => listener.ProcessPurchase(new PurchaseEventArgs(product)));
		}

		// Hook for tests.
		public static void Reset()
		{
			lock (s_lock) {
				s_listener = null;
				s_controller = null;
			}
		}

		sealed class ExtensionProvider : IExtensionProvider { }

		sealed class StoreController : IStoreController
		{
			readonly IStoreListener m_listener;

			public StoreController(IStoreListener listener, ProductCollection products)
			{
				m_listener = listener;
				this.products = products;
			}

			public ProductCollection products { get; private set; }

			// No payment is ever made here.
			public void InitiatePurchase(Product product)
			{
				if (product == null) {
					Engine.Log("UnityPurchasing: trying to purchase a null product");
					return;
				}
				PurchaseFailureReason reason = product.availableToPurchase && products.WithID(product.definition.id) == product
					? PurchaseFailureReason.PaymentDeclined
					: PurchaseFailureReason.ProductUnavailable;
				Engine.Post(() => m_listener.OnPurchaseFailed(product, reason));
			}
		}
	}
}

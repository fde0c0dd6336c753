// Stand-in for Unity's Ads, Analytics and Purchasing services. Ads are supported and Show prints and answers
// through resultCallback; Analytics prints each event and its data; the store answers initialization on a later
// frame with the products the builder added, none paid for and priced with a placeholder, and answers every
// purchase unpaid. Only a test's own call to UnityPurchasing.CompletePurchase completes one.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Advertisements
{
	public enum ShowResult { Failed, Skipped, Finished }

	public class ShowOptions
	{
		public Action<ShowResult> resultCallback { get; set; }
	}

	public static class Advertisement
	{
		/// <summary>
		/// Always true here; in Unity it is true only on platforms that Unity Ads supports.
		/// </summary>
		public static bool isSupported { get { return true; } }

		public static void Initialize(string gameId, bool testMode) { Debug.Log("Ads initialized: " + gameId); }

		public static void Show(string placementId, ShowOptions options)
		{
			Debug.Log("Ad shown: " + placementId);
			// The callback runs at once, inside Show, and always with Finished; in Unity it runs
			// after the ad closes and can also report Skipped or Failed.
			options.resultCallback(ShowResult.Finished);
		}
	}
}

namespace UnityEngine.Analytics
{
	public static class Analytics
	{
		public static void CustomEvent(string customEventName) { CustomEvent(customEventName, null); }

		public static void CustomEvent(string customEventName, IDictionary<string, object> eventData)
		{
			string data = eventData == null ? string.Empty : " " + string.Join(", ", eventData.Select(p => p.Key + "=" + p.Value));
			Debug.Log("Analytics event: " + customEventName + data);
		}
	}
}

namespace UnityEngine.Purchasing
{
	public enum ProductType { Consumable, NonConsumable, Subscription }
	public enum InitializationFailureReason { PurchasingUnavailable, NoProductsAvailable, AppNotKnown }
	public enum PurchaseFailureReason { PurchasingUnavailable, UserCancelled, PaymentDeclined, Unknown }
	public enum PurchaseProcessingResult { Complete, Pending }

	public interface IPurchasingModule { }
	public interface IExtensionProvider { }

	public interface IStoreController
	{
		ProductCollection products { get; }
		void InitiatePurchase(string productId);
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
		public static StandardPurchasingModule Instance() { return new StandardPurchasingModule(); }
	}

	public class IDs : IEnumerable
	{
		Dictionary<string, string> ids = new Dictionary<string, string>();

		public void Add(string id, string store) { ids[store] = id; }

		public IEnumerator GetEnumerator() { return ids.GetEnumerator(); }
	}

	public class ProductMetadata
	{
		public string localizedPriceString { get; internal set; }
	}

	public class Product
	{
		public string id { get; internal set; }
		public bool hasReceipt { get; internal set; }
		public ProductMetadata metadata { get; internal set; }
	}

	public class ProductCollection
	{
		internal List<Product> all = new List<Product>();

		public Product WithID(string id) { return all.FirstOrDefault(p => p.id == id); }
	}

	public class PurchaseEventArgs
	{
		public Product purchasedProduct { get; internal set; }
	}

	public class ConfigurationBuilder
	{
		internal List<string> products = new List<string>();

		public static ConfigurationBuilder Instance(IPurchasingModule module) { return new ConfigurationBuilder(); }

		/// <summary>
		/// The product type and the per-store IDs are ignored here; Unity's builder keeps both as
		/// part of the product's definition.
		/// </summary>
		public ConfigurationBuilder AddProduct(string id, ProductType type, IDs storeIDs)
		{
			products.Add(id);
			return this;
		}
	}

	public static class UnityPurchasing
	{
		static Store store;

		public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
		{
			store = new Store(listener);
			foreach (string id in builder.products)
				store.products.all.Add(new Product { id = id, metadata = new ProductMetadata { localizedPriceString = "(placeholder price)" } });
			Store s = store;
			Engine.Later(() => listener.OnInitialized(s, new Extensions()));
		}

		/// <summary>For a test only: the store reports the product as paid for, as a real purchase would.</summary>
		public static void CompletePurchase(string productId)
		{
			Product p = store.products.WithID(productId);
			p.hasReceipt = true;
			store.listener.ProcessPurchase(new PurchaseEventArgs { purchasedProduct = p });
		}

		class Extensions : IExtensionProvider { }

		class Store : IStoreController
		{
			internal IStoreListener listener;

			public ProductCollection products { get; } = new ProductCollection();

			public Store(IStoreListener listener) { this.listener = listener; }

			public void InitiatePurchase(string productId)
			{
				Debug.Log("Store: purchase of " + productId + " not paid");
				Engine.Later(() => listener.OnPurchaseFailed(products.WithID(productId), PurchaseFailureReason.PaymentDeclined));
			}
		}
	}
}

// Stand-in for Unity IAP's store (UnityPurchasing, ConfigurationBuilder, StandardPurchasingModule, ProductCatalog): it answers unpaid.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace UnityEngine.Purchasing
{
	public class StandardPurchasingModule
	{
		static StandardPurchasingModule instance;
		public FakeStoreUIMode useFakeStoreUIMode;
		public AppStore appStore = AppStore.NotSpecified; // no app store on this machine
		public static StandardPurchasingModule Instance() { return instance ?? (instance = new StandardPurchasingModule()); }
	}

	public class ConfigurationBuilder
	{
		internal readonly List<ProductDefinition> products = new List<ProductDefinition>();
		public static ConfigurationBuilder Instance(StandardPurchasingModule module) { return new ConfigurationBuilder(); }
		public ConfigurationBuilder AddProduct(string id, ProductType type) { products.Add(new ProductDefinition(id, type)); return this; }
	}

	[Serializable]
	public class ProductCatalogItem
	{
		public string id;
		public ProductType type;
		public string price; // the store's price in dollars, shown as the localized price
	}

	// The products come from Resources/IAPProductCatalog.json ({"products":[{"id":..,"type":0,"price":"0.99"}]}) when present.
	[Serializable]
	public class ProductCatalog
	{
		public List<ProductCatalogItem> products = new List<ProductCatalogItem>();
		public ICollection<ProductCatalogItem> allProducts { get { return products; } }

		public static ProductCatalog LoadDefaultCatalog()
		{
			var asset = Resources.Load<TextAsset>("IAPProductCatalog");
			return asset == null ? new ProductCatalog() : JsonUtility.FromJson<ProductCatalog>(asset.text);
		}
	}

	public static class UnityPurchasing
	{
		static int approved;

		// A test's own call: the next purchase is paid. Without it every purchase is declined.
		public static void ApproveNextPurchase() { approved++; }

		public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
		{
			// Prices come from the catalog file, read as dollars, where the real store reports
			// each product's price from the store itself.
			var prices = ProductCatalog.LoadDefaultCatalog().products.Where(p => p.price != null).ToDictionary(p => p.id, p => decimal.Parse(p.price, System.Globalization.CultureInfo.InvariantCulture));
			var store = new Store(listener, builder.products.Select(d => new Product(d)));
			foreach (Product p in store.products.all.Where(p => prices.ContainsKey(p.definition.id)))
			{
				p.metadata.localizedPrice = prices[p.definition.id];
				p.metadata.localizedPriceString = "$" + p.metadata.localizedPrice.ToString(System.Globalization.CultureInfo.InvariantCulture);
				p.metadata.isoCurrencyCode = "USD";
			}
			// The listener hears of success at once, inside Initialize, with this one object as
			// both controller and extension provider; the real store answers later, once it has
			// retrieved the products.
			listener.OnInitialized(store, store);
		}

		class Store : IStoreController, IExtensionProvider
		{
			readonly IStoreListener listener;
			public ProductCollection products { get; }
			public Store(IStoreListener listener, IEnumerable<Product> all) { this.listener = listener; products = new ProductCollection(all); }

			public void InitiatePurchase(Product product)
			{
				if (product == null || approved == 0)
				{
					listener.OnPurchaseFailed(product, product == null ? PurchaseFailureReason.ProductUnavailable : PurchaseFailureReason.PaymentDeclined);
					return;
				}
				approved--;
				product.transactionID = Guid.NewGuid().ToString("N");
				string payload = JsonConvert.SerializeObject(new Dictionary<string, string> {
					{ "json", JsonConvert.SerializeObject(new Dictionary<string, string> { { "orderId", product.transactionID }, { "productId", product.definition.id } }) },
					{ "signature", "" } });
				product.receipt = JsonConvert.SerializeObject(new Dictionary<string, string> {
					{ "Store", "fake" }, { "TransactionID", product.transactionID }, { "Payload", payload } });
				listener.ProcessPurchase(new PurchaseEventArgs(product));
			}

			public void ConfirmPendingPurchase(Product product) { } // the stand-in keeps no pending transactions
			public T GetExtension<T>() where T : IStoreExtension { return default(T); }
		}
	}
}

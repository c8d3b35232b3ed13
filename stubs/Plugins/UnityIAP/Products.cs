// Stand-in for Unity IAP's product types (UnityEngine.Purchasing): plain data and the listener interfaces.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Purchasing
{
	/// <summary>
	/// Unity IAP's ProductType also has Subscription, and its FakeStoreUIMode also has
	/// DeveloperUser; these stubs have only the members shown.
	/// </summary>
	public enum ProductType { Consumable, NonConsumable }
	public enum AppStore { NotSpecified, GooglePlay, AppleAppStore }
	public enum FakeStoreUIMode { Default, StandardUser }
	public enum PurchaseFailureReason { ProductUnavailable, PaymentDeclined, Unknown }
	public enum PurchaseProcessingResult { Complete, Pending }
	public enum InitializationFailureReason { PurchasingUnavailable }

	public class ProductDefinition
	{
		public string id;
		public ProductType type;
		public ProductDefinition(string id, ProductType type) { this.id = id; this.type = type; }
	}

	public class ProductMetadata
	{
		public string localizedTitle = "";
		public string localizedPriceString = "";
		public decimal localizedPrice;
		public string isoCurrencyCode = "";
	}

	public class Product
	{
		public ProductDefinition definition;
		public ProductMetadata metadata = new ProductMetadata();
		public bool availableToPurchase = true;
		public string receipt;
		public string transactionID;
		public Product(ProductDefinition definition) { this.definition = definition; }
	}

	public class ProductCollection
	{
		public Product[] all;
		public ProductCollection(IEnumerable<Product> products) { all = products.ToArray(); }
		public Product WithID(string id) { return all.FirstOrDefault(p => p.definition.id == id); }
	}

	public class PurchaseEventArgs
	{
		public Product purchasedProduct;
		public PurchaseEventArgs(Product product) { purchasedProduct = product; }
	}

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
		void ConfirmPendingPurchase(Product product);
	}

	public interface IStoreExtension { }
	public interface IAppleExtensions : IStoreExtension { void RestoreTransactions(System.Action<bool> callback); }

	public interface IExtensionProvider
	{
		T GetExtension<T>() where T : IStoreExtension;
	}
}

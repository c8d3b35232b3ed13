// Stand-in for Unity IAP's receipt validation (UnityEngine.Purchasing.Security): the tangles hold no key, so every receipt is refused.
using System;

namespace UnityEngine.Purchasing.Security
{
	public class IAPSecurityException : Exception
	{
		public IAPSecurityException(string message) : base(message) { }
	}

	public static class GooglePlayTangle { public static byte[] Data() { return new byte[0]; } }
	public static class AppleTangle { public static byte[] Data() { return new byte[0]; } }

	public interface IPurchaseReceipt
	{
		string productID { get; }
		string transactionID { get; }
	}

	public class GooglePlayReceipt : IPurchaseReceipt { public string productID { get; set; } public string transactionID { get; set; } }
	public class AppleInAppPurchaseReceipt : IPurchaseReceipt { public string productID { get; set; } public string transactionID { get; set; } }
	public class UnityChannelReceipt : IPurchaseReceipt { public string productID { get; set; } public string transactionID { get; set; } }

	public class CrossPlatformValidator
	{
		public CrossPlatformValidator(byte[] googlePublicKey, byte[] appleRootCert, string appBundleId) { }

		// A receipt can only be trusted against the store's key, and the stand-in has none: every receipt is refused.
		public IPurchaseReceipt[] Validate(string unityIAPReceipt) { throw new IAPSecurityException("receipt refused: no store key"); }
	}
}

// Stand-in for the Tapjoy offerwall SDK (TapjoyUnity): it connects, but no placement has content unless a test sets Tapjoy.Fill.
using System;

namespace TapjoyUnity
{
	public static class Tapjoy
	{
		// A test's own switches: placements get content; the balance that the offerwall reports.
		public static bool Fill;
		public static int Balance;
		public static bool IsConnected { get; private set; }
		public static string UserID { get; private set; }
		public static event Action<string, int> OnGetCurrencyBalanceResponse;

		public static void Connect() { IsConnected = true; }
		public static void SetUserID(string userId) { UserID = userId; }
		public static void GetCurrencyBalance() { OnGetCurrencyBalanceResponse?.Invoke("Coins", Balance); }
	}

	public class TJPlacement
	{
		readonly string name;
		bool ready;
		public static event Action<TJPlacement> OnContentReady, OnContentShow, OnContentDismiss;

		TJPlacement(string name) { this.name = name; }
		public static TJPlacement CreatePlacement(string name) { return new TJPlacement(name); }
		public string GetName() { return name; }
		public bool IsContentReady() { return ready; }

		public void RequestContent()
		{
			ready = Tapjoy.IsConnected && Tapjoy.Fill;
			if (ready) OnContentReady?.Invoke(this);
		}

		public void ShowContent()
		{
			if (!ready) return;
			ready = false;
			OnContentShow?.Invoke(this);
			OnContentDismiss?.Invoke(this);
		}
	}
}

// Stand-in for the Facebook SDK (Facebook.Unity): it initialises, nobody is logged in, and login and graph calls fail.
using System;
using System.Collections.Generic;

namespace Facebook.Unity
{
	public delegate void InitDelegate();
	public delegate void HideUnityDelegate(bool isUnityShown);
	public delegate void FacebookDelegate<T>(T result) where T : IResult;
	public enum HttpMethod { GET, POST }

	public interface IResult
	{
		string Error { get; }
		bool Cancelled { get; }
		IDictionary<string, object> ResultDictionary { get; }
	}
	public interface ILoginResult : IResult { }
	public interface IGraphResult : IResult { }
	public interface IAccessTokenRefreshResult : IResult { }

	public static class Utilities
	{
		public static long TotalSeconds(DateTime dateTime)
		{
			return (long)(dateTime.ToUniversalTime() - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
		}
	}

	public static class FB
	{
		class Failed : ILoginResult, IGraphResult, IAccessTokenRefreshResult
		{
			public string Error { get { return "Not logged in to Facebook"; } }
			public bool Cancelled { get { return false; } }
			public IDictionary<string, object> ResultDictionary { get; } = new Dictionary<string, object>();
		}

		public static bool IsInitialized { get; private set; }
		public static bool IsLoggedIn { get { return false; } }

		public static void Init(InitDelegate onInitComplete, HideUnityDelegate onHideUnity, string authResponse)
		{
			IsInitialized = true;
			onInitComplete?.Invoke();
		}

		public static void ActivateApp() { }
		public static void LogInWithReadPermissions(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback) { callback?.Invoke(new Failed()); }
		public static void LogOut() { }
		public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback) { callback?.Invoke(new Failed()); }

		public static class Mobile
		{
			public static void RefreshCurrentAccessToken(FacebookDelegate<IAccessTokenRefreshResult> callback) { callback?.Invoke(new Failed()); }
		}
	}
}

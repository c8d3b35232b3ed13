// Stand-in for the Facebook SDK (Facebook.Unity): it initialises; nobody is logged in unless the host approves the next login, and
// login and graph calls fail while nobody is.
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
			public virtual string Error { get { return "Not logged in to Facebook"; } }
			public bool Cancelled { get { return false; } }
			public IDictionary<string, object> ResultDictionary { get; } = new Dictionary<string, object>();
		}

		// The logged-in user's answer: the graph's "/me" gives the user's id.
		class Succeeded : Failed
		{
			public Succeeded() { ResultDictionary["id"] = user; }
			public override string Error { get { return null; } }
		}

		static string approved, user;

		public static bool IsInitialized { get; private set; }
		public static bool IsLoggedIn { get { return user != null; } }

		// A test's or a run's own call: the next login succeeds as that Facebook user. Without it every login fails.
		public static void ApproveNextLogin(string userId) { approved = userId; }

		static Failed Answer() { return user == null ? new Failed() : new Succeeded(); }

		public static void Init(InitDelegate onInitComplete, HideUnityDelegate onHideUnity, string authResponse)
		{
			IsInitialized = true;
			onInitComplete?.Invoke();
		}

		public static void ActivateApp() { }
		public static void LogInWithReadPermissions(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
		{
			user = approved;
			approved = null;
			callback?.Invoke(Answer());
		}

		public static void LogOut() { user = null; }
		public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback) { callback?.Invoke(Answer()); }

		public static class Mobile
		{
			public static void RefreshCurrentAccessToken(FacebookDelegate<IAccessTokenRefreshResult> callback) { callback?.Invoke(Answer()); }
		}
	}
}

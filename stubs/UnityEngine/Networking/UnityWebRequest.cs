// Stand-in for Unity's UnityEngine.Networking.UnityWebRequest and WWW: a real HTTP request, sent when SendWebRequest is called.
using System;
using System.Collections.Generic;
using System.Net.Http;

namespace UnityEngine.Networking
{
	public class UnityWebRequest : IDisposable
	{
		static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
		readonly Dictionary<string, string> headers = new Dictionary<string, string>();
		public string url { get; set; }
		public string method { get; set; }
		public UploadHandler uploadHandler { get; set; }
		public DownloadHandler downloadHandler { get; set; }
		long responseCode;
		public bool isNetworkError { get; private set; }
		public bool isHttpError { get { return responseCode >= 400; } }

		public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }
		public void SetRequestHeader(string name, string value) { headers[name] = value; }

		/// <summary>
		/// Unlike Unity, this call blocks until the response and its body have been read, and the
		/// operation it returns is already complete.
		/// </summary>
		public UnityWebRequestAsyncOperation SendWebRequest()
		{
			try
			{
				var request = new HttpRequestMessage(new HttpMethod(method), url);
				if (uploadHandler != null) request.Content = new ByteArrayContent(uploadHandler.data);
				foreach (var h in headers)
					if (!request.Headers.TryAddWithoutValidation(h.Key, h.Value) && request.Content != null)
						request.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
				HttpResponseMessage response = client.SendAsync(request).GetAwaiter().GetResult();
				responseCode = (long)response.StatusCode;
				if (downloadHandler != null) downloadHandler.data = response.Content.ReadAsByteArrayAsync().GetAwaiter().GetResult();
			}
			catch (Exception e) when (e is HttpRequestException || e is InvalidOperationException || e is UriFormatException || e is ArgumentException || e is System.Threading.Tasks.TaskCanceledException)
			{
				isNetworkError = true;
			}
			var op = new UnityWebRequestAsyncOperation { webRequest = this };
			op.Complete();
			return op;
		}

		public void Dispose() { }
	}

	public class UnityWebRequestAsyncOperation : AsyncOperation
	{
		public UnityWebRequest webRequest { get; internal set; }
	}

	public class UploadHandler { public byte[] data { get; protected set; } }
	public class UploadHandlerRaw : UploadHandler { public UploadHandlerRaw(byte[] data) { this.data = data; } }

	public class DownloadHandler
	{
		public byte[] data { get; internal set; }
		public string text { get { return data == null ? null : System.Text.Encoding.UTF8.GetString(data); } }
	}

	public class DownloadHandlerBuffer : DownloadHandler { }
}

namespace UnityEngine
{
	public static class WWW
	{
		public static string EscapeURL(string s) { return Uri.EscapeDataString(s).Replace("%20", "+"); }
	}
}

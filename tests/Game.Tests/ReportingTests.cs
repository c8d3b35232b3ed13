/*
 * Builds an error popup whose report address comes from a Swrve resources file, then checks both
 * ways a report can go. A loopback TCP listener takes the place of the report address and reads
 * one HTTP request. An address on port 1 makes the post fail, so the report button copies the
 * report to the clipboard instead. Both report bodies are Base64 of UTF-8 text carrying ec= with
 * the version.
 */
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Game.Tests.Inspector;

namespace Game.Tests
{
	// Reporting an issue from a popup: the report is posted to the address Swrve names, or copied when it can't be sent.
	public class ReportingTests
	{
		public ReportingTests() { FrameLoop.Reset(); }

		static Text Label(string name) { return new GameObject(name).AddComponent<Text>(); }

		static ErrorReporting ReportPopup(string reportUrl)
		{
			// Written before SwrveComponent is added, so the report address is there from its
			// start.
			File.WriteAllText(Path.Combine(Application.persistentDataPath, "swrve_resources.json"), "{ \"ErrorHandling\": { \"BlockReportURL\": \"" + reportUrl + "\" } }");
			Add<SwrveComponent>("Swrve");
			Add<GameData>("GameData", "_pioneerTrophies", ScriptableObject.CreateInstance<PioneerTrophies>(), "_pioneerSkills", ScriptableObject.CreateInstance<PioneerSkills>());
			Add<InternetConnectionManager>("InternetConnectionManager");
			var additionalText = new GameObject("report text", typeof(CanvasGroup), typeof(Button)).AddComponent<Text>();
			Set(additionalText.gameObject.AddComponent<DisableableButton>(), "Images", new Image[0]);
			var popup = new GameObject("popup");
			Set(popup.AddComponent<PopupHandler>(), "TitleText", Label("title"), "PopupText", Label("text"), "OkButton", new GameObject("ok").AddComponent<Button>(),
				"OkButtonText", Label("ok text"), "AdditionalButton", new GameObject("report").AddComponent<Button>(), "AdditionalButtonText", additionalText);
			var reporting = popup.AddComponent<ErrorReporting>();
			// Seventy frames let the managers finish starting, including the connection check.
			FrameLoop.Run(70);
			return reporting;
		}

		[Fact]
		public async Task ReportIsPostedToTheReportAddress()
		{
			// Port 0 lets the system pick a free port, which is then read back from LocalEndpoint.
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			int port = ((IPEndPoint)listener.LocalEndpoint).Port;
			// The report address: answers 200 to one request and hands on its request line and body.
			Task<string> received = Task.Run(() =>
			{
				using (TcpClient client = listener.AcceptTcpClient())
				using (var reader = new StreamReader(client.GetStream()))
				{
					string requestLine = reader.ReadLine(), line;
					int length = 0;
					// Headers run up to the first empty line; 15 is the length of
					// "Content-Length:".
					while (!string.IsNullOrEmpty(line = reader.ReadLine()))
						if (line.StartsWith("Content-Length:")) length = int.Parse(line.Substring(15).Trim());
					var body = new char[length];
					// Read may return fewer characters than asked for, so it loops until the whole
					// body is in.
					for (int read = 0; read < length; ) read += reader.Read(body, read, length - read);
					byte[] ok = System.Text.Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: 0\r\nConnection: close\r\n\r\n");
					client.GetStream().Write(ok, 0, ok.Length);
					return requestLine + "\n" + System.Text.Encoding.UTF8.GetString(System.Convert.FromBase64String(new string(body)));
				}
			});
			ErrorReporting reporting = ReportPopup("http://127.0.0.1:" + port + "/report");
			Assert.True(InternetConnectionManager.Instance.isConnected());
			reporting.ReportIssue("0.100.0");
			FrameLoop.Step();
			// Waits at most five seconds, so a report that never arrives fails the test instead of
			// hanging it.
			bool done = await Task.WhenAny(received, Task.Delay(5000)) == received;
			listener.Stop();
			Assert.True(done);
			string request = await received;
			Assert.StartsWith("POST /report", request);
			Assert.Contains("ec=0.100.0", request);
			PopupHandler popup = reporting.GetComponent<PopupHandler>();
			Assert.Equal("REPORT SENT", popup.AdditionalButtonText.text);
			// A sent report leaves the button showing REPORT SENT and switched off.
			Assert.False(popup.AdditionalButtonText.GetComponent<DisableableButton>().GetState());
		}

		[Fact]
		public void ReportThatCannotBeSentIsCopiedToTheClipboard()
		{
			ErrorReporting reporting = ReportPopup("http://127.0.0.1:1/report");
			// The second argument reaches the report as det=.
			reporting.ReportIssue("0.100.0", "offline");
			FrameLoop.Step();
			PopupHandler popup = reporting.GetComponent<PopupHandler>();
			Assert.True(popup.AdditionalButton.interactable);
			popup.AdditionalButton.onClick.Invoke();
			string copied = System.Text.Encoding.UTF8.GetString(System.Convert.FromBase64String(GUIUtility.systemCopyBuffer));
			Assert.Contains("ec=0.100.0", copied);
			Assert.Contains("det=offline", copied);
		}
	}
}

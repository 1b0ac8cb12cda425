// The page's messages and the app's start, each through the scene the example builds.
using System.Diagnostics;
using System.IO;
using System.Linq;
using belvevik;
using UnityEngine;
using Vuforia;
using Xunit;

namespace Tests
{
	/// <summary>
	/// Most tests start a fresh app, send one kind of page message and check the scripts, the web
	/// view or the stored state that results.
	/// </summary>
	public class PageTests
	{
		[Fact]
		public void StartShowsTheSplashThenLoadsAndShowsThePage()
		{
			// Without the warm-up, the first frame still shows the splash. After 0.3 seconds the
			// page should be loaded and shown over a fully transparent background.
			var app = new App(warmUp: false);
			Engine.Frame();
			Assert.Contains("texture:Splashscreen-0", GUI.Drawn);
			app.Run(0.3f);
			Assert.Equal(Constants.WEB_UI_URL, app.WebView.Url);
			Assert.True(app.WebView.Shown);
			Assert.Equal(new Color(0, 0, 0, 0), app.WebView.BackgroundColor);
			Assert.Contains(GUI.Drawn, d => d.StartsWith("texture:Splashscreen-"));
		}

		[Fact]
		public void EveryMessageIsAcknowledged()
		{
			var app = new App();
			// An unknown path is acknowledged the same way as a known one.
			app.Send("uniwebview://navigationbar?command=hide", "uniwebview://nosuchpath");
			Assert.True(app.Has("_ack_callback(\"navigationbar\");"));
			Assert.True(app.Has("_ack_callback(\"nosuchpath\");"));
		}

		[Fact]
		public void CouponsAreLoadedListedDeletedAndKeptAcrossARestart()
		{
			var app = new App();
			// The first two loads share the id c1, so only one Tea coupon should be kept. The
			// first load's address values are URL-encoded.
			app.Send("uniwebview://coupon?command=load&CouponName=Tea&CouponGlobalId=c1&CouponImageURL=http%3A%2F%2Fx%2Ft.png&CouponActionURL=http%3A%2F%2Fx%2Fgo",
				"uniwebview://coupon?command=load&CouponName=Tea&CouponGlobalId=c1&CouponImageURL=i&CouponActionURL=a",
				"uniwebview://coupon?command=load&CouponName=Cake&CouponGlobalId=c2&CouponImageURL=i&CouponActionURL=a");
			// A new App over the same data folder checks that the coupons outlive a restart.
			app = new App(app.DataPath);
			app.Send("uniwebview://coupon?command=list&list_callback=onList");
			string list = app.WaitScript("onList(");
			Assert.Contains("\\\"CouponGlobalId\\\":\\\"c1\\\"", list);
			Assert.Contains("c2", list);
			// Splitting on the quoted name gives one more piece than there are occurrences, so a
			// length minus one of 1 means Tea is listed exactly once.
			Assert.Equal(1, list.Split("\\\"Tea\\\"").Length - 1);
			app.Send("uniwebview://coupon?command=delete&CouponGlobalId=c1", "uniwebview://coupon?command=list&list_callback=onList");
			// A count of 2 picks the list that came after the delete, not the first one.
			list = app.WaitScript("onList(", 2);
			Assert.DoesNotContain("c1", list);
			Assert.Contains("c2", list);
		}

		[Fact]
		public void LayoutTurnsTheScreen()
		{
			var app = new App();
			app.Send("uniwebview://layout?command=landscape");
			Assert.Equal(ScreenOrientation.LandscapeLeft, Screen.orientation);
			app.Send("uniwebview://layout?command=portrait");
			Assert.Equal(ScreenOrientation.Portrait, Screen.orientation);
		}

		[Fact]
		public void BrowserOffQuits()
		{
			var app = new App();
			app.Send("uniwebview://browser?command=on");
			Assert.True(Engine.Running);
			// Turning the browser off should stop the engine.
			app.Send("uniwebview://browser?command=off");
			Assert.False(Engine.Running);
		}

		[Fact]
		public void VersionAndVersionInfo()
		{
			var app = new App();
			app.Send("uniwebview://version?command=get&callback=onVersion", "uniwebview://version_info?callback=onInfo");
			// The version answer is already present right after Send, while version_info has to be
			// waited for.
			Assert.True(app.Has("onVersion(\"" + Constants.APPLICATION_VERSION + "\");"));
			string info = app.WaitScript("onInfo(");
			Assert.StartsWith("onInfo('{\\\"version\\\": \\\"" + Constants.APPLICATION_VERSION + "\\\",\\\"bundle\\\": \\\"" + Constants.BundleCodeVersion + "\\\",\\\"os_version\\\": \\\"Android: ", info);
		}

		[Fact]
		public void DebugTurnsWebContentsDebuggingOnAndOff()
		{
			var app = new App();
			app.Send("uniwebview://debug?command=on");
			Assert.True(UniWebView.WebContentsDebuggingEnabled);
			app.Send("uniwebview://debug?command=off");
			Assert.False(UniWebView.WebContentsDebuggingEnabled);
		}

		[Fact]
		public void TransparencySetsThePageBackground()
		{
			var app = new App();
			// Each channel is divided by 255: 255 gives 1, 0 gives 0 and 51 gives 0.2, with alpha
			// 1 when transparency is off.
			app.Send("uniwebview://transparency?command=off&R=255&G=0&B=51");
			Assert.Equal(new Color(1, 0, 0.2f, 1), app.WebView.BackgroundColor);
			// A channel that is not a number leaves the colour as it was, but the message is still
			// acknowledged.
			app.Send("uniwebview://transparency?command=off&R=red&G=0&B=0");
			Assert.Equal(new Color(1, 0, 0.2f, 1), app.WebView.BackgroundColor);
			Assert.True(app.Has("_ack_callback(\"transparency\");"));
			app.Send("uniwebview://transparency?command=on");
			Assert.Equal(new Color(0, 0, 0, 0), app.WebView.BackgroundColor);
		}

		[Fact]
		public void OpenExtAppOpensTheAddress()
		{
			var app = new App();
			// The command carries a URL-encoded address: %3A decodes to a colon and %2B to a plus
			// sign.
			app.Send("uniwebview://openextapp?command=tel%3A%2B380441234567");
			Assert.Equal("tel:+380441234567", Application.lastOpenedURL);
		}

		[Fact]
		public void LanguageSetChangesTheTextsOfACloudErrorBox()
		{
			var app = new App();
			// Value 1 should show the box in Ukrainian and value 2 in Russian. The first box is
			// closed before switching, so the second error opens a box of its own.
			app.Send("uniwebview://language?command=set&value=1");
			var cloud = Object.FindObjectOfType<CloudRecoBehaviour>();
			cloud.RaiseUpdateError(TargetFinder.UpdateState.UPDATE_ERROR_NO_NETWORK_CONNECTION);
			app.Run(0.1f);
			Assert.Contains("label:Мережа недоступна", GUI.Drawn);
			Assert.Contains("label:Перевірте підключення до інтернету.", GUI.Drawn);
			app.Send("uniwebview://messagebox?command=ok", "uniwebview://language?command=set&value=2");
			Assert.False(MessageBox.IsModalWindowOpened);
			cloud.RaiseUpdateError(TargetFinder.UpdateState.UPDATE_ERROR_REQUEST_TIMEOUT);
			app.Run(0.1f);
			Assert.Contains("label:Время запроса истекло", GUI.Drawn);
		}

		[Fact]
		public void PersistentWritesAndReadsButRefusesProtectedKeys()
		{
			var app = new App();
			// Writing InstallationID from the page must not change it. Reading it should still
			// give the app's own 36-character identifier, a missing key should read as an empty
			// string, and quotes in a stored value should come back escaped inside the callback.
			app.Send("uniwebview://persistent?command=write&key=nick&value=Olena",
				"uniwebview://persistent?command=write&key=InstallationID&value=forged",
				"uniwebview://persistent?command=read&key=nick&read_callback=onRead",
				"uniwebview://persistent?command=read&key=InstallationID&read_callback=onId",
				"uniwebview://persistent?command=read&key=missing&read_callback=onMissing",
				"uniwebview://persistent?command=write&key=motto&value=say%20%22hi%22",
				"uniwebview://persistent?command=read&key=motto&read_callback=onMotto");
			Assert.True(app.Has("onRead(\"Olena\");"));
			Assert.True(app.Has("onMotto(\"say \\\"hi\\\"\");"));
			string id = app.WaitScript("onId(");
			Assert.DoesNotContain("forged", id);
			Assert.Matches("^onId\\(\"[0-9a-f-]{36}\"\\);$", id);
			Assert.True(app.Has("onMissing(\"\");"));
		}

		[Fact]
		public void MessageBoxOkAndCancelRunTheBoxActions()
		{
			var app = new App();
			int ok = 0, cancel = 0;
			// Only the cancel action runs on cancel. The second box has no cancel action, and the
			// second OK finds no open box, so ok should reach only 1.
			MessageBox.Create("Title", "Text", () => ok++, () => cancel++);
			app.Run(0.1f);
			Assert.Contains("button:Cancel", GUI.Drawn);
			app.Send("uniwebview://messagebox?command=cancel");
			Assert.Equal((0, 1), (ok, cancel));
			Assert.False(MessageBox.IsModalWindowOpened);
			MessageBox.Create("Title", "Text", () => ok++);
			app.Send("uniwebview://messagebox?command=ok", "uniwebview://messagebox?command=ok");
			Assert.Equal((1, 1), (ok, cancel));
		}

		[Fact]
		public void GetInfoGivesTheInstallationIdKeptFromTheFirstStart()
		{
			// The identifier in PlayerPrefs is expected in the info script. Restarting over the
			// same data folder must give back the same identifier.
			var app = new App();
			app.Send("uniwebview://getinfo?info_callback=onInfo");
			string info = app.WaitScript("onInfo(");
			string id = PlayerPrefs.GetString(Persistent.INSTALLATION_ID);
			Assert.Matches("^[0-9a-f-]{36}$", id);
			Assert.Contains("\\\"InstallationID\\\" : \\\"" + id + "\\\"", info);
			app = new App(app.DataPath);
			app.Send("uniwebview://getinfo?info_callback=onInfo");
			Assert.Contains(id, app.WaitScript("onInfo("));
		}

		[Fact]
		public void GetLocationGivesTheStoredLocationWithoutTheService()
		{
			var app = new App();
			// The stored floats are returned as they are, formatted 50.5 and 30.25, without the
			// location service running.
			PlayerPrefs.SetFloat(Persistent.LATITUDE, 50.5f);
			PlayerPrefs.SetFloat(Persistent.LONGITUDE, 30.25f);
			app.Send("uniwebview://getlocation?location_callback=onLoc");
			Assert.Equal("onLoc(\"{\\\"Latitude\\\" : \\\"50.5\\\", \\\"Longitude\\\" : \\\"30.25\\\"}\");", app.WaitScript("onLoc("));
		}

		[Fact]
		public void DeviceTurnedAndOrientationGet()
		{
			var app = new App();
			// After the init the page should get rotation 1, and turning the device to
			// LandscapeRight should send 4, which the orientation query then returns as well.
			app.Send("uniwebview://permissions?command=set&camera=1", "uniwebview://vuforiainit?command=run");
			app.WaitScript("_rotation_callback(1);");
			app.Send("orientation LandscapeRight");
			Assert.True(app.Has("_rotation_callback(4);"));
			app.Send("uniwebview://orientation?command=get&callback=onOrientation");
			Assert.True(app.Has("onOrientation(4);"));
		}

		[Fact]
		public void BackButtonCallsTheBackCallbackAndKeepsThePage()
		{
			var app = new App();
			app.Send("back");
			Assert.True(app.Has("_back_callback();"));
			Assert.True(app.WebView.Shown);
		}

		[Fact]
		public void EventReachesTheAnalyticsServer()
		{
			// The analytics stub runs as its own process, at a path relative to the test's working
			// folder. Reading its first line waits until it listens, and each post it receives is
			// expected as one later line of output.
			string dll = Path.Combine(Directory.GetCurrentDirectory(), "../../../../stubs/AnalyticsServer/bin/Debug/net10.0/AnalyticsServer.dll");
			var start = new ProcessStartInfo("dotnet", new[] { dll, Constants.ANALYTICS_POST_EVENT_URL }) { RedirectStandardOutput = true };
			using (Process server = Process.Start(start))
			{
				try
				{
					Assert.StartsWith("analytics server listening", server.StandardOutput.ReadLine());
					var app = new App();
					// The event data is URL-encoded JSON, and it is expected at the server as an
					// escaped string in JsonData.
					app.Send("uniwebview://event?name=ButtonTap&json_data=%7B%22Button%22%3A%22Buy%22%7D");
					string line = server.StandardOutput.ReadLine();
					Assert.Contains("POST " + Constants.ANALYTICS_CREDENTIAL_KEY, line);
					Assert.Contains("\"Name\":\"ButtonTap\"", line);
					Assert.Contains("\"JsonData\":\"{\\\"Button\\\":\\\"Buy\\\"}\"", line);
				}
				finally
				{
					// The server process is killed even when an assertion fails, so it does not
					// outlive the test.
					server.Kill();
				}
			}
		}

		[Fact]
		public void GetSystemInfoGivesThisMachine()
		{
			var app = new App();
			app.Send("uniwebview://getsysteminfo?callback_name=onSys");
			string info = app.WaitScript("onSys(");
			Assert.Contains("\"processorCount\":\"" + System.Environment.ProcessorCount + "\"", info);
			Assert.Contains("\"deviceName\":\"" + System.Environment.MachineName + "\"", info);
		}

		[Fact]
		public void SetLogsShowsTheDebugLogOverTheFadedPage()
		{
			// Logs on should fade the page to 0.4 alpha and create the TextLog text. Logs off
			// should bring the alpha back to 1 and remove the text.
			var app = new App();
			var log = GameObject.Find("TextLog");
			Assert.Null(log);
			app.Send("uniwebview://set_logs?command=on");
			Assert.Equal(0.4f, app.WebView.Alpha);
			BelvevikDebug.LogLine("hello");
			Assert.EndsWith("---: hello", GameObject.Find("TextLog").GetComponent<UnityEngine.UI.Text>().text);
			app.Send("uniwebview://set_logs?command=off");
			Assert.Equal(1f, app.WebView.Alpha);
			Assert.Null(GameObject.Find("TextLog"));
		}

		[Fact]
		public void GetI18nGivesThePageTexts()
		{
			var app = new App();
			app.Send("uniwebview://get_i18n?callback=onTexts");
			string texts = app.WaitScript("onTexts(");
			Assert.StartsWith("onTexts('{", texts);
			Assert.Contains("\"ua\"", texts);
		}

		[Fact]
		public void ImmersiveModeOnAndOff()
		{
			var app = new App();
			app.Send("uniwebview://immersive_mode?command=off");
			Assert.False(app.WebView.ImmersiveMode);
			app.Send("uniwebview://immersive_mode?command=on");
			Assert.True(app.WebView.ImmersiveMode);
		}
	}
}

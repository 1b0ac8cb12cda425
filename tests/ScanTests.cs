// Recognising a picture and showing its content: Vuforia's start, the scan, each mode of content, video, 3D and
// barcodes, the camera, and the cloud's errors, through the scene the example builds.
using System.IO;
using System.Linq;
using belvevik;
using UnityEngine;
using UnityEngine.Video;
using Vuforia;
using Xunit;

namespace Tests
{
	/// <summary>
	/// Also supplies the helpers ContentTests uses: the target folder, an app that is already
	/// scanning, and metadata built around content items.
	/// </summary>
	public class ScanTests
	{
		/// <summary>
		/// The path is resolved from the test's working folder, four levels up into the example's
		/// targets.
		/// </summary>
		internal static readonly string Targets = Path.GetFullPath("../../../../example/targets/");

		/// <summary>
		/// The camera permission is granted before Vuforia's init, because an init without it does
		/// not start Vuforia. The scan's answers go to onScan.
		/// </summary>
		internal static App Scanning()
		{
			var app = new App();
			app.Send("uniwebview://permissions?command=set&camera=1", "uniwebview://vuforiainit?command=run", "uniwebview://scan?callback=onScan");
			return app;
		}

		/// <summary>
		/// Wraps content items in a Scene's Content array. The coupon text is appended after the
		/// Scene object, so it must begin with a comma.
		/// </summary>
		internal static string Metadata(string content, string coupon = "")
		{
			return "{\"Scene\": {\"Content\": [" + content + "]}" + coupon + "}";
		}

		/// <summary>
		/// Single content items, which the theories join with commas to build mixed content.
		/// </summary>
		const string WEB = "{\"type\": \"web\", \"params\": {\"URL\": \"https://bravevan.app/page\"}}";
		const string VIDEO = "{\"type\": \"video\", \"params\": {\"VideoURL\": \"clip.json\"}}";
		const string MODEL = "{\"type\": \"3D\", \"params\": {\"bundleUrlAndroid\": \"robot.bundle\", \"bundleModels\": [\"Robot\"]}}";

		[Fact]
		public void VuforiaStartsOnlyWithTheCameraPermissionAndStops()
		{
			// The first init has no camera permission and must not report status 2. After the
			// permission, the permissions script and a started camera are expected. Focus starts
			// as trigger-auto and is expected to be continuous-auto after a little over a second.
			var app = new App();
			app.Send("uniwebview://vuforiainit?command=run");
			Assert.False(app.Has("vuforiaStatus(\"2\");"));
			CloudRecoEventHandler.Instance.OnCameraPermiossionChange("1");
			app.Send("uniwebview://vuforiainit?command=run");
			app.WaitScript("vuforiaStatus(\"2\");");
			Assert.True(app.Has("setPermission(\"{\\\"Camera\\\"   : \\\"1\\\", \\\"Bluetooth\\\"  : \\\"2\\\", \\\"Storage\\\" : \\\"4\\\", \\\"Location\\\" : \\\"4\\\", \\\"Push\\\" : \\\"1\\\"}\");"));
			Assert.True(Object.FindObjectOfType<ImageTargetBehaviour>().enabled);
			Assert.True(CameraDevice.Instance.IsStarted);
			Assert.Equal(CameraDevice.FocusMode.FOCUS_MODE_TRIGGERAUTO, CameraDevice.Instance.CurrentFocusMode);
			app.Run(1.1f);
			Assert.Equal(CameraDevice.FocusMode.FOCUS_MODE_CONTINUOUSAUTO, CameraDevice.Instance.CurrentFocusMode);
			app.Send("uniwebview://vuforiainit?command=stop");
			Assert.False(VuforiaBehaviour.Instance.enabled);
		}

		[Fact]
		public void ScanOnAndOffStartsAndStopsRecognition()
		{
			// With scanning off, the scan line is no longer drawn, and a recognised target gives
			// no onScan even after half a second.
			var app = Scanning();
			Assert.True(TrackerManager.Instance.GetTracker<ObjectTracker>().TargetFinder.IsRecognizing);
			Assert.Contains("texture:scanline", GUI.Drawn);
			app.Send("uniwebview://scan?command=off");
			Assert.False(TrackerManager.Instance.GetTracker<ObjectTracker>().TargetFinder.IsRecognizing);
			app.Run(0.1f);
			Assert.DoesNotContain("texture:scanline", GUI.Drawn);
			app.Send("target t-0 " + Targets + "web.json");
			app.Run(0.5f);
			Assert.DoesNotContain(app.Scripts, s => s.StartsWith("onScan("));
		}

		[Fact]
		public void AWebTargetGivesItsMetadataAndTheInstallationToTheScanCallback()
		{
			// The Server redirects the analytics address to itself, so the posted events can be
			// counted there. The callback is expected to end with the installation id, target id,
			// app name and the location sent before. Web content leaves HasBeenFound false.
			var app = Scanning();
			using (var server = new Server())
			{
				app.Send("location 50.25 30.5", "uniwebview://permissions?command=set&location=1", "target t-1 " + Targets + "web.json");
				string scan = app.WaitScript("onScan(");
				Assert.Contains("https:\\/\\/bravevan.app\\/page", scan);
				Assert.EndsWith("\", \"InstallationID=" + PlayerPrefs.GetString("InstallationID") + ", TargetID=t-1, AppName=" + Constants.APP_ID + ", Latitude=50.25, Longitude=30.5\");", scan);
				Assert.Contains("TargetReco", app.WaitScript("_analytics_callback("));
				Assert.Contains("PlaybackStart", app.WaitScript("_analytics_callback(", 2));
				Assert.Equal(TrackableEventHandler.CONTENT_WEB, TrackableEventHandler.Instance.Mode);
				Assert.False(TrackableEventHandler.Instance.HasBeenFound);
				app.WaitFor(() => server.Events.Count == 2);
				Assert.Equal(new[] { "TargetReco", "PlaybackStart" }, server.Events);
			}
		}

		[Theory]
		[InlineData(MODEL, TrackableEventHandler.CONTENT_3D)]
		[InlineData(MODEL + "," + WEB, TrackableEventHandler.CONTENT_3D_WEB)]
		[InlineData(VIDEO, TrackableEventHandler.CONTENT_VIDEO)]
		[InlineData(VIDEO + "," + WEB, TrackableEventHandler.CONTENT_VIDEO_WEB)]
		public void EachModeIsShownOnThePicture(string content, int mode)
		{
			var app = Scanning();
			app.Send("target t-2 " + Metadata(content));
			// Mode is tested as bit flags: the 3D bit decides whether to wait for 3DLoaded or
			// VideoReady, and the video and 3D bits decide which objects the test expects to
			// exist.
			app.WaitScript("_analytics_callback(\"{\\\"Name\\\":\\\"" + ((mode & TrackableEventHandler.CONTENT_3D) != 0 ? "3DLoaded" : "VideoReady"));
			TrackableEventHandler teh = TrackableEventHandler.Instance;
			Assert.Equal(mode, teh.Mode);
			Assert.True(teh.HasBeenFound);
			Assert.False(TrackerManager.Instance.GetTracker<ObjectTracker>().TargetFinder.IsRecognizing);
			Assert.Equal((mode & TrackableEventHandler.CONTENT_VIDEO) != 0, VPController.IsActive());
			Assert.Equal((mode & TrackableEventHandler.CONTENT_3D) != 0, GameObject.Find("Robot(Clone)") != null);
		}

		/// <summary>
		/// Video together with 3D in one target and text that is not JSON are both expected to
		/// cause the error. The error should clear after five seconds, with recognition back on.
		/// </summary>
		[Theory]
		[InlineData("{\"Scene\": {\"Content\": [" + VIDEO + "," + MODEL + "]}}")]
		[InlineData("this is not json")]
		public void BadMetadataIsAnErrorClearedAfterFiveSeconds(string metadata)
		{
			var app = Scanning();
			app.Send("target t-3 " + metadata);
			app.Run(0.2f);
			Assert.True(CloudRecoEventHandler.Instance.Error);
			Assert.Contains("texture:error", GUI.Drawn);
			Assert.DoesNotContain(app.Scripts, s => s.StartsWith("onScan("));
			app.Run(5f);
			Assert.False(CloudRecoEventHandler.Instance.Error);
			Assert.DoesNotContain("texture:error", GUI.Drawn);
			Assert.True(TrackerManager.Instance.GetTracker<ObjectTracker>().TargetFinder.IsRecognizing);
		}

		[Fact]
		public void ACouponInTheMetadataIsSavedOnce()
		{
			// The same target with the same coupon is scanned twice. Splitting the list on g-7
			// leaves one piece after the first, so the coupon is saved once. Four posted events
			// are awaited, and exactly one of them is a download of the coupon.
			var app = Scanning();
			using (var server = new Server())
			{
				string coupon = ", \"Coupon\": {\"CouponGlobalId\": \"g-7\", \"CouponName\": \"Gift\", \"CouponImageURL\": \"i.png\"}";
				app.Send("target t-4 " + Metadata(WEB, coupon));
				app.WaitScript("onScan(");
				app.Send("uniwebview://scan?callback=onScan", "target t-4 " + Metadata(WEB, coupon));
				app.Run(0.5f);
				app.Send("uniwebview://coupon?command=list&list_callback=onList");
				string list = app.WaitScript("onList(");
				Assert.Single(list.Split("g-7").Skip(1));
				Assert.Contains("\\\"TargetId\\\":\\\"t-4\\\"", list);
				app.WaitFor(() => server.Events.Count == 4);
				Assert.Single(server.Events, e => e == "CouponDownloaded");
			}
		}
	}
}

// The content of a recognised picture: video, 3D models, barcodes; and the camera, the app's pause and the
// cloud's errors, through the scene the example builds.
using System.Globalization;
using System.Linq;
using belvevik;
using UnityEngine;
using Vuforia;
using Xunit;
using static Tests.ScanTests;

namespace Tests
{
	/// <summary>
	/// Each test builds a fresh app through the ScanTests helpers, sends it commands and checks
	/// what the page received, the objects in the scene, what was drawn, or what reached the local
	/// Server.
	/// </summary>
	public class ContentTests
	{
		/// <summary>
		/// Gives the start of an analytics script for one event name, with the JSON quotes escaped
		/// as the page receives them, so it can be passed to WaitScript as a prefix;
		/// Event("VideoReady") yields _analytics_callback("{\"Name\":\"VideoReady\".
		/// </summary>
		static string Event(string name) { return "_analytics_callback(\"{\\\"Name\\\":\\\"" + name + "\\\""; }

		/// <summary>
		/// The extra params in more are appended inside the params object, so they must begin with
		/// a comma.
		/// </summary>
		static string Video(string url, string more = "")
		{
			return Metadata("{\"type\": \"video\", \"params\": {\"VideoURL\": \"" + url + "\"" + more + "}}");
		}

		/// <summary>
		/// The model name defaults to Robot and the fullscreen scale coefficient is fixed at 2; as
		/// with Video, more must begin with a comma.
		/// </summary>
		static string Model(string bundle, string more = "", string model = "Robot")
		{
			return Metadata("{\"type\": \"3D\", \"params\": {\"bundleUrlAndroid\": \"" + bundle + "\", \"bundleModels\": [\"" + model + "\"], \"bundleFullscreenScaleCoef\": 2" + more + "}}");
		}

		/// <summary>
		/// The Server serves a small JSON description at /clip, and the test expects a HEAD request
		/// for it before the video is ready. The expected scale of 0.75 on x and y equals 480
		/// divided by 640. The 2-second clip has to end by itself for PlaybackStop to arrive. The
		/// action address is then expected to produce a VideoLinkActivated event on the server.
		/// </summary>
		[Fact]
		public void AVideoIsKeyedFittedPlayedAndClosedAtItsEnd()
		{
			var app = Scanning();
			using (var server = new Server())
			{
				server.Files["/clip"] = "{\"width\": 480, \"height\": 640, \"seconds\": 2}";
				app.Send("target t-5 " + Video(server.Url + "clip", ", \"useAlpha\": true, \"alphaColorG\": 1, \"VideoActionURL\": \"https://bravevan.app/shop\""));
				app.WaitScript(Event("VideoReady"));
				Assert.Contains(server.Requests, r => r.StartsWith("HEAD /clip"));
				Material material = VPController.instance.GetComponent<MeshRenderer>().material;
				// alphaColorG set to 1 with useAlpha gives a green keying colour.
				Assert.Equal(new Color(0, 1, 0, 1), material.GetColor("_keyingColor"));
				Assert.Equal(Constants.ANDROID_ALPHA_THRESHOLD, material.GetFloat("_keyingThreshold"));
				Assert.True(VPController.instance.isPlaying);
				app.WaitFor(() => VPController.instance.isPrepared);
				Assert.Equal(new Vector3(0.75f, 0.75f, 1), VPController.instance.transform.localScale);
				app.WaitScript(Event("PlaybackStop"));
				Assert.False(VPController.IsActive());
				app.WaitFor(() => server.Events.Contains("VideoLinkActivated"));
			}
		}

		/// <summary>
		/// The first address is not among the server's files, so it gets a 404 and the test expects
		/// an error with no video. The five-second run lets that error clear before the second
		/// target is sent. The second address is a bare file name, and the test expects the
		/// ErrorMissingContent event to carry that name and the error image to be drawn.
		/// </summary>
		[Fact]
		public void AVideoThatCantBeHadIsAnError()
		{
			var app = Scanning();
			using (var server = new Server())
			{
				app.Send("target t-6 " + Video(server.Url + "gone"));
				app.Run(0.2f);
				Assert.True(CloudRecoEventHandler.Instance.Error);
				Assert.False(VPController.IsActive());
				app.Run(5f);
				app.Send("target t-6 " + Video("missing.json"));
				app.WaitScript(Event("ErrorMissingContent"));
				Assert.Contains("missing.json", app.Scripts.Last(s => s.StartsWith(Event("ErrorMissingContent"))));
				Assert.True(CloudRecoEventHandler.Instance.Error);
				app.Run(0.1f);
				Assert.Contains("texture:error", GUI.Drawn);
			}
		}

		/// <summary>
		/// Losing the picture while a video plays should switch it to fullscreen. Pause and play
		/// are then checked one after the other, and turning fullscreen off should close the video
		/// and leave PlaybackStop as the last analytics script.
		/// </summary>
		[Fact]
		public void ALostVideoGoesFullscreenPausesAndCloses()
		{
			var app = Scanning();
			app.Send("target t-7 " + Video("clip.json"));
			app.WaitScript(Event("VideoReady"));
			app.Send("lost");
			app.WaitScript(Event("FullScreen"));
			Assert.True(TrackableEventHandler.Instance.NewFullscreen);
			app.Send("uniwebview://video?command=pause");
			Assert.False(VPController.instance.isPlaying);
			app.Send("uniwebview://video?command=play");
			Assert.True(VPController.instance.isPlaying);
			app.Send("uniwebview://fullscreen?command=off");
			Assert.False(VPController.IsActive());
			Assert.False(TrackableEventHandler.Instance.NewFullscreen);
			Assert.StartsWith(Event("PlaybackStop"), app.Scripts.Last(s => s.StartsWith("_analytics")));
		}

		/// <summary>
		/// Ukrainian culture uses a comma as its decimal separator, so this checks that offsets
		/// such as 0.5 in the page's messages still parse. On the picture the model hangs under
		/// ImageTarget. Once lost, it moves under ARCamera at a depth of 3 with scale 1, and the
		/// move and rotate commands act on it there.
		/// </summary>
		[Fact]
		public void AModelIsPlacedAnimatedAndMovedOnThePictureAndInFullscreen()
		{
			CultureInfo.CurrentCulture = new CultureInfo("uk-UA");
			var app = Scanning();
			app.Send("target t-8 " + Targets + "3d.json");
			app.WaitScript(Event("3DLoaded"));
			GameObject robot = GameObject.Find("Robot(Clone)");
			Transform model = robot.transform.parent;
			Assert.Equal("ImageTarget", model.parent.name);
			Assert.Equal(new Vector3(0, 0.1f, 0), model.localPosition);
			Assert.Equal(new Vector3(0.5f, 0.5f, 0.5f), model.localScale);
			Assert.Equal(new Vector3(0, 90, 0), model.localRotation.eulerAngles);
			Animator animator = robot.GetComponent<Animator>();
			Assert.Equal("RobotController(Clone)", animator.runtimeAnimatorController.name);
			app.Send("uniwebview://3d?command=action&name=jump", "uniwebview://3d?command=up&offset=0.5", "uniwebview://3d?scale=plus&offset=0.5");
			// Wave is listed before the jump that was sent, so it is expected to be triggered when
			// the model loads.
			Assert.Equal(new[] { "Wave", "Jump" }, animator.triggers);
			Assert.Equal(new Vector3(0.25f, 0.1f, 0), model.localPosition);
			Assert.Equal(new Vector3(0.75f, 0.75f, 0.75f), model.localScale);
			app.Send("lost");
			Assert.True(TrackableEventHandler.New3DFullscreen);
			Assert.Equal("ARCamera", model.parent.name);
			Assert.Equal(new Vector3(0, 0, 3), model.localPosition);
			Assert.Equal(new Vector3(1, 1, 1), model.localScale);
			app.Send("uniwebview://3d?command=up&offset=0.5", "uniwebview://3d?rotate=left&offset=30");
			Assert.Equal(new Vector3(0, 0.5f, 3), model.localPosition);
			Assert.Equal(new Vector3(330, 180, 0), model.localRotation.eulerAngles);
		}

		/// <summary>
		/// Closing the gate holds every server answer, which keeps the download pending long enough
		/// for the spinner to be drawn; opening it lets the bundle arrive. The loop scans again
		/// with version 3 and then version 4. Only two GETs are expected in total, one for the
		/// first version 3 and one for version 4, so the repeated version 3 must not be downloaded
		/// again.
		/// </summary>
		[Fact]
		public void ABundleFromAnAddressIsCachedByVersionWithASpinnerWhileItComes()
		{
			var app = Scanning();
			using (var server = new Server())
			{
				server.Files["/robot.bundle"] = "{\"Robot\": []}";
				server.Gate.Reset();
				app.Send("target t-9 " + Model(server.Url + "robot.bundle", ", \"bundleVersion\": 3"));
				app.WaitFor(() => TrackableEventHandler.Instance.HasBeenFound);
				app.Run(0.1f);
				Assert.Contains("texture:spinner", GUI.Drawn);
				server.Gate.Set();
				app.WaitScript(Event("3DLoaded"));
				app.Run(0.1f);
				Assert.DoesNotContain("texture:spinner", GUI.Drawn);
				foreach (int version in new[] { 3, 4 })
				{
					// Fullscreen is closed and a new scan is started before each target, so the
					// same target is recognised again.
					app.Send("uniwebview://fullscreen?command=off", "uniwebview://scan?callback=onScan", "target t-9 " + Model(server.Url + "robot.bundle", ", \"bundleVersion\": " + version));
					app.WaitFor(() => TrackableEventHandler.New3DModelDownloaded);
				}
				Assert.Equal(2, server.Requests.Count(r => r.StartsWith("GET /robot.bundle")));
			}
		}

		/// <summary>
		/// With a gyroscope, the camera should turn when the attitude changes, and the sphere
		/// should follow the camera's position. Closing fullscreen removes the sphere and turns the
		/// gyroscope off. Without a gyroscope, the page is told to close the scene.
		/// </summary>
		[Fact]
		public void AVideo360FollowsTheGyroscopeOrClosesWithoutOne()
		{
			var app = Scanning();
			Input.gyro.attitude = Quaternion.Euler(0, 0, 30);
			app.Send("target t-10 " + Model("video360.bundle", model: "Sphere"));
			app.WaitScript(Event("3DLoaded"));
			Assert.True(Input.gyro.enabled);
			Assert.NotNull(GameObject.Find("Video360Object"));
			Transform camera = GameObject.Find("ARCamera").transform;
			Vector3 up = camera.rotation * Vector3.up;
			Input.gyro.attitude = Quaternion.Euler(0, 0, 60);
			app.Run(0.1f);
			Assert.NotEqual(up, camera.rotation * Vector3.up);
			Assert.Equal(camera.position, GameObject.Find("Video360Object").transform.position);
			app.Send("uniwebview://fullscreen?command=off");
			Assert.Null(GameObject.Find("Video360Object"));
			Assert.False(Input.gyro.enabled);
			SystemInfo.supportsGyroscope = false;
			app.Send("uniwebview://scan?callback=onScan", "target t-10 " + Model("video360.bundle", model: "Sphere"));
			app.WaitScript("no_gyro_close_scene();");
			// Set back to true so the steps that follow see a gyroscope again.
			SystemInfo.supportsGyroscope = true;
		}

		/// <summary>
		/// A bundle that cannot be loaded should report missing content, stop playback and leave
		/// the mode at 0.
		/// </summary>
		[Fact]
		public void ABundleThatCantBeHadEndsTheScene()
		{
			var app = Scanning();
			app.Send("target t-11 " + Model("nowhere.bundle"));
			app.WaitScript(Event("ErrorMissingContent"));
			app.WaitScript(Event("PlaybackStop"));
			Assert.Equal(0, TrackableEventHandler.Instance.Mode);
		}

		/// <summary>
		/// Each row gives the picture file, the barcode formats asked for, and the text expected in
		/// the callback, where the slashes and quotes are JSON-escaped.
		/// </summary>
		[Theory]
		[InlineData("qr.png", "[QR_CODE,EAN_13]", "QR_CODE, barcode=https:\\/\\/bravevan.app\\/qr")]
		[InlineData("quote.png", "[QR_CODE]", "QR_CODE, barcode={\\\"coupon\\\": \\\"g-7\\\"}")]
		[InlineData("ean13.png", "[EAN_13]", "EAN_13, barcode=4820000123457")]
		public void ABarcodeInFrontOfTheCameraGoesToTheScanCallback(string picture, string codes, string found)
		{
			// The Scanning helper is not used here, because the scan needs a codes parameter and a
			// custom callback. The camera line feeds the picture file as the camera image.
			var app = new App();
			app.Send("uniwebview://permissions?command=set&camera=1", "uniwebview://vuforiainit?command=run", "uniwebview://scan?callback=onCode&codes=" + codes, "camera " + Targets + picture);
			Assert.Equal("onCode(\"[Content: bartype=" + found + "]\");", app.WaitScript("onCode("));
			Assert.False(TrackerManager.Instance.GetTracker<ObjectTracker>().TargetFinder.IsRecognizing);
		}

		/// <summary>
		/// Switching the camera off should stop it, stop recognition and make the page opaque.
		/// Switching it back on should restart the camera and make the page transparent again.
		/// </summary>
		[Fact]
		public void FlashAndSwitchingTheCamera()
		{
			var app = Scanning();
			app.Send("uniwebview://flash?command=on");
			Assert.True(CameraDevice.Instance.TorchOn);
			app.Send("uniwebview://flash?command=off", "uniwebview://switchcamera?command=front");
			Assert.False(CameraDevice.Instance.TorchOn);
			Assert.True(CameraDevice.Instance.IsStarted);
			Assert.True(TrackerManager.Instance.GetTracker<ObjectTracker>().TargetFinder.IsRecognizing);
			app.Send("uniwebview://switchcamera?command=off");
			Assert.False(CameraDevice.Instance.IsStarted);
			Assert.Equal(1f, app.WebView.BackgroundColor.a);
			Assert.False(TrackerManager.Instance.GetTracker<ObjectTracker>().TargetFinder.IsRecognizing);
			app.Send("uniwebview://switchcamera?command=on");
			Assert.True(CameraDevice.Instance.IsStarted);
			Assert.Equal(0f, app.WebView.BackgroundColor.a);
		}

		/// <summary>
		/// Pausing should turn the torch off and hide the page; resuming should show the page and
		/// recognise again.
		/// </summary>
		[Fact]
		public void PauseTurnsTheTorchOffHidesThePageAndResumeScansAgain()
		{
			var app = Scanning();
			app.Send("uniwebview://flash?command=on", "pause");
			Assert.False(CameraDevice.Instance.TorchOn);
			Assert.False(app.WebView.Shown);
			app.Send("resume");
			Assert.True(app.WebView.Shown);
			Assert.True(TrackerManager.Instance.GetTracker<ObjectTracker>().TargetFinder.IsRecognizing);
		}

		/// <summary>
		/// An authorisation failure should show its message box, hide the scan line and stop
		/// recognition until the box's OK arrives.
		/// </summary>
		[Fact]
		public void ACloudUpdateErrorStopsScanningUntilItsBoxIsClosed()
		{
			var app = Scanning();
			Object.FindObjectOfType<CloudRecoBehaviour>().RaiseUpdateError(TargetFinder.UpdateState.UPDATE_ERROR_AUTHORIZATION_FAILED);
			app.Run(0.1f);
			Assert.Contains("label:" + Language.GetMessage(Messages.AUTHORIZATION_ERROR), GUI.Drawn);
			Assert.DoesNotContain("texture:scanline", GUI.Drawn);
			Assert.False(TrackerManager.Instance.GetTracker<ObjectTracker>().TargetFinder.IsRecognizing);
			app.Send("uniwebview://messagebox?command=ok");
			Assert.True(TrackerManager.Instance.GetTracker<ObjectTracker>().TargetFinder.IsRecognizing);
		}

		/// <summary>
		/// Each block starts a new App, so the error set for the next init affects only that
		/// block's start. A missing network connection should show its message with no splash. An
		/// invalid key should show its message and never report status 2. An unavailable service
		/// should stop the engine.
		/// </summary>
		[Fact]
		public void InitErrorsShowTheStartBoxOrQuit()
		{
			var app = new App();
			CloudRecoEventHandler.Instance.OnCameraPermiossionChange("1");
			CloudRecoBehaviour.NextInitError = TargetFinder.InitState.INIT_ERROR_NO_NETWORK_CONNECTION;
			app.Send("uniwebview://vuforiainit?command=run");
			Assert.False(CameraDevice.Instance.IsStarted);
			Assert.Contains("label:" + Language.GetMessage(Messages.CHECK_YOUR_INTERNET_CONNECTION), GUI.Drawn);
			Assert.DoesNotContain(GUI.Drawn, d => d.StartsWith("texture:Splashscreen"));

			app = new App();
			VuforiaRuntime.NextInitError = VuforiaUnity.InitError.INIT_LICENSE_ERROR_INVALID_KEY;
			CloudRecoEventHandler.Instance.OnCameraPermiossionChange("1");
			app.Send("uniwebview://vuforiainit?command=run");
			Assert.Contains("label:" + Language.GetMessage(Messages.INIT_LICENSE_ERROR_INVALID_KEY), GUI.Drawn);
			Assert.False(app.Has("vuforiaStatus(\"2\");"));

			app = new App();
			CloudRecoEventHandler.Instance.OnCameraPermiossionChange("1");
			CloudRecoBehaviour.NextInitError = TargetFinder.InitState.INIT_ERROR_SERVICE_NOT_AVAILABLE;
			app.Send("uniwebview://vuforiainit?command=run");
			Assert.False(Engine.Running);
		}
	}
}

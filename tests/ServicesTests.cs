// Sign-in, database, push, purchase, permissions, location and media, through the scene the example builds.
using System;
using System.IO;
using System.Linq;
using belvevik;
using Firebase.Auth;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

namespace Tests
{
	public class ServicesTests
	{
		/// <summary>
		/// GetFullPath keeps the trailing separator, and Showing relies on it by appending a bare
		/// file name; without it the path would read "targetsvideo.json".
		/// </summary>
		static readonly string Targets = Path.GetFullPath("../../../../example/targets/");
		/// <summary>
		/// The escaped quotes match the JSON as it sits inside a double-quoted script argument. The
		/// uneven spaces after the keys must stay, because the tests compare whole strings with
		/// Assert.Equal.
		/// </summary>
		const string ALL_GRANTED = "{\\\"Camera\\\"   : \\\"1\\\", \\\"Bluetooth\\\"  : \\\"2\\\", \\\"Storage\\\" : \\\"1\\\", \\\"Location\\\" : \\\"1\\\", \\\"Push\\\" : \\\"1\\\"}";

		/// A started app whose AuthProvider has its FirebaseAuth (it gets it asynchronously at Start).
		static App Signing()
		{
			var app = new App();
			// Counts the state queries sent so far, so each pass waits for its own onState reply
			// instead of re-reading the first one.
			int n = 0;
			app.WaitFor(() =>
			{
				app.Send("uniwebview://login?command=get&state_callback=onState");
				// The loop keeps asking until a reply no longer says "Auth not ready". The last
				// onState reply stays in Scripts, and the LoginGet test reads it.
				return !app.WaitScript("onState(", ++n).Contains("Auth not ready");
			}, "Firebase auth not ready");
			return app;
		}

		static App Showing(string target)
		{
			var app = new App();
			// The camera permission is set before Vuforia init, since without it Vuforia stays off
			// (see the refused-permission test). onScan is registered before any target is fed.
			app.Send("uniwebview://permissions?command=set&camera=1", "uniwebview://vuforiainit?command=run", "uniwebview://scan?callback=onScan");
			// A harness command, not a uniwebview URL, that feeds the target file from the example
			// folder.
			app.Send("target t-9 " + Targets + target);
			return app;
		}

		/// A small PNG file of one colour, or of a gradient without one.
		static string Png(Color? color, string path = null)
		{
			var texture = new Texture2D(8, 8);
			for (int x = 0; x < 8; x++)
				for (int y = 0; y < 8; y++) texture.SetPixel(x, y, color ?? new Color(x / 8f, y / 8f, 0.5f));
			// Without a path, each call writes into a new temporary subdirectory, so calls never
			// overwrite each other. The gallery tests pass their own path.
			path = path ?? Path.Combine(Directory.CreateTempSubdirectory("png").FullName, "picture.png");
			File.WriteAllBytes(path, texture.EncodeToPNG());
			return path;
		}

		/// The picture that a `callback("<base64>");` script carries.
		static Texture2D Picture(string script, string callback)
		{
			// The script is callback + '("' + base64 + '");', so the data starts at
			// callback.Length + 2 and drops 3 trailing characters. For example, onShot("QUJD"); is
			// 15 long, so Substring(8, 15 - 6 - 5 = 4) gives QUJD.
			string base64 = script.Substring(callback.Length + 2, script.Length - callback.Length - 5);
			byte[] bytes = Convert.FromBase64String(base64);
			// FF D8 is the JPEG start-of-image marker, so the page must receive JPEG even when the
			// source was PNG.
			Assert.Equal(new byte[] { 0xFF, 0xD8 }, bytes.Take(2));
			var texture = new Texture2D(1, 1);
			// LoadImage resizes the 1×1 texture to the decoded size and returns false on data it
			// cannot decode.
			Assert.True(texture.LoadImage(bytes));
			return texture;
		}

		static void AssertColor(Color expected, Color actual)
		{
			// A tolerance of 0.06 per channel absorbs JPEG loss. Alpha is not compared.
			Assert.True(Math.Abs(expected.r - actual.r) < 0.06f && Math.Abs(expected.g - actual.g) < 0.06f && Math.Abs(expected.b - actual.b) < 0.06f, expected + " != " + actual);
		}

		[Fact]
		public void CreateUserSignsInAndRefusesAnEmailAlreadyThere()
		{
			var app = Signing();
			app.Send("uniwebview://createuser?email=olena%40example.com&password=secret1&login_callback=onCreate");
			string created = app.WaitScript("onCreate(");
			// The reply is JSON escaped into a double-quoted JavaScript string, hence the
			// backslash-quote pairs.
			Assert.StartsWith("onCreate(\"{\\\"Success\\\": {", created);
			Assert.Contains("\\\"Email\\\":\\\"olena@example.com\\\"", created);
			Assert.Equal("olena@example.com", FirebaseAuth.DefaultInstance.CurrentUser.Email);
			// The second attempt changes only the case of the address and the password. It is
			// still refused as in use, so the address match must ignore case.
			app.Send("uniwebview://createuser?email=OLENA%40example.com&password=other12&login_callback=onCreate");
			// Index 2 waits for the second onCreate reply, since the first is still in Scripts.
			Assert.Equal("onCreate(\"{\\\"Error\\\":\\\"The email address is already in use by another account.\\\"}\");", app.WaitScript("onCreate(", 2));
		}

		[Fact]
		public void FirebaseLoginSignsInAndAWrongPasswordGivesFirebasesMessage()
		{
			var app = Signing();
			app.Send("uniwebview://createuser?email=ivan%40example.com&password=secret1&login_callback=onCreate");
			app.WaitScript("onCreate(");
			app.Send("uniwebview://logout");
			// Waits for logout to clear CurrentUser, so the wrong-password attempt starts signed
			// out.
			app.WaitFor(() => FirebaseAuth.DefaultInstance.CurrentUser == null);
			app.Send("uniwebview://login?command=firebase&email=ivan%40example.com&password=wrong12&login_callback=onLogin");
			Assert.Equal("onLogin(\"{\\\"Error\\\":\\\"The password is invalid or the user does not have a password.\\\"}\");", app.WaitScript("onLogin("));
			// A failed login must leave nobody signed in.
			Assert.Null(FirebaseAuth.DefaultInstance.CurrentUser);
			app.Send("uniwebview://login?command=firebase&email=ivan%40example.com&password=secret1&login_callback=onLogin");
			// The prefix includes Success, so the earlier Error reply is not matched.
			Assert.Contains("\\\"Email\\\":\\\"ivan@example.com\\\"", app.WaitScript("onLogin(\"{\\\"Success\\\""));
			// LOGIN_TYPE keeps the method of the last successful sign-in: "firebase" here, "fb" or
			// "google" in the next test.
			Assert.Equal("firebase", PlayerPrefs.GetString(Persistent.LOGIN_TYPE));
		}

		[Theory]
		[InlineData("fb")]
		[InlineData("google")]
		public void FacebookAndGoogleSignInToFirebaseWithTheirCredential(string provider)
		{
			var app = Signing();
			app.Send("uniwebview://login?command=" + provider + "&login_callback=onLogin");
			string login = app.WaitScript("onLogin(");
			Assert.StartsWith("onLogin(\"{\\\"Success\\\": {", login);
			// The token is expected to begin with the provider's name and a colon.
			Assert.Contains("\\\"OrigProviderId\\\":\\\"" + provider + "\\\",\\\"Token\\\":\\\"" + provider + ":", login);
			Assert.Contains("\\\"UserId\\\":\\\"" + FirebaseAuth.DefaultInstance.CurrentUser.UserId + "\\\"", login);
			Assert.Equal(provider, PlayerPrefs.GetString(Persistent.LOGIN_TYPE));
		}

		[Fact]
		public void LoginGetAnswersTheStateCallbackAndTheLoginCallback()
		{
			var app = Signing();
			// Signing's last state reply, sent before any user existed, reports SignedOut with an
			// empty object.
			Assert.Equal("onState(\"{\\\"SignedOut\\\": {}}\");", app.Scripts.Last(s => s.StartsWith("onState(")));
			app.Send("uniwebview://createuser?email=anna%40example.com&password=secret1&login_callback=onCreate");
			app.WaitScript("onCreate(");
			app.Send("uniwebview://login?command=get&login_callback=onGet");
			string state = app.WaitScript("onGet(");
			Assert.StartsWith("onGet(\"{\\\"SignedIn\\\": {", state);
			Assert.Contains("\\\"Email\\\":\\\"anna@example.com\\\"", state);
			// The token starts with the Firebase UserId followed by a dot.
			Assert.Contains("\\\"Token\\\":\\\"" + FirebaseAuth.DefaultInstance.CurrentUser.UserId + ".", state);
		}

		[Fact]
		public void ACancelledGoogleSignInIsToldAndLogoutCallsTheAuthCallbackWithSignedOut()
		{
			var app = Signing();
			// Only the next Google sign-in is cancelled. The second attempt below goes through.
			Google.GoogleSignIn.CancelNextSignIn = true;
			app.Send("uniwebview://login?command=google&login_callback=onCancel");
			Assert.Equal("onCancel(\"{\\\"Cancelled\\\":\\\"\\\"}\");", app.WaitScript("onCancel("));
			app.Send("uniwebview://login?command=google&login_callback=onLogin");
			// Sign-in also reaches the page's own _auth_callback, besides the login_callback
			// given.
			app.WaitScript("_auth_callback('{\\\"SignedIn\\\"");
			app.Send("uniwebview://logout");
			Assert.StartsWith("_auth_callback('{\\\"SignedOut\\\": {", app.WaitScript("_auth_callback('{\\\"SignedOut\\\""));
			Assert.Null(FirebaseAuth.DefaultInstance.CurrentUser);
		}

		[Fact]
		public void DatabaseWriteThenReadAndAUserNeverWrittenHasNoData()
		{
			var app = new App();
			// jsondata is percent-encoded JSON whose name holds an apostrophe, so the read reply's
			// escaping is checked.
			app.Send("uniwebview://database?command=write&user_id=u1&jsondata=%7B%22name%22%3A%22D%27Arcy%22%2C%22age%22%3A30%7D&callback=onWrite");
			Assert.Equal("onWrite(\"IsCompleted\");", app.WaitScript("onWrite("));
			app.Send("uniwebview://database?command=read&user_id=u1&callback=onRead", "uniwebview://database?command=read&user_id=u2&callback=onNone");
			// The read reply sits in single quotes, so the apostrophe comes back as \' and each
			// double quote as \".
			Assert.Equal("onRead('{\\\"name\\\":\\\"D\\'Arcy\\\",\\\"age\\\":30}')", app.WaitScript("onRead("));
			// A user never written gets this literal object, with its quotes left unescaped.
			Assert.Equal("onNone('{\"u2\": \"no data\"}')", app.WaitScript("onNone("));
			// A payload that is not JSON makes the write end as IsFaulted.
			app.Send("uniwebview://database?command=write&user_id=u1&jsondata=not%20json&callback=onWrite");
			Assert.Equal("onWrite(\"IsFaulted\");", app.WaitScript("onWrite(", 2));
		}

		[Fact]
		public void UiLoadedTurnsTheSplashOffStartsPushAndInAppPurchase()
		{
			var app = new App();
			// Before uiloaded, the splash texture is among what GUI drew.
			Assert.Contains(GUI.Drawn, d => d.StartsWith("texture:Splashscreen-"));
			app.Send("uniwebview://uiloaded");
			// A tenth of a second of frames lets the GUI redraw without the splash.
			app.Run(0.1f);
			Assert.DoesNotContain(GUI.Drawn, d => d.StartsWith("texture:Splashscreen-"));
			app.WaitScript("exposedCallbacks.iapState('initialized');");
			// The push token is stored asynchronously, so the test waits for it before asking
			// getinfo.
			app.WaitFor(() => PlayerPrefs.GetString(Persistent.PUSH_TOKEN) != "");
			app.Send("uniwebview://getinfo?info_callback=onInfo");
			Assert.Contains("\\\"PushToken\\\" : \\\"" + PlayerPrefs.GetString(Persistent.PUSH_TOKEN) + "\\\"", app.WaitScript("onInfo("));
		}

		[Fact]
		public void AnOpenedNotificationGivesItsPayloadToThePageOnce()
		{
			var app = new App();
			// The harness command delivers an opened notification. The apostrophe checks escaping
			// in push_payload.
			app.Send("uniwebview://uiloaded", "push {\"offer\": \"tea's\", \"count\": 2}");
			Assert.Equal("push_payload('{\\\"offer\\\":\\\"tea\\'s\\\",\\\"count\\\":2}');", app.WaitScript("push_payload("));
			app.Run(0.2f);
			// Further frames must not deliver the same payload again.
			Assert.Single(app.Scripts, s => s.StartsWith("push_payload("));
		}

		[Fact]
		public void IapBuyIsUnpaidAndCheckFollowsAnApprovedPurchase()
		{
			var app = new App();
			app.Send("uniwebview://uiloaded");
			app.WaitScript("exposedCallbacks.iapState('initialized');");
			app.Send("uniwebview://iap?command=buy");
			// Buying with nothing approved ends as failed.
			app.WaitScript("exposedCallbacks.appPurchaseState('ProcessPurchase_failed');");
			app.Send("uniwebview://iap?command=check");
			// Has only looks at scripts already sent; check answers before the call returns.
			Assert.True(app.Has("appPurchaseState('ProcessPurchase_none');"));
			// An approved purchase of any product other than kProduct is reported as unrecognized.
			UnityPurchasing.ApprovePurchaseForTest("otherproduct");
			app.WaitScript("exposedCallbacks.appPurchaseState('ProcessPurchase_unrecognized');");
			UnityPurchasing.ApprovePurchaseForTest(Purchaser.kProduct);
			app.WaitScript("exposedCallbacks.appPurchaseState('ProcessPurchase_good');");
			// A good purchase stores productRemoveAdds = 1, and a later check then answers good.
			Assert.Equal(1, PlayerPrefs.GetInt("productRemoveAdds"));
			app.Send("uniwebview://iap?command=check");
			Assert.True(app.Has("appPurchaseState('ProcessPurchase_good');"));
		}

		[Fact]
		public void PermissionsSetAreGrantedAndGetGivesThem()
		{
			var app = new App();
			app.Send("uniwebview://permissions?command=get&permissions_callback=onPerm");
			// Before any set, Camera, Storage and Location read "4", Bluetooth "2" and Push "1".
			Assert.Equal("onPerm('{\\\"Camera\\\"   : \\\"4\\\", \\\"Bluetooth\\\"  : \\\"2\\\", \\\"Storage\\\" : \\\"4\\\", \\\"Location\\\" : \\\"4\\\", \\\"Push\\\" : \\\"1\\\"}');", app.WaitScript("onPerm("));
			app.Send("uniwebview://uiloaded", "uniwebview://permissions?command=set&camera=1", "uniwebview://permissions?command=set&storage=1",
				"uniwebview://permissions?command=set&location=1", "uniwebview://permissions?command=set&push=1");
			// Each set sends a setPermission. The fourth one carries all four values as "1".
			Assert.Equal("exposedCallbacks.setPermission(\"" + ALL_GRANTED + "\");", app.WaitScript("exposedCallbacks.setPermission(", 4));
			app.Send("uniwebview://permissions?command=get&permissions_callback=onPerm");
			Assert.Equal("onPerm('" + ALL_GRANTED + "');", app.WaitScript("onPerm(", 2));
		}

		[Fact]
		public void LocationGrantedStartsTheServiceAndGetLocationGivesThePosition()
		{
			var app = new App();
			PlayerPrefs.SetFloat(Persistent.LATITUDE, 50.5f);
			// The stored coordinates differ from the device's, so the first reply shows
			// getlocation reading PlayerPrefs while the service is not running.
			PlayerPrefs.SetFloat(Persistent.LONGITUDE, 30.25f);
			// A harness command that places the device at this position.
			app.Send("location 48.5 24.25", "uniwebview://getlocation?location_callback=onLoc");
			Assert.Equal("onLoc(\"{\\\"Latitude\\\" : \\\"50.5\\\", \\\"Longitude\\\" : \\\"30.25\\\"}\");", app.WaitScript("onLoc("));
			app.Send("uniwebview://permissions?command=set&location=1");
			app.WaitFor(() => Input.location.status == LocationServiceStatus.Running, "location service not started");
			// Starting the service records HAS_STARTED = 1.
			Assert.Equal(1, PlayerPrefs.GetInt(Persistent.HAS_STARTED));
			app.Send("uniwebview://getlocation?location_callback=onLoc");
			// With the service running, the reply gives the device position and also stores it in
			// LATITUDE.
			Assert.Equal("onLoc(\"{\\\"Latitude\\\" : \\\"48.5\\\", \\\"Longitude\\\" : \\\"24.25\\\"}\");", app.WaitScript("onLoc(", 2));
			Assert.Equal(48.5f, PlayerPrefs.GetFloat(Persistent.LATITUDE));
		}

		[Fact]
		public void TakeScreenshotGivesAWatermarkedJpegAndClosesTheFullscreen()
		{
			var app = Showing("video.json");
			// Waits until the video target reports VideoReady, so the video is playing when the
			// shot is taken.
			app.WaitScript("_analytics_callback(\"{\\\"Name\\\":\\\"VideoReady");
			Assert.True(VPController.IsActive());
			app.Send("uniwebview://takescreenshot?screen_callback=onShot");
			Texture2D shot = Picture(app.WaitScript("onShot("), "onShot");
			Assert.Equal((Screen.width, Screen.height), (shot.width, shot.height));
			// In Unity's bottom-left texture coordinates, pixel (4, 4) must be mid-grey and the
			// screen centre black.
			AssertColor(new Color(0.5f, 0.5f, 0.5f), shot.GetPixel(4, 4));
			AssertColor(Color.black, shot.GetPixel(Screen.width / 2, Screen.height / 2));
			// Taking the shot also stops the video and resets Mode to 0.
			Assert.False(VPController.IsActive());
			Assert.Equal(0, TrackableEventHandler.Instance.Mode);
		}

		[Fact]
		public void SaveScreenshotWritesThePagesBase64IntoTheGallery()
		{
			var app = new App();
			byte[] image = File.ReadAllBytes(Png(null));
			string base64 = Convert.ToBase64String(image);
			// The check guarantees the data holds a '+', so the space-for-plus case is really
			// exercised.
			Assert.Contains('+', base64);
			// as the page sends it: unescaped, so '+' arrives as a space, and without the padding
			app.Send("uniwebview://savescreenshot?image=" + base64.TrimEnd('='));
			// No wait is used, so the file must already be in the gallery's ScreenShots folder
			// when Send returns.
			string[] saved = Directory.GetFiles(Path.Combine(NativeGallery.GalleryPath, "ScreenShots"));
			Assert.Matches("Screenshot_\\d{4}-\\d\\d-\\d\\d_\\d\\d-\\d\\d-\\d\\d\\.png$", Assert.Single(saved));
			// Equal bytes show that the spaces went back to '+' and the padding was restored.
			Assert.Equal(image, File.ReadAllBytes(saved[0]));
		}

		[Fact]
		public void GetImageGivesTheGallerysNewestImageAsJpeg()
		{
			var app = new App();
			app.Send("uniwebview://getimage?getimage_callback=onImage");
			app.Run(0.2f);
			// With no image in the gallery, no reply arrives within 0.2 s.
			Assert.DoesNotContain(app.Scripts, s => s.StartsWith("onImage("));
			Directory.CreateDirectory(NativeGallery.GalleryPath);
			File.SetLastWriteTimeUtc(Png(new Color(1, 0, 0), Path.Combine(NativeGallery.GalleryPath, "new.png")), DateTime.UtcNow);
			// "Newest" is decided by last-write time, not by name: the red file is dated now and
			// the blue one an hour earlier, so red must come back.
			File.SetLastWriteTimeUtc(Png(new Color(0, 0, 1), Path.Combine(NativeGallery.GalleryPath, "old.png")), DateTime.UtcNow.AddHours(-1));
			app.Send("uniwebview://getimage?getimage_callback=onImage");
			AssertColor(new Color(1, 0, 0), Picture(app.WaitScript("onImage("), "onImage").GetPixel(3, 3));
		}

		[Fact]
		public void TakeSelfieNeedsTheCameraPermission()
		{
			var app = new App();
			// The harness command makes the blue PNG the camera picture. Without the camera
			// permission, the selfie request gets no answer.
			app.Send("camera " + Png(new Color(0, 0, 1)), "uniwebview://takeselfie?screen_callback=onSelfie");
			app.Run(0.2f);
			Assert.DoesNotContain(app.Scripts, s => s.StartsWith("onSelfie("));
			app.Send("uniwebview://permissions?command=set&camera=1", "uniwebview://takeselfie?screen_callback=onSelfie");
			Texture2D selfie = Picture(app.WaitScript("onSelfie("), "onSelfie");
			// Width 8 matches the 8×8 picture fed to the camera.
			Assert.Equal(8, selfie.width);
			AssertColor(new Color(0, 0, 1), selfie.GetPixel(3, 3));
		}

		[Fact]
		public void ShareImageWritesTheFileRemovesOlderSharedOnesAndShares()
		{
			var app = new App();
			string cache = Application.temporaryCachePath;
			// A file with the shared-image prefix must be deleted, while a file without it must
			// survive.
			string older = Path.Combine(cache, Constants.PREFIX + "shared_img_2000-01-01_00-00-00.png");
			string other = Path.Combine(cache, "other.png");
			File.WriteAllText(older, "old");
			File.WriteAllText(other, "other");
			byte[] image = File.ReadAllBytes(Png(new Color(1, 1, 0)));
			// Unlike savescreenshot, the base64 here is properly escaped.
			app.Send("uniwebview://shareimage?image=" + Uri.EscapeDataString(Convert.ToBase64String(image)));
			string shared = Assert.Single(NativeShare.LastShared);
			Assert.Equal(cache, Path.GetDirectoryName(shared));
			Assert.StartsWith(Constants.PREFIX + "shared_img_", Path.GetFileName(shared));
			Assert.Equal(image, File.ReadAllBytes(shared));
			Assert.False(File.Exists(older));
			Assert.True(File.Exists(other));
		}

		[Fact]
		public void BeaconStartAndBeaconStatus()
		{
			var app = new App();
			// %5B and %5D are escaped square brackets around the uuid. The second URL asks for the
			// status.
			app.Send("uniwebview://beacon?command=start&uuid=%5Bf7826da6-4fa2-4e98-8024-bc5b71e0893e%5D", "uniwebview://beacon?beaconstatus=onBeacon");
			Assert.True(app.Has("_ack_callback(\"beacon\");"));
			// Exactly one status reply, "0", follows the start.
			Assert.Equal("onBeacon(\"0\");", Assert.Single(app.Scripts, s => s.StartsWith("onBeacon(")));
		}

		[Fact]
		public void ACameraPermissionRefusedIsToldToThePageAndVuforiaStaysOff()
		{
			var app = new App();
			// Calling the handler directly with "2" sends a setPermission carrying Camera "2".
			CloudRecoEventHandler.Instance.OnCameraPermiossionChange("2");
			app.WaitScript("setPermission(\"{\\\"Camera\\\"   : \\\"2\\\", ");
			app.Send("uniwebview://vuforiainit?command=run");
			app.Run(0.2f);
			Assert.False(CloudRecoEventHandler.cameraStatus);
			// After that refusal, vuforiainit neither turns cameraStatus on nor reports
			// vuforiaStatus("2").
			Assert.False(app.Has("vuforiaStatus(\"2\");"));
		}

		[Fact]
		public void SendContentRequestGoesToTheScreenshotCallbackOnTheNextUpdate()
		{
			var app = new App();
			app.Send("uniwebview://permissions?command=set&camera=1", "uniwebview://vuforiainit?command=run", "uniwebview://takescreenshot?screen_callback=onShot");
			// The first onShot reply confirms that the screenshot callback is registered.
			app.WaitScript("onShot(");
			CloudRecoEventHandler.Instance.SendContentRequest("QUJD");
			// The content is not delivered during the call; it waits for the next Update.
			Assert.False(app.Has("onShot(\"QUJD\");"));
			app.Run(0.05f);
			Assert.Equal("onShot(\"QUJD\");", app.WaitScript("onShot(", 2));
		}

		[Fact]
		public void CloseFullscreenEndsThe3DContent()
		{
			var app = Showing("3d.json");
			app.WaitScript("_analytics_callback(\"{\\\"Name\\\":\\\"3DLoaded");
			// The 3D target's content appears as an instantiated clone.
			Assert.NotNull(GameObject.Find("Robot(Clone)"));
			CloudRecoEventHandler.Instance.CloseFullscreen();
			// CloseFullscreen destroys the clone at once, before any further frame runs.
			Assert.Null(GameObject.Find("Robot(Clone)"));
			Assert.Equal(0, TrackableEventHandler.Instance.Mode);
			Assert.False(TrackableEventHandler.Instance.HasBeenFound);
			// The PlaybackStop analytics event arrives after the close, on later frames.
			app.WaitScript("_analytics_callback(\"{\\\"Name\\\":\\\"PlaybackStop");
		}
	}
}

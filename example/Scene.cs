// The engine's part: builds the scene that the scripts expect, as the Unity project's scene holds it, and
// turns the example's commands into what the page, the camera and the device do.
using System;
using System.Globalization;
using System.IO;
using belvevik;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;
using Vuforia;

namespace Example
{
	/// <summary>
	/// Holds no state but WebView, which Build sets, so Build must run before Run or ScreenLine.
	/// </summary>
	public static class Scene
	{
		public static UniWebView WebView;

		public static void Build()
		{
			Application.version = Constants.APPLICATION_VERSION;
			new GameObject("TextLog").AddComponent<Text>().gameObject.AddComponent<BelvevikDebug>();
			new GameObject("AppManager").AddComponent<AppManager>();

			GameObject arCamera = new GameObject("ARCamera");
			arCamera.AddComponent<Camera>();
			arCamera.AddComponent<VuforiaBehaviour>();

			GameObject imageTarget = new GameObject("ImageTarget");
			ImageTargetBehaviour target = imageTarget.AddComponent<ImageTargetBehaviour>();
			// The image target starts disabled and is handed to CloudRecoEventHandler as its
			// template.
			target.enabled = false;
			imageTarget.AddComponent<TrackableEventHandler>();
			GameObject video = new GameObject("Video");
			video.transform.parent = imageTarget.transform;
			video.AddComponent<VideoPlayer>();
			video.AddComponent<MeshRenderer>();
			VPController vp = video.AddComponent<VPController>();
			vp.cameraAR = arCamera;
			vp.renderTexture1 = new CustomRenderTexture();

			WebView = new GameObject("WebView").AddComponent<UniWebView>();

			GameObject cloudReco = new GameObject("CloudRecognition");
			cloudReco.AddComponent<CloudRecoBehaviour>();
			cloudReco.AddComponent<CloudRecoEventHandler>().ImageTargetTemplate = target;

			new GameObject("AuthProvider").AddComponent<AuthProvider>();
			new GameObject("Purchaser").AddComponent<Purchaser>();
			new GameObject("SceneViewManager").AddComponent<SceneViewManager>();
		}

		/// One command of the example; `wait` is handled by the caller. Returns false for an unknown command.
		public static bool Run(string line)
		{
			// Splits into at most three parts, so the third keeps the rest of the line with its
			// spaces; e.g. "target abc my meta.json" gives "target", "abc", "my meta.json". A
			// blank line gives no words and counts as handled.
			string[] words = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
			if (words.Length == 0) return true;
			if (words[0].StartsWith("uniwebview://"))
			{
				WebView.ReceiveMessage(line.Trim());
				return true;
			}
			switch (words[0])
			{
				case "target":
					string metadata = words.Length > 2 ? words[2] : null;
					// If the third part names an existing file, that file's text is the metadata;
					// otherwise the text itself is used. A missing id throws, and Program's loop
					// logs it as a bad command.
					TargetFinder.Show(words[1], metadata != null && File.Exists(metadata) ? File.ReadAllText(metadata) : metadata);
					return true;
				case "lost":
					TargetFinder.Lose();
					return true;
				case "camera":
					// Substring(7) drops "camera ", so a path with spaces survives; "camera" alone
					// clears the picture.
					CameraDevice.Instance.Picture = words.Length > 1 ? Path.GetFullPath(line.Trim().Substring(7)) : null;
					return true;
				case "location":
					Input.location.isEnabledByUser = true;
					Input.location.lastData = new LocationInfo { latitude = Float(words[1]), longitude = Float(words[2]) };
					return true;
				case "orientation":
					Input.deviceOrientation = Enum.Parse<DeviceOrientation>(words[1], true);
					return true;
				case "pause":
				case "resume":
					Engine.Pause(words[0] == "pause");
					return true;
				case "push":
					OneSignal.OpenNotification(line.Trim().Substring(5));
					return true;
				case "back":
					WebView.PressBack();
					return true;
				case "cloud-error":
					GameObject.Find("CloudRecognition").GetComponent<CloudRecoBehaviour>().RaiseUpdateError(Enum.Parse<TargetFinder.UpdateState>(words[1]));
					return true;
				case "init-error":
					// The name is tried first as a cloud-recognition init state, then as a Vuforia
					// init error.
					if (Enum.TryParse(words[1], out TargetFinder.InitState cloud)) CloudRecoBehaviour.NextInitError = cloud;
					else VuforiaRuntime.NextInitError = Enum.Parse<VuforiaUnity.InitError>(words[1]);
					return true;
				case "gyro":
					// Any word but on or off throws, and the caller logs it as a bad command.
					SystemInfo.supportsGyroscope = words[1] == "on" ? true : words[1] == "off" ? false : throw new FormatException("on or off: " + words[1]);
					return true;
				case "send":
					// Four parts, so the message argument keeps its spaces; e.g. "send Obj Method
					// a b" sends "a b". Without an argument, "" is sent.
					string[] send = line.Trim().Split(' ', 4, StringSplitOptions.RemoveEmptyEntries);
					GameObject.Find(send[1]).SendMessage(send[2], send.Length > 3 ? send[3] : "");
					return true;
				case "tap":
					GUI.Tapped = line.Trim().Substring(4).Trim();
					return true;
			}
			return false;
		}

		/// What the screen shows: the page, the web view's modes, the orientation and the GUI's texts of this frame.
		public static string ScreenLine()
		{
			// Program logs this line only when it differs from the last one, so each state named
			// here shows in the log when it changes; texture draws are left out.
			return "screen: page " + (WebView.Shown ? "shown" : "hidden") + ", alpha " + Float(WebView.Alpha) + ", background " + WebView.BackgroundColor
				+ ", debugging " + (UniWebView.WebContentsDebuggingEnabled ? "on" : "off") + ", immersive " + (WebView.ImmersiveMode ? "on" : "off")
				+ ", orientation " + Screen.orientation + ", gui [" + string.Join(", ", GUI.Drawn.FindAll(d => !d.StartsWith("texture:"))) + "]";
		}

		/// <summary>
		/// Invariant culture, so "1.5" parses and prints the same under any locale.
		/// </summary>
		static float Float(string s) { return float.Parse(s, CultureInfo.InvariantCulture); }
		static string Float(float f) { return f.ToString(CultureInfo.InvariantCulture); }
	}
}

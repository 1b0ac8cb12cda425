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
					TargetFinder.Show(words[1], metadata != null && File.Exists(metadata) ? File.ReadAllText(metadata) : metadata);
					return true;
				case "lost":
					TargetFinder.Lose();
					return true;
				case "camera":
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
			}
			return false;
		}

		static float Float(string s) { return float.Parse(s, CultureInfo.InvariantCulture); }
	}
}

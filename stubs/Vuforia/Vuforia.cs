// Stand-in for PTC's Vuforia Engine (AR engine, device camera and cloud recognition service; not rebuilt).
// InitVuforia makes the trackers, starts the camera and calls the registered callbacks. The example plays the
// camera: TargetFinder.Show/Lose put a printed target in front of it or take it away (recognised and tracked on
// frames), CameraDevice.Picture is the image the camera sees (GetCameraImage decodes it with SkiaSharp).
// Members marked "Hook" are not Vuforia's: they are for the example and the tests.
using System;
using System.Collections.Generic;
using System.IO;
using SkiaSharp;
using UnityEngine;

namespace Vuforia
{
	// Hook: Reset() forgets every static state of the stand-in (tests call it between scenes).
	public static class VuforiaStandIn
	{
		internal static readonly object Gate = new object();

		public static void Reset()
		{
			Engine.BeforeFrame -= OnFrame;
			VuforiaBehaviour.Instance = null;
			VuforiaConfiguration.s_instance = new VuforiaConfiguration();
			VuforiaRuntime.NextInitError = null;
			VuforiaARController.s_instance = new VuforiaARController();
			CloudRecoBehaviour.NextInitError = null;
			CloudRecoBehaviour.s_all.Clear();
			TrackerManager.s_objectTracker = null;
			TrackerManager.s_deviceTracker = null;
			TargetFinder.Lose();
			CameraDevice.s_instance = new CameraDevice();
		}

		internal static void HookFrames()
		{
			Engine.BeforeFrame -= OnFrame;
			Engine.BeforeFrame += OnFrame;
		}

		// Each frame (main thread): the camera sees something while it runs and the AR camera is not switched off.
		static void OnFrame()
		{
			ObjectTracker tracker = TrackerManager.s_objectTracker;
			VuforiaBehaviour ar = VuforiaBehaviour.Instance;
			if (tracker != null && CameraDevice.Instance.IsStarted && (ar == null || ar.enabled)) tracker.TargetFinder.Frame();
		}

		// A callback into the app: an exception is logged and the other callbacks still run.
		internal static void Call(Action action)
		{
			try { action(); }
			catch (Exception e) { Debug.LogError("Exception in a Vuforia callback: " + e); }
		}
	}

	public class VuforiaBehaviour : MonoBehaviour
	{
		public static VuforiaBehaviour Instance;

		void Awake() { Instance = this; }
	}

	public class VuforiaConfiguration
	{
		internal static VuforiaConfiguration s_instance = new VuforiaConfiguration();
		public static VuforiaConfiguration Instance { get { return s_instance; } }

		readonly GenericVuforiaConfiguration m_vuforia = new GenericVuforiaConfiguration();
		public GenericVuforiaConfiguration Vuforia { get { return m_vuforia; } }

		public class GenericVuforiaConfiguration
		{
			public bool DelayedInitialization = true;
		}
	}

	public static class VuforiaUnity
	{
		public enum InitError
		{
			INIT_ERROR, INIT_DEVICE_NOT_SUPPORTED, INIT_NO_CAMERA_ACCESS, INIT_LICENSE_ERROR_MISSING_KEY,
			INIT_LICENSE_ERROR_INVALID_KEY, INIT_LICENSE_ERROR_NO_NETWORK_PERMANENT, INIT_LICENSE_ERROR_NO_NETWORK_TRANSIENT,
			INIT_LICENSE_ERROR_CANCELED_KEY, INIT_LICENSE_ERROR_PRODUCT_TYPE_MISMATCH
		}
	}

	public class VuforiaARController
	{
		internal static VuforiaARController s_instance = new VuforiaARController();
		public static VuforiaARController Instance { get { return s_instance; } }

		internal readonly List<Action> m_initialized = new List<Action>();
		internal readonly List<Action<VuforiaUnity.InitError>> m_initErrors = new List<Action<VuforiaUnity.InitError>>();

		public void RegisterVuforiaInitializedCallback(Action callback) { m_initialized.Add(callback); }
		public void RegisterVuforiaInitErrorCallback(Action<VuforiaUnity.InitError> callback) { m_initErrors.Add(callback); }
	}

	public class VuforiaRuntime
	{
		static readonly VuforiaRuntime s_instance = new VuforiaRuntime();
		public static VuforiaRuntime Instance { get { return s_instance; } }

		// Hook: the next InitVuforia fails with this error (then it is cleared).
		public static VuforiaUnity.InitError? NextInitError;

		public void InitVuforia()
		{
			VuforiaARController controller = VuforiaARController.Instance;
			if (NextInitError.HasValue)
			{
				VuforiaUnity.InitError error = NextInitError.Value;
				NextInitError = null;
				foreach (Action<VuforiaUnity.InitError> callback in controller.m_initErrors.ToArray()) VuforiaStandIn.Call(() => callback(error));
				return;
			}

			if (TrackerManager.s_objectTracker == null)
			{
				TrackerManager.s_objectTracker = new ObjectTracker();
				TrackerManager.s_objectTracker.Start();
			}
			if (TrackerManager.s_deviceTracker == null) TrackerManager.s_deviceTracker = new DeviceTracker();
			CameraDevice.Instance.Init();
			CameraDevice.Instance.Start();
			VuforiaStandIn.HookFrames();

			foreach (Action callback in controller.m_initialized.ToArray()) VuforiaStandIn.Call(callback);

			TargetFinder.InitState? cloudError = CloudRecoBehaviour.NextInitError;
			CloudRecoBehaviour.NextInitError = null;
			foreach (ICloudRecoEventHandler handler in CloudRecoBehaviour.AllHandlers())
			{
				if (cloudError.HasValue) VuforiaStandIn.Call(() => handler.OnInitError(cloudError.Value));
				else VuforiaStandIn.Call(handler.OnInitialized);
			}
		}
	}

	public class TrackerManager
	{
		static readonly TrackerManager s_instance = new TrackerManager();
		public static TrackerManager Instance { get { return s_instance; } }

		internal static ObjectTracker s_objectTracker;
		internal static DeviceTracker s_deviceTracker;

		// null until InitVuforia has made the trackers
		public T GetTracker<T>() where T : Tracker
		{
			if (s_objectTracker is T) return (T)(Tracker)s_objectTracker;
			if (s_deviceTracker is T) return (T)(Tracker)s_deviceTracker;
			return null;
		}
	}

	public abstract class Tracker
	{
		// Hook: whether Start was called and Stop was not.
		public bool IsActive { get; private set; }

		public virtual bool Start() { IsActive = true; return true; }
		public virtual void Stop() { IsActive = false; }
	}

	public class DeviceTracker : Tracker
	{
	}

	public class ObjectTracker : Tracker
	{
		readonly TargetFinder m_targetFinder = new TargetFinder();
		public TargetFinder TargetFinder { get { return m_targetFinder; } }
	}

	public class TargetFinder
	{
		public enum InitState { INIT_ERROR_NO_NETWORK_CONNECTION, INIT_ERROR_SERVICE_NOT_AVAILABLE }

		public enum UpdateState
		{
			UPDATE_ERROR_AUTHORIZATION_FAILED, UPDATE_ERROR_PROJECT_SUSPENDED, UPDATE_ERROR_NO_NETWORK_CONNECTION,
			UPDATE_ERROR_SERVICE_NOT_AVAILABLE, UPDATE_ERROR_UPDATE_SDK, UPDATE_ERROR_TIMESTAMP_OUT_OF_RANGE,
			UPDATE_ERROR_REQUEST_TIMEOUT
		}

		public class TargetSearchResult
		{
			public string UniqueTargetId;
			public string MetaData;
		}

		// The target in front of the camera (set from the example's input thread, under VuforiaStandIn.Gate).
		static bool s_inView;
		static string s_targetId, s_metadata;
		static int s_sighting;

		bool m_recognizing;
		int m_deliveredSighting;
		ImageTargetBehaviour m_tracked;

		// Hook: a printed target comes in front of the camera (each call a new sighting); metadata may be null.
		public static void Show(string uniqueTargetId, string metadata)
		{
			lock (VuforiaStandIn.Gate) { s_inView = true; s_targetId = uniqueTargetId; s_metadata = metadata; s_sighting++; }
		}

		// Hook: the target leaves the camera's view.
		public static void Lose()
		{
			lock (VuforiaStandIn.Gate) { s_inView = false; s_targetId = null; s_metadata = null; }
		}

		// Hook: whether recognition runs (StartRecognition called, Stop not since).
		public bool IsRecognizing { get { return m_recognizing; } }

		public bool StartRecognition() { m_recognizing = true; return true; }
		public bool Stop() { m_recognizing = false; return true; }

		// Forgets the tracked target without a callback.
		public void ClearTrackables(bool destroyGameObjects)
		{
			if (m_tracked != null) { m_tracked.SetStatus(TrackableBehaviour.Status.NO_POSE, false); m_tracked.m_targetId = null; }
			m_tracked = null;
		}

		// go's ImageTargetBehaviour tracks the result's target from the next frame.
		public ImageTargetBehaviour EnableTracking(TargetSearchResult result, GameObject go)
		{
			ClearTrackables(false);
			ImageTargetBehaviour behaviour = go.GetComponent<ImageTargetBehaviour>();
			if (behaviour != null)
			{
				behaviour.m_targetId = result.UniqueTargetId;
				m_tracked = behaviour;
			}
			return behaviour;
		}

		// One camera frame: tracking first (tracking enabled from a search result starts on a later frame),
		// then recognition, which gives each sighting once.
		internal void Frame()
		{
			bool inView;
			string targetId, metadata;
			int sighting;
			lock (VuforiaStandIn.Gate) { inView = s_inView; targetId = s_targetId; metadata = s_metadata; sighting = s_sighting; }

			ImageTargetBehaviour tracked = m_tracked;
			if (tracked != null && tracked.enabled)
			{
				bool seen = inView && targetId == tracked.m_targetId;
				tracked.SetStatus(seen ? TrackableBehaviour.Status.TRACKED : TrackableBehaviour.Status.NO_POSE, true);
			}

			if (m_recognizing && inView && sighting != m_deliveredSighting)
			{
				m_deliveredSighting = sighting;
				TargetSearchResult result = new TargetSearchResult { UniqueTargetId = targetId, MetaData = metadata };
				foreach (ICloudRecoEventHandler handler in CloudRecoBehaviour.AllHandlers()) VuforiaStandIn.Call(() => handler.OnNewSearchResult(result));
			}
		}
	}

	public interface ICloudRecoEventHandler
	{
		void OnInitialized();
		void OnInitError(TargetFinder.InitState initError);
		void OnUpdateError(TargetFinder.UpdateState updateError);
		void OnStateChanged(bool scanning);
		void OnNewSearchResult(TargetFinder.TargetSearchResult targetSearchResult);
	}

	public class CloudRecoBehaviour : MonoBehaviour
	{
		internal static readonly List<CloudRecoBehaviour> s_all = new List<CloudRecoBehaviour>();

		// Hook: the next InitVuforia gives the handlers OnInitError(this) in place of OnInitialized (then cleared).
		public static TargetFinder.InitState? NextInitError;

		readonly List<ICloudRecoEventHandler> m_handlers = new List<ICloudRecoEventHandler>();

		public void RegisterEventHandler(ICloudRecoEventHandler handler)
		{
			if (!m_handlers.Contains(handler)) m_handlers.Add(handler);
			if (!s_all.Contains(this)) s_all.Add(this);
		}

		// Switches the target finder's recognition on or off (false while there is no tracker yet).
		public bool CloudRecoEnabled
		{
			get { ObjectTracker t = TrackerManager.s_objectTracker; return t != null && t.TargetFinder.IsRecognizing; }
			set
			{
				ObjectTracker t = TrackerManager.s_objectTracker;
				if (t == null) return;
				if (value) t.TargetFinder.StartRecognition();
				else t.TargetFinder.Stop();
			}
		}

		// Hook: the cloud service answers with an error; every registered handler gets OnUpdateError at once.
		public void RaiseUpdateError(TargetFinder.UpdateState error)
		{
			foreach (ICloudRecoEventHandler handler in m_handlers.ToArray()) VuforiaStandIn.Call(() => handler.OnUpdateError(error));
		}

		internal static List<ICloudRecoEventHandler> AllHandlers()
		{
			List<ICloudRecoEventHandler> handlers = new List<ICloudRecoEventHandler>();
			foreach (CloudRecoBehaviour behaviour in s_all.ToArray()) if (behaviour != null) handlers.AddRange(behaviour.m_handlers);
			return handlers;
		}
	}

	public interface ITrackableEventHandler
	{
		void OnTrackableStateChanged(TrackableBehaviour.Status previousStatus, TrackableBehaviour.Status newStatus);
	}

	public class TrackableBehaviour : MonoBehaviour
	{
		public enum Status { UNKNOWN, UNDEFINED, NOT_FOUND, DETECTED, TRACKED, EXTENDED_TRACKED, NO_POSE, LIMITED }

		readonly List<ITrackableEventHandler> m_handlers = new List<ITrackableEventHandler>();
		Status m_status = Status.NO_POSE;
		internal string m_targetId;

		public Status CurrentStatus { get { return m_status; } }

		public void RegisterTrackableEventHandler(ITrackableEventHandler handler)
		{
			if (!m_handlers.Contains(handler)) m_handlers.Add(handler);
		}

		// Changes the status; a change only is reported, and only when report is true.
		internal void SetStatus(Status next, bool report)
		{
			Status previous = m_status;
			if (previous == next) return;
			m_status = next;
			if (!report) return;
			foreach (ITrackableEventHandler handler in m_handlers.ToArray()) VuforiaStandIn.Call(() => handler.OnTrackableStateChanged(previous, next));
		}
	}

	public class ImageTargetBehaviour : TrackableBehaviour
	{
		// Hook: the printed target's size (width, height), as the cloud database would give it.
		public Vector2 Size = new Vector2(1f, 0.75f);

		public Vector2 GetSize() { return Size; }
	}

	public class Image
	{
		public enum PIXEL_FORMAT { UNKNOWN_FORMAT, RGB565, RGB888, GRAYSCALE, RGBA8888 }

		public byte[] Pixels;
		public int Width, Height, BufferWidth, BufferHeight;
		public PIXEL_FORMAT PixelFormat;
	}

	public class CameraDevice
	{
		public enum FocusMode { FOCUS_MODE_NORMAL, FOCUS_MODE_TRIGGERAUTO, FOCUS_MODE_CONTINUOUSAUTO, FOCUS_MODE_INFINITY, FOCUS_MODE_MACRO }

		internal static CameraDevice s_instance = new CameraDevice();
		public static CameraDevice Instance { get { return s_instance; } }

		string m_picture;

		// Hooks: the camera's state as the app left it (FocusMode is the enum's name, hence CurrentFocusMode).
		public bool IsInited { get; private set; }
		public bool IsStarted { get; private set; }
		public bool TorchOn { get; private set; }
		public FocusMode CurrentFocusMode { get; private set; }
		public Image.PIXEL_FORMAT FrameFormat { get; private set; }

		// Hook: path of the image in front of the camera (null: nothing to see).
		public string Picture
		{
			get { lock (VuforiaStandIn.Gate) return m_picture; }
			set { lock (VuforiaStandIn.Gate) m_picture = value; }
		}

		public bool Init() { IsInited = true; return true; }
		public bool Deinit() { Stop(); IsInited = false; return true; }

		public bool Start()
		{
			if (!IsInited) return false;
			IsStarted = true;
			return true;
		}

		public bool Stop()
		{
			bool wasStarted = IsStarted;
			IsStarted = false;
			TorchOn = false;
			return wasStarted;
		}

		// true on success: only a running camera has its torch to switch.
		public bool SetFlashTorchMode(bool on)
		{
			if (!IsStarted) return false;
			TorchOn = on;
			return true;
		}

		public bool SetFocusMode(FocusMode mode)
		{
			if (!IsStarted) return false;
			CurrentFocusMode = mode;
			return true;
		}

		public bool SetFrameFormat(Image.PIXEL_FORMAT format, bool enabled)
		{
			if (format == Image.PIXEL_FORMAT.UNKNOWN_FORMAT) return false;
			if (enabled) FrameFormat = format;
			else if (FrameFormat == format) FrameFormat = Image.PIXEL_FORMAT.UNKNOWN_FORMAT;
			return true;
		}

		// The current frame: the picture in front of the camera as 8-bit grey pixels, row after row.
		public Image GetCameraImage(Image.PIXEL_FORMAT format)
		{
			string path = Picture;
			if (!IsStarted || format != Image.PIXEL_FORMAT.GRAYSCALE || FrameFormat != format || string.IsNullOrEmpty(path) || !File.Exists(path)) return null;
			try
			{
				using (SKBitmap decoded = SKBitmap.Decode(path))
				{
					if (decoded == null) return null;
					using (SKBitmap rgba = decoded.Copy(SKColorType.Rgba8888)) return rgba == null ? null : ToGrey(rgba);
				}
			}
			catch (IOException) { return null; }
			catch (UnauthorizedAccessException) { return null; }
		}

		static Image ToGrey(SKBitmap rgba)
		{
			int width = rgba.Width, height = rgba.Height, rowBytes = rgba.RowBytes;
			bool premultiplied = rgba.AlphaType == SKAlphaType.Premul;
			ReadOnlySpan<byte> source = rgba.GetPixelSpan();
			byte[] grey = new byte[width * height];
			for (int y = 0; y < height; y++)
			{
				for (int x = 0; x < width; x++)
				{
					int i = y * rowBytes + x * 4, a = source[i + 3];
					int luma = (source[i] * 299 + source[i + 1] * 587 + source[i + 2] * 114) / 1000;
					// a see-through pixel shows the white paper behind it
					int shown = premultiplied ? luma + (255 - a) : (luma * a + 255 * (255 - a)) / 255;
					grey[y * width + x] = (byte)Math.Min(255, shown);
				}
			}
			return new Image { Pixels = grey, Width = width, Height = height, BufferWidth = width, BufferHeight = height, PixelFormat = Image.PIXEL_FORMAT.GRAYSCALE };
		}
	}
}

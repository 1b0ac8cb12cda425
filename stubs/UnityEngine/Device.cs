// Stand-in for the Unity engine's device side (not rebuilt): Screen, Input (orientation, location, gyroscope),
// SystemInfo read from this machine where .NET can tell, PlayerPrefs kept in a JSON file under
// Application.persistentDataPath, and AndroidJavaClass. The example and the tests set the device's state.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text.Json;

namespace UnityEngine
{
	public enum ScreenOrientation { Unknown, Portrait, PortraitUpsideDown, LandscapeLeft, LandscapeRight, AutoRotation }
	public enum DeviceOrientation { Unknown, Portrait, PortraitUpsideDown, LandscapeLeft, LandscapeRight, FaceUp, FaceDown }
	public enum LocationServiceStatus { Stopped, Initializing, Running, Failed }

	public static class Screen
	{
		public static int width = 1080, height = 1920;
		public static ScreenOrientation orientation = ScreenOrientation.Portrait;
	}

	public struct LocationInfo
	{
		public float latitude, longitude;
	}

	public class LocationService
	{
		public bool isEnabledByUser { get; set; }
		public LocationServiceStatus status { get; private set; }
		LocationInfo m_lastData;
		// zero while the service doesn't run
		public LocationInfo lastData
		{
			get { return status == LocationServiceStatus.Running ? m_lastData : default(LocationInfo); }
			set { m_lastData = value; }
		}
		/// <summary>
		/// The service goes straight to Running or Failed, whereas Unity's passes through
		/// Initializing over some frames.
		/// </summary>
		public void Start() { status = isEnabledByUser ? LocationServiceStatus.Running : LocationServiceStatus.Failed; }
		public void Stop() { status = LocationServiceStatus.Stopped; }
	}

	public class Gyroscope
	{
		public bool enabled { get; set; }
		public Quaternion attitude { get; set; } = Quaternion.identity;
	}

	public static class Input
	{
		public static DeviceOrientation deviceOrientation = DeviceOrientation.Portrait;
		public static LocationService location = new LocationService();
		public static Gyroscope gyro = new Gyroscope();
	}

	public enum BatteryStatus { Unknown, Charging, Discharging, NotCharging, Full }
	public enum DeviceType { Unknown, Handheld, Console, Desktop }
	public enum OperatingSystemFamily { Other, MacOSX, Windows, Linux }

	public static class SystemInfo
	{
		public static bool supportsGyroscope = true;
		public static float batteryLevel { get { return -1f; } }
		public static BatteryStatus batteryStatus { get { return BatteryStatus.Unknown; } }
		public static string copyTextureSupport { get { return "None"; } }
		public static string deviceModel { get { return RuntimeInformation.OSArchitecture + " " + RuntimeInformation.OSDescription; } }
		public static string deviceName { get { return Environment.MachineName; } }
		public static DeviceType deviceType { get { return DeviceType.Handheld; } }
		public static string deviceUniqueIdentifier
		{
			get { return File.Exists("/etc/machine-id") ? File.ReadAllText("/etc/machine-id").Trim() : Environment.MachineName; }
		}
		public static int graphicsDeviceID { get { return 0; } }
		public static string graphicsDeviceName { get { return "Null Device"; } }
		public static string graphicsDeviceType { get { return "Null"; } }
		public static string graphicsDeviceVendor { get { return "n/a"; } }
		public static int graphicsDeviceVendorID { get { return 0; } }
		public static string graphicsDeviceVersion { get { return "NULL 1.0 [1.0]"; } }
		public static int graphicsMemorySize { get { return 0; } }
		public static bool graphicsMultiThreaded { get { return false; } }
		public static int graphicsShaderLevel { get { return 0; } }
		public static bool graphicsUVStartsAtTop { get { return false; } }
		public static int maxCubemapSize { get { return 0; } }
		public static int maxTextureSize { get { return 16384; } }
		public static string npotSupport { get { return "Full"; } }
		public static string operatingSystem
		{
			get
			{
				if (Application.platform != RuntimePlatform.Android) return RuntimeInformation.OSDescription;
				return "Android OS " + Environment.OSVersion.Version + " / API-" + AndroidJavaClass.SDK_INT + " (" + RuntimeInformation.OSDescription + ")";
			}
		}
		public static OperatingSystemFamily operatingSystemFamily
		{
			get { return OperatingSystem.IsLinux() ? OperatingSystemFamily.Linux : OperatingSystem.IsWindows() ? OperatingSystemFamily.Windows : OperatingSystem.IsMacOS() ? OperatingSystemFamily.MacOSX : OperatingSystemFamily.Other; }
		}
		public static int processorCount { get { return Environment.ProcessorCount; } }
		public static int processorFrequency { get { return 0; } }
		public static string processorType { get { return RuntimeInformation.ProcessArchitecture.ToString(); } }
		public static int supportedRenderTargetCount { get { return 1; } }
		public static bool supports2DArrayTextures { get { return false; } }
		public static bool supports32bitsIndexBuffer { get { return false; } }
		public static bool supports3DRenderTextures { get { return false; } }
		public static bool supports3DTextures { get { return false; } }
		public static bool supportsAccelerometer { get { return false; } }
		public static bool supportsAsyncCompute { get { return false; } }
		public static bool supportsAsyncGPUReadback { get { return false; } }
		public static bool supportsAudio { get { return false; } }
		public static bool supportsComputeShaders { get { return false; } }
		public static bool supportsCubemapArrayTextures { get { return false; } }
		public static bool supportsGPUFence { get { return false; } }
		public static bool supportsHardwareQuadTopology { get { return false; } }
		public static bool supportsImageEffects { get { return false; } }
		public static bool supportsInstancing { get { return false; } }
		public static bool supportsLocationService { get { return true; } }
		public static bool supportsMotionVectors { get { return false; } }
		public static bool supportsMultisampledTextures { get { return false; } }
		public static bool supportsRawShadowDepthSampling { get { return false; } }
		public static bool supportsRenderToCubemap { get { return false; } }
		public static bool supportsShadows { get { return false; } }
		public static bool supportsSparseTextures { get { return false; } }
		public static bool supportsTextureWrapMirrorOnce { get { return false; } }
		public static bool supportsVibration { get { return false; } }
		/// <summary>
		/// Reports the memory that the .NET runtime may use, in megabytes, not the device's RAM as
		/// Unity does.
		/// </summary>
		public static int systemMemorySize { get { return (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes >> 20); } }
		public static bool usesReversedZBuffer { get { return false; } }
	}

	public static class PlayerPrefs
	{
		static Dictionary<string, JsonElement> s_values;
		static readonly object s_lock = new object();

		static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); } }

		internal static void Reload() { lock (s_lock) s_values = null; }

		static Dictionary<string, JsonElement> Values
		{
			get
			{
				if (s_values == null)
					s_values = File.Exists(FilePath) ? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(FilePath)) : new Dictionary<string, JsonElement>();
				return s_values;
			}
		}

		static void Set(string key, object value) { lock (s_lock) Values[key] = JsonSerializer.SerializeToElement(value); }

		static T Get<T>(string key, T defaultValue, JsonValueKind kind)
		{
			lock (s_lock) return Values.TryGetValue(key, out JsonElement e) && e.ValueKind == kind ? e.Deserialize<T>() : defaultValue;
		}

		public static void SetInt(string key, int value) { Set(key, value); }
		public static void SetFloat(string key, float value) { Set(key, (double)value); }
		public static void SetString(string key, string value) { Set(key, value); }
		public static int GetInt(string key, int defaultValue = 0) { lock (s_lock) return Values.TryGetValue(key, out JsonElement e) && e.TryGetInt32(out int i) ? i : defaultValue; }
		public static float GetFloat(string key, float defaultValue = 0f) { return (float)Get(key, (double)defaultValue, JsonValueKind.Number); }
		public static string GetString(string key, string defaultValue = "") { return Get(key, defaultValue, JsonValueKind.String); }
		public static bool HasKey(string key) { lock (s_lock) return Values.ContainsKey(key); }

		/// <summary>
		/// Only Save writes the file, and Application.Quit does not call it here, whereas Unity
		/// also writes the preferences when the application quits.
		/// </summary>
		public static void Save()
		{
			lock (s_lock) File.WriteAllText(FilePath, JsonSerializer.Serialize(Values));
		}
	}

	public class AndroidJavaObject : IDisposable
	{
		protected readonly string m_className;
		public AndroidJavaObject(string className) { m_className = className; }
		/// <summary>
		/// Empty in this stub; Unity's releases the Java object.
		/// </summary>
		public void Dispose() { }
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public static int SDK_INT = 28;
		public AndroidJavaClass(string className) : base(className) { }

		/// <summary>
		/// Only android.os.Build$VERSION.SDK_INT is answered, from the settable SDK_INT; any other
		/// class or field throws NotSupportedException instead of being read through Java as in
		/// Unity.
		/// </summary>
		public T GetStatic<T>(string fieldName)
		{
			if (m_className == "android.os.Build$VERSION" && fieldName == "SDK_INT") return (T)(object)SDK_INT;
			throw new NotSupportedException(m_className + "." + fieldName);
		}
	}
}

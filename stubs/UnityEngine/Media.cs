// Stand-in for the Unity engine's content side (not rebuilt; there is no renderer): textures on SkiaSharp,
// Resources (PNGs beside the program), ScreenCapture, WWW over HttpClient and the disk, asset bundles read from a
// small JSON file, GUI calls recorded (drawn nowhere), Camera, MeshRenderer/Material, Animator, UI.Text.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using SkiaSharp;

namespace UnityEngine
{
	public class Texture : Object
	{
		public virtual int width { get; protected set; }
		public virtual int height { get; protected set; }
	}

	public class Texture2D : Texture
	{
		public SKBitmap Bitmap;

		public Texture2D(int width, int height)
		{
			Bitmap = new SKBitmap(width, height, SKColorType.Rgba8888, SKAlphaType.Unpremul);
			Bitmap.Erase(SKColors.Black);
		}

		public override int width { get { return Bitmap.Width; } }
		public override int height { get { return Bitmap.Height; } }

		public bool LoadImage(byte[] data)
		{
			SKBitmap decoded = SKBitmap.Decode(data);
			if (decoded == null) return false;
			Bitmap = decoded.Copy(SKColorType.Rgba8888);
			return true;
		}

		// Unity's y runs up from the bottom row
		public Color GetPixel(int x, int y)
		{
			SKColor c = Bitmap.GetPixel(x, Bitmap.Height - 1 - y);
			return new Color(c.Red / 255f, c.Green / 255f, c.Blue / 255f, c.Alpha / 255f);
		}

		public void SetPixel(int x, int y, Color c)
		{
			Bitmap.SetPixel(x, Bitmap.Height - 1 - y, new SKColor(B(c.r), B(c.g), B(c.b), B(c.a)));
		}

		static byte B(float f) { return (byte)Math.Round(Mathf.Clamp01(f) * 255); }

		/// <summary>
		/// Does nothing in this stub, unlike Unity, where Apply uploads changed pixels to the GPU;
		/// here SetPixel already writes straight into the bitmap that GetPixel and the encoders
		/// read.
		/// </summary>
		public void Apply() { }

		public byte[] EncodeToJPG(int quality = 75) { return Bitmap.Encode(SKEncodedImageFormat.Jpeg, quality).ToArray(); }
		public byte[] EncodeToPNG() { return Bitmap.Encode(SKEncodedImageFormat.Png, 100).ToArray(); }
	}

	public class RenderTexture : Texture { }

	public class CustomRenderTexture : RenderTexture
	{
		public int initializeCount;
		/// <summary>
		/// Only counts the calls in this stub; Unity's Initialize initializes the texture's
		/// content.
		/// </summary>
		public void Initialize() { initializeCount++; }
	}

	public static class Resources
	{
		/// <summary>
		/// Only an image file under Resources beside the program loads here, as a Texture2D; in
		/// Unity, Load returns any asset type from the build's Resources folders.
		/// </summary>
		public static Object Load(string path)
		{
			string dir = Path.Combine(AppContext.BaseDirectory, "Resources", Path.GetDirectoryName(path));
			string file = Directory.Exists(dir) ? Directory.GetFiles(dir, Path.GetFileName(path) + ".*").FirstOrDefault() : null;
			if (file == null) return null;
			var tex = new Texture2D(1, 1) { name = Path.GetFileName(path) };
			return tex.LoadImage(File.ReadAllBytes(file)) ? tex : null;
		}
	}

	public static class ScreenCapture
	{
		/// <summary>
		/// Gives a black texture of screen size in this stub, as nothing is rendered, unlike Unity,
		/// which returns what was drawn to the screen.
		/// </summary>
		public static Texture2D CaptureScreenshotAsTexture() { return new Texture2D(Screen.width, Screen.height) { name = "Screenshot" }; }
	}

	public class WWW : CustomYieldInstruction, IDisposable
	{
		static readonly HttpClient s_http = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
		static readonly Dictionary<string, byte[]> s_cache = new Dictionary<string, byte[]>();
		readonly Task m_task;
		byte[] m_bytes;
		string m_name;
		AssetBundle m_bundle;
		public string url { get; private set; }
		public string error { get; private set; }

		public WWW(string url) : this(url, null, null) { }

		public WWW(string url, byte[] postData, Dictionary<string, string> headers)
		{
			this.url = url;
			m_name = Path.GetFileName(url.Split('?')[0]);
			m_task = Task.Run(() => Fetch(postData, headers));
		}

		WWW(string url, int version)
		{
			this.url = url;
			m_name = Path.GetFileName(url.Split('?')[0]);
			string key = version + " " + url;
			m_task = Task.Run(async () =>
			{
				lock (s_cache) s_cache.TryGetValue(key, out m_bytes);
				if (m_bytes != null) return;
				await Fetch(null, null);
				if (error == null) lock (s_cache) s_cache[key] = m_bytes;
			});
		}

		public static WWW LoadFromCacheOrDownload(string url, int version) { return new WWW(url, version); }

		async Task Fetch(byte[] postData, Dictionary<string, string> headers)
		{
			try
			{
				if (!url.Contains("://") || url.StartsWith("file://"))
				{
					string path = url.StartsWith("file://") ? new Uri(url).LocalPath : url;
					if (File.Exists(path)) m_bytes = File.ReadAllBytes(path);
					else error = "Couldn't open file " + path;
					return;
				}
				var request = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, url);
				if (postData != null) request.Content = new ByteArrayContent(postData);
				if (headers != null)
					foreach (var h in headers)
						if (!request.Headers.TryAddWithoutValidation(h.Key, h.Value)) request.Content?.Headers.TryAddWithoutValidation(h.Key, h.Value);
				using (HttpResponseMessage response = await s_http.SendAsync(request))
				{
					m_bytes = await response.Content.ReadAsByteArrayAsync();
					if (!response.IsSuccessStatusCode) error = (int)response.StatusCode + " " + response.ReasonPhrase;
				}
			}
			catch (Exception e)
			{
				error = e.InnerException != null ? e.InnerException.Message : e.Message;
			}
		}

		public bool isDone { get { return m_task.IsCompleted; } }
		public override bool keepWaiting { get { return !isDone; } }
		public byte[] bytes { get { m_task.Wait(); return m_bytes ?? new byte[0]; } }
		public string text { get { return Encoding.UTF8.GetString(bytes); } }

		public AssetBundle assetBundle
		{
			get
			{
				if (m_bundle == null && error == null) m_bundle = AssetBundle.Read(m_name, bytes);
				return m_bundle;
			}
		}

		public static string EscapeURL(string s) { return WebUtility.UrlEncode(s); }
		public void Dispose() { }
	}

	/// A bundle is a JSON object: asset name → a list of component names (a model prefab: "Animator", "Avatar"
	/// for an animator with its avatar) or one type name ("Avatar", "RuntimeAnimatorController").
	public class AssetBundle : Object
	{
		readonly Dictionary<string, Object> m_assets = new Dictionary<string, Object>();
		public bool unloaded;

		internal static AssetBundle Read(string name, byte[] data)
		{
			var bundle = new AssetBundle { name = name };
			try
			{
				foreach (JsonProperty p in JsonDocument.Parse(data).RootElement.EnumerateObject())
				{
					if (p.Value.ValueKind == JsonValueKind.Array)
					{
						var prefab = new GameObject(p.Name, true);
						foreach (JsonElement c in p.Value.EnumerateArray())
							if (c.GetString() == "Avatar") prefab.GetComponent<Animator>().avatar = new Avatar { name = p.Name + "Avatar" };
							else prefab.AddComponent<Animator>();
						bundle.m_assets[p.Name] = prefab;
					}
					else if (p.Value.GetString() == "Avatar") bundle.m_assets[p.Name] = new Avatar { name = p.Name };
					else bundle.m_assets[p.Name] = new RuntimeAnimatorController { name = p.Name };
				}
			}
			catch (JsonException)
			{
				return null;
			}
			return bundle;
		}

		public Object LoadAsset(string name) { return m_assets.TryGetValue(name, out Object o) ? o : null; }
		public T[] LoadAllAssets<T>() where T : Object { return m_assets.Values.OfType<T>().ToArray(); }
		/// <summary>
		/// Only marks the bundle as unloaded in this stub; Unity frees the bundle's data and, when
		/// the argument is true, destroys the objects loaded from it.
		/// </summary>
		public void Unload(bool unloadAllLoadedObjects) { unloaded = true; }
	}

	public enum EventType { MouseDown, MouseUp, Repaint, Layout }

	public class Event
	{
		public static Event current;
		public EventType type;
	}

	public enum ScaleMode { StretchToFill, ScaleAndCrop, ScaleToFit }

	/// Nothing is drawn; what the scripts draw in a frame is recorded in Drawn ("texture:NAME", "label:TEXT", ...).
	public static class GUI
	{
		public static List<string> Drawn = new List<string>();
		static List<string> s_current = new List<string>();
		public static Matrix4x4 matrix = Matrix4x4.identity;
		public static Color color = Color.white;
		/// The text of the button that the user presses: it returns true the next time it is drawn.
		public static string Tapped;

		internal static void BeginFrame() { s_current = new List<string>(); matrix = Matrix4x4.identity; }
		internal static void EndFrame() { Drawn = s_current; }

		public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode = ScaleMode.StretchToFill)
		{
			s_current.Add("texture:" + (image == null ? "null" : image.name));
		}

		public static void Label(Rect position, string text) { s_current.Add("label:" + text); }
		public static void Box(Rect position, string text) { s_current.Add("box:" + text); }

		public static bool Button(Rect position, string text)
		{
			s_current.Add("button:" + text);
			if (text != Tapped) return false;
			Tapped = null;
			return true;
		}
	}

	public static class GUIUtility
	{
		public static void RotateAroundPivot(float angle, Vector2 pivot)
		{
			var p = new System.Numerics.Vector3(pivot.x, pivot.y, 0);
			GUI.matrix.m = System.Numerics.Matrix4x4.CreateRotationZ(angle * Mathf.Deg2Rad, p) * GUI.matrix.m;
		}
	}

	public class Camera : Behaviour
	{
		public float fieldOfView = 60f;
		public float nearClipPlane = 0.3f;
		public float aspect { get { return (float)Screen.width / Screen.height; } }
	}

	public class Material : Object
	{
		readonly Dictionary<string, Color> m_colors = new Dictionary<string, Color>();
		readonly Dictionary<string, float> m_floats = new Dictionary<string, float>();
		public void SetColor(string name, Color value) { m_colors[name] = value; }
		public void SetFloat(string name, float value) { m_floats[name] = value; }
		public Color GetColor(string name) { return m_colors.TryGetValue(name, out Color c) ? c : Color.clear; }
		public float GetFloat(string name) { return m_floats.TryGetValue(name, out float f) ? f : 0f; }
	}

	public class Renderer : Component
	{
		public bool enabled { get; set; } = true;
		public Material material { get; set; } = new Material();
	}

	public class MeshRenderer : Renderer { }

	public class Avatar : Object { }

	public class RuntimeAnimatorController : Object { }

	public class Animator : Behaviour
	{
		public Avatar avatar { get; set; }
		public RuntimeAnimatorController runtimeAnimatorController { get; set; }
		public readonly List<string> triggers = new List<string>();
		/// <summary>
		/// Only records the name in this stub; Unity sets the trigger parameter in the animator's
		/// state machine.
		/// </summary>
		public void SetTrigger(string name) { triggers.Add(name); }
	}
}

namespace UnityEngine.UI
{
	public class Text : Behaviour
	{
		public string text { get; set; } = "";
	}
}

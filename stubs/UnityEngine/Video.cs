// Stand-in for Unity's VideoPlayer (not rebuilt; nothing is decoded or shown). A url that can't be read raises
// errorReceived; otherwise the player is prepared with a texture and plays for a few seconds of frames, then
// raises loopPointReached (or starts again when looping). A video file that holds JSON {"width", "height",
// "seconds"} gives those values; any other readable file plays as 1280x720 for 3 seconds.
using System;
using System.IO;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;

namespace UnityEngine.Video
{
	public enum VideoRenderMode { CameraFarPlane, CameraNearPlane, RenderTexture, MaterialOverride, APIOnly }

	public class VideoPlayer : Behaviour
	{
		public delegate void EventHandler(VideoPlayer source);
		public delegate void ErrorEventHandler(VideoPlayer source, string message);
		public event EventHandler prepareCompleted;
		public event EventHandler loopPointReached;
		public event ErrorEventHandler errorReceived;

		static readonly HttpClient s_http = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
		string m_url;
		Task<string> m_probe;
		float m_length, m_playTime;
		public bool isLooping;
		public VideoRenderMode renderMode;
		public long frame;
		public bool isPlaying { get; private set; }
		public bool isPrepared { get; private set; }
		public Texture texture { get; private set; }

		public string url
		{
			get { return m_url; }
			set { m_url = value; m_probe = null; isPrepared = false; isPlaying = false; texture = null; }
		}

		public void Play()
		{
			if (m_probe == null) m_probe = Task.Run(() => Probe(m_url));
			isPlaying = true;
		}

		public void Pause() { isPlaying = false; }

		void Update()
		{
			if (!isPlaying || m_probe == null || !m_probe.IsCompleted) return;
			if (!isPrepared)
			{
				string json = m_probe.Result;
				if (json == null)
				{
					isPlaying = false;
					m_probe = null;
					errorReceived?.Invoke(this, "Can't read " + m_url);
					return;
				}
				int w = 1280, h = 720;
				m_length = 3f;
				try
				{
					JsonElement e = JsonDocument.Parse(json).RootElement;
					w = e.GetProperty("width").GetInt32(); h = e.GetProperty("height").GetInt32(); m_length = e.GetProperty("seconds").GetSingle();
				}
				catch (Exception) { }
				texture = new Texture2D(w, h) { name = m_url };
				isPrepared = true;
				m_playTime = 0;
				prepareCompleted?.Invoke(this);
				return;
			}
			m_playTime += Time.deltaTime;
			frame++;
			if (m_playTime >= m_length)
			{
				m_playTime = 0;
				frame = 0;
				isPlaying = isLooping;
				loopPointReached?.Invoke(this);
			}
		}

		static async Task<string> Probe(string url)
		{
			try
			{
				if (url.Contains("://") && !url.StartsWith("file://")) return await s_http.GetStringAsync(url);
				string path = url.StartsWith("file://") ? new Uri(url).LocalPath : Path.Combine(Application.streamingAssetsPath, url);
				return File.ReadAllText(path);
			}
			catch (Exception)
			{
				return null;
			}
		}
	}
}

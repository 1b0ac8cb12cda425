// Stand-in for the Unity engine (not rebuilt): the object model (GameObject, components, transforms), a player
// loop that calls the scripts' Awake/Start/Update/LateUpdate/OnGUI by name, coroutines, time, the application and
// the log. `Engine` is not Unity's: it is the handle the example and the tests use to run frames.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public class UnityException : Exception
	{
		public UnityException(string message) : base(message) { }
	}

	public static class Engine
	{
		public const float DeltaTime = 0.05f;
		public static bool Running = true;
		public static TextWriter Output = Console.Out;
		public static event Action BeforeFrame;
		/// The thread that runs the frames: most of the engine's API may be called only from it.
		public static System.Threading.Thread MainThread;
		internal static readonly List<GameObject> Objects = new List<GameObject>();
		static readonly List<Action> s_posted = new List<Action>();
		static readonly object s_lock = new object();

		public static void Log(string line)
		{
			lock (s_lock) { Output.WriteLine(line); Output.Flush(); }
		}

		public static void Post(Action action)
		{
			lock (s_posted) s_posted.Add(action);
		}

		public static void Frame()
		{
			MainThread = System.Threading.Thread.CurrentThread;
			// Time advances by the fixed DeltaTime each frame and ignores Time.timeScale, so
			// WaitForSeconds and Time.time stay unscaled, whereas in Unity they follow timeScale
			// and the real frame time.
			Time.time += DeltaTime;
			Time.frameCount++;
			List<Action> posted;
			lock (s_posted) { posted = new List<Action>(s_posted); s_posted.Clear(); }
			foreach (Action a in posted) Guard(a);
			if (BeforeFrame != null) Guard(BeforeFrame);
			foreach (MonoBehaviour b in Live<MonoBehaviour>())
			{
				if (!b.m_started && b.isActiveAndEnabled) { b.m_started = true; b.Call("Start"); }
			}
			foreach (Behaviour b in Live<Behaviour>()) if (b.isActiveAndEnabled) b.Call("Update");
			foreach (MonoBehaviour b in Live<MonoBehaviour>()) b.StepCoroutines();
			foreach (Behaviour b in Live<Behaviour>()) if (b.isActiveAndEnabled) b.Call("LateUpdate");
			GUI.BeginFrame();
			// OnGUI runs once per frame with a Repaint event only, whereas Unity calls it several
			// times per frame, including Layout and input events.
			Event.current = new Event { type = EventType.Repaint };
			foreach (MonoBehaviour b in Live<MonoBehaviour>()) if (b.isActiveAndEnabled) b.Call("OnGUI");
			GUI.EndFrame();
		}

		/// Runs frames for the given game time (without waiting), or until Application.Quit.
		public static void Run(float seconds)
		{
			for (float t = 0; t < seconds && Running; t += DeltaTime) Frame();
		}

		public static void Pause(bool paused)
		{
			foreach (MonoBehaviour b in Live<MonoBehaviour>()) if (b.isActiveAndEnabled) b.Call("OnApplicationPause", paused);
		}

		public static void Reset()
		{
			foreach (GameObject go in Objects.ToArray()) Object.Destroy(go);
			lock (s_posted) s_posted.Clear();
			Time.time = 0; Time.frameCount = 0; Time.timeScale = 1;
			Running = true;
			Input.location = new LocationService();
			Input.gyro = new Gyroscope();
			PlayerPrefs.Reload();
		}

		static List<T> Live<T>() where T : Component
		{
			var list = new List<T>();
			foreach (GameObject go in Objects.ToArray())
				foreach (Component c in go.m_components.ToArray())
					if (c is T t && !c.m_destroyed) list.Add(t);
			return list;
		}

		internal static void Guard(Action a)
		{
			try { a(); }
			catch (Exception e) { Debug.LogException(e is TargetInvocationException && e.InnerException != null ? e.InnerException : e); }
		}
	}

	public class Object
	{
		internal bool m_destroyed;
		public virtual string name { get; set; }

		public static void Destroy(Object obj)
		{
			// Destruction happens at once, and OnDestroy runs inside this call, whereas Unity's
			// Destroy waits until the end of the current frame.
			if (obj is null || obj.m_destroyed) return;
			obj.m_destroyed = true;
			if (obj is GameObject go)
			{
				foreach (Component c in go.m_components) { c.m_destroyed = true; c.Call("OnDestroy"); }
				foreach (Transform child in go.transform.m_children.ToArray()) Destroy(child.gameObject);
				if (go.transform.m_parent != null) go.transform.m_parent.m_children.Remove(go.transform);
				Engine.Objects.Remove(go);
			}
			else if (obj is Component c)
			{
				c.gameObject.m_components.Remove(c);
				c.Call("OnDestroy");
			}
		}

		public static void DestroyImmediate(Object obj) { Destroy(obj); }

		public static Object Instantiate(Object original)
		{
			if (original is GameObject go) return go.Clone(null, new Dictionary<object, object>());
			if (original is null) throw new ArgumentException("The Object you want to instantiate is null.");
			// Only the object itself is copied, and it shares its GameObject with the original,
			// whereas Unity's Instantiate of a component copies the whole GameObject it sits on.
			Object copy = (Object)original.MemberwiseClone();
			copy.name = original.name + "(Clone)";
			return copy;
		}

		public static T Instantiate<T>(T original) where T : Object { return (T)Instantiate((Object)original); }

		public static Object FindObjectOfType(Type type)
		{
			foreach (GameObject go in Engine.Objects)
			{
				if (!go.activeInHierarchy) continue;
				foreach (Component c in go.m_components) if (type.IsInstanceOfType(c)) return c;
			}
			return null;
		}

		public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }

		public static bool operator ==(Object a, Object b)
		{
			bool aNull = a is null || a.m_destroyed, bNull = b is null || b.m_destroyed;
			if (aNull || bNull) return aNull && bNull;
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public static implicit operator bool(Object o) { return o != null; }
		public override bool Equals(object other) { return other is Object o ? this == o : other == null && this == null; }
		public override int GetHashCode() { return base.GetHashCode(); }
		public override string ToString() { return name + " (" + GetType().Name + ")"; }
	}

	public sealed class GameObject : Object
	{
		internal readonly List<Component> m_components = new List<Component>();
		bool m_active = true;
		internal bool m_isAsset;
		public Transform transform { get; private set; }

		public GameObject() : this("New Game Object") { }

		public GameObject(string name) : this(name, false) { }

		internal GameObject(string name, bool asset)
		{
			this.name = name;
			m_isAsset = asset;
			transform = new Transform();
			transform.m_gameObject = this;
			m_components.Add(transform);
			if (!asset) Engine.Objects.Add(this);
		}

		public GameObject gameObject { get { return this; } }
		public bool activeSelf { get { return m_active; } }
		public bool activeInHierarchy { get { return !m_isAsset && m_active && (transform.m_parent == null || transform.m_parent.gameObject.activeInHierarchy); } }

		/// <summary>
		/// Neither OnEnable nor OnDisable is called here, unlike Unity; only components that were
		/// never awake get Awake.
		/// </summary>
		public void SetActive(bool value)
		{
			m_active = value;
			if (activeInHierarchy) AwakeAll();
		}

		void AwakeAll()
		{
			foreach (Component c in m_components.ToArray()) c.AwakeOnce();
			foreach (Transform child in transform.m_children.ToArray()) if (child.gameObject.m_active) child.gameObject.AwakeAll();
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		public Component AddComponent(Type type)
		{
			Component c = (Component)Activator.CreateInstance(type);
			c.m_gameObject = this;
			m_components.Add(c);
			if (activeInHierarchy) c.AwakeOnce();
			return c;
		}

		public T GetComponent<T>()
		{
			if (!typeof(Component).IsAssignableFrom(typeof(T)) && !typeof(T).IsInterface)
				throw new ArgumentException("GetComponent requires that the requested component '" + typeof(T).Name + "' derives from MonoBehaviour or Component or is an interface.");
			foreach (Component c in m_components) if (c is T t && !c.m_destroyed) return t;
			return default(T);
		}

		public T GetComponentInChildren<T>()
		{
			T found = GetComponent<T>();
			foreach (Transform child in transform.m_children) if (found == null) found = child.gameObject.GetComponentInChildren<T>();
			return found;
		}

		/// Calls the method on each of the object's components that has it, as native code's UnitySendMessage does.
		public void SendMessage(string methodName, object value)
		{
			bool received = false;
			foreach (Component c in m_components.ToArray()) received |= c.Call(methodName, value);
			if (!received) Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}

		public static GameObject Find(string name)
		{
			// The name must match exactly; a path with '/' is not resolved, as Unity's Find does.
			foreach (GameObject go in Engine.Objects) if (go.name == name && go.activeInHierarchy) return go;
			return null;
		}

		internal GameObject Clone(Transform parent, Dictionary<object, object> map)
		{
			var copy = new GameObject(parent == null ? name + "(Clone)" : name);
			map[this] = copy;
			map[transform] = copy.transform;
			copy.transform.m_parent = parent;
			if (parent != null) parent.m_children.Add(copy.transform);
			copy.transform.localPosition = transform.localPosition;
			copy.transform.localRotation = transform.localRotation;
			copy.transform.localScale = transform.localScale;
			foreach (Component c in m_components)
			{
				if (c is Transform) continue;
				Component cc = c.Copy(copy);
				map[c] = cc;
				copy.m_components.Add(cc);
			}
			foreach (Transform child in transform.m_children) child.gameObject.Clone(copy.transform, map);
			if (parent == null)
			{
				// references inside the copied hierarchy point at the copies, as Unity does
				foreach (var pair in map)
				{
					if (!(pair.Value is Component cc) || cc is Transform) continue;
					for (Type t = cc.GetType(); t != null && t != typeof(Component); t = t.BaseType)
						foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
						{
							object v = f.GetValue(cc);
							if (v != null && map.TryGetValue(v, out object nv)) f.SetValue(cc, nv);
						}
				}
				if (copy.activeInHierarchy) copy.AwakeAll();
			}
			return copy;
		}
	}

	public class Component : Object
	{
		internal GameObject m_gameObject;
		internal bool m_awoken, m_started;
		public GameObject gameObject { get { return m_gameObject; } }
		public override string name { get { return m_gameObject.name; } set { m_gameObject.name = value; } }
		public Transform transform { get { return m_gameObject.transform; } }
		public T GetComponent<T>() { return m_gameObject.GetComponent<T>(); }
		public T GetComponentInChildren<T>() { return m_gameObject.GetComponentInChildren<T>(); }

		internal Component Copy(GameObject owner)
		{
			Component c = (Component)MemberwiseClone();
			c.m_gameObject = owner;
			c.m_awoken = c.m_started = false;
			return c;
		}

		internal void AwakeOnce()
		{
			if (m_awoken) return;
			m_awoken = true;
			Call("Awake");
		}

		static readonly Dictionary<(Type, string, int), MethodInfo> s_methods = new Dictionary<(Type, string, int), MethodInfo>();

		internal bool Call(string method, params object[] args)
		{
			MethodInfo m;
			lock (s_methods)
			{
				if (!s_methods.TryGetValue((GetType(), method, args.Length), out m))
				{
					for (Type t = GetType(); t != null && m == null; t = t.BaseType)
						m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
							.FirstOrDefault(x => x.Name == method && x.GetParameters().Length == args.Length);
					s_methods[(GetType(), method, args.Length)] = m;
				}
			}
			if (m != null) Engine.Guard(() => m.Invoke(this, args));
			return m != null;
		}
	}

	public class Behaviour : Component
	{
		public bool enabled { get; set; } = true;
		public bool isActiveAndEnabled { get { return enabled && !m_destroyed && gameObject.activeInHierarchy; } }
	}

	public class Coroutine : YieldInstruction
	{
		internal readonly Stack<IEnumerator> m_stack = new Stack<IEnumerator>();
		internal object m_waiting;
		internal bool m_done;
	}

	public class YieldInstruction { }

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float m_seconds;
		internal float m_until = -1;
		public WaitForSeconds(float seconds) { m_seconds = seconds; }
	}

	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }
		public object Current { get { return null; } }
		public bool MoveNext() { return keepWaiting; }
		public void Reset() { }
	}

	public class MonoBehaviour : Behaviour
	{
		readonly List<Coroutine> m_coroutines = new List<Coroutine>();

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			var co = new Coroutine();
			co.m_stack.Push(routine);
			m_coroutines.Add(co);
			Step(co);
			return co;
		}

		public void StopAllCoroutines() { m_coroutines.Clear(); }

		internal void StepCoroutines()
		{
			// Coroutines of an inactive object are only paused and resume if it is activated
			// again, whereas Unity stops them when the GameObject is deactivated.
			if (!gameObject.activeInHierarchy) return;
			foreach (Coroutine co in m_coroutines.ToArray()) if (!co.m_done && Ready(co.m_waiting)) Step(co);
			m_coroutines.RemoveAll(c => c.m_done);
		}

		static bool Ready(object waiting)
		{
			if (waiting is WaitForSeconds w) return Time.time >= w.m_until;
			if (waiting is Coroutine c) return c.m_done;
			if (waiting is CustomYieldInstruction y) return !y.keepWaiting;
			return true;
		}

		void Step(Coroutine co)
		{
			try
			{
				while (co.m_stack.Count > 0)
				{
					IEnumerator top = co.m_stack.Peek();
					if (!top.MoveNext()) { co.m_stack.Pop(); continue; }
					object y = top.Current;
					if (y is WaitForSeconds w) w.m_until = Time.time + w.m_seconds;
					if (y is IEnumerator nested && !(y is CustomYieldInstruction)) { co.m_stack.Push(nested); continue; }
					co.m_waiting = y;
					return;
				}
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
			co.m_done = true;
		}
	}

	public static class Time
	{
		public static float time;
		public static int frameCount;
		public static float timeScale = 1;
		public static float deltaTime { get { return Engine.DeltaTime; } }
	}

	public enum RuntimePlatform { Android, IPhonePlayer, LinuxPlayer, WindowsPlayer, OSXPlayer }
	public enum SystemLanguage { English, Ukrainian, Russian, Unknown }
	public enum LogType { Error, Assert, Warning, Log, Exception }
	public enum Space { World, Self }

	public static class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);
		public static event LogCallback logMessageReceived;
		static string s_persistent, s_cache;
		public static string version = "1.0";
		public static RuntimePlatform platform = RuntimePlatform.Android;
		public static string lastOpenedURL;

		public static string persistentDataPath
		{
			get { return Directory.CreateDirectory(s_persistent ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "UnityPlayer")).FullName; }
			set { s_persistent = value; s_cache = null; PlayerPrefs.Reload(); }
		}

		public static string temporaryCachePath
		{
			get { return Directory.CreateDirectory(s_cache ?? Path.Combine(persistentDataPath, "cache")).FullName; }
			set { s_cache = value; }
		}

		public static string streamingAssetsPath { get { return Path.Combine(AppContext.BaseDirectory, "StreamingAssets"); } }

		public static SystemLanguage systemLanguage
		{
			get
			{
				string lang = System.Globalization.CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
				// Languages other than Ukrainian, Russian and English give Unknown, whereas Unity
				// has a value for many more languages; "iv", the invariant culture's code, counts
				// as English.
				return lang == "uk" ? SystemLanguage.Ukrainian : lang == "ru" ? SystemLanguage.Russian : lang == "en" || lang == "iv" ? SystemLanguage.English : SystemLanguage.Unknown;
			}
		}

		public static void Quit()
		{
			Engine.Log("Application.Quit");
			// The process keeps running: only Engine.Run stops, and Frame can still be called,
			// unlike Unity's Quit, which ends the player.
			Engine.Running = false;
		}

		public static void OpenURL(string url)
		{
			// Nothing is opened here; the URL is only kept and logged.
			lastOpenedURL = url;
			Engine.Log("OpenURL: " + url);
		}

		internal static void RaiseLog(string message, string stack, LogType type)
		{
			Engine.Log(type == LogType.Log ? message : type + ": " + message);
			logMessageReceived?.Invoke(message, stack, type);
		}
	}

	public static class Debug
	{
		public static void Log(object message) { Application.RaiseLog(message + "", "", LogType.Log); }
		public static void LogWarning(object message) { Application.RaiseLog(message + "", "", LogType.Warning); }
		public static void LogError(object message) { Application.RaiseLog(message + "", "", LogType.Error); }
		public static void LogException(Exception e) { Application.RaiseLog(e.GetType().Name + ": " + e.Message, e.StackTrace, LogType.Exception); }
	}
}

namespace UnityEngine.SceneManagement
{
	public static class SceneManager { }
}

namespace UnityEngine.Networking
{
	public class UnityWebRequest { }
}

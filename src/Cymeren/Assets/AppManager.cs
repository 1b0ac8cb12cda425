using System;
using System.Collections.Generic;
using UnityEngine;
using belvevik;
using MiniJSON;

public class AppManager : MonoBehaviour
{
	private struct PendingScript
	{
		public string Js;
		public bool Silent;
		public bool AfterPageLoad;
	}

	// Scripts are held here until the web view exists and, for the app's own fixed functions, until
	// its page has loaded. SendJSCallBack may be called from Task continuations on other threads: their
	// scripts are held too, for Update on the main thread.
	private static readonly object m_lock = new object();
	private static readonly Queue<PendingScript> m_pending = new Queue<PendingScript>();
	private static UniWebView m_watchedWebView;
	private static bool m_pageLoaded;
	private static System.Threading.Thread m_mainThread;

	void Awake()
	{
		// Lets SendJSCallBack tell the main thread; calls from other threads always queue their
		// script.
		m_mainThread = System.Threading.Thread.CurrentThread;
		// These statics outlive this object: scripts held before this Awake are dropped and the
		// page must load again.
		lock (m_lock)
		{
			m_pending.Clear();
			m_watchedWebView = null;
			m_pageLoaded = false;
		}
		// Only when no config is stored yet, so an existing installation id is kept.
		if (!Persistent.IsConfigExist())
		{
			Persistent.SetStringValue(Persistent.INSTALLATION_ID, Guid.NewGuid().ToString());
		}
	}

	void Start()
	{
		// subscribe before the page's load completes (it completes on a later frame)
		Watch(FindObjectOfType(typeof(UniWebView)) as UniWebView);
	}

	void Update()
	{
		// Runs each frame, so a web view that replaces the watched one is subscribed.
		Watch(CurrentWebView());
		Flush();
	}

	// silent: not written to the debug log; afterPageLoad: may come before the page has loaded, so it
	// waits for it (the app's own functions); otherwise it is a callback the page named and runs at once.
	public static void SendJSCallBack(string js, bool silent, bool afterPageLoad)
	{
		lock (m_lock)
		{
			UniWebView webView = System.Threading.Thread.CurrentThread == m_mainThread ? CurrentWebView() : null;
			// While anything is held, a new script waits behind it, keeping the order sent; a held
			// afterPageLoad script also delays later callbacks until the page loads.
			if (webView == null || m_pending.Count > 0 || (afterPageLoad && !m_pageLoaded))
			{
				m_pending.Enqueue(new PendingScript { Js = js, Silent = silent, AfterPageLoad = afterPageLoad });
				return;
			}
			Run(webView, js, silent);
		}
	}

	public static void InitOneSignal()
	{
		OneSignal.StartInit(Constants.ONESIGNAL_APP_ID).HandleNotificationOpened(OnNotificationOpened).EndInit();
		OneSignal.permissionObserver -= PermissionsAll.OnPermissionOneSignal;
		OneSignal.permissionObserver += PermissionsAll.OnPermissionOneSignal;
		OneSignal.IdsAvailable((playerId, pushToken) =>
		{
			if (!string.IsNullOrEmpty(pushToken))
			{
				Persistent.SetStringValue(Persistent.PUSH_TOKEN, pushToken);
			}
		});
	}

	// While the camera is off the page gets an opaque background in place of the camera picture.
	public static void BackgroundCamera(bool off)
	{
		UniWebView webView = CurrentWebView();
		if (webView != null)
		{
			webView.BackgroundColor = off ? Color.black : Color.clear;
		}
	}

	private static void OnNotificationOpened(OSNotificationOpenedResult result)
	{
		Dictionary<string, object> data = null;
		if (result != null && result.notification != null && result.notification.payload != null)
		{
			data = result.notification.payload.additionalData;
		}
		// No payload data gives "{}".
		CloudRecoEventHandler.notificationOpenDataJson = Json.Serialize(data ?? new Dictionary<string, object>());
	}

	private static UniWebView CurrentWebView()
	{
		CloudRecoEventHandler handler = CloudRecoEventHandler.Instance;
		return handler != null ? handler.GetWebView() : null;
	}

	private static void Watch(UniWebView webView)
	{
		lock (m_lock)
		{
			if (webView == null || webView == m_watchedWebView)
			{
				return;
			}
			m_watchedWebView = webView;
			m_pageLoaded = false;
		}
		webView.OnPageFinished += OnPageFinished;
	}

	private static void OnPageFinished(UniWebView webView, int statusCode, string url)
	{
		lock (m_lock)
		{
			// Ignore loads finished by a web view that is no longer watched.
			if (webView == m_watchedWebView)
			{
				m_pageLoaded = true;
			}
		}
		Flush();
	}

	private static void Flush()
	{
		lock (m_lock)
		{
			UniWebView webView = CurrentWebView();
			// Stops at the first script still waiting for the page, so order is kept.
			while (webView != null && m_pending.Count > 0 && (m_pageLoaded || !m_pending.Peek().AfterPageLoad))
			{
				PendingScript script = m_pending.Dequeue();
				Run(webView, script.Js, script.Silent);
			}
		}
	}

	private static void Run(UniWebView webView, string js, bool silent)
	{
		if (!silent)
		{
			BelvevikDebug.LogLine("JS: " + js);
		}
		webView.EvaluateJavaScript(js);
	}
}

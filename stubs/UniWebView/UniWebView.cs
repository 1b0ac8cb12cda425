// Stand-in for the UniWebView plug-in (a web view, i.e. a renderer: not rebuilt). It loads nothing: Load
// completes on a later frame with OnPageStarted/OnPageFinished; every script the app runs in the page is printed
// and kept in Scripts; the page's `uniwebview://` messages and the back button come from the example and tests.
using System;
using System.Collections.Generic;
using System.Net;
using UnityEngine;

public enum UniWebViewTransitionEdge { None, Top, Left, Bottom, Right }

public class UniWebViewNativeResultPayload
{
	public string resultCode = "0";
	public string data = "";
}

public class UniWebViewMessage
{
	public string RawMessage { get; private set; }
	public string Scheme { get; private set; }
	public string Path { get; private set; }
	public Dictionary<string, string> Args { get; private set; }

	public UniWebViewMessage(string rawMessage)
	{
		RawMessage = rawMessage;
		Args = new Dictionary<string, string>();
		int schemeEnd = rawMessage.IndexOf("://", StringComparison.Ordinal);
		Scheme = schemeEnd < 0 ? "" : rawMessage.Substring(0, schemeEnd);
		string rest = schemeEnd < 0 ? rawMessage : rawMessage.Substring(schemeEnd + 3);
		int q = rest.IndexOf('?');
		Path = WebUtility.UrlDecode(q < 0 ? rest : rest.Substring(0, q)).TrimEnd('/');
		if (q < 0) return;
		foreach (string pair in rest.Substring(q + 1).Split('&', StringSplitOptions.RemoveEmptyEntries))
		{
			int eq = pair.IndexOf('=');
			string key = WebUtility.UrlDecode(eq < 0 ? pair : pair.Substring(0, eq));
			Args[key] = eq < 0 ? "" : WebUtility.UrlDecode(pair.Substring(eq + 1));
		}
	}
}

public class UniWebView : MonoBehaviour
{
	public delegate void PageStartedDelegate(UniWebView webView, string url);
	public delegate void PageFinishedDelegate(UniWebView webView, int statusCode, string url);
	public delegate void PageErrorReceivedDelegate(UniWebView webView, int errorCode, string errorMessage);
	public delegate void MessageReceivedDelegate(UniWebView webView, UniWebViewMessage message);
	public delegate bool ShouldCloseDelegate(UniWebView webView);
	public event PageStartedDelegate OnPageStarted;
	public event PageFinishedDelegate OnPageFinished;
	public event PageErrorReceivedDelegate OnPageErrorReceived;
	public event MessageReceivedDelegate OnMessageReceived;
	public event ShouldCloseDelegate OnShouldClose;

	public static bool WebContentsDebuggingEnabled;
	readonly List<string> m_scripts = new List<string>();
	string m_pending;
	public string Url { get; private set; }
	public bool Shown { get; private set; }
	public bool ImmersiveMode { get; private set; }
	public bool BackButtonEnabled { get; private set; }
	public float Alpha { get; set; } = 1f;
	public Color BackgroundColor { get; set; } = Color.white;

	public static void SetWebContentsDebuggingEnabled(bool enabled) { WebContentsDebuggingEnabled = enabled; }
	public void SetBackButtonEnabled(bool enabled) { BackButtonEnabled = enabled; }
	public void SetImmersiveModeEnabled(bool enabled) { ImmersiveMode = enabled; }
	/// <summary>
	/// Empty in this stub: no toolbar is shown, and every argument is ignored.
	/// </summary>
	public void SetShowToolbar(bool show, bool animated = false, bool onTop = true, bool adjustInset = false) { }
	public void SetShowSpinnerWhileLoading(bool show) { }

	/// <summary>
	/// Nothing is fetched, unlike the plug-in: the URL is only queued, and Update reports it as
	/// started and then finished with status 200 on the next frame; skipEncoding and readAccessURL
	/// are ignored.
	/// </summary>
	public void Load(string url, bool skipEncoding = false, string readAccessURL = null)
	{
		Url = url;
		m_pending = url;
	}

	public void Reload() { Load(Url); }

	void Update()
	{
		if (m_pending == null) return;
		string url = m_pending;
		m_pending = null;
		OnPageStarted?.Invoke(this, url);
		OnPageFinished?.Invoke(this, 200, url);
	}

	/// <summary>
	/// Fade, edge, duration and completionHandler are ignored here: the view only sets Shown, and
	/// the handler is never called.
	/// </summary>
	public bool Show(bool fade = false, UniWebViewTransitionEdge edge = UniWebViewTransitionEdge.None, float duration = 0.4f, Action completionHandler = null)
	{
		Shown = true;
		return true;
	}

	public bool Hide(bool fade = false, UniWebViewTransitionEdge edge = UniWebViewTransitionEdge.None, float duration = 0.4f, Action completionHandler = null)
	{
		Shown = false;
		return true;
	}

	/// <summary>
	/// The script is not run, unlike the plug-in: the handler is called at once with a payload
	/// holding result code "0" and empty data.
	/// </summary>
	public void EvaluateJavaScript(string jsString, Action<UniWebViewNativeResultPayload> completionHandler = null)
	{
		if (Engine.MainThread != null && System.Threading.Thread.CurrentThread != Engine.MainThread)
			throw new UnityException("EvaluateJavaScript can only be called from the main thread.");
		lock (m_scripts) m_scripts.Add(jsString);
		Engine.Log("JS> " + jsString);
		completionHandler?.Invoke(new UniWebViewNativeResultPayload());
	}

	/// Every script run in the page so far (thread-safe copy).
	public List<string> Scripts { get { lock (m_scripts) return new List<string>(m_scripts); } }

	/// A message that the page sends (`uniwebview://path?key=value`); an exception in a handler is logged, as in Unity.
	public void ReceiveMessage(string raw)
	{
		UniWebViewMessage message = new UniWebViewMessage(raw);
		Engine.Guard(() => OnMessageReceived?.Invoke(this, message));
	}

	/// The device's back button.
	public void PressBack()
	{
		if (OnShouldClose == null || OnShouldClose(this)) Hide();
	}
}

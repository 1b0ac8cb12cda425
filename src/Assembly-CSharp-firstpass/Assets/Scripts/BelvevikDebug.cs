/*
 * Keeps an on-screen debug log. The static LogLine overloads append lines to a shared list and
 * rewrite a UI Text found by name. Log forwards prefixed messages to the Unity console when
 * Enabled. If isDebug is true at Awake, plain console logs are also echoed into the on-screen
 * list.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class BelvevikDebug : MonoBehaviour
{
    public static BelvevikDebug instance;
    static Text textLog;

    void Awake()
    {
        instance = this;
        // The handler is subscribed only here, so isDebug must be true before Awake runs; changing
        // it later only affects SwitchDebug.
        if (isDebug) Application.logMessageReceived += HandleLog;
        GameObject gobject = GameObject.Find("TextLog");
        if (gobject != null)
        {
            textLog = gobject.GetComponent<Text>();
        }
        SwitchDebug();
    }

    private void Start()
    {
    }

    public static bool isDebug = false;

    public static bool Enabled = true;
    static string Prefix = "[VB]:";

    public static void LogLine(string m)
    {
        // The check runs before the add, so the list grows to 1001 entries and then restarts with
        // only the header line.
        if (DebugLog.Count > 1000)
        {
            DebugLog = new List<string> { "debugLog" };
        }

        DebugLog.Add("---: " + m);
        // Every call joins the whole list again, so the Text always shows the full current log.
        if (textLog != null) textLog.text = string.Join("\n", DebugLog.ToArray());
    }

    public static void LogLine(params string[] m)
    {
        if (DebugLog.Count > 1000)
        {
            DebugLog = new List<string> { "debugLog" };
        }

        DebugLog.Add("-: " + string.Join(" ", m));
        if (textLog != null) textLog.text = string.Join("\n", DebugLog.ToArray());
    }

    public static void LogLine(params object[] m)
    {
        if (DebugLog.Count > 1000)
        {
            DebugLog = new List<string> { "debugLog" };
        }

        // A null element throws here, because ToString is called on each one.
        DebugLog.Add("-: " + string.Join(" ", m.Select(x => x.ToString()).ToArray()));
        if (textLog != null) textLog.text = string.Join("\n", DebugLog.ToArray());
    }

    public static void Log(string message)
    {
        if (Enabled)
            Debug.Log(Prefix + message);
    }

    private void HandleLog(string logString, string stackTrace, LogType type)
    {
        // Only plain logs are echoed; warnings, errors and exceptions are ignored.
        if (type == LogType.Log)
        {
            LogLine(logString);
        }
    }

    static List<string> DebugLog = new List<string> { "debugLog" };

    public static void SwitchDebug()
    {
        if (textLog == null) return;
        if (isDebug)
        {
            textLog.gameObject.SetActive(true);
        }
        else
        {
            textLog.gameObject.SetActive(false);
        }
    }
}

using UnityEngine;
using belvevik;

// The full-screen box shown when the app cannot start (no network, Vuforia init error); its one button quits.
public static class MessageBoxStart
{
	private static string m_title = string.Empty;
	private static string m_text = string.Empty;

	public static void SetText(string title, string text)
	{
		m_title = title ?? string.Empty;
		m_text = text ?? string.Empty;
	}

	public static void Draw()
	{
		float margin = Screen.width * 0.05f;
		float width = Screen.width - 2.0f * margin;
		float line = Screen.height * 0.1f;

		GUI.Box(new Rect(0.0f, 0.0f, Screen.width, Screen.height), string.Empty);
		GUI.Label(new Rect(margin, Screen.height * 0.25f, width, line), m_title);
		GUI.Label(new Rect(margin, Screen.height * 0.35f, width, line * 2.0f), m_text);
		if (GUI.Button(new Rect(Screen.width * 0.3f, Screen.height * 0.7f, Screen.width * 0.4f, line), Language.GetMessage(Messages.EXIT)))
		{
			Helper.ApplicationQuit();
		}
	}
}

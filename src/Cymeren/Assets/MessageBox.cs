/*
 * A single static modal box. Create stores the title, text and OK/Cancel callbacks and opens the
 * box, Draw paints it on each GUI event, and a button press closes it and runs the matching
 * callback. A second Create while the box is open replaces its content and callbacks. With no
 * cancel callback, only one full-width OK button is drawn.
 */
using System;
using UnityEngine;

// A modal message box drawn with GUI; the page's "messagebox" ok/cancel press its buttons too.
public static class MessageBox
{
	private const float MARGIN = 10.0f;

	private static string m_title = string.Empty;
	private static string m_text = string.Empty;
	private static Action m_ok;
	private static Action m_cancel;

	public static bool IsModalWindowOpened { get; private set; }

	public static void Create(string title, string text, Action ok, Action cancel = null)
	{
		m_title = title ?? string.Empty;
		m_text = text ?? string.Empty;
		m_ok = ok;
		m_cancel = cancel;
		IsModalWindowOpened = true;
	}

	public static void Draw()
	{
		if (!IsModalWindowOpened)
		{
			return;
		}
		float width = Screen.width * 0.8f;
		float height = Screen.height * 0.4f;
		float x = (Screen.width - width) / 2.0f;
		float y = (Screen.height - height) / 2.0f;
		float line = height / 5.0f;
		float inner = width - 2.0f * MARGIN;

		GUI.Box(new Rect(x, y, width, height), string.Empty);
		GUI.Label(new Rect(x + MARGIN, y + MARGIN, inner, line), m_title);
		GUI.Label(new Rect(x + MARGIN, y + MARGIN + line, inner, line * 2.5f), m_text);

		float buttonY = y + height - line - MARGIN;
		if (m_cancel == null)
		{
			if (GUI.Button(new Rect(x + MARGIN, buttonY, inner, line), "OK"))
			{
				OnOKPressed();
			}
		}
		else
		{
			// The two buttons share the inner width with one margin between them; e.g. on a screen
			// 1000 wide, inner is 780 and each button is 385.
			float buttonWidth = (inner - MARGIN) / 2.0f;
			if (GUI.Button(new Rect(x + MARGIN, buttonY, buttonWidth, line), "OK"))
			{
				OnOKPressed();
			}
			else if (GUI.Button(new Rect(x + 2.0f * MARGIN + buttonWidth, buttonY, buttonWidth, line), "Cancel"))
			{
				OnCancelPressed();
			}
		}
	}

	public static void OnOKPressed()
	{
		Close(m_ok);
	}

	public static void OnCancelPressed()
	{
		Close(m_cancel);
	}

	private static void Close(Action action)
	{
		if (!IsModalWindowOpened)
		{
			return;
		}
		// State is cleared before the callback runs, so the callback can open a new box with
		// Create. A second press finds the box closed and runs nothing.
		IsModalWindowOpened = false;
		m_ok = null;
		m_cancel = null;
		if (action != null)
		{
			action();
		}
	}
}

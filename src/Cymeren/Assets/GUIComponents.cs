/*
 * Immediate-mode GUI icons that a caller switches on and off and asks to draw on each GUI event.
 * GUITextureComponent loads its texture from Resources once, in its constructor. It draws only
 * while active, with a texture loaded, and on Repaint events, so layout and input events draw
 * nothing. Subclasses choose the placement, and components start inactive until SetActive(true).
 */
using UnityEngine;

public interface IGUIComponent
{
	void Draw(Event e);
	void SetActive(bool active);
}

public static class GUIConstants
{
	// the base size of the GUI icons, a fraction of the screen width
	public const float GUI_BASE_COEFFICIENT = 0.1f;
}

// An icon from Resources drawn on Repaint while active.
public abstract class GUITextureComponent : IGUIComponent
{
	protected readonly float m_baseSize;
	protected readonly Texture2D m_texture;
	private bool m_active;

	protected GUITextureComponent(float baseSize, string resource)
	{
		m_baseSize = baseSize;
		m_texture = Resources.Load(resource) as Texture2D;
	}

	public void SetActive(bool active)
	{
		m_active = active;
	}

	public void Draw(Event e)
	{
		if (m_active && m_texture != null && e != null && e.type == EventType.Repaint)
		{
			DrawTexture();
		}
	}

	protected Rect CentredRect()
	{
		// A square of side m_baseSize centred on the screen; e.g. 200 on a 1080×1920 screen starts
		// at (440, 860).
		return new Rect((Screen.width - m_baseSize) / 2.0f, (Screen.height - m_baseSize) / 2.0f, m_baseSize, m_baseSize);
	}

	protected abstract void DrawTexture();
}

// A scan line moving down the screen.
public class GUIScanner : GUITextureComponent
{
	private const float SCAN_PERIOD = 2.0f;

	public GUIScanner(float baseSize) : base(baseSize, "UI/scanline")
	{
	}

	protected override void DrawTexture()
	{
		float height = m_baseSize * 0.25f;
		// The line sweeps from top to bottom every 2 seconds, then jumps back; e.g. at 3 s, with
		// base 200 on a 1000-pixel-high screen, height is 50 and y is 0.5 × 950 = 475.
		float y = (Time.time % SCAN_PERIOD) / SCAN_PERIOD * (Screen.height - height);
		GUI.DrawTexture(new Rect(0.0f, y, Screen.width, height), m_texture);
	}
}

public class GUIErrorIcon : GUITextureComponent
{
	public GUIErrorIcon(float baseSize) : base(baseSize, "UI/error")
	{
	}

	protected override void DrawTexture()
	{
		GUI.DrawTexture(CentredRect(), m_texture);
	}
}

// A spinner turning around its centre.
public class GUISpinnerIcon : GUITextureComponent
{
	private const float DEGREES_PER_SECOND = 360.0f;

	public GUISpinnerIcon(float baseSize) : base(baseSize, "UI/spinner")
	{
	}

	protected override void DrawTexture()
	{
		Rect rect = CentredRect();
		Vector2 pivot = new Vector2(rect.x + rect.width / 2.0f, rect.y + rect.height / 2.0f);
		float angle = (Time.time * DEGREES_PER_SECOND) % 360.0f;
		// Rotating back by -angle afterwards limits the turn to this texture; without it, later
		// GUI drawing would be rotated too. E.g. at 1.25 s the angle is 450 % 360 = 90.
		GUIUtility.RotateAroundPivot(angle, pivot);
		GUI.DrawTexture(rect, m_texture);
		GUIUtility.RotateAroundPivot(-angle, pivot);
	}
}

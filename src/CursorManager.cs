using UnityEngine;

/// <summary>
/// Chooses the mouse cursor: off while loading, normal, or lighten over a detonator that can be
/// picked up.
/// </summary>
public class CursorManager:MonoBehaviour
{
	public enum CursorType
	{
		Off,
		Normal,
		Lighten
	}

	private CursorType cursorType = CursorType.Normal;

	public void SetCursorOff()
	{
		cursorType = CursorType.Off;
	}

	public void SetNormalCursor()
	{
		cursorType = CursorType.Normal;
	}

	public void SetCursorLighten()
	{
		cursorType = CursorType.Lighten;
	}
}

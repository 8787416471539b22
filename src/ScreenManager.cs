using UnityEngine;

/// <summary>
/// Switches between fullscreen and window mode.
/// </summary>
public class ScreenManager:MonoBehaviour
{
	public void SetFullScreen()
	{
		Screen.fullScreen = true;
	}

	public void SetWindowMode()
	{
		Screen.fullScreen = false;
	}
}

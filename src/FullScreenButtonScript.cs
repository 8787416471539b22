/*
 * Switches between full screen and windowed mode through ScreenManager, with the label naming the
 * mode a click will switch to.
 */
using SmartLocalization;
using UnityEngine;

public class FullScreenButtonScript:MonoBehaviour
{
	public ScreenManager screenManager;
	public Localization localization;
	/// <summary>
	/// Starts as true, so the first click always switches to windowed.
	/// </summary>
	private bool isFullScreen = true;

	// Use this for initialization
	void Start ()
	{
		localization.key = "MENU_WINDOWED";
		localization.UpdateText(LanguageManager.Instance);
	}

	public void ButtonClicked()
	{
		if (isFullScreen)
		{
			localization.key = "MENU_FULLSCREEN";
			localization.UpdateText(LanguageManager.Instance);
			screenManager.SetWindowMode();
			isFullScreen = false;
		}
		else
		{
			localization.key = "MENU_WINDOWED";
			localization.UpdateText(LanguageManager.Instance);
			screenManager.SetFullScreen();
			isFullScreen = true;
		}
	}
}

/*
 * Shows and hides the key counter with its scale animation, and refreshes the number from the
 * player's progress in ApplicationModel each time it is shown.
 */
using UnityEngine;
using UnityEngine.UI;

public class KeyCounterScript:MonoBehaviour
{
	private ShowHideUIWithScaleAnimation showHideAnimation;
	public Text keyCountText;

	public void Awake()
	{
		showHideAnimation = GetComponent<ShowHideUIWithScaleAnimation>();
	}

	public void UpdateText()
	{
		ApplicationModel applicationModel = FindObjectOfType<ApplicationModel>();

		keyCountText.text = applicationModel.GetPlayerProgress().GetKeysCount().ToString();
	}

	public void Show()
	{
		UpdateText();
		showHideAnimation.Show();
	}

	public void Hide()
	{
		showHideAnimation.Hide();
	}
}

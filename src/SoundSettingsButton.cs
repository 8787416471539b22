using UnityEngine;

/// <summary>
/// Turns sound effects, or music when musicButton is set, on and off, and shows which state it is
/// in.
/// </summary>
public class SoundSettingsButton:MonoBehaviour
{
	public bool musicButton;
	public GameObject onImage;
	public GameObject offImage;

	public void SetSoundOn(bool on)
	{
		onImage.SetActive(on);
		offImage.SetActive(!on);
	}

	public void ButtonClicked()
	{
		AudioManager audioManager = FindObjectOfType<AudioManager>();
		if (musicButton)
		{
			audioManager.SetMusicEnabled(!audioManager.IsMusicEnabled());
			SetSoundOn(audioManager.IsMusicEnabled());
		}
		else
		{
			audioManager.SetSoundEnabled(!audioManager.IsSoundEnabled());
			SetSoundOn(audioManager.IsSoundEnabled());
		}
	}
}

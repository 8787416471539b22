/*
 * Connects the audio settings sliders and toggle buttons to the AudioManager found in the scene.
 * Start copies the current volumes and on/off states into the controls, and the slider handlers
 * pass each new value straight to the manager.
 */
using UnityEngine;
using UnityEngine.UI;

public class AudioSettingsScript:MonoBehaviour
{
	private AudioManager audioManager;
	public Slider musicVolumeSlider;
	public Slider soundVolumeSlider;
	public SoundSettingsButton musicVolumeButton;
	public SoundSettingsButton soundVolumeButton;

	public void Start()
	{
		audioManager = FindObjectOfType<AudioManager>();
		soundVolumeSlider.value = audioManager.GetSoundVolume();
		musicVolumeSlider.value = audioManager.GetMusicVolume();

		soundVolumeButton.SetSoundOn(audioManager.IsSoundEnabled());
		musicVolumeButton.SetSoundOn(audioManager.IsMusicEnabled());
	}

	public void SetSoundVolume(float value)
	{
		audioManager.SetSoundVolume(value);
	}

	public void SetMusicVolume(float value)
	{
		audioManager.SetMusicVolume(value);
	}
}

using UnityEngine;

/// <summary>
/// Keeps the player's audio settings in PlayerPrefs (full volume and on when never saved) and
/// hands them to ApplicationModel at start and on every change.
/// </summary>
public class AudioManager:MonoBehaviour
{
	private ApplicationModel applicationModel;
	private float soundVolume;
	private float musicVolume;
	private bool soundEnabled;
	private bool musicEnabled;

	/// <summary>
	/// Loaded in Awake so the audio settings panel can read them in its own Start.
	/// </summary>
	void Awake()
	{
		applicationModel = FindObjectOfType<ApplicationModel>();
		soundVolume = PlayerPrefs.GetFloat("SoundVolume", 1f);
		musicVolume = PlayerPrefs.GetFloat("MusicVolume", 1f);
		soundEnabled = PlayerPrefs.GetInt("SoundEnabled", 1) == 1;
		musicEnabled = PlayerPrefs.GetInt("MusicEnabled", 1) == 1;
	}

	/// <summary>
	/// Handed over in Start, once ApplicationModel has made its audio sources in its Awake.
	/// </summary>
	void Start()
	{
		applicationModel.SetSoundVolume(soundVolume);
		applicationModel.SetMusicVolume(musicVolume);
		applicationModel.SetSoundEnable(soundEnabled);
		applicationModel.SetMusicEnable(musicEnabled);
	}

	public float GetSoundVolume()
	{
		return soundVolume;
	}

	public float GetMusicVolume()
	{
		return musicVolume;
	}

	public bool IsSoundEnabled()
	{
		return soundEnabled;
	}

	public bool IsMusicEnabled()
	{
		return musicEnabled;
	}

	public void SetSoundVolume(float value)
	{
		soundVolume = value;
		PlayerPrefs.SetFloat("SoundVolume", value);
		applicationModel.SetSoundVolume(value);
	}

	public void SetMusicVolume(float value)
	{
		musicVolume = value;
		PlayerPrefs.SetFloat("MusicVolume", value);
		applicationModel.SetMusicVolume(value);
	}

	public void SetSoundEnabled(bool enable)
	{
		soundEnabled = enable;
		PlayerPrefs.SetInt("SoundEnabled", enable ? 1 : 0);
		applicationModel.SetSoundEnable(enable);
	}

	public void SetMusicEnabled(bool enable)
	{
		musicEnabled = enable;
		PlayerPrefs.SetInt("MusicEnabled", enable ? 1 : 0);
		applicationModel.SetMusicEnable(enable);
	}
}

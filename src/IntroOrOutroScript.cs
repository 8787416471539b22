/*
 * Connects an intro or outro animation to ApplicationModel: its public methods forward progress,
 * sounds and localized voice clips to the model, and Escape asks the model to skip. Awake finds
 * the model and takes the skip button from the scene's IntroOutroCanvas, so the other methods
 * depend on Awake having run. StartIntroOrOutro and CloseIntroOrOutro show or hide every
 * scale-animated child of that button.
 */
using System.Collections.Generic;
using SmartLocalization;
using UnityEngine;

public class IntroOrOutroScript:MonoBehaviour
{
	private ApplicationModel applicationModel;
	public List<AudioClip> sounds;
	public GameObject skipButton;

	public void IntroFinished(int value)
	{
		applicationModel.IntroOrOutroFinished();
	}

	public void PlaySound(int sound)
	{
		// The index must lie within the sounds list.
		applicationModel.PlaySound(sounds[sound]);
	}

	public void PlayVoice(string key)
	{
		LanguageManager languageManager = LanguageManager.Instance;
		AudioClip audioClip = languageManager.GetAudioClip(key);
		applicationModel.PlayVoice(audioClip);
	}

	public void MusicFade()
	{
		applicationModel.CloseIntroOrOutro();
	}

	public void Update()
	{
		if (Input.GetKeyDown(KeyCode.Escape))
		{
			applicationModel.SkipIntroOrOutro();
		}
	}

	public void CloseIntroOrOutro()
	{
		var showHideUiWithScaleAnimations = skipButton.GetComponentsInChildren<ShowHideUIWithScaleAnimation>();
		foreach(var showHideUiWithScaleAnimation in showHideUiWithScaleAnimations)
		{
			showHideUiWithScaleAnimation.Hide();
		}
	}

	public void StartIntroOrOutro()
	{
		var showHideUiWithScaleAnimations = skipButton.GetComponentsInChildren<ShowHideUIWithScaleAnimation>();
		foreach(var showHideUiWithScaleAnimation in showHideUiWithScaleAnimations)
		{
			showHideUiWithScaleAnimation.Show();
		}
	}

	void Awake()
	{
		applicationModel = FindObjectOfType<ApplicationModel>();
		IntroOutroCanvas introOutroCanvas = FindObjectOfType<IntroOutroCanvas>();
		skipButton = introOutroCanvas.skipButton;
	}

	// Use this for initialization
	void Start ()
	{
		// Inactive children are included, so text meshes are already on the Counters layer when
		// they appear.
		var textMeshs = GetComponentsInChildren<TextMesh>(true);
		foreach(var textMesh in textMeshs)
		{
			var renderer = textMesh.GetComponent<Renderer>();
			renderer.sortingLayerName = "Counters";
			renderer.sortingOrder = 0;
		}
	}
}

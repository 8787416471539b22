/*
 * Shows one level's state on the level select screen and reports clicks to MenuCanvas. UpdateState
 * queries ApplicationModel about this level in the current stage and turns on exactly one of the
 * complete, unlocked or locked images, with complete taking priority. It shows the key-on or
 * key-off image only when the level has a key.
 */
using UnityEngine;

public class LevelButtonScript:MonoBehaviour
{
	public int levelNumber;
	public MenuCanvas menuCanvas;

	private ApplicationModel applicationModel;


	public GameObject levelLockedImage;
	public GameObject levelUnlockImage;
	public GameObject levelCompleteImage;

	public GameObject keyOff;
	public GameObject keyOn;

	// Use this for initialization
	public void Start ()
	{
		applicationModel = FindObjectOfType<ApplicationModel>();
	}
	
	public void UpdateState ()
	{
		// UpdateState can be called before Start, so the model is looked up here too.
		if (applicationModel == null)
		{
			applicationModel = FindObjectOfType<ApplicationModel>();
		}
		bool hasKey = applicationModel.GetLevelDataOfCurrentStage(levelNumber).levelHasKey;
		bool levelUnlocked = applicationModel.IsLevelUnlockedFromCurrentStage(levelNumber);
		bool levelComplete = applicationModel.IsLevelCompleteOfCurrentStage(levelNumber);
		bool levelCompleteWithBonus = applicationModel.IsLevelCompleteWithBonusOfCurrentStage(levelNumber);

		if (levelComplete)
		{
			levelCompleteImage.SetActive(true);
			levelUnlockImage.SetActive(false);
			levelLockedImage.SetActive(false);
		}
		else if(levelUnlocked)
		{
			levelCompleteImage.SetActive(false);
			levelUnlockImage.SetActive(true);
			levelLockedImage.SetActive(false);
		}
		else
		{
			levelCompleteImage.SetActive(false);
			levelUnlockImage.SetActive(false);
			levelLockedImage.SetActive(true);
		}
		
		if (hasKey)
		{
			// Key-on means the level was completed with the bonus; key-off means it has not been
			// yet.
			keyOn.SetActive(levelCompleteWithBonus);
			keyOff.SetActive(!levelCompleteWithBonus);
		}
		else
		{
			keyOn.SetActive(false);
			keyOff.SetActive(false);
		}
	}

	public void OnButtonClicked()
	{
		menuCanvas.OnLevelSelected(levelNumber);
	}
}

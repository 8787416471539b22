using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The menu's screens: main menu, stages, the levels of a stage and the achievements, language and
/// audio panels. One screen shows at a time. The camera moves between main menu and stages are the
/// menu camera's zoom; the moves between stages and levels are ApplicationModel's, which calls back
/// when they end.
/// </summary>
public class MenuCanvas:MonoBehaviour
{
	private enum StartScreen
	{
		MainMenu,
		LevelSelect,
		StageSelectFromGame,
		StageSelectFromOutro,
	}

	/// <summary>Main menu screen: play, achievements, language, intro, outro and full screen buttons.</summary>
	public GameObject mainMenuPanel;
	/// <summary>Stage screen: one button per stage, with the stage's progress text and lock object, and a back button.</summary>
	public GameObject stagesPanel;
	/// <summary>Level screen of the current stage: level buttons, segment locks, tutorial and back buttons.</summary>
	public GameObject levelsPanel;
	/// <summary>Achievements panel holding the Achievement items and the online button.</summary>
	public GameObject achievementsPanel;
	/// <summary>Language panel holding the LanguagePanelScript and its LanguageButtons.</summary>
	public GameObject languagePanel;
	/// <summary>Audio settings panel holding the AudioSettingsScript.</summary>
	public GameObject audioPanel;

	/// <summary>Progress text of each stage button, stage 1 first.</summary>
	public List<Text> stageProgressTexts;
	/// <summary>Lock object of each stage button, shown while the stage is locked, stage 1 first.</summary>
	public List<GameObject> stageLockedObjects;
	/// <summary>Unlock animation of each stage button, told "show" once when the stage opens, stage 1 first.</summary>
	public List<Animator> stageUnlockAnimations;

	/// <summary>Per stage, the parent (inside levelsPanel) of that stage's LevelButtonScripts, one per level.</summary>
	public List<GameObject> stageLevelButtons;
	/// <summary>Lock object of each segment, shown while it is locked; holds the price text and the buy button.</summary>
	public List<GameObject> segmentLockedObjects;
	/// <summary>Key price text of each segment.</summary>
	public List<Text> segmentPriceTexts;

	/// <summary>Button in the achievements panel that opens the online achievements.</summary>
	public GameObject onlineAchievementsButton;

	private ApplicationModel applicationModel;
	private KeyCounterScript keyCounter;
	private GameObject currentPanel;
	private StartScreen startScreen = StartScreen.MainMenu;
	private bool menuHidden;

	public void StartMenu()
	{
		applicationModel = FindObjectOfType<ApplicationModel>();
		// Nothing else creates the progress on a first start.
		if (applicationModel.GetPlayerProgress() == null)
		{
			applicationModel.CreatePlayerProgress();
		}
		keyCounter = FindObjectOfType<KeyCounterScript>();
		keyCounter.Show();
		// A won level's panels leave the sound button off when the game closes from them.
		applicationModel.SetSoundButtonInteractive(true);
		menuHidden = false;

		// ApplicationModel has already placed the cameras for the same screen.
		if (startScreen == StartScreen.LevelSelect)
		{
			ShowLevelsPanel();
		}
		else if (startScreen == StartScreen.StageSelectFromGame)
		{
			applicationModel.BackToStageSelecion();
		}
		else if (startScreen == StartScreen.StageSelectFromOutro)
		{
			ShowStagesPanel();
		}
		else
		{
			ShowPanel(mainMenuPanel);
		}
	}

	/// <summary>
	/// True once the screens are hidden after a close: at once for a game, after the menu camera's
	/// fade for the intro or outro.
	/// </summary>
	public bool IsMenuReadyToDestroyed()
	{
		return menuHidden;
	}

	/// <summary>
	/// Called before the game closes; the next menu goes back from its level screen to the stages.
	/// </summary>
	public void GoToStageSelectFromLevelSelectOrGame()
	{
		startScreen = StartScreen.StageSelectFromGame;
	}

	/// <summary>
	/// Called when the game closes to the outro; the next menu opens on the stages.
	/// </summary>
	public void GoToStageSelectFromOutro()
	{
		startScreen = StartScreen.StageSelectFromOutro;
	}

	private void ShowPanel(GameObject panel)
	{
		// null hides every screen while a camera move runs.
		if (currentPanel)
		{
			currentPanel.SetActive(false);
		}
		currentPanel = panel;
		if (currentPanel)
		{
			currentPanel.SetActive(true);
		}
	}

	// -----------------------------------------------------------------------------------------
	// main menu
	// -----------------------------------------------------------------------------------------

	public void PlayClicked()
	{
		ShowPanel(null);
		FindObjectOfType<MenuCamera>().StartZoomInAnimation(new MenuCamera.AnimationFinishedDelegate(ShowStagesPanel));
	}

	public void IntroClicked()
	{
		CloseToIntroOrOutro(true);
	}

	public void OutroClicked()
	{
		CloseToIntroOrOutro(false);
	}

	private void CloseToIntroOrOutro(bool intro)
	{
		startScreen = StartScreen.MainMenu;
		ShowPanel(null);
		keyCounter.Hide();
		FindObjectOfType<MenuCamera>().StartFadeOutAnimation(new MenuCamera.AnimationFinishedDelegate(MenuFadedOut));
		applicationModel.CloseMenu(intro, !intro, true);
	}

	private void MenuFadedOut()
	{
		menuHidden = true;
	}

	public void AchievementsClicked()
	{
		Achievement[] achievements = achievementsPanel.GetComponentsInChildren<Achievement>(true);
		foreach (Achievement achievement in achievements)
		{
			achievement.UpdateState();
		}
		onlineAchievementsButton.SetActive(applicationModel.IsAchievementOnline() && applicationModel.HasOnlineAchievementsPanel());
		ShowPanel(achievementsPanel);
	}

	public void AchievementsBackClicked()
	{
		ShowPanel(mainMenuPanel);
	}

	public void LanguagesClicked()
	{
		ShowPanel(languagePanel);
	}

	public void LanguagesBackClicked()
	{
		ShowPanel(mainMenuPanel);
	}

	/// <summary>
	/// The audio panel covers the current screen; nothing opens while a camera move runs.
	/// </summary>
	public void SoundButtonClicked()
	{
		if (audioPanel.activeSelf || !currentPanel)
		{
			return;
		}
		currentPanel.SetActive(false);
		audioPanel.SetActive(true);
	}

	public void AudioBackClicked()
	{
		audioPanel.SetActive(false);
		currentPanel.SetActive(true);
	}

	// -----------------------------------------------------------------------------------------
	// stages
	// -----------------------------------------------------------------------------------------

	/// <summary>
	/// A stage is unlocked together with its first segment.
	/// </summary>
	private bool IsStageUnlocked(int stage)
	{
		return applicationModel.GetPlayerProgress().IsSegmentUnlocked(stage, 1);
	}

	private void UpdateStagesPanel()
	{
		for (int stage = 1; stage <= applicationModel.stagesCount; stage++)
		{
			stageLockedObjects[stage - 1].SetActive(!IsStageUnlocked(stage));
			stageProgressTexts[stage - 1].text = Mathf.RoundToInt(applicationModel.GetStageProgress(stage) * 100) + "%";
		}
	}

	private void ShowStagesPanel()
	{
		UpdateStagesPanel();
		// A stage opened by a win in the stage last played shows its unlock once.
		if (applicationModel.IsNextStageUnlockedAnimationToShow())
		{
			stageUnlockAnimations[applicationModel.GetCurrentStage()].SetTrigger("show");
		}
		ShowPanel(stagesPanel);
	}

	public void StageButtonClicked(int stage)
	{
		if (IsStageUnlocked(stage))
		{
			ShowPanel(null);
			applicationModel.StageSelected(stage);
		}
	}

	public void StageSelectionAnimFinished()
	{
		ShowLevelsPanel();
	}

	public void StagesBackClicked()
	{
		ShowPanel(null);
		FindObjectOfType<MenuCamera>().StartZoomOutAnimation(new MenuCamera.AnimationFinishedDelegate(MainMenuZoomFinished));
	}

	private void MainMenuZoomFinished()
	{
		ShowPanel(mainMenuPanel);
	}

	public void BackToStageSelectionAnimFinished()
	{
		ShowStagesPanel();
	}

	// -----------------------------------------------------------------------------------------
	// levels and segments
	// -----------------------------------------------------------------------------------------

	private void UpdateLevelsPanel()
	{
		int currentStage = applicationModel.GetCurrentStage();
		for (int stage = 1; stage <= stageLevelButtons.Count; stage++)
		{
			stageLevelButtons[stage - 1].SetActive(stage == currentStage);
		}
		LevelButtonScript[] levelButtons = stageLevelButtons[currentStage - 1].GetComponentsInChildren<LevelButtonScript>(true);
		foreach (LevelButtonScript levelButton in levelButtons)
		{
			levelButton.UpdateState();
		}

		for (int segment = 1; segment <= applicationModel.segmentsPerStage; segment++)
		{
			segmentLockedObjects[segment - 1].SetActive(!applicationModel.GetPlayerProgress().IsSegmentUnlocked(currentStage, segment));
			segmentPriceTexts[segment - 1].text = applicationModel.GetSegmentKeyPrice(currentStage, segment).ToString();
		}
		keyCounter.UpdateText();
	}

	private void ShowLevelsPanel()
	{
		UpdateLevelsPanel();
		ShowPanel(levelsPanel);
	}

	/// <summary>
	/// Buys a locked segment of the current stage when the keys suffice.
	/// </summary>
	public void UnlockSegmentClicked(int segment)
	{
		int stage = applicationModel.GetCurrentStage();
		if (!applicationModel.GetPlayerProgress().IsSegmentUnlocked(stage, segment) && applicationModel.CanSegmentBeUnlockedAndBuyed(stage, segment))
		{
			applicationModel.UnlockSegment(stage, segment);
			UpdateLevelsPanel();
		}
	}

	/// <summary>
	/// Called by the level buttons; only an unlocked level starts.
	/// </summary>
	public void OnLevelSelected(int levelNumber)
	{
		if (applicationModel.IsLevelUnlockedFromCurrentStage(levelNumber))
		{
			applicationModel.LevelSelected(levelNumber);
			CloseToGame();
		}
	}

	public void TutorialClicked()
	{
		applicationModel.TutorialSelected();
		CloseToGame();
	}

	private void CloseToGame()
	{
		startScreen = StartScreen.LevelSelect;
		ShowPanel(null);
		menuHidden = true;
		applicationModel.CloseMenu(false, false, false);
	}

	public void LevelsBackClicked()
	{
		ShowPanel(null);
		applicationModel.BackToStageSelecion();
	}

	// -----------------------------------------------------------------------------------------
	// cheats
	// -----------------------------------------------------------------------------------------

	public void _UpdateLevelsAndSegmentsPanelForCheats()
	{
		UpdateLevelsPanel();
	}

	public void _UpdateStagesPanelForCheats()
	{
		UpdateStagesPanel();
	}
}

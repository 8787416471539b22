using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The in-game UI: panels, buttons and texts that the board takes in its Start. The buttons call
/// the handlers here, which hand on to the board of the running game.
/// </summary>
public class GameCanvas:MonoBehaviour
{
	//game panel
	public GameObject gamePanel;
	public GameObject labelsPanel;
	public GameObject keyPadObject;
	public GameObject hintButton;
	public GameObject undoButton;
	public GameObject skipTutorialButton;

	//panels, shown and hidden through their "visible" bool
	public Animator nextLevelQuestionPanel;
	public Animator summaryWithoutKeyPanel;
	public Animator summaryWithKeyPanel;
	public Animator summaryAreaCompletedWithoutKeyPanel;
	public Animator summaryAreaCompletedWithKeyPanel;
	public Animator unlockSegmentQuestion;
	public Animator notEnoughtKeysMessage;
	public Animator newStageUnlockQuestion;
	public Animator rateMePanel;
	public Animator newSegmentUnlockedAnimation;

	//buttons and texts on the panels
	public Button nextLevelWithBonusButton;
	public Button nextLevelWithoutBonusButton;
	public Button nextLevelWithBonusButtonMobile;
	public Button nextLevelWithoutBonusButtonMobile;
	public Localization unlockSegmentText;
	public Text unlockSegmentPriceText;
	public Localization notEnoughtKeysText;
	public Localization newAreaNameText;

	//audio panel
	public GameObject audioPanel;

	//story panel
	public GameObject storyPanel;
	public Animator storyAvatar;
	public GameObject storyPlayButton;
	public Localization storyAvatarText;

	//level name and stage text
	public LevelNameScript levelName;
	public Text stageText;

	private Board board;

	public void SetBoard(Board board)
	{
		this.board = board;
	}

	/// <summary>
	/// A panel told to hide keeps its object active, which the board counts as visible. Once no
	/// panel is meant to be visible, the board deactivates them all, so queued panels can open.
	/// </summary>
	void Update()
	{
		if (board && !IsAnyPanelMeantVisible())
		{
			board.CloseInvisiblePanels();
		}
	}

	private bool IsAnyPanelMeantVisible()
	{
		return nextLevelQuestionPanel.GetBool("visible")
			|| summaryWithoutKeyPanel.GetBool("visible")
			|| summaryWithKeyPanel.GetBool("visible")
			|| summaryAreaCompletedWithoutKeyPanel.GetBool("visible")
			|| summaryAreaCompletedWithKeyPanel.GetBool("visible")
			|| unlockSegmentQuestion.GetBool("visible")
			|| notEnoughtKeysMessage.GetBool("visible")
			|| newStageUnlockQuestion.GetBool("visible")
			|| rateMePanel.GetBool("visible");
	}

	//game panel buttons

	public void UndoButtonPressed()
	{
		board.UndoButtonPressed();
	}

	public void RestartButtonClicked()
	{
		board.ResetLevel(true);
	}

	public void HintButtonClicked()
	{
		board.CreateHint();
	}

	public void MainMenuClicked()
	{
		board.MainMenuClicked();
	}

	public void SkipTutorialButtonClicked()
	{
		board.SkipTutorialButtonClicked();
	}

	public void SoundButtonClicked()
	{
		board.SoundButtonClicked();
	}

	public void BackFromAudioPanelClicked()
	{
		board.BackFromAudioPanelClicked();
	}

	public void StoryPlayButtonPressed()
	{
		board.StoryPlayButtonPressed();
	}

	//panel buttons

	/// <summary>
	/// The level is won without its key: play on for the key.
	/// </summary>
	public void ContinueLevelButtonClicked()
	{
		board.ContinueLevelButtonClicked();
	}

	/// <summary>
	/// The level is won without its key: take the win as it is.
	/// </summary>
	public void AcceptWinWithoutBonusButtonClicked()
	{
		board.AcceptWinWithoutBonusButtonClicked();
	}

	/// <summary>
	/// The next level buttons of both summaries.
	/// </summary>
	public void NextLevelClicked()
	{
		board.NextLevel();
	}

	public void NextSegmentUnlockClicked()
	{
		board.NextSegmentUnlockClicked();
	}

	public void PlayerStayInThisStage()
	{
		board.PlayerStayInThisStage();
	}

	public void CompleteAreaWithKeysClicked()
	{
		board.CompleteAreaWithKeysClicked();
	}

	public void CompleteAreaWithoutKeysClicked()
	{
		board.CompleteAreaWithoutKeysClicked();
	}

	public void RateMeClose()
	{
		board.RateMeClose();
	}
}

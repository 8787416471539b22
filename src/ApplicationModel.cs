/*
 * Drives the application between menu, intro or outro, and game play, and owns stage
 * configuration, player progress, achievements and audio. Callers only raise request flags such as
 * killingMenu or killingGame and start a music fade-out. Update polls those flags each frame; once
 * the music is silent and the outgoing part is ready, it destroys that part, optionally waits for
 * Resources.UnloadUnusedAssets, then loads the next prefab either directly or through
 * Resources.LoadAsync. Awake reads per-stage XML and tutorial lists and loads the binary save
 * files, which are rewritten after each completed level. Stage and level numbers are 1-based.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;
using System.Xml;                           // for xml support
using System.Xml.Serialization;             // for serialization support 
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine.UI;
using SmartLocalization;
using System;

public class ApplicationModel : MonoBehaviour
{
    /// <summary>
    /// File names under GetSaveFolder for the binary-serialized PlayerProgress and Achievements
    /// objects. If a name changes, LoadPlayerProgress and LoadAchievements find no file and fall
    /// back to having no saved data.
    /// </summary>
    private static string playerProgressFileName = "playerProgress";
    private static string playerAchievementsFileName = "playerAchievements";

    /// <summary>
    /// Starting values of runs in Achievements.AchievementType, indexed by stage. The cast value is
    /// the base plus a stage-derived index. For example, StageCompleteAchievementBase +
    /// currentStage - 1 gives 19 for stage 1 and 20 for stage 2, so each run needs one enum value
    /// per stage.
    /// </summary>
    private const int StageCompleteWithBonusAchievementBase = 2;
    private const int StageUnlockAchievementBase = 7;
    private const int UnlockSegmentAchievementBase = 11;
    private const int StageCompleteAchievementBase = 19;

    private enum ApplicationState
    {
        APP_STATE_LOADING = 0x0000,
        APP_STATE_MENU = 0x0001,
        APP_STATE_LEVEL_SELECT = 0x0002,
        APP_STATE_GAME = 0x0003,
    }

    /// <summary>
    /// Phases of the shared fade value musicFade. Update moves FADE_OUT toward 1 and then STOPPED,
    /// and FADE_IN toward 0 and then PLAYING; it leaves STOPPED and PLAYING untouched.
    /// </summary>
    private enum MusicState
    {
        MUSIC_STOPPED = 0,
        MUSIC_FADE_IN = 1,
        MUSIC_PLAYING = 2,
        MUSIC_FADE_OUT = 3,
    }

    private ApplicationState appState;

    /// <summary>
    /// Number of segments per stage, passed to the PlayerProgress constructor when a new save is
    /// created.
    /// </summary>
    public int segmentsPerStage;

    /// <summary>
    /// Totals of completed non-tutorial levels over all stages at which LevelComplete raises the
    /// rate prompt. The check is an exact equality on a win that added a new completion, so each
    /// threshold can fire only once, on the win that reaches it.
    /// </summary>
    public int RateMeAfterLevelsCount1 = 12;
    public int RateMeAfterLevelsCount2 = 32;
    public string rateMeUrl = "https://play.google.com/store/apps/details?id=com.WelbeTia.SpellKeeper";

    /// <summary>
    /// Count of levels won without undo or restart, as reported by PlayerProgress, at or above
    /// which LevelComplete unlocks the matching achievement.
    /// </summary>
    public int finishXLevelsWithoudUndoOrRestartForAchievement = 15;

    /// <summary>
    /// Set by CloseMenu and read by Update once the menu may be destroyed, to choose intro, outro
    /// or game as the next part. Each flag is cleared after use.
    /// </summary>
    private bool startIntroAfterKillMenu;
    private bool startOutroAfterKillMenu;
    /// <summary>
    /// These choose the camera setup in CreateMenu: after the game's end the menu opens at stage
    /// select; on first start or after intro or outro it opens at the main menu; otherwise the
    /// level select view of currentStage is restored.
    /// </summary>
    private bool menuStartFromIntroOrOutro;
    private bool menuStartFromEndGame;
    private bool firstTimeMenuStart = true;

    private MenuCamera menuCamera;
    private LevelSelectCamera levelSelectCamera;
    private GameCamera gameCamera;

    // -----------------------------------------------------------------------------------------
    // loading
    // -----------------------------------------------------------------------------------------

    // loading resources
    private bool startIntroAfterDeloading;
    /// <summary>
    /// Kept across the asynchronous unload so that, after the unloader finishes, Update loads the
    /// intro or outro instead of the game or menu.
    /// </summary>
    private bool startOutroAfterDeloading;
    /// <summary>
    /// Diagonal in inches below which IsSmallScreenDevice reports a small screen.
    /// </summary>
    public float MinScreenDiagonalSizeInTablet = 7f;

    public GameObject storyObject;
    public GameObject soundButton;
    public AchievementNotification achievementNotification;
    public GameObject loadingScreen;

    /// <summary>
    /// Makes IsSmallScreenDevice return true whatever the measured screen size.
    /// </summary>
    public bool emulateSmallScreenOnPC;

    /// <summary>
    /// Resource paths passed to Resources.Load for the menu, intro and outro prefabs.
    /// </summary>
    public string menuPrefabPCFileName;
    public string menuPrefabMobileFileName;
    public string introPrefabPCFileName;
    public string introPrefabMobileFileName;
    public string outroPrefabPCFileName;
    public string outroPrefabMobileFileName;
    /// <summary>
    /// Pending asynchronous load. Update reads it under isGameLoading or isMenuLoading and sets it
    /// to null once its asset is instantiated.
    /// </summary>
    private ResourceRequest loadedResource;
    /// <summary>
    /// Each deloading flag records which part was just destroyed, so Update knows where to go next
    /// once the UnloadUnusedAssets operation held in unloader completes.
    /// </summary>
    private bool isGameDeloading;
    private bool isMenuDeloading;
    private bool isIntroOrOutroDeloading;
    private AsyncOperation unloader;

    /// <summary>
    /// When false, prefabs load with a blocking Resources.Load. When async deloading is off, the
    /// next step starts right after the kill instead of waiting for UnloadUnusedAssets.
    /// </summary>
    public bool useAsyncLoading = true;
    public bool useAsyncDeloading = true;
    private bool isGameLoading;
    private bool isMenuLoading;
    /// <summary>
    /// Instances of the loaded prefabs. Each is set to null after Destroy, so checks such as the
    /// one in SoundButtonClicked can tell whether that part is alive.
    /// </summary>
    private GameObject game;
    private Board board;
    private GameObject menuObject;
    private GameObject intro;
    private GameObject outro;

    public GameCanvas gameCanvas;
    public MenuCanvas menuCanvas;

    private CursorManager cursorManager;

    /// <summary>
    /// World position at which stage background prefabs are instantiated.
    /// </summary>
    public Vector3 gameBackgroundPosition;

    /// <summary>
    /// Indexed by stage minus one, like gameMusic and the background path lists. A null music entry
    /// means no music is started for that stage.
    /// </summary>
    public List<string> stagesNames;
    public List<AudioClip> gameMusic;
    public AudioClip menuMusic;
    public AudioClip introMusic;
    public AudioClip outroMusic;


    /// <summary>
    /// Background prefab paths per stage. ActivateCurrentStageResources loads them from the PC
    /// list.
    /// </summary>
    public List<string> backgroundFilesPCFileName;
    public List<string> backgroundFilesMobileFileName;

    private GameObject currentBackground;
    

    // -----------------------------------------------------------------------------------------
    // sound
    // -----------------------------------------------------------------------------------------
    private AudioListener audioListener;
    private AudioSource voiceAudioSource;
    private AudioSource musicAudioSource;
    /// <summary>
    /// Pool of effect sources created in Awake, audioChannels of them. PlaySound uses the first
    /// idle source and drops the clip when every source is busy.
    /// </summary>
    private AudioSource[] monoSoundsAudioSource;
	public int audioChannels = 8;

    private MusicState musicState;
    /// <summary>
    /// Fade amount from 0 (full volume) to 1 (silent). Final volumes are the set volume times (1 -
    /// musicFade). The transitions in Update wait until it equals exactly 1, which the clamp in the
    /// fade-out step provides.
    /// </summary>
    private float musicFade;
    public float musicFadeSpeed = 1f;
    public bool soundEnabled = true;
    public bool musicEnabled = true;
    /// <summary>
    /// Last volumes set through SetSoundVolume and SetMusicVolume, reapplied together with the fade
    /// on each frame that a fade runs.
    /// </summary>
    private float soundVolume;
    private float musicVolume;

    public Text debugLoginText;

    /// <summary>
    /// True while the intro or outro camera fade runs after a skip. Update does not destroy the
    /// intro or outro until IntroFadingFinished clears it.
    /// </summary>
    private bool introIsFading;
    // -----------------------------------------------------------------------------------------
    // game state
    // -----------------------------------------------------------------------------------------

    //current level
    public int currentStage = 1;
    /// <summary>
    /// Number of stages read in Awake. Stage files and tutorial lists are loaded for stage 1 up to
    /// this value.
    /// </summary>
    public int stagesCount;
    public bool isCurrentStageTutorial = true;
    /// <summary>
    /// Makes GetLevelName return a name built from the level number instead of one taken from stage
    /// data or the tutorial lists.
    /// </summary>
    public bool isCurrentStageGenerator = false;
    /// <summary>
    /// In tutorial mode the same value indexes the stage's tutorial name list instead.
    /// </summary>
    public int currentLevel = 1; //this is level number on current stage (1-16)

    /// <summary>
    /// Requests raised by CloseGame, CloseMenu and the intro/outro close methods. Update carries
    /// out the kill only when the part reports it is ready and musicFade has reached 1.
    /// </summary>
    private bool killingGame;
    private bool killingMenu;
    private bool killingIntroOrOutro;

    /// <summary>
    /// showOutro chooses the outro over the menu once the game is killed. fadingGameForOutro stays
    /// true until the screen circle fade calls GameFadedOut, which holds the kill back.
    /// </summary>
    private bool showOutro;
    private bool fadingGameForOutro;

    /// <summary>
    /// Set by IntroOrOutroFinished and SkipIntroOrOutro but not by CloseIntroOrOutro. After
    /// CloseIntroOrOutro alone, Update keeps waiting.
    /// </summary>
    private bool introOrOutroCanBeClosed;

    // stage completed message
    private bool stageUnlockMessageToShow;
    // stage completed message
    private bool stageCompleteMessageToShow;
    // stage complete with bonus message
    private bool stageCompleteWithBonusMessageToShow;
    // key win message
    private bool keyWinMessageToShow;

    /// <summary>
    /// Set by LevelComplete when a win reaches a rate threshold, and cleared by
    /// IsRateMeMessageToShow on its first read.
    /// </summary>
    private bool rateMeToShow;
    

    // -----------------------------------------------------------------------------------------
    // save data
    // -----------------------------------------------------------------------------------------
    private List<StageData> stages = new List<StageData>();
    /// <summary>
    /// Tutorial level names, one list per stage in stage order, read from text assets in Awake.
    /// </summary>
    private List<List<string>> tutorialNames = new List<List<string>>();
    /// <summary>
    /// Stays null when no save file loads, until CreatePlayerProgress is called.
    /// </summary>
    private PlayerProgress playerProgress;
    private Achievements achievements;
    
    /// <summary>
    /// Set when writing a save file fails with a serialization or IO error.
    /// </summary>
    private bool cantWriteToFile;

    /// <summary>
    /// Mirrors the PlayerPrefs key GameRated: read in Awake, set by RateMeClicked. While true, it
    /// blocks the rate prompt.
    /// </summary>
    private bool gameRated;

    /// <summary>
    /// When true, OnLowMemory also raises lowMemory, so OnGUI draws a warning label.
    /// </summary>
    public bool useLowMemoryNotification = false;
    private bool lowMemory;
    private GUIStyle lowMemoeryGuiStyle = null;
    /// <summary>
    /// While set, Update allocates a 1024 by 1024 texture every frame and keeps it in
    /// texturesTrash, so memory use keeps growing.
    /// </summary>
    private bool crashMemoryDebug;
    private List<Texture2D> texturesTrash;
    // -----------------------------------------------------------------------------------------
    // methods
    // -----------------------------------------------------------------------------------------

    public float GetScreenDiameterSize()
    {
        // Screen.dpi is 0 when the platform cannot report it, so 96 is used instead. Example: 1920
        // by 1080 pixels at 96 dpi is 20 by 11.25 inches, which gives a diagonal of about 22.9
        // inches.
        float dotsPerInch = Screen.dpi;
        if (dotsPerInch <= 0)
        {
            dotsPerInch = 96; //default dpi
        }

        float xInches = (Screen.width / dotsPerInch);
        float yInches = (Screen.height / dotsPerInch);

        return Mathf.Sqrt(xInches*xInches + yInches*yInches);
    }

    public bool IsSmallScreenDevice()
    {
        if (emulateSmallScreenOnPC)
        {
            return true;
        }
            
        // Compares the diagonal in inches with MinScreenDiagonalSizeInTablet, 7 by default, so the
        // 22.9-inch example is not a small screen.
        return GetScreenDiameterSize() < MinScreenDiagonalSizeInTablet;
    }

    // -----------------------------------------------------------------------------------------
    // level flow managing
    // -----------------------------------------------------------------------------------------

    public int GetCurrentStage()
    {
        return currentStage;
    }

    public bool IsCurrentStageTutorial()
    {
        return isCurrentStageTutorial;
    }

    public int GetCurrentSegment()
    {
        int segment, inSegmentNumber;
        // StageData maps a stage level number to its 1-based segment and its position within that
        // segment; only the segment is returned here.
        stages[currentStage-1].GetSegmentAndLevelNumberInSegment(currentLevel, out segment, out inSegmentNumber);
        return segment;
    }

    public int GetCurrentLevel()
    {
        return currentLevel;
    }

    public int GetTutorialsCount(int stage)
    {
        // stage is 1-based. The count is the number of non-blank names read from that stage's
        // tutorial file.
        return tutorialNames[stage - 1].Count;
    }

    public bool IsLastLevelInCurrentStage()
    {
        // Returns false during a tutorial, whatever the tutorial level is.
        return currentLevel == GetLevelsCountOfCurrentStage() && !isCurrentStageTutorial;
    }

    public bool IsLastStage()
    {
        // True only for the final configured stage outside tutorial mode. stages.Count is the
        // number of stage files read in Awake.
        return currentStage == stages.Count && !isCurrentStageTutorial;
    }

    // return true when you can start next level
    // if you can't (last level on last stage) return false
    public bool IncrementCurrentLevel()
    {
        // The count depends on mode: the tutorial name count in tutorial mode, the stage level
        // count otherwise.
        int levelCount = GetLevelsCountOfCurrentStage();
        if (isCurrentStageTutorial)
        {
            // Tutorial levels run in order. After the last one, the same stage switches to normal
            // level 1, and the tutorial is recorded as displayed and saved.
            if (currentLevel < levelCount)
            {
                currentLevel++;
            }
            else
            {
                isCurrentStageTutorial = false;
                currentLevel = 1;
                TutorialSkippedOrPassed();
            }
        }
        else //normal level
        {
            // While the stage still has uncompleted levels, segment rules choose the next level.
            // Once every level is complete, the game closes back to the menu.
            if (playerProgress.GetLevelsCompleteCount(currentStage) < levelCount)
            {
                //first check if current segment is complete
                int segmentNumber, levelInSegmentNumber;
                stages[currentStage - 1].GetSegmentAndLevelNumberInSegment(currentLevel, out segmentNumber,
                    out levelInSegmentNumber);

                // Leaving a segment at its last level needs the next segment to be unlocked.
                // Example: if segment 1 holds four levels and the current level is its fourth, the
                // game moves to currentLevel + 1 only when segment 2 is unlocked. Otherwise the
                // board asks to spend keys or reports that keys are missing, and false is returned
                // with currentLevel unchanged.
                if (currentLevel < levelCount && //shouldn't start next segment if this is last level
                    levelInSegmentNumber == stages[currentStage - 1].segments[segmentNumber - 1].levels.Count)
                {
                    //this is last level in segment, before going to next check if next segment is unlocked
                    if (playerProgress.IsSegmentUnlocked(currentStage, segmentNumber + 1))
                    {
                        currentLevel++;
                    }
                    else
                    {
                        // segmentNumber + 1 - 1 is the zero-based index of the next segment. Its
                        // key price, compared with the player's keys, decides which board prompt
                        // is shown.
                        int keysNeeded = stages[currentStage - 1].segments[segmentNumber + 1 - 1].keysNeededToUnlock;
                        if (playerProgress.GetKeysCount() >= keysNeeded)
                        {
                            //show message that can unlock next segment to the last win level of current segment
                            board.UnlockNextSegmentQuestion(keysNeeded);
                            // do no start next level just wait until user chose yes or no
                            return false;
                        }
                        else
                        {
                            //show message that not enought keys to unlock next segment to the last won level of current segment
                            board.NotEnoughtKeysForNextSegment(keysNeeded);
                            // do no start next level just wait until user chose yes or no
                            return false;
                        }
                    }
                }
                else
                {
                    // Inside a segment, or at the stage's last level, the next level comes from a
                    // circular search of the current segment.
                    currentLevel = GetNextLevelInTheSameSegment();
                }
            }
            else
            {
                //all levels is complete on this stage so go to the beginning
                currentLevel = 1;

                //if last level on this stage is complete (that's why we're here) go to stage selection instead of last level
                if (playerProgress.GetLevelsCompleteCount(currentStage) == levelCount)
                {
                    // All levels are complete here, so the menu canvas is switched to stage
                    // selection before CloseGame(false) starts the fade that leads Update to kill
                    // the game and load the menu.
                    menuCanvas.GoToStageSelectFromLevelSelectOrGame();

                }
                
                CloseGame(false);
                
                
                // false tells the caller not to start another level, because the game is closing.
                return false;
            }
        }
        // true means currentLevel now names the level to start next.
        return true;
    }

    public void GoToStageSelectFromGame()
    {
        // Closes the board panels and switches the menu canvas to stage selection, then requests a
        // game close without an outro.
        board.CloseAllPanels();
        menuCanvas.GoToStageSelectFromLevelSelectOrGame();
        CloseGame(false);
    }

    public string GetNextStageName()
    {
        // stagesNames is 0-based, so index currentStage is the stage after the current one. This
        // needs currentStage to be less than the number of names.
        return stagesNames[currentStage+1 - 1];
    }

    public bool IsLevelUnlockedByLevel(int stage, int level)
    {
        // Scans every level of the stage. A level counts as unlocked when any completed level
        // lists it in unlockedLevels. Example: if level 3 lists 5 and 6, completing level 3 makes
        // this true for 5 and 6. A level that no other level lists never passes this test.
        StageData stageData = stages[stage - 1];
        for (int i = 1; i <= stageData.GetLevelsCount(); i++)
        {
            LevelData levelData = stageData.GetLevelData(i);
            for (int j = 0; j < levelData.unlockedLevels.Count; j++)
            {
                if (levelData.unlockedLevels[j] == level)
                {
                    if (playerProgress.IsLevelComplete(stage, i))
                    {
                        return true;
                    }
                }
            }
        }
        return false;
    }

    //returns true if next level is next level in the same segment, even if next level is complete
    public bool IsNextLevelInTheSameSegment()
    {
        // The stage's last level has no next level, so it counts as leaving the segment.
        if (currentLevel == stages[currentStage - 1].GetLevelsCount())
        {
            return false;
        }

        int currentSegment;
        int currentLevelInSegment;
        stages[currentStage - 1].GetSegmentAndLevelNumberInSegment(currentLevel, out currentSegment, out currentLevelInSegment);
        int nextSegment;
        int nextLevelInSegment;
        // Compares the segments of currentLevel and currentLevel + 1 in stage numbering, whatever
        // their completion state.
        stages[currentStage - 1].GetSegmentAndLevelNumberInSegment(currentLevel+1, out nextSegment, out nextLevelInSegment);
        return (currentSegment == nextSegment);
    }

    //This metod don't care if next level is in the same segment, if next level in next segment return first level of that segment,
    //if last level on current segament return first level on current segment
    //next order is considered
    public int GetNextLevelInTheSameSegment()
    {
        //get current level has won from what segment
        int segmentNumber;
        int levelInSegmentNumber;
        // Positions within a segment are 1-based while levels is 0-based, hence the - 1 when
        // reading levelNumber.
        stages[currentStage - 1].GetSegmentAndLevelNumberInSegment(currentLevel, out segmentNumber, out levelInSegmentNumber);
        //how many levels in the segment
        int levelsCountInSegment = stages[currentStage - 1].segments[segmentNumber - 1].levels.Count;
        //begin searching from next level in sgement
        int i = levelInSegmentNumber + 1;
        // The search starts at the position after the current one and wraps to 1 past the end of
        // the segment.
        if (i > levelsCountInSegment)
        {
            i = 1;
        }
        ////search levels next to current complete level in this segment
        while(true)
        {
            // First pass: the first level after the current one, in circular order, that a
            // completed level unlocks and that is not yet complete. Example: in a segment of 4
            // with the current level at position 3, positions 4, 1 and 2 are checked. The loop
            // stops when i returns to 3, so the current level is skipped unless the segment has a
            // single level.
            int levelNumberInStage = stages[currentStage-1].segments[segmentNumber - 1].levels[i - 1].levelNumber;
            if (IsLevelUnlockedByLevel(currentStage, levelNumberInStage) && !IsLevelCompleteOfCurrentStage(levelNumberInStage))
            {
                return levelNumberInStage;
            }
            i++;
            if (i > levelsCountInSegment)
            {
                i = 1;
            }
            if (i == levelInSegmentNumber)
            {
                break; //ok we went all the levels in segment and didnt find new unlocked one
            }
        }
        // The second pass follows the same order but accepts completed levels that are not at
        // their maximum, that is, keyed levels won without the bonus.
        i = levelInSegmentNumber + 1;
        if (i > levelsCountInSegment)
        {
            i = 1;
        }
        while(true)
        {
            int levelNumberInStage = stages[currentStage-1].segments[segmentNumber - 1].levels[i - 1].levelNumber;
            if (IsLevelUnlockedByLevel(currentStage, levelNumberInStage) && !IsLevelCompleteAtMaxOfCurrentStage(levelNumberInStage))
            {
                return levelNumberInStage;
            }
            i++;
            if (i > levelsCountInSegment)
            {
                i = 1;
            }
            if (i == levelInSegmentNumber)
            {
                break; //ok we went all the levels in segment and didnt find new unlocked one
            }
        }
        
        //we didn't find anything in this segment (all unlocked levels are at max)
        //so isNextLevelInTheSameSegment = false for this level
        //but let's try to cover other segments too
        if(levelInSegmentNumber+1 <= levelsCountInSegment)
        {
            // Nothing qualified, so the level at the next position is returned, or the segment's
            // first level when the current one is last, whatever its state.
            return stages[currentStage-1].segments[segmentNumber-1].levels[(levelInSegmentNumber+1)-1].levelNumber;
        }
        else
        {
            return stages[currentStage-1].segments[segmentNumber-1].levels[0].levelNumber;
        }
    }
    /// <summary>
    /// A level is playable when its segment is unlocked by keys and either it opens the segment or
    /// a completed level unlocks it. Example: the second level of a segment needs both its segment
    /// unlocked and a completed level that lists it.
    /// </summary>
    public bool IsLevelUnlockedFromCurrentStage(int level)
    {
        int segmentNumber, levelInSegmentNumber;
        stages[currentStage - 1].GetSegmentAndLevelNumberInSegment(level, out segmentNumber, out levelInSegmentNumber);
        //levels is unlocked if:
        bool isCurrentLevelUnlockedByPrecedingLevelFromCurrentSegment = false;
        if (levelInSegmentNumber > 1)
        {
            isCurrentLevelUnlockedByPrecedingLevelFromCurrentSegment = IsLevelUnlockedByLevel(currentStage, level);
        }
        //levelInSegmentNumber == 1 - it's first level in a segment that is unlocked by level completion
        //to return true we also need current segment to be unlocked by keys
        return    (levelInSegmentNumber == 1 ||
                   isCurrentLevelUnlockedByPrecedingLevelFromCurrentSegment)
               && playerProgress.IsSegmentUnlocked(currentStage, segmentNumber);
    }

    //segment is 1-n
    public int GetSegmentKeyPrice(int stage, int segment)
    {
        // Both stage and segment are 1-based. Returns the number of keys the stage data requires
        // to unlock that segment.
        return stages[stage-1].segments[segment-1].keysNeededToUnlock;
    }

    public bool CanSegmentBeUnlockedAndBuyed(int stage, int segment)
    {
        // True when the player's key count is at least the price; nothing is spent here.
        return playerProgress.GetKeysCount() >= GetSegmentKeyPrice(stage, segment);
    }

    // -----------------------------------------------------------------------------------------
    // unlock segment
    // -----------------------------------------------------------------------------------------
    public void UnlockSegment(int stage, int segment)
    {
        // PlayerProgress receives the price and applies the unlock. Both files are saved
        // afterwards so they reflect it.
        playerProgress.UnlockSegment(stage, segment, stages[stage - 1].segments[segment - 1].keysNeededToUnlock);
        // Each stage gets two consecutive values, which fit segments 2 and 3. Stage 1 segment 2
        // gives 0, so the value is UnlockSegmentAchievementBase, 11. Stage 2 segment 3 gives 2 + 1
        // = 3, so the value is 14.
        int achievementType = (stage - 1)*2 + (segment - 2);
        UnlockAchievement((Achievements.AchievementType)(UnlockSegmentAchievementBase + achievementType));

        SavePlayerProgress();
        SaveAchievements();
    }

    // -----------------------------------------------------------------------------------------
    // select stage, level, tutorial
    // -----------------------------------------------------------------------------------------
    // this method should be use in case of that game play use the same level as menu backgound
    private void DeactivateCurrentStageResources(bool withBackgroundAndMusic)
    {
        // The background is destroyed only when asked. KillGame passes true when an outro follows
        // and false when returning to the menu, where the background stays for level selection.
        if (withBackgroundAndMusic)
        {
            Destroy(currentBackground);
            currentBackground = null;
        }

        if (musicAudioSource)
        {
            musicAudioSource.Stop();
        }
        if (voiceAudioSource)
        {
            voiceAudioSource.Stop();
        }
    }

    private void ActivateCurrentStageResources(bool startMusic)
    {
        // if background exist (back to stage selection from game) then destroy bakcground first
        if (currentBackground)
        {
            // An existing background is replaced, and UnloadUnusedAssets lets the old one's assets
            // be freed before the current stage's prefab is loaded.
            Destroy(currentBackground);
            currentBackground = null;
            Resources.UnloadUnusedAssets();
        }

        // The instance serves as backdrop for the game camera and as the anchor that
        // CorrectLevelCameraPosWithBackground moves the level select camera to.
        GameObject loadedBackground = (GameObject)Resources.Load(backgroundFilesPCFileName[currentStage - 1]);
        currentBackground = Instantiate(loadedBackground, gameBackgroundPosition, Quaternion.identity);

        // gameCamera exists only while a game is loaded. When the game arrives later, CreateGame
        // hands the background to the camera.
        if (gameCamera)
        {
            gameCamera.SetBackground(currentBackground);
        }

        // StageSelected passes false, so choosing a stage swaps the background but keeps the menu
        // music playing.
        if (startMusic && gameMusic[currentStage - 1])
        {
            //set audio source
            musicAudioSource.clip = gameMusic[currentStage - 1];
            if (musicEnabled)
            {
                musicAudioSource.Play();
            }
        }
    }

    private void CorrectLevelCameraPosWithBackground()
    {
        // The background scale is reset to 1, and the level select camera is moved over it while
        // keeping its own z, so its depth does not change.
        currentBackground.transform.localScale = new Vector3(1f, 1f, 1f);
        Vector3 backgroundPosition = currentBackground.transform.position;
        levelSelectCamera.transform.position = new Vector3(backgroundPosition.x, backgroundPosition.y, levelSelectCamera.transform.position.z);
    }

    public void StageSelected(int stage)
    {
        // The menu camera renders into a texture that the level select camera post-processes
        // during the change animation. StageSelectionAnimFinished ends that rendering and turns
        // the menu camera off, so the two calls belong together.
        currentStage = stage;
        ActivateCurrentStageResources(false);
        CorrectLevelCameraPosWithBackground();
        levelSelectCamera.On();
        menuCamera.StartRenderToTexture();
        levelSelectCamera.SetPostProcessTexture(menuCamera.GetRenderTexture());
        levelSelectCamera.StartChangeCameraAnimation(new LevelSelectCamera.ChangeCameraAnimationFinishedDelegate(StageSelectionAnimFinished));
    }

    public void StageSelectionAnimFinished()
    {
        menuCamera.FinishRenderToTexture();
        menuCamera.Off();
        levelSelectCamera.SetPostProcessTexture(null);
        menuCanvas.StageSelectionAnimFinished();
    }

    public void BackToStageSelecion()
    {
        // Reverse of StageSelected: the menu camera is turned back on and rendered to a texture
        // while the level select camera animates back. BackToStageSelectionAnimFinished then
        // removes the background.
        menuCamera.On();
        menuCamera.StartRenderToTexture();
        levelSelectCamera.SetPostProcessTexture(menuCamera.GetRenderTexture());
        levelSelectCamera.StartBackCameraAnimation(new LevelSelectCamera.ChangeCameraAnimationFinishedDelegate(BackToStageSelectionAnimFinished));
        
    }
    public void BackToStageSelectionAnimFinished()
    {
        menuCamera.FinishRenderToTexture();
        levelSelectCamera.SetPostProcessTexture(null);
        levelSelectCamera.Off();
        menuCanvas.BackToStageSelectionAnimFinished();
        // The stage background serves only level select and game, so it is destroyed once the menu
        // is back, and unused assets are released.
        Destroy(currentBackground);
        currentBackground = null;
        Resources.UnloadUnusedAssets();
    }

    public void LevelSelected(int level)
    {
        // Selecting a level always leaves tutorial mode. TutorialSelected does the opposite and
        // starts at tutorial 1.
        currentLevel = level;
        isCurrentStageTutorial = false;
    }

    public void TutorialSelected()
    {
        currentLevel = 1;
        isCurrentStageTutorial = true;
        
    }

    public LevelData GetLevelDataOfCurrentStage(int level)
    {
        return stages[currentStage - 1].GetLevelData(level);
    }

    public int GetLevelsCountOfCurrentStage()
    {
        // The count follows the mode, so the same range checks on currentLevel work for tutorials
        // and for normal levels.
        if (isCurrentStageTutorial)
        {
            return tutorialNames[currentStage - 1].Count;
        }
        else
        {
            return stages[currentStage - 1].GetLevelsCount();
        }
    }

    public bool IsLevelCompleteOfCurrentStage(int level)
    {
        return playerProgress.IsLevelComplete(currentStage, level);
    }

    public bool IsLevelCompleteWithBonusOfCurrentStage(int level)
    {
        return playerProgress.IsLevelCompleteWithBonus(currentStage, level);
    }

    public bool IsLevelCompleteAtMaxOfCurrentStage(int level)
    {
        // A keyed level reaches its maximum only when won with the bonus; a level without a key
        // reaches it once completed.
        if (stages[currentStage - 1].GetLevelData(level).levelHasKey)
        {
            return IsLevelCompleteWithBonusOfCurrentStage(level);
        }
        else
        {
            return IsLevelCompleteOfCurrentStage(level);
        }
    }

    // we don't store generator and tutorial in XML document so the 'generator' and 'tutorial' fillds set the type of requensted level name
    public string GetLevelName(int stage, bool tutorial, bool generator, int level)
    {
        // Generator wins over tutorial. Example: level 5 with generator set gives generator_5. In
        // tutorial mode the name is read from the tutorial list at index level - 1; otherwise it
        // comes from the stage XML.
        if (generator)
        {
            return "generator_" + level;
        }
        else if (tutorial)
        {
            return tutorialNames[stage - 1][level - 1];
        }
        else
        {
            return stages[stage - 1].GetLevelData(level).levelName;
        }
    }

    public string GetCurrentLevelName()
    {
        return GetLevelName(currentStage, isCurrentStageTutorial, isCurrentStageGenerator, currentLevel);
    }
    // -----------------------------------------------------------------------------------------
    // sound
    // -----------------------------------------------------------------------------------------
    public void SetSoundEnable(bool enable)
    {
        soundEnabled = enable;
    }

    public void SetMusicEnable(bool enable)
    {
        // Play and Stop run only on a real change, so repeated calls do not restart the current
        // clip.
        if (enable && !musicEnabled)
        {
            if (musicAudioSource)
            {
                musicAudioSource.Play();
            }
        }
        else if (!enable && musicEnabled)
        {
            if (musicAudioSource)
            {
                musicAudioSource.Stop();
            }
        }
        musicEnabled = enable;
    }
    // -----------------------------------------------------------------------------------------
    // save data
    // -----------------------------------------------------------------------------------------
    public PlayerProgress GetPlayerProgress()
    {
        return playerProgress;
    }

    public bool IsAchievementOnline()
    {
        // achievements is created in Awake when no save loads. These queries answer false while it
        // is still null.
        if (achievements != null)
        {
            return achievements.IsOnline();
        }
        return false;
    }
    public bool HasOnlineAchievementsPanel()
    {
        if (achievements != null)
        {
            return achievements.HasOnlineAchievementsPanel();
        }
        return false;
    }
    public bool IsAchievementUnlocked(Achievements.AchievementType achievementType)
    {
        if (achievements != null)
        {
            return achievements.IsAchievementUnlocked(achievementType);
        }
        return false;
    }

    // -----------------------------------------------------------------------------------------
    // player progress
    // -----------------------------------------------------------------------------------------

    private void CreatePlayerProgress(bool fixOnly)
    {
        // Level counts per tutorial list and per stage, in stage order, describe the save layout.
        // With fixOnly false, a fresh PlayerProgress is built and written at once. With true, the
        // already loaded object is adjusted to these counts through FixSaveVersion, and nothing is
        // written here.
        List<int> levelsCountInTutorialStages = new List<int>();
        List<int> levelsCountInStages = new List<int>();
        
        for (int i = 0; i < tutorialNames.Count; i++)
        {
            levelsCountInTutorialStages.Add(tutorialNames[i].Count);
        }
        for (int i = 0; i < stages.Count; i++)
        {
            levelsCountInStages.Add(stages[i].GetLevelsCount());
        }
        if (!fixOnly)
        {
            playerProgress = new PlayerProgress(levelsCountInTutorialStages, levelsCountInStages, segmentsPerStage);
            SavePlayerProgress();
        }
        else
        {
            playerProgress.FixSaveVersion(levelsCountInTutorialStages, levelsCountInStages);
        }
    }

    public void CreatePlayerProgress()
    {
        CreatePlayerProgress(false);
    }

    private void FixSaveVersion()
    {
        CreatePlayerProgress(true);
    }

    public void UnlockAchievement(Achievements.AchievementType type)
    {
        // Awake creates an Achievements instance when none loads, so this needs Awake to have run
        // through.
        achievements.UnlockAchievement(type);
    }

    public void SynchronizeAchievements()
    {
        achievements.SynchronizeAchievements();
    }

    public void LevelComplete(bool withKey, bool withoutUndoOrRestart, bool skipTutorialUsed)
    {
        // The stage unlock flag is reset on every call so that it reflects only this win. The
        // other message flags stay set until read or cleared.
        stageUnlockMessageToShow = false;
        if (isCurrentStageTutorial)
        {
            // A skipped tutorial is not recorded as watched, so it does not count toward
            // GOOD_STUDENT. Finishing the last tutorial still marks the stage's tutorial as
            // complete.
            if (!skipTutorialUsed)
            {
                playerProgress.TutorialWatched(currentStage, currentLevel);
                if (playerProgress.IsAllTutorialsWatched())
                {
                    UnlockAchievement(Achievements.AchievementType.GOOD_STUDENT);
                }

            }

            if (currentLevel == tutorialNames[currentStage - 1].Count)
            {
                playerProgress.TutorialComplete(currentStage);
            }
        }
        else
        {
            // Progress, level count and keys are read before the win is recorded, so the messages
            // below fire only when this win changed them.
            float oldProgress = GetStageProgress(currentStage);
            UnlockAchievement(Achievements.AchievementType.GOOD_START);
            //stage unlock message
            int oldLevelsComplete = playerProgress.GetLevelsCompleteCount(currentStage);
            int oldKeys = playerProgress.GetKeysCount();

            // When PlayerProgress.LevelComplete returns true, the stage unlock message is queued.
            // The achievement is StageUnlockAchievementBase plus currentStage, so a win in stage 1
            // gives 8.
            if (playerProgress.LevelComplete(currentStage, currentLevel, withKey, withoutUndoOrRestart))
            {
                stageUnlockMessageToShow = true;
                UnlockAchievement((Achievements.AchievementType)(StageUnlockAchievementBase + currentStage + 1 - 1));
            }

            // A rise in the key count means this win earned a key.
            if (playerProgress.GetKeysCount() > oldKeys)
            {
                keyWinMessageToShow = true;
                UnlockAchievement(Achievements.AchievementType.FIRST_KEY);
            }

            //stage complete message
            float progress = GetStageProgress(currentStage);

            int allStageLevelsCount = stages[currentStage - 1].GetLevelsCount();
            int allStageLevelsCountWithBonus = stages[currentStage - 1].GetLevelsWithBonusCount();
            int currentLevelsComplete = playerProgress.GetLevelsCompleteCount(currentStage);
            int currentLevelsCompleteWithBonus = playerProgress.GetLevelsCompleteWithBonusCount(currentStage);

            // The achievements for completing every level, and every keyed level with its bonus,
            // are sent again on each later win. The message flags below fire only when progress
            // changed.
            if (currentLevelsCompleteWithBonus == allStageLevelsCountWithBonus)
            {
                UnlockAchievement((Achievements.AchievementType)(StageCompleteWithBonusAchievementBase + currentStage - 1));
            }

            if (currentLevelsComplete == allStageLevelsCount)
            {
                UnlockAchievement((Achievements.AchievementType)(StageCompleteAchievementBase + currentStage - 1));
            }

            // Example: replaying an already complete stage leaves progress unchanged and shows
            // nothing. Winning the last missing bonus raises progress and shows the bonus message
            // even though the complete count did not change.
            if (progress != oldProgress && currentLevelsComplete == allStageLevelsCount)
            {
                if (currentLevelsCompleteWithBonus == allStageLevelsCountWithBonus)
                {
                    stageCompleteWithBonusMessageToShow = true;
                }
                else if (oldLevelsComplete < currentLevelsComplete)
                {
                    stageCompleteMessageToShow = true;
                }
                
            }

            if (withoutUndoOrRestart && playerProgress.GetLevelsCompleteWithoutUndoOrRestartCount() >= finishXLevelsWithoudUndoOrRestartForAchievement)
            {
                UnlockAchievement(Achievements.AchievementType.FINISH_X_LEVES_WITHOUT_UNDO_OR_RESTART);
            }

            // The rate prompt follows the win that brings the levels completed in all stages to
            // either threshold, unless the game was rated.
            int allLevelsComplete = 0;
            // Completed levels summed over every stage, tutorials excluded, and compared with the
            // two thresholds.
            for (int stage = 1; stage <= stages.Count; stage++)
            {
                allLevelsComplete += playerProgress.GetLevelsCompleteCount(stage);
            }
            // The oldLevelsComplete < currentLevelsComplete check keeps a bonus-only replay from
            // firing the prompt again at the same total.
            if (!gameRated && oldLevelsComplete < currentLevelsComplete &&
                (allLevelsComplete == RateMeAfterLevelsCount1 || allLevelsComplete == RateMeAfterLevelsCount2))
            {
                rateMeToShow = true;
            }
        }
        
        // Both files are rewritten after every call, tutorial or not.
        SavePlayerProgress();
        SaveAchievements();
        playerProgress.PrintLog();
    }

    public bool IsNextStageUnlockedAnimationToShow()
    {
        // The last stage has no next stage, so nothing is animated there.
        if (currentStage < stagesCount)
        {
            return playerProgress.IsStageUnlockAnimationToShow(currentStage + 1);
        }
        return false;
    }

    /// <summary>
    /// Drops pending messages without showing them. The stage unlock and rate flags are not cleared
    /// here.
    /// </summary>
    public void ClearStageCompleteMessagesFlags()
    {
        stageCompleteMessageToShow = false;
        stageCompleteWithBonusMessageToShow = false;
        keyWinMessageToShow = false;
    }

    /// <summary>
    /// As with the other Is...ToShow getters, reading the flag consumes it, so callers must act on
    /// a true result the first time they get it.
    /// </summary>
    public bool IsStageCompletedMessageToShow()
    {
        
        if (stageCompleteMessageToShow)
        {
            stageCompleteMessageToShow = false; //only show once
            return true;
        }
        return false;
    }

    public bool IsStageCompleteWithBonusMessageToShow()
    {
        if (stageCompleteWithBonusMessageToShow)
        {
            stageCompleteWithBonusMessageToShow = false; //only show once
            return true;
        }
        return false;
    }

    public bool IsKeyWinMessageToShow()
    {
        if (keyWinMessageToShow)
        {
            keyWinMessageToShow = false;
            return true;
        }
        return false;
    }

    public bool IsRateMeMessageToShow()
    {
        if (rateMeToShow)
        {
            rateMeToShow = false;
            return true;
        }
        return false;
    }

    public bool IsStageUnlockMessageToShow()
    {
        if (stageUnlockMessageToShow)
        {
            stageUnlockMessageToShow = false; //only show once
            return true;
        }
        return false;
    }

    public void TutorialSkippedOrPassed()
    {
        // Marks the stage's tutorial as displayed and saves. IncrementCurrentLevel calls this when
        // the last tutorial level is passed.
        playerProgress.TutorialDisplayed(currentStage);
        SavePlayerProgress();
    }

    public void GameFadedOut()
    {
        // Callback of the screen circle fade started by CloseGame. Clearing the flag lets Update
        // kill the game for the outro.
        fadingGameForOutro = false;
    }

    // stage is 1-n
    // return (0.0 - 1.0)
    public float GetStageProgress(int stage)
    {
        // Each level is weighted. A completed level without a key earns 3 of 3; a keyed level
        // earns 2 of 4 without the bonus and 4 of 4 with it. Example: one keyed level won without
        // bonus plus one plain level won gives (2 + 3) / (4 + 3), about 0.71.
        if (stages.Count == 0)
        {
            // An empty stage list returns 0 before any index is read.
            return 0f;
        }
        int keysWin = 0;
        int keysMax = 0;

        for (int i = 1; i <= stages[stage - 1].GetLevelsCount(); i++)
        {
            if (playerProgress.IsLevelComplete(stage, i))
            {
                if (stages[stage - 1].GetLevelData(i).levelHasKey)
                {
                    if (playerProgress.IsLevelCompleteWithBonus(stage, i))
                    {
                        keysWin = keysWin + 4;
                    }
                    else
                    {
                        keysWin = keysWin + 2;
                    }
                }
                else
                {
                    keysWin = keysWin + 3;
                }
            }

            if (stages[stage - 1].GetLevelData(i).levelHasKey)
            {
                keysMax = keysMax + 4;
            }
            else
            {
                keysMax = keysMax + 3;
            }
        }

        return ((float)keysWin / (float)keysMax);
    }
    // -----------------------------------------------------------------------------------------
    // sound
    // -----------------------------------------------------------------------------------------
    public void PlaySound(AudioClip clip)
    {
        // Null clips and disabled sound are ignored. The first idle pool source plays the clip,
        // and the search stops there.
        if (soundEnabled && clip)
        {
            for (int i = 0; i < monoSoundsAudioSource.Length; i++)
            {
                if(!monoSoundsAudioSource[i].isPlaying)
                {
                    monoSoundsAudioSource[i].clip = clip;
                    monoSoundsAudioSource[i].Play();
                    break;
                }
            }
        }
    }

    public void StopAllSounds()
    {
        for(int i = 0; i < monoSoundsAudioSource.Length; i++)
        {
            if(monoSoundsAudioSource[i])
            {
                monoSoundsAudioSource[i].Stop();
            }
        }
    }

    public void PlayVoice(AudioClip clip)
    {
        if (soundEnabled && clip)
        {
            voiceAudioSource.clip = clip;
            voiceAudioSource.Play();
        }
    }

    public void StopVoice()
    {
        voiceAudioSource.Stop();
        voiceAudioSource.clip = null;
    }

    public void SetSoundEnabled(bool sound)
    {
        soundEnabled = (sound ? true : false);
    }


    public void SetMusicVolume(float value)
    {
        musicVolume = value;
        if (musicAudioSource)
        {
            // The volume follows the fade: musicVolume 0.8 with musicFade 0.25 plays at 0.6.
            musicAudioSource.volume = value*(1-musicFade);
        }
    }

    /// <summary>
    /// Reapplies both stored volumes with the current fade, so effects and voice fade together with
    /// the music. Update calls this on each frame that a fade runs.
    /// </summary>
    private void ValidateSoundAndMusicFade()
    {
        if (musicAudioSource)
        {
            musicAudioSource.volume = musicVolume * (1 - musicFade);
        }
        foreach (AudioSource source in monoSoundsAudioSource)
        {
            source.volume = soundVolume * (1 - musicFade);
        }
        voiceAudioSource.volume = soundVolume * (1 - musicFade);
    }
    
    public void SetSoundVolume(float value)
    {
        soundVolume = value;
        foreach (AudioSource source in monoSoundsAudioSource)
        {
            source.volume = value * (1 - musicFade);
        }
        voiceAudioSource.volume = value * (1 - musicFade);
    }

    public void UnlockAllButtonClicked()
    {
        if (playerProgress != null)
        {
            // Does nothing while no progress exists yet.
            playerProgress.DebugUnlockAll();
        }
    }

    public void SoundButtonClicked()
    {
        // menuObject is null outside the menu, so the click goes to the menu canvas in the menu
        // and to the game board otherwise.
        if (menuObject)
        {
            menuCanvas.SoundButtonClicked();
        }
        else
        {
            board.SoundButtonClicked();
        }
    }

    public void RateMeClicked()
    {
        // The rating is kept in PlayerPrefs under GameRated, and Awake reads it back, so the
        // prompt stays off after a restart.
        Application.OpenURL(rateMeUrl);
        if (board)
        {
            board.RateMeClose();
        }
        gameRated = true;
        PlayerPrefs.SetInt("GameRated", 1);
    }

    public void OnlineAchievementsButtonClicked()
    {
        achievements.ShowOnlineAchievementsPanel();
        Debug.Log("Achievement clicked");
    }
    // -----------------------------------------------------------------------------------------
    // read and write from/to file
    // -----------------------------------------------------------------------------------------

    public static string GetSaveFolder()
    {
        // Folder under Application.persistentDataPath, ending with a separator so file names can
        // be appended directly.
        return Application.persistentDataPath + Path.DirectorySeparatorChar + "Save" + Path.DirectorySeparatorChar;
    }

    // use binary serialization to serialize the whole list collection
    private void SavePlayerProgress()
    {
        // Directory.CreateDirectory does nothing when the folder already exists, so the folder is
        // present before the stream opens.
        string saveFolder = GetSaveFolder();
        try
        {
            // check if directory does not exist:
            if (!System.IO.File.Exists(saveFolder))
            {
                // create it:
                Directory.CreateDirectory(saveFolder);
            }
            // FileMode.Create replaces any previous save. Exceptions other than serialization or
            // IO errors propagate to the caller.
            string saveFile = saveFolder + playerProgressFileName;
            // create file stream for exclusive access (our write operation): 
            using (FileStream stream = new FileStream(saveFile, FileMode.Create))
            {
                // binary serialization of a list - recordFilename must have an parameterless constructor:
                BinaryFormatter bf = new BinaryFormatter();
                bf.Serialize(stream, playerProgress);
            } // here the file stream will be closed (Dispose() is called implicitly in a using statement)
        }
        catch (SerializationException)
        {
            cantWriteToFile = true;
            Debug.Log("Can't write file");
        }
        catch (IOException)
        {
            cantWriteToFile = true;
            Debug.Log("Can't write file");
        }
    }
    private void LoadPlayerProgress()
    {
        // A missing file leaves playerProgress as it was, normally null, and any read failure is
        // only logged.
        string saveFile = GetSaveFolder() + playerProgressFileName; 
        // check if file exists:
        if (System.IO.File.Exists(saveFile))
        {
            try
            {
                // create file stream for exclusive access
                using (FileStream stream = new FileStream(saveFile, FileMode.Open))
                {
                    BinaryReader br = new BinaryReader(stream);
                    BinaryFormatter bf = new BinaryFormatter();
                    // After deserializing, FixSaveVersion adjusts the object to the current
                    // tutorial and stage level counts.
                    playerProgress = (PlayerProgress)bf.Deserialize(stream);
                    FixSaveVersion();
                }
            }
            catch (SerializationException)
            {
                Debug.Log("Player progress file damaged");
            }
            catch (IOException)
            {
                Debug.Log("Player progress file damaged");
            }
            catch (System.Exception)
            {
                Debug.Log("Player progress file damaged");
            }

        }
        else
        {
            //new save, new progress
        }
    }

    /// <summary>
    /// Writes the achievements object the same way SavePlayerProgress writes progress, into its own
    /// file.
    /// </summary>
    private void SaveAchievements()
    {
        string saveFolder = GetSaveFolder();
        try
        {
            // check if directory does not exist:
            if (!System.IO.File.Exists(saveFolder))
            {
                // create it:
                Directory.CreateDirectory(saveFolder);
            }
            string saveFile = saveFolder + playerAchievementsFileName;
            // create file stream for exclusive access (our write operation): 
            using (FileStream stream = new FileStream(saveFile, FileMode.Create))
            {

                // binary serialization of a list - recordFilename must have an parameterless constructor:
                BinaryFormatter bf = new BinaryFormatter();
                bf.Serialize(stream, achievements);
            } // here the file stream will be closed (Dispose() is called implicitly in a using statement)
        }
        catch (SerializationException)
        {
            cantWriteToFile = true;
            Debug.Log("Can't write file");
        }
        catch  (IOException)
        {
            cantWriteToFile = true;
            Debug.Log("Can't write file");
        }
    }

    /// <summary>
    /// Any failure leaves achievements null, and Awake then creates a fresh instance.
    /// </summary>
    private void LoadAchievements()
    {
        string saveFile = GetSaveFolder() + playerAchievementsFileName;

        // check if file exists:
        if (System.IO.File.Exists(saveFile))
        {
            try
            {
                // create file stream for exclusive access
                using (FileStream stream = new FileStream(saveFile, FileMode.Open))
                {
                    BinaryReader br = new BinaryReader(stream);
                    BinaryFormatter bf = new BinaryFormatter();
                    achievements = (Achievements)bf.Deserialize(stream);
                }
            }
            catch (SerializationException)
            {
                Debug.Log("Player progress file damaged");
            }
            catch (IOException)
            {
                Debug.Log("Player progress file damaged");
            }
            catch (System.Exception)
            {
                Debug.Log("Player progress file damaged");
            }
        }
        else
        {
            //new save, new progress
        }
    }

    // ---------------------------------------------------------------------------------------
    // manage objects
    // ---------------------------------------------------------------------------------------

    private void CreateMenu()
    {
        // The menu and level select cameras come from the menu prefab instance; which of them is
        // on depends on how the menu was reached.
        Debug.Log("Create Menu");
        MenuBackgroundScript bg = menuObject.GetComponentInChildren<MenuBackgroundScript>();
        menuCamera = menuObject.GetComponentInChildren<MenuCamera>();
        menuCamera.Init(bg);
        levelSelectCamera = menuObject.GetComponentInChildren<LevelSelectCamera>();
        // After the outro at the game's end, the menu camera opens in its stage select state.
        if (menuStartFromEndGame)
        {
            Debug.Log("Create Menu. Point 0");
            levelSelectCamera.Off();
            menuCamera.On();
            menuCamera.SetState(MenuCamera.CameraState.StateSelect);
            levelSelectCamera.SetState(LevelSelectCamera.CameraState.StateNormal);
            menuStartFromEndGame = false;
        }
        else if (firstTimeMenuStart || menuStartFromIntroOrOutro)
        {
            // First start and a return from intro or outro open the plain main menu, and both
            // flags are cleared.
            Debug.Log("Create Menu. Point 1");
            levelSelectCamera.Off();
            menuCamera.On();
            menuCamera.SetState(MenuCamera.CameraState.StateNormal);
            levelSelectCamera.SetState(LevelSelectCamera.CameraState.StateNormal);
            firstTimeMenuStart = false;
            menuStartFromIntroOrOutro = false;
        }
        else
        {
            // Otherwise level select is restored over the background that KillGame(false) kept, so
            // currentBackground must still exist here.
            Debug.Log("Create Menu. Point 2");
            levelSelectCamera.On();
            menuCamera.Off();
            menuCamera.SetState(MenuCamera.CameraState.StateSelect);
            levelSelectCamera.SetState(LevelSelectCamera.CameraState.StageCameraChanged);
            CorrectLevelCameraPosWithBackground();
        }

        //set audio source for menu music
        if (menuMusic)
        {
            musicAudioSource.clip = menuMusic;
            if (musicEnabled)
            {
                musicAudioSource.Play();
            }
        }
        // Music starts from the current fade level and fades in. When music is disabled the state
        // still advances, so effects and voice come back up.
        musicState = MusicState.MUSIC_FADE_IN;

        // The canvas is activated only now, after the cameras are set.
        menuCanvas.gameObject.SetActive(true);
        menuCanvas.StartMenu();
    }

    private void CreateGame()
    {
        Debug.Log("Create Game");

        // The board and game camera are found in the game prefab instance, and the background made
        // by ActivateCurrentStageResources is handed to the camera.
        board = game.GetComponentInChildren<Board>();
        gameCamera = game.GetComponentInChildren<GameCamera>();
        gameCamera.SetBackground(currentBackground);

        //set audio source for music
        if (gameMusic[currentStage - 1])
        {
            musicAudioSource.clip = gameMusic[currentStage - 1];
            if (musicEnabled)
            {
                musicAudioSource.Play();
            }
        }

        musicState = MusicState.MUSIC_FADE_IN;

        gameCanvas.gameObject.SetActive(true);
    }

    private void KillMenu()
    {
        Debug.Log("Kill Menu");
        // Music and voice stop and lose their clips before the menu is destroyed. The camera
        // references are dropped so nothing uses them after Destroy.
        menuCanvas.gameObject.SetActive(false);

        if (musicAudioSource)
        {
            musicAudioSource.Stop();
            musicAudioSource.clip = null;
        }
        if (voiceAudioSource)
        {
            voiceAudioSource.Stop();
            voiceAudioSource.clip = null;
        }
        menuCamera = null;
        levelSelectCamera = null;
        Destroy(menuObject);
        menuObject = null;

    }

    private void CorrectLoadingCamera()
    {
        // Copies the main camera's position and orthographic size to the loading screen camera, so
        // the loading screen lines up with the view it replaces. The bloom component is added
        // once, with its settings copied from the main camera, which must then have one.
        if (Camera.main)
        {
            Camera loadingCamera = loadingScreen.GetComponentInChildren<Camera>(true);
            loadingCamera.transform.position = Camera.main.transform.position;
            loadingCamera.orthographicSize = Camera.main.orthographicSize;
            SpellKeeperBloom cameraBloom = loadingCamera.GetComponent<SpellKeeperBloom>();
            if (cameraBloom == null)
            {
                SpellKeeperBloom mainCameraBloom = Camera.main.GetComponent<SpellKeeperBloom>();
                loadingCamera.gameObject.AddComponent<SpellKeeperBloom>();
                cameraBloom = loadingCamera.GetComponent<SpellKeeperBloom>();
                cameraBloom.blurRadious = mainCameraBloom.blurRadious;
                cameraBloom.quadraticStrenght = mainCameraBloom.quadraticStrenght;
                cameraBloom.linearStrenght = mainCameraBloom.linearStrenght;
                cameraBloom.treshold = mainCameraBloom.treshold;
            }
        }
    }

    private void KillMenuStartGame()
    {
        Debug.Log("Kill Menu Start Game");
        // The loading camera is aligned while the menu camera still exists, hence before KillMenu.
        if (useAsyncLoading || useAsyncDeloading)
        {
            CorrectLoadingCamera();
        }
        KillMenu();
        if (useAsyncLoading || useAsyncDeloading)
        {
            loadingScreen.SetActive(true);
            cursorManager.SetCursorOff();
        }
        // With async deloading, Update waits on unloader and then calls StartLoadingGame;
        // otherwise loading starts right away.
        if(useAsyncDeloading)
        {
            unloader = Resources.UnloadUnusedAssets();
            isMenuDeloading = true;
        }
        else
        {
            StartLoadingGame();
        }
    }

    public void SetSoundButtonVisible(bool visible)
    {
        // Shows or hides every scale-animated element under the sound button.
        ShowHideUIWithScaleAnimation [] scripts = soundButton.GetComponentsInChildren<ShowHideUIWithScaleAnimation>();
        foreach (ShowHideUIWithScaleAnimation script in scripts)
        {
            if (visible)
            {
                script.Show();
            }
            else
            {
                script.Hide();
            }
        }
    }

    public void SetSoundButtonInteractive(bool interactive)
    {
        Button[] buttons = soundButton.GetComponentsInChildren<Button>();
        foreach (Button button in buttons)
        {
            button.interactable = interactive;
        }
    }

    public void PlayVoiceOfGivenPanel(GameObject panel)
    {
        // Passing true includes inactive children, so voices in hidden parts of the panel also
        // play.
        Voice [] msgVoice = panel.GetComponentsInChildren<Voice>(true);
        foreach (Voice voice in msgVoice)
        {
            voice.PlayVoice();
        }
    }

    private void KillMenuStartIntro()
    {
        Debug.Log("Kill Menu Start Intro");
        KillMenu();
        // Flags the next menu to open at the main menu. The intro loads after deloading or
        // immediately, with no loading screen in either case.
        menuStartFromIntroOrOutro = true;
        if (useAsyncDeloading)
        {
            startIntroAfterDeloading = true;
            isMenuDeloading = true;
            unloader = Resources.UnloadUnusedAssets();
        }
        else
        {
            LoadIntro();
        }
    }

    private void KillMenuStartOutro()
    {
        Debug.Log("Kill Menu Start Outro");
        KillMenu();
        menuStartFromIntroOrOutro = true;
        if (useAsyncDeloading)
        {
            startOutroAfterDeloading = true;
            isMenuDeloading = true;
            unloader = Resources.UnloadUnusedAssets();
        }
        else
        {
            LoadOutro();
        }
    }

    private void KillGameStartOutro()
    {
        Debug.Log("Kill Game Start Outro");
        KillGame(true);
        // The background is destroyed with the game, and the menu is flagged to open at stage
        // selection after the outro.
        menuStartFromEndGame = true;
        menuCanvas.GoToStageSelectFromOutro();
        if (useAsyncDeloading)
        {
            startOutroAfterDeloading = true;
            isGameDeloading = true;
            unloader = Resources.UnloadUnusedAssets();
        }
        else
        {
            LoadOutro();
        }

    }


    private void KillIntroOrOutroStartMenu()
    {
        KillIntroOrOutro();
        if (useAsyncDeloading)
        {
            isIntroOrOutroDeloading = true;
            unloader = Resources.UnloadUnusedAssets();
        }
        else
        {
            StartLoadingMenu();
        }
        
    }


    public void CloseMenu(bool startIntro, bool startOutro, bool backToMainMenuafterIntro)
    {
        Debug.Log("Close Menu");
        // Only raises flags and starts the music fade. Update performs the kill once the canvas
        // reports it is ready and musicFade reaches 1.
        killingMenu = true;
        musicState = MusicState.MUSIC_FADE_OUT;
        startIntroAfterKillMenu = startIntro;
        startOutroAfterKillMenu = startOutro;
        menuStartFromIntroOrOutro = backToMainMenuafterIntro;
        if (startIntro || startOutro)
        {
            SetSoundButtonVisible(false);
        }
    }

    public void CloseGame(bool showOutro)
    {
        Debug.Log("Close Game");
        // The board starts destroying the level at once. For an outro, the screen circle fade must
        // also finish and call GameFadedOut before Update kills the game.
        killingGame = true;
        musicState = MusicState.MUSIC_FADE_OUT;
        this.showOutro = showOutro;
        board.StartDestroyingLevel();
        if (showOutro)
        {
            fadingGameForOutro = true;
            ScreenCircleScript screenScript = gameCamera.GetComponent<ScreenCircleScript>();
            screenScript.enabled = true;
            screenScript.StartFadeOutAnimation(new ScreenCircleScript.AnimationFinishedDelegate(GameFadedOut));
        }
    }

    private void KillGame(bool withBackground)
    {
        Debug.Log("Kill Game");
        // The screen circle effect is reset to its normal state and disabled before the game and
        // its camera are destroyed.
        ScreenCircleScript screenScript = gameCamera.GetComponent<ScreenCircleScript>();
        screenScript.SetState(ScreenCircleScript.CameraState.StateNormal);
        screenScript.enabled = false;
        gameCanvas.gameObject.SetActive(false);
        DeactivateCurrentStageResources(withBackground);

        if (musicAudioSource)
        {
            musicAudioSource.Stop();
            musicAudioSource.clip = null;
        }
        if (voiceAudioSource)
        {
            voiceAudioSource.Stop();
            voiceAudioSource.clip = null;
        }
        gameCamera = null;
        Destroy(game);
        game = null;
        
    }

    /// <summary>
    /// Passes false to KillGame so the background survives and CreateMenu can restore level select
    /// over it.
    /// </summary>
    private void KillGameStartMenu()
    {
        Debug.Log("Kill Game Start Menu");
        if (useAsyncLoading || useAsyncDeloading)
        {
            CorrectLoadingCamera();
        }
        KillGame(false);
        if (useAsyncLoading || useAsyncDeloading)
        {
            loadingScreen.SetActive(true);
            cursorManager.SetCursorOff();
        }
        if (useAsyncDeloading)
        {
            isGameDeloading = true;
            unloader = Resources.UnloadUnusedAssets();
        }
        else
        {
            StartLoadingMenu();
        }
    }

    // ---------------------------------------------------------------------------------------
    // asinc load next scene
    // ---------------------------------------------------------------------------------------
    private void StartLoadingGame() 
    {
        // Async mode only starts the request; Update instantiates the prefab and calls CreateGame
        // once it is done. Sync mode does all of this before returning.
        Debug.Log("Start Loading Game");
		if(useAsyncLoading)
		{
			loadedResource = Resources.LoadAsync<GameObject>("Game");
			isGameLoading = true;
		}
		else
		{
			GameObject loadedGame = (GameObject)Resources.Load("Game");
			game = Instantiate(loadedGame, Vector3.zero, Quaternion.identity);
			game.SetActive(true);
			CreateGame();
		}
    }

    private void StartLoadingMenu()
    {
        Debug.Log("Start Loading Menu");
		if(useAsyncLoading)
		{
			loadedResource = Resources.LoadAsync<GameObject>(menuPrefabPCFileName);
			isMenuLoading = true;
		}
		else
		{
			GameObject loadedMenu = (GameObject)Resources.Load(menuPrefabPCFileName);
			menuObject = Instantiate(loadedMenu, Vector2.zero, Quaternion.identity);
			menuObject.SetActive(true);
			CreateMenu();
		}
    }

    
    // -----------------------------------------------------------------------------------------
    // LOAD AND UNLOAD INTROS AND OUTRO
    // -----------------------------------------------------------------------------------------
    private void LoadIntro()
    {
        // The intro and outro always load synchronously, whatever useAsyncLoading is set to.
        Debug.Log("Load Intro");
        GameObject loadedIntro = (GameObject)Resources.Load(introPrefabPCFileName);
        intro = Instantiate(loadedIntro, Vector2.zero, Quaternion.identity);
        intro.GetComponent<IntroOrOutroScript>().StartIntroOrOutro();

        //set audio source for intro music
        if (introMusic)
        {
            musicAudioSource.clip = introMusic;
            if (musicEnabled)
            {
                musicAudioSource.Play();
            }
        }
        musicState = MusicState.MUSIC_FADE_IN;

        IntroOutroCamera ioCamera = intro.GetComponentInChildren<IntroOutroCamera>();
        ioCamera.SetState(IntroOutroCamera.CameraState.StateNormal);
    }
    private void LoadOutro()
    {
        Debug.Log("Load Outro");
        GameObject loadedOutro = (GameObject)Resources.Load(outroPrefabPCFileName);
        outro = Instantiate(loadedOutro, Vector2.zero, Quaternion.identity);
        outro.GetComponent<IntroOrOutroScript>().StartIntroOrOutro();

        //set audio source for intro music
        if (outroMusic)
        {
            musicAudioSource.clip = outroMusic;
            if (musicEnabled)
            {
                musicAudioSource.Play();
            }
        }
        musicState = MusicState.MUSIC_FADE_IN;
    }

    /// <summary>
    /// Starts closing and fades the music, but Update destroys the part only after
    /// IntroOrOutroFinished or SkipIntroOrOutro sets introOrOutroCanBeClosed.
    /// </summary>
    public void CloseIntroOrOutro()
    {
        Debug.Log("Close Intro or Outro");
        killingIntroOrOutro = true;
        musicState = MusicState.MUSIC_FADE_OUT;
        // intro is checked first; when it is null, outro is expected to be loaded.
        if (intro)
        {
            intro.GetComponent<IntroOrOutroScript>().CloseIntroOrOutro();
        }
        else
        {
            outro.GetComponent<IntroOrOutroScript>().CloseIntroOrOutro();
        }
    }
    public void IntroOrOutroFinished()
    {
        Debug.Log("Intro or Outro Finished");
        introOrOutroCanBeClosed = true;
        killingIntroOrOutro = true;
        musicState = MusicState.MUSIC_FADE_OUT;
        if (intro)
        {
            intro.GetComponent<IntroOrOutroScript>().CloseIntroOrOutro();
        }
        else
        {
            outro.GetComponent<IntroOrOutroScript>().CloseIntroOrOutro();
        }
    }

    public void SkipIntroOrOutro()
    {
        Debug.Log("Skip Intro or Outro");
        killingIntroOrOutro = true;
        musicState = MusicState.MUSIC_FADE_OUT;
        introOrOutroCanBeClosed = true;
        // Unlike IntroOrOutroFinished, a skip also fades the intro or outro camera, and Update
        // waits for IntroFadingFinished before destroying it.
        introIsFading = true;
        if (intro)
        {
            intro.GetComponent<IntroOrOutroScript>().CloseIntroOrOutro();
            intro.GetComponentInChildren<IntroOutroCamera>().StartFadeOutAnimation(new IntroOutroCamera.AnimationFinishedDelegate(IntroFadingFinished));
        }
        else
        {
            outro.GetComponent<IntroOrOutroScript>().CloseIntroOrOutro();
            outro.GetComponentInChildren<IntroOutroCamera>().StartFadeOutAnimation(new IntroOutroCamera.AnimationFinishedDelegate(IntroFadingFinished));
        }
    }

    public void ResetSettings()
    {
        // Clears every PlayerPrefs key, including GameRated. The in-memory gameRated value stays
        // as it is until the next Awake.
        PlayerPrefs.DeleteAll();
    }

    public void IntroFadingFinished()
    {
        introIsFading = false;
    }
    private void KillIntroOrOutro()
    {
        Debug.Log("Kill Intro or Outro");
        // Effect sounds are stopped here too, which KillMenu and KillGame do not do.
        StopAllSounds();
        
        if (musicAudioSource)
        {
            musicAudioSource.Stop();
            musicAudioSource.clip = null;
        }
        if (voiceAudioSource)
        {
            voiceAudioSource.Stop();
            voiceAudioSource.clip = null;
        }
        if (intro)
        {
            Destroy(intro);
            intro = null;
        }
        else
        {
            Destroy(outro);
            outro = null;
        }
    }
    // -----------------------------------------------------------------------------------------
    // lifecycle
    // -----------------------------------------------------------------------------------------
    public void OnDestroy()
    { 
        // Unsubscribes from Application.lowMemory so the destroyed object is not called back.
        Application.lowMemory -= OnLowMemory;
    }

    public void Awake()
    {
        Application.lowMemory += OnLowMemory;
        // A low-memory signal recorded by LoadingScene before this object existed is handled now.
        if (LoadingScene.lowMemoryWasSignaled)
        {
            OnLowMemory();
        }
        // A CursorManager must be in the scene. The cursor stays hidden until a loaded part sets
        // the normal cursor.
        cursorManager = FindObjectOfType(typeof(CursorManager)) as CursorManager;
        cursorManager.SetCursorOff();
        Screen.sleepTimeout = SleepTimeout.NeverSleep; //keep curent screen active
        gameCanvas.gameObject.SetActive(false);
        menuCanvas.gameObject.SetActive(false);
        
        //set sound
        audioListener = gameObject.AddComponent<AudioListener>();
        // The music source loops. Voice and effect sources are added on this object too,
        // audioChannels effect sources in all.
        musicAudioSource = gameObject.AddComponent <AudioSource>();
        musicAudioSource.loop = true;
        voiceAudioSource = gameObject.AddComponent <AudioSource>();
        monoSoundsAudioSource = new AudioSource[audioChannels];
        for (int i = 0; i < audioChannels; i++)
        {
            monoSoundsAudioSource[i] = gameObject.AddComponent <AudioSource>();
        }

        // debugStr names the current step so the catch below logs where startup failed. An
        // exception skips all later steps.
        string debugStr = String.Empty;
        try
        {
            if (useAsyncLoading)
            {
                loadingScreen.SetActive(true);
            }
            debugStr = "Start loading game";
            // With async loading, the menu request only starts here and is instantiated in a later
            // Update, after the stage data below has been read.
            StartLoadingMenu();

            debugStr = "Loading xml level configs";
            //read the level configs (XML file) to the memory
            for (int stage = 0; stage < stagesCount; stage++)
            {
                List<string> levelsNames = new List<string>();

                string tutorialFilePath = "tutorial_stage" + (stage + 1);
                TextAsset tutorialTextAsset = (TextAsset)Resources.Load(tutorialFilePath);
                // One name per line. Trimming also removes carriage returns, and blank lines are
                // dropped, so a line reading "intro " becomes "intro" and an empty last line adds
                // nothing.
                String[] levelsNamesArray = tutorialTextAsset.ToString().Split('\n');

                foreach (string name in levelsNamesArray)
                {
                    string trimedName = name.Trim();
                    if (trimedName.Length > 0)
                    {
                        levelsNames.Add(trimedName);
                    }
                }
                tutorialNames.Add(levelsNames);
            }
            debugStr = "Loading xml tutorial configs";
            for (int stage = 0; stage < stagesCount; stage++)
            {
                // Text assets named stage1, stage2 and so on each hold one StageData XML document,
                // deserialized into stages in stage order.
                string stageConfigFilePath = "stage" + (stage + 1);
                TextAsset stageTextAsset = (TextAsset)Resources.Load(stageConfigFilePath);
                Stream stream = Utils.ToMemoryStream(stageTextAsset.text);
                XmlSerializer serializer = new XmlSerializer(typeof(StageData));
                StageData stageData = (StageData)serializer.Deserialize(stream);
                stream.Close();
                stages.Add(stageData);
                stageData.PrintLog();
            }

            debugStr = "Loading player progress";
            // With no save file, playerProgress stays null, while achievements always gets an
            // object so later calls can use it.
            LoadPlayerProgress();
            if (playerProgress != null)
            {
                playerProgress.PrintLog();
            }
            LoadAchievements();
            if (achievements == null)
            {
                achievements = new Achievements();
            }
            achievements.SetAchievementNotification(achievementNotification);
            achievements.ConnectOnline();
            debugStr = "loading ratings";
            // A missing key defaults to 0, so the game counts as not rated.
            gameRated = PlayerPrefs.GetInt("GameRated", 0) == 1;
            debugStr = "finish first loading phase";
        }
        catch (Exception exception)
        {
            Debug.LogError(debugStr + "\nex: " + exception.ToString());
        }
    }

    public void CheatUnlockAllLevels()
    {
        // Calls the PlayerProgress debug unlocks for each stage and each of its levels, then
        // refreshes the menu panels when the canvas exists.
        for (int stage = 1; stage <= stagesCount; stage++)
        {
            playerProgress.DebugUnlockAll(stage, -1);
            for (int level = 1; level <= stages[stage - 1].GetLevelsCount(); level++)
            {
                playerProgress.DebugUnlockLevel(stage, level, true);
            }
        }
        if (menuCanvas)
        {
            menuCanvas._UpdateLevelsAndSegmentsPanelForCheats();
            menuCanvas._UpdateStagesPanelForCheats();
        }
    }

    public void CheatGiveKeys()
    {
        playerProgress.AddKeysDebug(50);
        if (menuCanvas)
        {
            menuCanvas._UpdateLevelsAndSegmentsPanelForCheats();
        }
    }

    public void Update()
    {
        // Only one branch of the chain below runs per frame: pending unloads first, then pending
        // loads, then the kill requests. The orientation and music fade steps run on every frame
        // after it.
        if (crashMemoryDebug)
        {
            texturesTrash.Add(new Texture2D(1024,1024));
        }

        string debugStr = String.Empty;
        try
        {
            //unloading resources before loading them is not possible because all assets must be unloaded in main thread
            if (isMenuDeloading)
            {
                // Once the unloader completes, a garbage collection runs, and the step queued
                // before the unload starts: intro, outro or game.
                if (unloader.isDone)
                {
                    isMenuDeloading = false;
                    unloader = null;
                    // With async loading, the loading screen stays up until the next part is
                    // instantiated.
                    if (!useAsyncLoading)
                    {
                        loadingScreen.SetActive(false);
                    }
                    System.GC.Collect();
                    //if startIntroAfterDeloading start intro
                    if (startIntroAfterDeloading)
                    {
                        startIntroAfterDeloading = false;
                        debugStr = "start loading intro";
                        LoadIntro();
                    }
                        //if startOutroAfterDeloading start Outro
                    else if (startOutroAfterDeloading)
                    {
                        startOutroAfterDeloading = false;
                        debugStr = "start loading outro";
                        LoadOutro();
                    }
                        //else go to the game
                    else
                    {
                        debugStr = "start loading game";
                        StartLoadingGame();
                    }
                }
            }
            else if (isGameDeloading)
            {
                // With the game gone, the outro or the menu is loaded next.
                if (unloader.isDone)
                {
                    isGameDeloading = false;
                    unloader = null;
                    if (!useAsyncLoading)
                    {
                        loadingScreen.SetActive(false);
                    }
                    System.GC.Collect();
                    if (startOutroAfterDeloading)
                    {
                        startOutroAfterDeloading = false;
                        debugStr = "start loading outro";
                        LoadOutro();
                    }
                    else
                    {
                        debugStr = "start loading menu";
                        StartLoadingMenu();
                    }
                }
            }
            else if (isIntroOrOutroDeloading)
            {
                if (unloader.isDone)
                {
                    isIntroOrOutroDeloading = false;
                    unloader = null;
                    if (!useAsyncLoading)
                    {
                        loadingScreen.SetActive(false);
                    }
                    System.GC.Collect();
                    debugStr = "start loading menu";
					StartLoadingMenu();
                }
            }
            else if (isGameLoading)
            {
                // The cursor and loading screen are restored only after the instance exists and
                // CreateGame has run.
                if (loadedResource.isDone)
                {
					debugStr = "creating game";
                    game = (GameObject)Instantiate(loadedResource.asset, Vector3.zero, Quaternion.identity);
                    game.SetActive(true);
                    CreateGame();
                    cursorManager.SetNormalCursor();
                    loadingScreen.SetActive(false);
                    loadedResource = null;
                    isGameLoading = false;
                    debugStr = string.Empty;
                }
            }
            else if (isMenuLoading)
            {
                if (loadedResource.isDone)
                {
					debugStr = "creating menu";
                    menuObject = (GameObject)Instantiate(loadedResource.asset, Vector2.zero, Quaternion.identity);
                    menuObject.SetActive(true);
                    CreateMenu();
                    cursorManager.SetNormalCursor();
                    loadingScreen.SetActive(false);
                    loadedResource = null;
                    isMenuLoading = false;
                    debugStr = string.Empty;
                }
            }
            else if (killingGame && board.IsLevelDestroyed() && musicFade == 1 && !fadingGameForOutro)
            {
                killingGame = false;
                if (showOutro)
                {
                    KillGameStartOutro();
                    showOutro = false;
                }
                else
                {
                    KillGameStartMenu();
                }
            }
            else if (killingMenu && menuCanvas.IsMenuReadyToDestroyed() && musicFade == 1)
            {
                killingMenu = false;
                if (startIntroAfterKillMenu)
                {
                    KillMenuStartIntro();
                    startIntroAfterKillMenu = false;
                }
                else if (startOutroAfterKillMenu)
                {
                    KillMenuStartOutro();
                    startOutroAfterKillMenu = false;
                }
                else
                {
                    KillMenuStartGame();
                }
            }
            else if (killingIntroOrOutro && introOrOutroCanBeClosed && musicFade == 1 && !introIsFading)
            {
                // The sound button hidden by CloseMenu for intro or outro is shown again before
                // the menu reloads.
                killingIntroOrOutro = false;
                introOrOutroCanBeClosed = false;
                SetSoundButtonVisible(true);
                KillIntroOrOutroStartMenu();
            }

            // Only the two landscape orientations are used: right when the device reports it, left
            // otherwise.
            if (Input.deviceOrientation == DeviceOrientation.LandscapeRight)
            {
                Screen.orientation = ScreenOrientation.LandscapeRight;
            }
            else
            {
                Screen.orientation = ScreenOrientation.LandscapeLeft;
            }

            if (musicState == MusicState.MUSIC_FADE_OUT)
            {
                // Example: at musicFadeSpeed 1 and 60 frames per second, each frame adds about
                // 0.017, so a fade takes about one second. Clamping to exactly 1 lets the kill
                // checks above compare with 1.
                musicFade += Time.deltaTime * musicFadeSpeed;
                if (musicFade >= 1)
                {
                    musicFade = 1;
                    musicState = MusicState.MUSIC_STOPPED;
                    Debug.Log("Music fading finished");
                }
                ValidateSoundAndMusicFade();
            }
            else if (musicState == MusicState.MUSIC_FADE_IN)
            {
                musicFade -= Time.deltaTime * musicFadeSpeed;
                if (musicFade <= 0)
                {
                    musicFade = 0;
                    musicState = MusicState.MUSIC_PLAYING;
                    Debug.Log("Music started back");
                }
                ValidateSoundAndMusicFade();
            }
        }
        catch (Exception exception)
        {
            // Errors are logged with the current step instead of being thrown, so Update keeps
            // running on later frames.
            Debug.LogError(debugStr + "\nex: " + exception.ToString());
        }
    }

    public void CrashMemoryClicked()
    {
        // Starts the per-frame texture allocation in Update.
        crashMemoryDebug = true;
        texturesTrash = new List<Texture2D>();
    }

    void OnLowMemory()
    {
        // Unused assets are released in both cases; the notification setting only decides whether
        // OnGUI shows the warning.
        if (useLowMemoryNotification)
        {
            Resources.UnloadUnusedAssets();
            lowMemory = true;
        }
        else
        {
            Resources.UnloadUnusedAssets();
        }
    }

    void OnGUI()
    {
        if (lowMemory)
        {
            if (lowMemoeryGuiStyle == null)
            {
                lowMemoeryGuiStyle = new GUIStyle();
                lowMemoeryGuiStyle.fontSize = 100;
                lowMemoeryGuiStyle.normal.textColor = new Color(1, 0, 0);
            }
            GUILayout.Label("Low memory.", lowMemoeryGuiStyle);
        }
    }
}

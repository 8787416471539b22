using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using SmartLocalization;

/// <summary>
/// Runs the tutorial script named by a tutorial level. It adds the script to its own object once
/// the board is ready, hands on the board's and toolbar's events, and gives the script its means:
/// the avatar with its text and play button, the curtains and circles of the game camera's
/// ScreenCircleScript, the toolbar's counters and key icons, the input switches of Control and
/// delayed calls. With no script running every move is allowed.
/// </summary>
public class Tutorial : MonoBehaviour
{
	/// <summary>
	/// A step of a tutorial script, called back by AddDelegate after its delay.
	/// </summary>
	public delegate void TutorialDelegate();

	/// <summary>
	/// The Board of the same Game prefab: cell positions, the win state and the next level.
	/// </summary>
	public Board board;
	/// <summary>
	/// The ToolbarScript of the same Game prefab: slot positions, counters and key icons.
	/// </summary>
	public ToolbarScript toolbar;
	/// <summary>
	/// The avatar, a UI object built inactive; SetAvatar shows it and SetAvatarPosition sets its
	/// localPosition (canvas units from the centre, e.g. y 260 near the top). The text and the
	/// play button are its children.
	/// </summary>
	public GameObject avatar;
	/// <summary>
	/// Localization on a Text under the avatar; SetText gives it the key.
	/// </summary>
	public Localization avatarText;
	/// <summary>
	/// The play button under the avatar, built inactive. Tutorial adds its own onClick listener,
	/// so the host must not wire it.
	/// </summary>
	public Button playButton;
	/// <summary>
	/// Seconds an animated avatar move or an animated circle takes. Must be above zero.
	/// </summary>
	public float animationTime = 0.5f;

	private TutorialScript script;
	private string scriptName;
	private ScreenCircleScript screenCircle;
	private ApplicationModel applicationModel;

	//delayed calls, each with its seconds left
	private List<TutorialDelegate> delegates;
	private List<float> delegatesTimeLeft;

	//what is shown, so that the tutorial can be hidden behind the audio panel and shown again
	private bool avatarVisible = false;
	private bool curtainsOn = false;
	private bool hidden = false;

	//avatar move
	private Vector3 avatarStartPosition;
	private Vector3 avatarTargetPosition;
	private float avatarMoveTime = 0;
	private bool avatarMoving = false;

	//circle growing
	private float circleRadius = 0;
	private float circleTime = 0;
	private bool circleGrowing = false;

	void Awake()
	{
		delegates = new List<TutorialDelegate>();
		delegatesTimeLeft = new List<float>();
		playButton.onClick.AddListener(PlayButtonPressed);
	}

	void Start()
	{
		applicationModel = FindObjectOfType<ApplicationModel>();
		screenCircle = board.game.GetCamera().GetComponent<ScreenCircleScript>();
	}

	void Update()
	{
		// Behind the audio panel nothing moves on, so a delayed step never shows over it.
		if (hidden)
		{
			return;
		}

		if (avatarMoving)
		{
			avatarMoveTime += Time.deltaTime;
			float t = Mathf.Clamp01(avatarMoveTime / animationTime);
			avatar.transform.localPosition = avatarStartPosition + (avatarTargetPosition - avatarStartPosition) * t;
			avatarMoving = t < 1;
		}

		if (circleGrowing)
		{
			circleTime += Time.deltaTime;
			float t = Mathf.Clamp01(circleTime / animationTime);
			screenCircle.circleRadious = circleRadius * t;
			circleGrowing = t < 1;
		}

		// Due calls are taken out first, so a step may queue the next one while they run.
		List<TutorialDelegate> due = new List<TutorialDelegate>();
		for (int i = 0; i < delegates.Count; i++)
		{
			delegatesTimeLeft[i] -= Time.deltaTime;
			if (delegatesTimeLeft[i] <= 0)
			{
				due.Add(delegates[i]);
				delegates.RemoveAt(i);
				delegatesTimeLeft.RemoveAt(i);
				i--;
			}
		}
		foreach (TutorialDelegate action in due)
		{
			action();
		}
	}

	// -----------------------------------------------------------------------------------------
	// starting and stopping
	// -----------------------------------------------------------------------------------------

	/// <summary>
	/// Called by the board once it is built. The name is the class name from the level's
	/// tutorial: line.
	/// </summary>
	public void StartTutorial(string tutorialScriptName)
	{
		scriptName = tutorialScriptName;
		script = (TutorialScript)gameObject.AddComponent(Type.GetType(tutorialScriptName));
		Debug.Log("Tutorial started: " + tutorialScriptName);
		script.StartTutorial(this);
	}

	/// <summary>
	/// Stops the script for good and clears everything it showed: the player leaves the level or
	/// skips it.
	/// </summary>
	public void TurnOff()
	{
		if (script)
		{
			Destroy(script);
		}
		script = null;
		scriptName = null;
		delegates.Clear();
		delegatesTimeLeft.Clear();
		hidden = false;
		SetAvatar(false);
		SetPlayButton(false);
		SetCircleOff();
		TurnOffCurtains();
	}

	/// <summary>
	/// The level is destroyed.
	/// </summary>
	public void DestroyTutorial()
	{
		TurnOff();
	}

	/// <summary>
	/// The level is restarted: the script starts again from its first state.
	/// </summary>
	public void ResetTutorial()
	{
		if (scriptName == null || scriptName.Length == 0)
		{
			return;
		}
		string restartedScriptName = scriptName;
		TurnOff();
		StartTutorial(restartedScriptName);
	}

	/// <summary>
	/// The audio panel opens over the level.
	/// </summary>
	public void HideTutorial()
	{
		hidden = true;
		avatar.SetActive(false);
		if (curtainsOn)
		{
			screenCircle.desiredEffectFactor = 0;
		}
	}

	/// <summary>
	/// The audio panel closes; what the script showed comes back.
	/// </summary>
	public void ShowTutorial()
	{
		hidden = false;
		// The board unfroze the toolbar as the panel closed; frozen input keeps it frozen.
		if (!Control.allowDetonatorClicking)
		{
			toolbar.Freeze(true);
		}
		avatar.SetActive(avatarVisible);
		if (curtainsOn)
		{
			screenCircle.enabled = true;
			screenCircle.desiredEffectFactor = 1;
		}
	}

	// -----------------------------------------------------------------------------------------
	// events from the board and the toolbar (the stop-blinking and dragging ones no script takes)
	// -----------------------------------------------------------------------------------------

	/// <summary>
	/// The board calls this when the level is won; withBonus tells the script whether the star was
	/// lit too.
	/// </summary>
	public void LevelComplete()
	{
		if (script)
		{
			script.LevelComplete(board.finalWin && board.isLevelWithBonus);
		}
	}

	public void PlayButtonPressed()
	{
		applicationModel.StopVoice();
		if (script)
		{
			script.PlayButtonPressed();
		}
	}

	public bool DetonatorEnterOnBoardField(int sourceX, int sourceY, DetonatorType type, Directions direction, int targetX, int targetY)
	{
		if (!script)
		{
			return true;
		}
		return script.DetonatorEnterOnBoardField(sourceX, sourceY, type, direction, targetX, targetY);
	}

	/// <summary>
	/// No script judges a drag from the toolbar but by its drop (DetonatorEnterOnBoardField).
	/// </summary>
	public bool DraggedFromToolbarToBoard(DetonatorType type, int targetX, int targetY)
	{
		return true;
	}

	/// <summary>
	/// A click reaches an empty field even while the input is frozen (a detonator chosen before
	/// the freeze may be blinking), so frozen input refuses it here.
	/// </summary>
	public bool EmptyFieldClicked(int x, int y)
	{
		if (!script)
		{
			return true;
		}
		return Control.allowDetonatorClicking;
	}

	public bool Rotate(int x, int y, Directions direction)
	{
		if (!script)
		{
			return true;
		}
		return Control.allowRotation;
	}

	public void FieldLightenUp(int x, int y)
	{
		if (script)
		{
			script.FieldLightenUp(x, y);
		}
	}

	public void DetonatorOnBoardStartBlinking(DetonatorType type, int x, int y)
	{
		if (script)
		{
			script.DetonatorOnBoardStartBlinking(type, x, y);
		}
	}

	public void DetonatorOnBoardStopBlinking(DetonatorType type, int x, int y)
	{
	}

	public void DetonatorInToolbarStartBlinking(DetonatorType type)
	{
		if (script)
		{
			script.DetonatorInToolbarStartBlinking(type);
		}
	}

	public void DetonatorInToolbarStopBlinking(DetonatorType type)
	{
	}

	public void StartDraggingFromToolbar(DetonatorType type)
	{
	}

	public void CancelDraggingFromToolbar(DetonatorType type)
	{
	}

	// -----------------------------------------------------------------------------------------
	// what the scripts do
	// -----------------------------------------------------------------------------------------

	/// <summary>
	/// Calls action once delay seconds of frames have passed.
	/// </summary>
	public void AddDelegate(TutorialDelegate action, float delay)
	{
		delegates.Add(action);
		delegatesTimeLeft.Add(delay);
	}

	/// <summary>
	/// Shows the text of the key in the avatar's bubble and speaks it.
	/// </summary>
	public void SetText(string key)
	{
		avatarText.key = key;
		avatarText.UpdateText(LanguageManager.Instance);
		Voice.PlayVoiceByTextKey(key, applicationModel);
	}

	public void SetAvatar(bool visible)
	{
		avatarVisible = visible;
		avatar.SetActive(visible);
	}

	/// <summary>
	/// Moves the avatar to x, y; with animate it slides there in animationTime.
	/// </summary>
	public void SetAvatarPosition(float x, float y, bool animate)
	{
		avatarTargetPosition = new Vector3(x, y, avatar.transform.localPosition.z);
		if (animate)
		{
			avatarStartPosition = avatar.transform.localPosition;
			avatarMoveTime = 0;
			avatarMoving = true;
		}
		else
		{
			avatar.transform.localPosition = avatarTargetPosition;
			avatarMoving = false;
		}
	}

	public void SetPlayButton(bool visible)
	{
		playButton.gameObject.SetActive(visible);
	}

	/// <summary>
	/// The curtains darken the whole screen but the circles.
	/// </summary>
	public void TurnOnCurtains()
	{
		curtainsOn = true;
		screenCircle.enabled = true;
		screenCircle.desiredEffectFactor = 1;
	}

	/// <summary>
	/// The curtains fade out; ScreenCircleScript switches itself off when they are gone.
	/// </summary>
	public void TurnOffCurtains()
	{
		if (curtainsOn)
		{
			screenCircle.desiredEffectFactor = 0;
		}
		curtainsOn = false;
	}

	public void TurnOnCounters()
	{
		toolbar.TurnOnCounters();
	}

	public void TurnOffCounters()
	{
		toolbar.TurnOffCounters();
	}

	/// <summary>
	/// Key icons go with the keys: while they are off, the keys choose no detonator and the
	/// board's detonators show no key icon.
	/// </summary>
	public void TurnOnKeyIcons()
	{
		toolbar.TurnOnKeyIcons();
		Control.detonatorsOnBoardKeyInfoDisabled = false;
	}

	public void TurnOffKeyIcons()
	{
		toolbar.TurnOffKeyIcons();
		Control.detonatorsOnBoardKeyInfoDisabled = true;
	}

	/// <summary>
	/// The player can neither click, drag, rotate nor choose by key (the toolbar's pieces are
	/// frozen); only the play button works.
	/// </summary>
	public void FreezeInput()
	{
		Control.allowDetonatorClicking = false;
		Control.allowToolbarClicking = false;
		Control.allowDragAndDrop = false;
		Control.allowRotation = false;
		toolbar.Freeze(true);
	}

	public void UnfreezeInput()
	{
		Control.allowDetonatorClicking = true;
		Control.allowToolbarClicking = true;
		Control.allowDragAndDrop = true;
		Control.allowRotation = true;
		toolbar.Unfreeze(true);
	}

	public void AllowToolbarClicking(bool allow)
	{
		Control.allowToolbarClicking = allow;
	}

	/// <summary>
	/// The script's last step: the tutorial is cleared and the board goes on to the next level.
	/// </summary>
	public void NextLevel()
	{
		TurnOff();
		board.NextLevel();
	}

	/// <summary>
	/// xyPairs holds x, y of each cell; size 1 makes a circle as wide as a cell.
	/// </summary>
	public void SetCircleOnBoardCells(int[] xyPairs, float size, bool animate)
	{
		Vector3[] positions = new Vector3[xyPairs.Length / 2];
		for (int i = 0; i < positions.Length; i++)
		{
			positions[i] = board.GetPiecePosition(xyPairs[i * 2], xyPairs[i * 2 + 1]);
		}
		SetCircles(positions, size, animate);
	}

	public void SetCircleOnBoardCell(int x, int y, float size, bool animate)
	{
		SetCircleOnBoardCells(new int[] { x, y }, size, animate);
	}

	public void SetCircleOnToolbarElements(DetonatorType[] types, float size, bool animate)
	{
		Vector3[] positions = new Vector3[types.Length];
		for (int i = 0; i < types.Length; i++)
		{
			positions[i] = toolbar.GetSlotPosition(types[i]);
		}
		SetCircles(positions, size, animate);
	}

	public void SetCircleOnToolbarElement(DetonatorType type, float size, bool animate)
	{
		SetCircleOnToolbarElements(new DetonatorType[] { type }, size, animate);
	}

	public void SetCircleOff()
	{
		screenCircle.circlesCount = 0;
		screenCircle.desiredLightFactor = 0;
		circleGrowing = false;
	}

	/// <summary>
	/// The circle shader works in screen pixels, so the world positions and the cell width are
	/// turned into pixels of the main camera. With animate the circles grow from nothing in
	/// animationTime.
	/// </summary>
	private void SetCircles(Vector3[] worldPositions, float size, bool animate)
	{
		Camera camera = Camera.main;
		for (int i = 0; i < worldPositions.Length; i++)
		{
			Vector3 screenPosition = camera.WorldToScreenPoint(worldPositions[i]);
			screenCircle.circlePositions[i] = new Vector4(screenPosition.x, screenPosition.y, 0, 0);
		}
		screenCircle.circlesCount = worldPositions.Length;
		screenCircle.drawLine = false;
		float cellInPixels = camera.WorldToScreenPoint(new Vector3(board.cellWidth, 0, 0)).x - camera.WorldToScreenPoint(Vector3.zero).x;
		circleRadius = size * cellInPixels / 2;
		screenCircle.desiredLightFactor = 1;
		if (animate)
		{
			screenCircle.circleRadious = 0;
			circleTime = 0;
			circleGrowing = true;
		}
		else
		{
			screenCircle.circleRadious = circleRadius;
			circleGrowing = false;
		}
	}
}

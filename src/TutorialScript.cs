using UnityEngine;

/// <summary>
/// Base of the tutorial scripts. Tutorial adds the script named by the level file, starts it, and
/// hands it the player events that the scripts take. DetonatorEnterOnBoardField may refuse a move;
/// by default it allows it, and the other hooks do nothing.
/// </summary>
public abstract class TutorialScript : MonoBehaviour
{
	/// <summary>
	/// Set by StartTutorial; every step of the script goes through it.
	/// </summary>
	protected Tutorial tutorial;

	public abstract void StartTutorial(Tutorial tutorial);

	/// <summary>
	/// withBonus is true when the level was won with its star lit.
	/// </summary>
	public abstract void LevelComplete(bool withBonus);

	public virtual void PlayButtonPressed()
	{
	}

	/// <summary>
	/// sourceX and sourceY are -1 when the detonator comes from the toolbar.
	/// </summary>
	public virtual bool DetonatorEnterOnBoardField(int sourceX, int sourceY, DetonatorType type,
			Directions direction, int targetX, int targetY)
	{
		return true;
	}

	public virtual void FieldLightenUp(int x, int y)
	{
	}

	public virtual void DetonatorOnBoardStartBlinking(DetonatorType type, int x, int y)
	{
	}

	public virtual void DetonatorInToolbarStartBlinking(DetonatorType type)
	{
	}
}

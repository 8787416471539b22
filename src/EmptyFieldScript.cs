using UnityEngine;

/// <summary>
/// The floor under a cell. A starting field gives light by itself, so the piece on it is lit.
/// </summary>
public class EmptyFieldScript : BlockerScript
{
	private bool isStartingField = false;

	public override BoardPieceType GetBoardPieceType ()
	{
		return BoardPieceType.None;
	}

	public bool IsStartingField()
	{
		return isStartingField;
	}

	public void SetStartingField(bool isStartingField)
	{
		this.isStartingField = isStartingField;
	}

	/// <summary>
	/// A click on the floor places the selected detonator here, or moves the selected one here.
	/// </summary>
	void OnMouseDown()
	{
		Board board = parent as Board;
		board.EmptyFieldClicked(this, null);
		board.UpdateLights(false, false);
	}
}

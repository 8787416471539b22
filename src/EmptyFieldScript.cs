using UnityEngine;

/// <summary>
/// The floor under a cell. A starting field gives light by itself, so the piece on it is lit.
/// </summary>
public class EmptyFieldScript : BoardPiece
{
	private bool isLightenAnimation = false;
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

	/// <summary>
	/// Starts the glow only after the delay has run out, and tells the board once per lit period.
	/// </summary>
	public override void UpdateAnimationState()
	{
		if(lighten == true && lightenAnimationDelayTimeLeft <= 0 && isLightenAnimation == false)
		{
			Animator animator = GetComponent<Animator>();
			animator.SetBool("lighten", true);
			(parent as Board).OnFieldLightenUp(posX, posY);

			isLightenAnimation = lighten;
		}
		if(lighten == false && isLightenAnimation == true)
		{
			Animator animator = GetComponent<Animator>();
			animator.SetBool("lighten", false);

			isLightenAnimation = lighten;
		}
	}
}

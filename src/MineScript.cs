using UnityEngine;

/// <summary>
/// A mine: the level is won when every mine is lit.
/// </summary>
public class MineScript : BoardPiece
{
	private bool isLightenAnimation = false;

	public override BoardPieceType GetBoardPieceType ()
	{
		return BoardPieceType.Mine;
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

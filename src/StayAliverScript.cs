using UnityEngine;

/// <summary>
/// A piece that must stay dark: the level is not won while it is lit.
/// </summary>
public class StayAliverScript : BoardPiece
{
	private bool isLightenAnimation = false;

	public override BoardPieceType GetBoardPieceType ()
	{
		return BoardPieceType.StayAliver;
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

using UnityEngine;

/// <summary>
/// A wall that stops light. The pieces that only glow when lit (floor, gate, mine, star,
/// stay-aliver) share its glow.
/// </summary>
public class BlockerScript : BoardPiece
{
	private bool isLightenAnimation = false;

	public override BoardPieceType GetBoardPieceType ()
	{
		return BoardPieceType.Blocker;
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
		// The glow is switched off without waiting for the delay.
		if(lighten == false && isLightenAnimation == true)
		{
            Animator animator = GetComponent<Animator>();
            animator.SetBool("lighten", false);
			
			isLightenAnimation = lighten;
		}
	}
}

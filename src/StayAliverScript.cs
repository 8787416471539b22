using UnityEngine;

/// <summary>
/// A piece that must stay dark: the level is not won while it is lit.
/// </summary>
public class StayAliverScript : BlockerScript
{
	public override BoardPieceType GetBoardPieceType ()
	{
		return BoardPieceType.StayAliver;
	}
}

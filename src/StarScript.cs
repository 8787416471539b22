using UnityEngine;

/// <summary>
/// The star: lighting it too wins the level with its key.
/// </summary>
public class StarScript : BlockerScript
{
	public override BoardPieceType GetBoardPieceType ()
	{
		return BoardPieceType.Star;
	}
}

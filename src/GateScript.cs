using UnityEngine;

/// <summary>
/// A gate lets through only an arrow beam going its way. The prefab is drawn pointing up and is
/// turned about z to show its direction.
/// </summary>
public class GateScript : BlockerScript
{
	private Directions gateDirection = Directions.Up;
	/// <summary>
	/// The z turn applied so far, so that a later SetDirection turns from it and not on top of it.
	/// </summary>
	private float angle = 0f;

	public override BoardPieceType GetBoardPieceType ()
	{
		return BoardPieceType.Gate;
	}

	public Directions GetGateDirection()
	{
		return gateDirection;
	}

	/// <summary>
	/// Takes the gate's level signature; other signatures leave the gate as it is.
	/// </summary>
	public void SetDirection(BoardPieceCharSignature signature)
	{
		float newAngle = angle;
		if (signature == BoardPieceCharSignature.GateUp)
		{
			gateDirection = Directions.Up;
			newAngle = 0f;
		}
		else if (signature == BoardPieceCharSignature.GateRight)
		{
			gateDirection = Directions.Right;
			newAngle = -90f;
		}
		else if (signature == BoardPieceCharSignature.GateDown)
		{
			gateDirection = Directions.Down;
			newAngle = 180f;
		}
		else if (signature == BoardPieceCharSignature.GateLeft)
		{
			gateDirection = Directions.Left;
			newAngle = 90f;
		}
		transform.Rotate(new Vector3(0, 0, newAngle - angle));
		angle = newAngle;
	}
}

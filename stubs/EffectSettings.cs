// A plain stand-in for the particle-effect component: the settings that the game sets on an
// effect. The effect's own flight is not the game's; the game times its hits itself.
using UnityEngine;

/// The settings of a particle effect.
public class EffectSettings : MonoBehaviour
{
	/// The object the effect flies to.
	public GameObject Target;
	/// The way the effect flies when UseMoveVector is set.
	public Vector3 MoveVector;
	/// Fly along MoveVector instead of to Target.
	public bool UseMoveVector;
	/// Units a second.
	public float MoveSpeed;
}

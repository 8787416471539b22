using UnityEngine;

/// <summary>
/// The cameras' bloom image effect. Only its settings are kept; the loading camera copies them
/// from the main camera.
/// </summary>
public class SpellKeeperBloom:MonoBehaviour
{
	public float blurRadious;
	public float quadraticStrenght;
	public float linearStrenght;
	public float treshold;
}

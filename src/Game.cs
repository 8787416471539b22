using UnityEngine;

/// <summary>
/// The root of the game prefab; gives the board its camera.
/// </summary>
public class Game:MonoBehaviour
{
	public GameCamera GetCamera()
	{
		return GetComponentInChildren<GameCamera>();
	}
}

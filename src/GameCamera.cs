using UnityEngine;

/// <summary>
/// The game's orthographic camera. The stage background follows it and is scaled with its size,
/// so the background fills the same part of the screen whatever size the board needs.
/// </summary>
public class GameCamera:MonoBehaviour
{
	private Camera gameCamera;
	/// <summary>
	/// The camera's size in the prefab, at which the background has its own scale.
	/// </summary>
	private float backgroundSize;
	private GameObject background;

	void Awake()
	{
		gameCamera = GetComponent<Camera>();
		backgroundSize = gameCamera.orthographicSize;
	}

	public float GetPixelWidth()
	{
		return gameCamera.pixelWidth;
	}

	public float GetPixelHeight()
	{
		return gameCamera.pixelHeight;
	}

	public float GetSize()
	{
		return gameCamera.orthographicSize;
	}

	public void SetSize(float size)
	{
		gameCamera.orthographicSize = size;
	}

	/// <summary>
	/// The background is not parented to the camera: it outlives the game, because the menu's
	/// level select is shown on it after a level.
	/// </summary>
	public void SetBackground(GameObject background)
	{
		this.background = background;
		UpdateBackgroundPosition();
	}

	/// <summary>
	/// Centres the background on the camera, keeping its own depth. Example: prefab size 5 and
	/// camera size 7.5 give the background a scale of 1.5.
	/// </summary>
	public void UpdateBackgroundPosition()
	{
		background.transform.position = new Vector3(transform.position.x, transform.position.y, background.transform.position.z);
		float scale = gameCamera.orthographicSize / backgroundSize;
		background.transform.localScale = new Vector3(scale, scale, 1f);
	}
}

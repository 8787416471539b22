/*
 * On screens wider than 16:9, narrows the camera's vertical field of view so the horizontal view
 * matches 16:9.
 */
using UnityEngine;

public class IntroOutroFirstCamera:MonoBehaviour
{
	private float cinemaAspectMultiplier;
	private new Camera camera;
	private float lastFov;

	public void Start()
	{
		camera = GetComponent<Camera>();
		// On 4:3 the multiplier is 1.78/1.33 = 1.33 and is clamped to 1, leaving the FOV
		// unchanged; on 21:9 it is about 0.76.
		cinemaAspectMultiplier = (16.0f / 9.0f) / camera.aspect;
		if (cinemaAspectMultiplier > 1.0f)
			cinemaAspectMultiplier = 1.0f;

		SetAndCorrectFOV(camera.fieldOfView);
	}

	public void SetAndCorrectFOV(float fov)
	{
		float radiansFOV = 0.0174532924f * fov;

		float newFOV = 2.0f * Mathf.Atan(Mathf.Tan(0.5f*radiansFOV) * cinemaAspectMultiplier);

		float degreesFOV = 57.29578f * newFOV;
		camera.fieldOfView = degreesFOV;
		lastFov = degreesFOV;
	}

	/// <summary>
	/// Reapplies the correction whenever other code changes the field of view.
	/// </summary>
	public void LateUpdate()
	{
		if (camera.fieldOfView != lastFov)
			SetAndCorrectFOV(camera.fieldOfView);
	}
}

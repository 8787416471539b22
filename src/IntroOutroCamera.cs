/*
 * Fades the camera image to black and back as a post effect, driven by a four-state machine.
 * StartFadeOutAnimation and StartFadeInAnimation reset the timer and store a callback. Update
 * moves to Black or Normal once the fade time has passed and calls the callback. OnRenderImage
 * passes a fade factor to the FadeCamera shader material, or copies the image unchanged in Normal.
 */
using UnityEngine;

public class IntroOutroCamera:MonoBehaviour
{
	public delegate void AnimationFinishedDelegate();
	public enum CameraState
	{
		StateNormal,
		StateFadeOut,
		StateBlack,
		StateFadeIn,
	}
	private CameraState currentState;
	private float animTime;
	public float cameraFadeAnimationTime;
	private Material material;
	private int fadeFactorId;
	private AnimationFinishedDelegate animationFinished;

	public void Start()
	{
		material = new Material(Shader.Find("FadeCamera"));
		fadeFactorId = Shader.PropertyToID("_FadeFactor");
	}

	public void SetAnimationFinishedDelegate(AnimationFinishedDelegate animFinish)
	{
		animationFinished = animFinish;
	}

	void Update()
	{
		// The timer runs in every state, but only the fade states read it.
		animTime += Time.deltaTime;
		if (currentState == CameraState.StateFadeIn || currentState == CameraState.StateFadeOut)
		{
			// With cameraFadeAnimationTime 0.5, progress reaches 1 after 0.5 s; a time of 0 ends
			// the fade on its first Update.
			float progress = animTime/cameraFadeAnimationTime;
			if(progress >= 1)
			{
				if(currentState == CameraState.StateFadeOut)
				{
					currentState = CameraState.StateBlack;
				}
				else
				{
					currentState = CameraState.StateNormal;
				}

				if (animationFinished != null)
				{
					// The callback is cleared before its one call, so each fade notifies once and
					// one that it sets for a new fade stays.
					AnimationFinishedDelegate finished = animationFinished;
					animationFinished = null;
					finished();
				}
			}
		}
	}

	public void SetState(CameraState state)
	{
		// Changes the state without resetting the timer or the callback, for example to jump
		// straight to Black.
		currentState = state;
	}

	public void StartFadeOutAnimation(AnimationFinishedDelegate animFinish)
	{
		animTime = 0;
		currentState = CameraState.StateFadeOut;
		SetAnimationFinishedDelegate(animFinish);
	}

	public void StartFadeInAnimation(AnimationFinishedDelegate animFinish)
	{
		animTime = 0;
		currentState = CameraState.StateFadeIn;
		SetAnimationFinishedDelegate(animFinish);
	}

	public void OnRenderImage(RenderTexture source,RenderTexture destination)
	{
		if (currentState == CameraState.StateFadeIn || currentState == CameraState.StateFadeOut || currentState == CameraState.StateBlack)
		{
			source.wrapMode = TextureWrapMode.Repeat;
			source.filterMode = FilterMode.Point;

			if (currentState == CameraState.StateFadeOut)
			{
				// The factor runs from 0 to 1 while fading out and from 1 to 0 while fading in,
				// and stays at 1 while black.
				material.SetFloat(fadeFactorId, animTime/cameraFadeAnimationTime);
			}
			else if (currentState == CameraState.StateFadeIn)
			{
				material.SetFloat(fadeFactorId, 1-animTime/cameraFadeAnimationTime);
			}
			else if (currentState == CameraState.StateBlack)
			{
				material.SetFloat(fadeFactorId, 1);
			}

			Graphics.Blit(source, destination, material, 0);
		}
		else
		{
			Graphics.Blit(source, destination);
		}
	}
}

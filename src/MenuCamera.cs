/*
 * Runs the menu camera's fade and zoom transitions as a state machine on one shared clock. Init
 * must run first: it takes the Camera, records the default position and size, applies the
 * wide-screen size clamp and creates the render texture. A Start method resets animTime and
 * chooses a state. Update then moves the camera and background during zooms, settles into a
 * resting state and fires the one-shot callback. OnRenderImage turns the fade states into a factor
 * for the FadeCamera material.
 */
using UnityEngine;

public class MenuCamera : MonoBehaviour {

	public delegate void AnimationFinishedDelegate();

    public enum CameraState
    {
        StateNormal,
        StateFadeOut,
        StateBlack,
        StateFadeIn,
        StateSelectZoomIn,
        StateSelect,
        StateSelectZoomOut,
    }
    CameraState currentState = CameraState.StateNormal;

    public float cameraZoomAnimationTime;
    public float cameraFadeAnimationTime;
    float animTime;

    public Vector3 stageSelectionPosition;
    public float stageSelectionSize;
    private Vector3 defaultPosition;
    private float defaultSize;

    private bool renderingToTexture = false;
    RenderTexture renderTexture;
    Camera camera;
    Material material;
    int fadeFactorId;

    private MenuBackgroundScript menuBackground;

	private AnimationFinishedDelegate animationFinished;

    /// <summary>
    /// Size scale from Init, reapplied wherever the size is set so wide screens keep the reduced
    /// view; aspect 2.0 gives about 0.889.
    /// </summary>
    private float cinemaAspectMultiplier;

    public void Start()
    {
        material = new Material(Shader.Find("FadeCamera"));
        fadeFactorId = Shader.PropertyToID("_FadeFactor");        
    }

    public RenderTexture GetRenderTexture()
    {
        return renderTexture;
    }

    /// <summary>
    /// Requires Init for camera and renderTexture. Assigning aspect fixes it at the value read
    /// before the target switch instead of letting it follow the texture.
    /// </summary>
    public void StartRenderToTexture()
    {
        renderingToTexture = true;
        float savedAspect = camera.aspect;
        camera.targetTexture = renderTexture;       
        camera.aspect = savedAspect;
        

    }

    public void FinishRenderToTexture()
    {
        renderingToTexture = false;
        camera.targetTexture = null;
    }

    /// <summary>
    /// Returns the pending callback, which is null after it has fired.
    /// </summary>
    public AnimationFinishedDelegate GetAnimationFinishedDelegate()
    {
        return animationFinished;
    }

	public void SetAnimationFinishedDelegate(AnimationFinishedDelegate animFinish) {
		animationFinished = animFinish;
	}

    public void Init(MenuBackgroundScript menuBackground)
    {
        camera = GetComponent<Camera>();
        
        this.menuBackground = menuBackground;
        defaultPosition = this.transform.position;
        defaultSize = camera.orthographicSize;
        cinemaAspectMultiplier = 1.7777778f / (camera.aspect);
        if (cinemaAspectMultiplier > 1)
        {
            cinemaAspectMultiplier = 1;
        }
        camera.orthographicSize = camera.orthographicSize * cinemaAspectMultiplier;
        renderTexture = Utils.CreateRenderTexture(camera.pixelWidth, camera.pixelHeight);
    }

    private void Update()
    {
        animTime += Time.deltaTime;
        // Fade states only advance time here, and the visible fade happens in OnRenderImage. A
        // finished fade out rests in StateBlack, which keeps the screen fully faded.
        if(currentState == CameraState.StateFadeIn || currentState == CameraState.StateFadeOut)
        {
            float factor = animTime / cameraFadeAnimationTime;
            if(factor >= 1)
            {               
                if (currentState == CameraState.StateFadeOut)
                {                    
                    currentState = CameraState.StateBlack;
                } else
                {                    
                    currentState = CameraState.StateNormal;
                }
				if (animationFinished != null) {
					AnimationFinishedDelegate finished = animationFinished;
					animationFinished = null;
					finished();
				}
            }          
        } else if(currentState == CameraState.StateSelectZoomIn || currentState == CameraState.StateSelectZoomOut)
        {
            float factor = animTime / cameraZoomAnimationTime;
            if (factor >= 1)
            {
                factor = 1;
            }
            // The finish check below uses the eased value, so the zoom ends only once
            // AcceleratedSlowDown returns at least 1 for the clamped input.
            factor = Utils.AcceleratedSlowDown(factor);
            Vector3 position;
            float size;
            
            if (currentState == CameraState.StateSelectZoomIn)
            {                
                // Linear blend between the two framings. With default size 5, stage size 2 and
                // eased factor 0.25, size is 0.5 + 3.75 = 4.25 before the aspect scale.
                position = stageSelectionPosition * (factor) + defaultPosition * (1 - factor);
                size = stageSelectionSize* (factor) + defaultSize* (1 - factor);
                menuBackground.SetZoomFactor(factor);
            }
            else
            {                
                position = defaultPosition * (factor) + stageSelectionPosition* (1 - factor);
                size = defaultSize * (factor) + stageSelectionSize * (1 - factor);
                // Zoom out runs the background from its full offset back to its start, mirroring
                // the zoom in.
                menuBackground.SetZoomFactor(1 - factor);
            }
            camera.orthographicSize = size * cinemaAspectMultiplier;
            this.transform.position = position;
            if (factor >= 1)
            {
                if (currentState == CameraState.StateSelectZoomIn)
                {
                    currentState = CameraState.StateSelect;
                }
                else
                {
                    currentState = CameraState.StateNormal;
                }
				// The callback runs in the same frame that the final position and size are
				// applied, with the resting state already set.
				if (animationFinished != null) {
					AnimationFinishedDelegate finished = animationFinished;
					animationFinished = null;
					finished();
				}
            }
        }
    }

    /// <summary>
    /// Only the two resting states move the camera. Other states are set without resetting
    /// animTime, so they run from the time already accumulated.
    /// </summary>
    public void SetState(CameraState state)
    {
        currentState = state;
        if (currentState == CameraState.StateNormal)
        {
            this.transform.position = defaultPosition;
            camera.orthographicSize = defaultSize * cinemaAspectMultiplier;
        }  else if(currentState == CameraState.StateSelect)
        {
            this.transform.position = stageSelectionPosition;
            camera.orthographicSize = stageSelectionSize * cinemaAspectMultiplier;
        }
    }

    /// <summary>
    /// Overwrites any pending callback, which then never runs.
    /// </summary>
    public void StartZoomInAnimation(AnimationFinishedDelegate animFinish)
    {
        animTime = 0.0f;
        currentState = CameraState.StateSelectZoomIn;
        SetAnimationFinishedDelegate(animFinish);
    }

    public void StartZoomOutAnimation(AnimationFinishedDelegate animFinish)
    {
        animTime = 0.0f;
        currentState = CameraState.StateSelectZoomOut;
        SetAnimationFinishedDelegate(animFinish);
    }

    public void StartFadeOutAnimation(AnimationFinishedDelegate animFinish)
    {
        animTime = 0.0f;
        currentState = CameraState.StateFadeOut;
        SetAnimationFinishedDelegate(animFinish);
    }

    public void StartFadeInAnimation(AnimationFinishedDelegate animFinish)
    {
        animTime = 0.0f;
        currentState = CameraState.StateFadeIn;       
        SetAnimationFinishedDelegate(animFinish);
    }

    public  void Off() {
        gameObject.SetActive(false);
    }

    public void On() {
        gameObject.SetActive(true);
    }
    
    public void OnRenderImage(RenderTexture source, RenderTexture destination)
    {
        // Fade states blit through FadeCamera. Update keeps the fade factor between 0 and 1, and
        // StateBlack holds it at 1.
        if (currentState == CameraState.StateFadeIn || currentState == CameraState.StateFadeOut || currentState == CameraState.StateBlack)
        {
            source.wrapMode = TextureWrapMode.Repeat;
            source.filterMode = FilterMode.Point;


            if (currentState == CameraState.StateFadeOut)
            {
                material.SetFloat(fadeFactorId, animTime / cameraFadeAnimationTime);
            }
            else if(currentState == CameraState.StateFadeIn)
            {
                material.SetFloat(fadeFactorId, 1 - (animTime/ cameraFadeAnimationTime));
            }
            else if(currentState == CameraState.StateBlack)
            {
                material.SetFloat(fadeFactorId, 1f);
            }
            Graphics.Blit(source, destination, material, 0);


        }
        else
        {
            // Resetting the factor to 0 leaves the material ready for the next fade, while this
            // blit copies without the material.
            material.SetFloat(fadeFactorId, 0);
            Graphics.Blit(source, destination);
        }
    }

}

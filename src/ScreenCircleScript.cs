using UnityEngine;

public class ScreenCircleScript : MonoBehaviour
{
    private const int MAX_CIRCLE_POSITIONS = 9;

    #region Material properties
    /** Material for circle shader. */
    private Material circleMaterial;
    /** Shader property for circle count. */
    private int circlesCountShaderId;
    private int circlePositionsShaderId;
    private int drawLineShaderId;
    private int circleRadiousShaderId;
    private int circleEffectSizeShaderId;
    private int screenWidthShaderId;
    private int screenHeightShaderId;
    /** Light effect factor shader property. */
    private int lightEffectFactorShaderId;
    /** Whole effect factor shader property. */
    private int wholeEffectFactorShaderId;
    /** Number of circles on screen. */
    public int circlesCount = 0;
    /** Positions of circles. */
    public Vector4[] circlePositions = null;
    /** Flag indicating if we should draw line from positions. */
    public bool drawLine = false;
    /** Radious of circles. */
    public float circleRadious = 0.0f;
    #endregion

    #region Border light properties
    /** Speed of change (of the direction). */
    public float lightChangeSpeed = 1.0f;
    /** Desired light factor. */
    public float desiredLightFactor = 0.0f;
    /** Actual light factor. */
    private float lightFactor = 0.0f;
    #endregion

    #region Whole effects properties
    /** Speed of change of effect (of the direction). */
    public float effectChangeSpeed = 1.0f;
    /** Desired effect factor. */
    public float desiredEffectFactor = 0.0f;
    /** Actual effect factor. */
    private float effectFactor = 0.0f;
    #endregion

    #region Animation properties
    public enum CameraState
    {
        StateNormal,
        StateFadeOut,
        StateBlack,
        StateFadeIn,
    }
    /** Current state of the camera. */
    private CameraState currentState = CameraState.StateNormal;
    /** Length of the fade in/out animations. */
    public float cameraFadeAnimationTime = 1.0f;
    /** Animation actual time. */
    private float animTime;
    /** Shader property for fade factor. */
    private int fadeFactorId;
    #endregion

    /** Delegate for animation finished callback. */
    public delegate void AnimationFinishedDelegate();
    /** Animation finished callback. */
    private AnimationFinishedDelegate animationFinished = null;

    /// <summary>
    /// Caches property ids once and creates the material. The component starts disabled, so nothing
    /// is drawn or animated until a caller enables it.
    /// </summary>
    void Awake()
    {
        // Fixed at 9 entries. The whole array is sent to the shader every frame alongside
        // circlesCount.
        circlePositions = new Vector4[MAX_CIRCLE_POSITIONS];
        circleMaterial = new Material(Shader.Find("Circle"));
        circlesCountShaderId = Shader.PropertyToID("_CirclesCount");
        circlePositionsShaderId = Shader.PropertyToID("_CirclePos");
        drawLineShaderId = Shader.PropertyToID("_DrawLine");
        circleRadiousShaderId = Shader.PropertyToID("_CircleRadious");
        circleEffectSizeShaderId = Shader.PropertyToID("_CircleEffectSize");
        screenWidthShaderId = Shader.PropertyToID("_ScreenWidth");
        screenHeightShaderId = Shader.PropertyToID("_ScreenHeight");
        lightEffectFactorShaderId = Shader.PropertyToID("_LightEffectFactor");
        wholeEffectFactorShaderId = Shader.PropertyToID("_WholeEffectFactor");
        fadeFactorId = Shader.PropertyToID("_FadeFactor");

        enabled = false;
    }

    /** Sets the animation finished delegate.
        \param animFinish Animation finished delegate.
    */
    public void SetAnimationFinishedDelegate(AnimationFinishedDelegate animFinish)
    {
        animationFinished = animFinish;
    }

    // Starts the fade out animation.
    public void StartFadeOutAnimation(AnimationFinishedDelegate animFinish)
    {
        animTime = 0;
        currentState = CameraState.StateFadeOut;
        SetAnimationFinishedDelegate(animFinish);
    }

    // Starts the fade in animation.
    public void StartFadeInAnimation(AnimationFinishedDelegate animFinish)
    {
        animTime = 0;
        currentState = CameraState.StateFadeIn;
        SetAnimationFinishedDelegate(animFinish);
    }

    // Sets the current camera state.
    public void SetState(CameraState state)
    {
        // Does not reset animTime, so entering a fade state this way continues from the time
        // already elapsed.
        currentState = state;
    }

    // Gets the current effect factor.
    public float GetCurrentEffectFactor()
    {
        return effectFactor;
    }

    // Sets the effect factor for the pause screen.
    public void SetEffectFactorForPause(float effectFactor)
    {
        // Sets the actual factor directly. Update still moves it toward desiredEffectFactor
        // afterwards.
        this.effectFactor = effectFactor;
    }

    void Update()
    {
        // Each factor moves toward its desired value at its speed per second and is clamped so it
        // never overshoots. With speed 1 and 0.02 s frames, going from 0 to 1 takes 50 frames.
        if (this.desiredLightFactor > this.lightFactor)
        {
            this.lightFactor += this.lightChangeSpeed * Time.deltaTime;
            if (this.lightFactor > this.desiredLightFactor)
            {
                this.lightFactor = this.desiredLightFactor;
            }
        } else if (this.desiredLightFactor < this.lightFactor)
        {
            this.lightFactor -= this.lightChangeSpeed * Time.deltaTime;
            if (this.lightFactor < this.desiredLightFactor)
            {
                this.lightFactor = this.desiredLightFactor;
            }
        }

        if (this.desiredEffectFactor > this.effectFactor)
        {
            this.effectFactor += this.effectChangeSpeed * Time.deltaTime;
            if (this.effectFactor > this.desiredEffectFactor)
            {
                this.effectFactor = this.desiredEffectFactor;
            }
        }
        else if (this.desiredEffectFactor < this.effectFactor)
        {
            this.effectFactor -= this.effectChangeSpeed * Time.deltaTime;
            // Reaching a desired value of exactly 0 while falling switches the component off,
            // which also stops the fade timer below. Rising never disables it.
            if (this.effectFactor <= this.desiredEffectFactor)
            {
                this.effectFactor = this.desiredEffectFactor;
                if (this.effectFactor == 0.0f)
                {
                    enabled = false;
                }
            }
        }

        // animTime keeps growing in every state and is only reset by the Start methods.
        animTime += Time.deltaTime;
        if (currentState == CameraState.StateFadeIn ||
            currentState == CameraState.StateFadeOut)
        {
            // With a 1.0 s fade and animTime 0.25, fade is 0.25. Once it reaches 1, the state
            // settles to black or normal.
            float fade = animTime / cameraFadeAnimationTime;
            if (fade >= 1.0f)
            {
                if (currentState == CameraState.StateFadeOut)
                {
                    currentState = CameraState.StateBlack;
                }
                else
                {
                    currentState = CameraState.StateNormal;
                }

                // The state has already changed when the callback runs, and the callback is
                // cleared before it fires, so one that it sets for a new fade stays.
                if (animationFinished != null)
                {
                    AnimationFinishedDelegate finished = animationFinished;
                    animationFinished = null;
                    finished();
                }
            }
        }
    }

    /** Renders image to the screen.
        \param source Source render texture.
       \param destination Destination render texture.
    */
    public void OnRenderImage(RenderTexture source, RenderTexture destination)
    {
        // Point filtering keeps source pixels unblended when sampled.
        source.filterMode = FilterMode.Point;

        circleMaterial.SetInt(circlesCountShaderId, circlesCount);
        circleMaterial.SetVectorArray(circlePositionsShaderId, circlePositions);
        circleMaterial.SetFloat(drawLineShaderId, drawLine ? 1.0f : 0.0f);
        circleMaterial.SetFloat(circleRadiousShaderId, circleRadious);
        // Effect size should be 25 percent of the circle radious.
        circleMaterial.SetFloat(circleEffectSizeShaderId, circleRadious * 0.25f);
        // Screen size comes from Camera.main each frame, not from the source texture.
        circleMaterial.SetFloat(screenWidthShaderId, Camera.main.pixelWidth);
        circleMaterial.SetFloat(screenHeightShaderId, Camera.main.pixelHeight);
        circleMaterial.SetFloat(lightEffectFactorShaderId, Utils.AcceleratedSlowDown(lightFactor));
        circleMaterial.SetFloat(wholeEffectFactorShaderId, Utils.AcceleratedSlowDown(effectFactor));
        // A fade factor of 1 matches the black state and 0 the normal state. Fading in at animTime
        // 0.25 of 1.0 gives 0.75.
        if (currentState == CameraState.StateFadeOut)
        {
            circleMaterial.SetFloat(fadeFactorId, animTime / cameraFadeAnimationTime);
        } else if (currentState == CameraState.StateFadeIn)
        {
            circleMaterial.SetFloat(fadeFactorId, 1.0f - animTime / cameraFadeAnimationTime);
        } else if (currentState == CameraState.StateBlack)
        {
            circleMaterial.SetFloat(fadeFactorId, 1.0f);
        } else
        {
            circleMaterial.SetFloat(fadeFactorId, 0.0f);
        }

        Graphics.Blit(source, destination, circleMaterial, 0);
    }
}

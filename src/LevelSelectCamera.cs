/*
 * Runs a timed full-screen transition for the camera it sits on. A Start call resets the shared
 * animTime and picks forward or back mode. Update advances that clock, switches to a resting state
 * once the duration has passed and fires the one-shot callback. OnRenderImage reads the same state
 * and time each frame to feed the post-process texture and a rising (forward) or falling (back)
 * factor to the ChangeCamera material. In any other state it copies the image unchanged.
 */
using UnityEngine;

public class LevelSelectCamera : MonoBehaviour {
    /// <summary>
    /// Duration in seconds of both the forward and back animation. With zero, the first Update's
    /// positive time divides to infinity and ends the animation at once.
    /// </summary>
    public float changeCameraAnimationTime;
    public delegate void ChangeCameraAnimationFinishedDelegate();


    public enum CameraState {
        StateNormal,
        StateChangeCameraAnim,
        StateBackCameraAnim,
        StageCameraChanged
    }
    CameraState currentState = CameraState.StateNormal;
    /// <summary>
    /// Seconds since the last Start call. Update adds to it in every state, so it only means
    /// something after a Start method resets it.
    /// </summary>
    float animTime;
    public ChangeCameraAnimationFinishedDelegate changeCameraAnimationFinished;

    Texture postProcessTexture;
    Material material;
    int postProcessTextureShaderId;
    int effectTimeFactorShaderId;

    public void Awake() {
        material = new Material(Shader.Find("ChangeCamera"));
        postProcessTextureShaderId = Shader.PropertyToID("_PostProcessTex");
        effectTimeFactorShaderId = Shader.PropertyToID("_EffectTimeFactor");
        var camera = GetComponent<Camera>();
        // Shrinks the view only for screens wider than 1.7777778. Aspect 2.0 gives 0.889, so size
        // 5 becomes about 4.44. Aspect 1.5 gives 1.185, which is clamped to 1 and leaves the size
        // unchanged.
        var cinemaAspectMultiplier = 1.7777778f / (camera.aspect);
        if (cinemaAspectMultiplier > 1)
        {
            cinemaAspectMultiplier = 1;
        }
        camera.orthographicSize = camera.orthographicSize * cinemaAspectMultiplier;
    }

    public void SetChangeCameraAnimationFinishedDelegate(ChangeCameraAnimationFinishedDelegate animFinish) {
        changeCameraAnimationFinished = animFinish;
    }

    /// <summary>
    /// Must be called before an animation starts, because OnRenderImage reads this texture and sets
    /// its modes while animating.
    /// </summary>
    public void SetPostProcessTexture(Texture postProcessTexture) {
        this.postProcessTexture = postProcessTexture;
    }
    public void Off()
    {
        gameObject.SetActive(false);
    }

    public void On()
    {
        gameObject.SetActive(true);
    }


    /// <summary>
    /// Replaces any pending callback, so a callback from an unfinished earlier animation never
    /// runs.
    /// </summary>
    public void StartChangeCameraAnimation(ChangeCameraAnimationFinishedDelegate animFinish) {
        animTime = 0.0f;
        currentState = CameraState.StateChangeCameraAnim;
        SetChangeCameraAnimationFinishedDelegate(animFinish);
    }

    public void StartBackCameraAnimation(ChangeCameraAnimationFinishedDelegate animFinish) {
        animTime = 0.0f;
        currentState = CameraState.StateBackCameraAnim;
        SetChangeCameraAnimationFinishedDelegate(animFinish);
    }

    public void SetState(CameraState state) {
        currentState = state;
    }

    private void Update() {
        animTime += Time.deltaTime;
        if (currentState == CameraState.StateChangeCameraAnim || currentState == CameraState.StateBackCameraAnim) {
            float factor = animTime / changeCameraAnimationTime;
            if (factor >= 1) {
                //animation finished
                // A forward animation ends in StageCameraChanged and a back animation ends in
                // StateNormal. After that, OnRenderImage falls back to a plain blit.
                if (currentState == CameraState.StateChangeCameraAnim) {
                    currentState = CameraState.StageCameraChanged;
                } else {
                    currentState = CameraState.StateNormal;
                }
                if (changeCameraAnimationFinished != null) {
                    // Cleared before the call so each callback fires only once, and an animation
                    // that the callback starts keeps its state and its own callback.
                    ChangeCameraAnimationFinishedDelegate finished = changeCameraAnimationFinished;
                    changeCameraAnimationFinished = null;
                    finished();
                }
            }
        }
    }

    public void OnRenderImage(RenderTexture source, RenderTexture destination) {
        if (currentState == CameraState.StateChangeCameraAnim || currentState == CameraState.StateBackCameraAnim) {
            source.wrapMode = TextureWrapMode.Repeat;
            source.filterMode = FilterMode.Point;

            postProcessTexture.wrapMode = TextureWrapMode.Repeat;
            postProcessTexture.filterMode = FilterMode.Point;


            material.SetTexture(postProcessTextureShaderId, postProcessTexture);
            if (currentState == CameraState.StateChangeCameraAnim) {
                // Update runs before rendering and leaves the animating states once animTime
                // reaches the duration, so this factor stays between 0 and 1. With duration 2 and
                // animTime 0.5, forward sends 0.25 and back sends 0.75.
                material.SetFloat(effectTimeFactorShaderId, animTime / changeCameraAnimationTime);
            } else {
                material.SetFloat(effectTimeFactorShaderId, 1 - (animTime / changeCameraAnimationTime));
            }
            Graphics.Blit(source, destination, material, 0);

        } else {
            Graphics.Blit(source, destination);
        }
    }

}

/*
 * Plays a sequence of splash images read from a folder beside the application's data folder, then
 * loads scene 1. Start loads splash1, splash2 and so on as PNG or JPG until a number is missing;
 * if none are found, it loads scene 1 at once. Update takes each splash through fading in, staying
 * visible and fading out, then switches to the next. It also keeps the screen from sleeping and
 * records low-memory events in a static flag.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class LoadingScene:MonoBehaviour
{
	private enum SplashState
	{
		STATE_SHOWING,
		STATE_VISIBLE,
		STATE_HIDING
	};

	public string splashFolder = "/branding/";
	private string splashPath;
	private List<Texture2D> splashesTextures = new List<Texture2D>();
	public float splashVisibleTime = 2;
	public float splashShowingTime = 1;
	public SplashColors splashColors;
	private Camera loadingCamera;

	[UnityEngine.HideInInspector]
	public static bool lowMemoryWasSignaled = false;

	private int currentSplashIndex = -1;
	private SplashState splashState;
	private float currentStateTime = 0;

	public GameObject loadingSplash;
	public Image splash;

	private void Start()
	{
		// Removes the last path segment of dataPath, so splashFolder is resolved next to the data
		// folder.
		splashPath = Application.dataPath.Substring(0,Application.dataPath.LastIndexOf("/")) + splashFolder;

		loadingCamera = FindObjectOfType<Camera>();

		// Try loading splashes
		int index = 1;
		// Numbering starts at 1 and stops at the first gap, so if splash2 is missing, splash3 is
		// never loaded; PNG is tried before JPG.
		while (true)
		{
			string fileName = splashPath + "splash" + index + ".png";
			if (File.Exists(fileName))
			{
				Texture2D splashTexture = Utils.LoadImageFromDisk(fileName);
				splashesTextures.Add(splashTexture);
				index++;
			}
			else
			{
				fileName = splashPath + "splash" + index + ".jpg";
				if (File.Exists(fileName))
				{
					Texture2D splashTexture = Utils.LoadImageFromDisk(fileName);
					splashesTextures.Add(splashTexture);
					index++;
				}
				else
				{
					break;
				}
			}
		}

		if (splashesTextures.Count > 0)
		{
			splash.gameObject.SetActive(true);
			loadingSplash.SetActive(false);
			ChangeSplash(0);
			// splashState starts as STATE_SHOWING, so the first splash fades in from alpha 0.
			splash.color = new Color(1,1,1,0);
		}
		else
		{
			splash.gameObject.SetActive(false);
			loadingSplash.SetActive(true);
			SceneManager.LoadScene(1);
		}
	}

	private void ChangeSplash(int splashIndex)
	{
		Material newMaterial = new Material(splash.material);
		newMaterial.mainTexture = splashesTextures[splashIndex];
		splash.material = newMaterial;
		currentSplashIndex = splashIndex;
		// Scales the width by the texture's aspect ratio, so a 1920x1080 texture gives an x scale
		// of about 1.78.
		splash.transform.localScale = new Vector2((float)splashesTextures[splashIndex].width / splashesTextures[splashIndex].height,1);
		// splashColors needs one entry per splash plus one more, which is used as the background
		// after the last splash.
		loadingCamera.backgroundColor = splashColors.splashColors[splashIndex];
	}

	public void Awake()
	{
		Application.lowMemory += OnLowMemory;
		Screen.sleepTimeout = SleepTimeout.NeverSleep;
	}

	public void OnDestroy()
	{
		Application.lowMemory -= OnLowMemory;
	}

	public void Update()
	{
		currentStateTime += Time.deltaTime;
		if (splashState == SplashState.STATE_SHOWING)
		{
			if (currentStateTime >= splashShowingTime)
			{
				// Leftover time carries into the next state instead of being dropped, so the
				// timing does not drift.
				currentStateTime -= splashShowingTime;
				splashState = SplashState.STATE_VISIBLE;
				splash.color = new Color(1,1,1,1);
			}
			else
			{
				splash.color = new Color(1,1,1,currentStateTime/splashShowingTime);
			}
		}
		else if (splashState == SplashState.STATE_VISIBLE)
		{
			if (currentStateTime >= splashVisibleTime)
			{
				currentStateTime -= splashVisibleTime;
				splashState = SplashState.STATE_HIDING;
				splash.color = new Color(1,1,1,1 - currentStateTime/splashShowingTime);
			}
			else
			{
				splash.color = new Color(1,1,1,1);
			}
		}
		else if (splashState == SplashState.STATE_HIDING)
		{
			if (currentStateTime >= splashShowingTime)
			{
				currentStateTime -= splashShowingTime;
				splashState = SplashState.STATE_SHOWING;
				if (currentSplashIndex + 1 < splashesTextures.Count)
				{
					ChangeSplash(currentSplashIndex + 1);
					splash.color = new Color(1,1,1,currentStateTime/splashShowingTime);
				}
				else
				{
					loadingCamera.backgroundColor = splashColors.splashColors[currentSplashIndex+1];
					splash.gameObject.SetActive(false);
					loadingSplash.SetActive(true);
					SceneManager.LoadScene(1);
				}
			}
			else
			{
				splash.color = new Color(1,1,1,1 - currentStateTime/splashShowingTime);
			}
		}
	}

	private void OnLowMemory()
	{
		Resources.UnloadUnusedAssets();
		lowMemoryWasSignaled = true;
	}
}

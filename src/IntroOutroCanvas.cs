using UnityEngine;

/// <summary>
/// Holds a scene reference to the skip button, which IntroOrOutroScript reads in its Awake.
/// </summary>
public class IntroOutroCanvas : MonoBehaviour {
	public GameObject skipButton;
}

using UnityEngine;

public class HideOnPlatformScript:MonoBehaviour
{
	public enum HideOn {PC,Mobile};
	public HideOn hideOn;

	// Use this for initialization
	void Start ()
	{
		// Only the PC value hides the object; any other value leaves it active.
		gameObject.SetActive(!(hideOn == HideOn.PC));
	}
}

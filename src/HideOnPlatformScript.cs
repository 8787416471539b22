using UnityEngine;

public class HideOnPlatformScript:MonoBehaviour
{
	public enum HideOn {PC,Mobile};
	public HideOn hideOn;

	// Use this for initialization
	void Start ()
	{
		// The object hides on the platform its value names: PC on a PC, Mobile on a phone or tablet.
		gameObject.SetActive(!(hideOn == (Application.isMobilePlatform ? HideOn.Mobile : HideOn.PC)));
	}
}

using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Background colors of the loading scene: one per splash, then one for the loading screen.
/// </summary>
public class SplashColors:MonoBehaviour
{
	public List<Color> splashColors;
}

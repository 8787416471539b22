using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows the level's name when a level starts: it fades in, stays, fades out and is hidden.
/// </summary>
public class LevelNameScript:MonoBehaviour
{
	public Text text;
	public float showingHidingTime = 0.5f;
	public float showTime = 2f;
	private float time;

	/// <summary>
	/// The number is the one the level has on the level select; a tutorial level shows its place
	/// among the stage's tutorials instead. Example: "2/3. Name" for the second of three
	/// tutorials, "5. Name" for level 5.
	/// </summary>
	public void SetLevelName(string name, int levelNumber, int tutorialsCount)
	{
		ApplicationModel applicationModel = FindObjectOfType<ApplicationModel>();
		if (applicationModel.IsCurrentStageTutorial())
		{
			text.text = levelNumber + "/" + tutorialsCount + ". " + name;
		}
		else
		{
			text.text = levelNumber + ". " + name;
		}
	}

	public void StartShowing()
	{
		time = 0;
		text.color = new Color(text.color.r, text.color.g, text.color.b, 0);
		text.gameObject.SetActive(true);
	}

	/// <summary>
	/// Example: showingHidingTime 0.5 and showTime 2 give full alpha from 0.5 s to 2.5 s, alpha
	/// 0.5 at 2.75 s and a hidden text from 3 s.
	/// </summary>
	void Update()
	{
		if (!text.gameObject.activeSelf)
		{
			return;
		}
		time += Time.deltaTime;
		float alpha;
		if (time < showingHidingTime)
		{
			alpha = time / showingHidingTime;
		}
		else if (time < showingHidingTime + showTime)
		{
			alpha = 1;
		}
		else if (time < showingHidingTime * 2 + showTime)
		{
			alpha = 1 - (time - showingHidingTime - showTime) / showingHidingTime;
		}
		else
		{
			text.gameObject.SetActive(false);
			return;
		}
		text.color = new Color(text.color.r, text.color.g, text.color.b, alpha);
	}
}

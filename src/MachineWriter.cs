using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Types a text out letter by letter into the Text or TextMesh on the same object.
/// </summary>
public class MachineWriter:MonoBehaviour
{
	public float lettersPerSecond = 40f;
	private string fullText = string.Empty;
	/// <summary>
	/// Letters typed so far, fractional between frames.
	/// </summary>
	private float letters;

	/// <summary>
	/// Starts typing the text from its first letter.
	/// </summary>
	public void SetText(string text)
	{
		fullText = text;
		letters = 0;
		Write(string.Empty);
	}

	/// <summary>
	/// Example: 40 letters per second show the first 20 letters after 0.5 s.
	/// </summary>
	void Update()
	{
		if (letters < fullText.Length)
		{
			letters = Mathf.Min(fullText.Length, letters + Time.deltaTime * lettersPerSecond);
			Write(fullText.Substring(0, (int)letters));
		}
	}

	private void Write(string text)
	{
		Text uiText = GetComponent<Text>();
		if (uiText)
		{
			uiText.text = text;
		}
		else
		{
			GetComponent<TextMesh>().text = text;
		}
	}
}

using UnityEngine;

/// <summary>
/// The number of detonators left in a toolbar stack, written in a TextMesh on this object or a
/// child.
/// </summary>
public class DetonatorCounterScript : MonoBehaviour
{
	public void SetValue(int value)
	{
		TextMesh valueText = gameObject.GetComponentInChildren<TextMesh>(true);
		valueText.text = value.ToString();
	}

	public void SetVisible(bool visible)
	{
		gameObject.SetActive(visible);
	}
}

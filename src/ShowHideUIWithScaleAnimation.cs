using UnityEngine;

/// <summary>
/// Shows or hides a UI element by scaling it between zero and its own scale. A hidden element stays
/// active at scale zero, so a later Show can still find it with GetComponentsInChildren.
/// </summary>
public class ShowHideUIWithScaleAnimation:MonoBehaviour
{
	public float animationTime = 0.3f;
	public bool hiddenOnStart;
	private Vector3 originalScale;
	/// <summary>
	/// 0 is hidden and 1 fully shown; the scale is originalScale times this value.
	/// </summary>
	private float visibility = 1f;
	private bool visible = true;

	void Awake()
	{
		originalScale = transform.localScale;
		if (hiddenOnStart)
		{
			visibility = 0f;
			visible = false;
			transform.localScale = Vector3.zero;
		}
	}

	public void Show()
	{
		visible = true;
	}

	public void Hide()
	{
		visible = false;
	}

	/// <summary>
	/// Example: animationTime 0.5 takes a half shown element to full scale in 0.25 s.
	/// </summary>
	void Update()
	{
		if (visible && visibility < 1f)
		{
			visibility = Mathf.Min(1f, visibility + Time.deltaTime / animationTime);
			transform.localScale = originalScale * visibility;
		}
		else if (!visible && visibility > 0f)
		{
			visibility = Mathf.Max(0f, visibility - Time.deltaTime / animationTime);
			transform.localScale = originalScale * visibility;
		}
	}
}

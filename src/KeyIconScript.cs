using UnityEngine;

/// <summary>
/// Shows the keyboard key that acts on a detonator, in a TextMesh on this object or a child: Q W
/// E R A S D F select the toolbar types 0 to 7, and X (type -1) sends a selected board detonator
/// back to the toolbar. The icon is grayed while its stack is empty (SetGrayout) or while grayout
/// is switched on from outside (SetGrayoutEnable), e.g. for a type the player may not pick yet.
/// </summary>
public class KeyIconScript : MonoBehaviour
{
	public static string[] TOOLBAR_KEYS = { "Q", "W", "E", "R", "A", "S", "D", "F" };
	private const string BACK_TO_TOOLBAR_KEY = "X";

	public Color normalColor = new Color(1f, 1f, 1f, 1f);
	public Color grayoutColor = new Color(0.5f, 0.5f, 0.5f, 1f);

	private bool grayout;
	private bool grayoutEnabled;

	public void Init(int type)
	{
		TextMesh keyText = gameObject.GetComponentInChildren<TextMesh>(true);
		keyText.text = (type >= 0) ? TOOLBAR_KEYS[type] : BACK_TO_TOOLBAR_KEY;
		grayout = false;
		grayoutEnabled = false;
		UpdateColor();
	}

	public void SetGrayout(bool grayout)
	{
		this.grayout = grayout;
		UpdateColor();
	}

	public void SetGrayoutEnable(bool enable)
	{
		grayoutEnabled = enable;
		UpdateColor();
	}

	public void SetVisible(bool visible)
	{
		gameObject.SetActive(visible);
	}

	private void UpdateColor()
	{
		Color color = (grayout || grayoutEnabled) ? grayoutColor : normalColor;
		SpriteRenderer[] spriteRenderers = GetComponentsInChildren<SpriteRenderer>(true);
		foreach (SpriteRenderer spriteRenderer in spriteRenderers)
		{
			spriteRenderer.color = color;
		}
	}
}

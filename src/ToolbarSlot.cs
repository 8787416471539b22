using UnityEngine;

/// <summary>
/// The place of one detonator type in the toolbar. The slot prefab holds one of these per type;
/// the toolbar keeps the one whose slotType matches and hides the rest. An empty slot is drawn
/// dimmed.
/// </summary>
public class ToolbarSlot : MonoBehaviour
{
	public DetonatorType slotType;
	public Color emptyColor = new Color(1f, 1f, 1f, 0.5f);

	private ToolbarScript toolbar;

	public DetonatorType GetSlotType()
	{
		return slotType;
	}

	public void SetParent(ToolbarScript toolbar)
	{
		this.toolbar = toolbar;
	}

	/// <summary>
	/// The slot sprite's size in the toolbar's units (times the slot's own scale).
	/// </summary>
	public Vector3 GetSize()
	{
		Vector2 size = GetComponent<SpriteRenderer>().size;
		Vector3 scale = transform.localScale;
		return new Vector3(size.x * scale.x, size.y * scale.y, 0);
	}

	public void SetEmpty(bool empty)
	{
		SpriteRenderer[] spriteRenderers = GetComponentsInChildren<SpriteRenderer>(true);
		foreach (SpriteRenderer spriteRenderer in spriteRenderers)
		{
			spriteRenderer.color = empty ? emptyColor : new Color(1f, 1f, 1f, 1f);
		}
	}
}

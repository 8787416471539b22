using UnityEngine;

/// <summary>
/// One rotate marker of an arrow detonator, a child of the detonator on the side it points to.
/// The detonator shows the markers of the directions it does not point to; clicking one turns the
/// detonator to the marker's direction and deselects it.
/// </summary>
public class DetonatorRotatorScript : MonoBehaviour
{
	public Directions direction;

	public void Show()
	{
		gameObject.SetActive(true);
	}

	public void Hide()
	{
		gameObject.SetActive(false);
	}

	/// <summary>
	/// Sets the alpha of the marker's sprites, 1 fully visible and 0 gone; the detonator fades the
	/// markers out with it.
	/// </summary>
	public void SetVisibility(float visibility)
	{
		SpriteRenderer[] spriteRenderers = GetComponentsInChildren<SpriteRenderer>(true);
		foreach (SpriteRenderer spriteRenderer in spriteRenderers)
		{
			Color color = spriteRenderer.color;
			spriteRenderer.color = new Color(color.r, color.g, color.b, visibility);
		}
	}

	private DetonatorScript GetDetonator()
	{
		Transform holder = transform.parent;
		while (!holder.GetComponent<DetonatorScript>())
		{
			holder = holder.parent;
		}
		return holder.GetComponent<DetonatorScript>();
	}

	/// <summary>
	/// Like a button, the release after a press on the marker counts only while still over it.
	/// </summary>
	private void OnMouseUp()
	{
		Vector3 point = Camera.main.ScreenToWorldPoint(Input.mousePosition);
		RaycastHit[] hits = Physics.RaycastAll(new Ray(point, Vector3.forward), -point.z + 100);
		foreach (RaycastHit hit in hits)
		{
			if (hit.collider.gameObject == gameObject)
			{
				GetDetonator().RotateAndDeselect(direction);
				return;
			}
		}
	}
}

using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// Short helpers for building scene objects in code, the way the editor would lay them out.
/// </summary>
public static class Make
{
	public static GameObject Obj(string name, GameObject parent = null, bool active = true)
	{
		GameObject gameObject = new GameObject(name);
		if (parent)
		{
			gameObject.transform.SetParent(parent.transform, false);
		}
		if (!active)
		{
			gameObject.SetActive(false);
		}
		return gameObject;
	}

	public static T Add<T>(string name, GameObject parent = null, bool active = true) where T : Component
	{
		return Obj(name, parent, active).AddComponent<T>();
	}

	/// <summary>
	/// A Text filled from a localization key (or a fixed text when key is null).
	/// </summary>
	public static Text Text(string name, GameObject parent, string key, string text = "")
	{
		Text label = Add<Text>(name, parent);
		label.text = text;
		if (key != null)
		{
			label.gameObject.AddComponent<Localization>().key = key;
		}
		return label;
	}

	/// <summary>
	/// A Button wired to its handler, with a localized label as a child.
	/// </summary>
	public static Button Button(string name, GameObject parent, UnityAction onClick, string labelKey = null, bool active = true)
	{
		Button button = Add<Button>(name, parent, active);
		button.gameObject.AddComponent<Image>();
		if (onClick != null)
		{
			button.onClick.AddListener(onClick);
		}
		if (labelKey != null)
		{
			Text(name + "Label", button.gameObject, labelKey);
		}
		return button;
	}

	/// <summary>
	/// A panel shown and hidden through its Animator's "visible" bool; starts inactive.
	/// </summary>
	public static Animator Panel(string name, GameObject parent, string titleKey)
	{
		Animator animator = Add<Animator>(name, parent, false);
		if (titleKey != null)
		{
			Text(name + "Title", animator.gameObject, titleKey);
		}
		return animator;
	}

	public static Camera Camera(string name, GameObject parent, Vector3 position, float size, bool main = true)
	{
		Camera camera = Add<Camera>(name, parent);
		camera.orthographicSize = size;
		camera.transform.position = position;
		if (main)
		{
			camera.gameObject.tag = "MainCamera";
		}
		camera.gameObject.AddComponent<SpellKeeperBloom>();
		return camera;
	}

	public static AudioClip Clip(string name)
	{
		return Resources.Load<AudioClip>("Sounds/" + name);
	}

	/// <summary>
	/// Takes a built hierarchy out of the scene as an asset under a path.
	/// </summary>
	public static GameObject Prefab(string path, GameObject root)
	{
		Resources.RegisterPrefab(path, root);
		return root;
	}
}

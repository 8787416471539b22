// A plain stand-in for the Unity engine, for running the scripts on .NET: the scene object that holds
// components.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	/// An object of the scene: a Transform, components, a tag and an active state.
	public class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal bool activeSelfValue = true;
		/// Part of a registered prefab: never updated, never found.
		internal bool isAsset;
		/// A root kept when a scene is loaded.
		internal bool dontDestroyOnLoad;
		private readonly Transform transformComponent;

		public GameObject(string name)
		{
			this.name = name;
			EngineLoop.AddGameObject(this);
			transformComponent = new Transform();
			AttachComponent(transformComponent);
		}

		public Transform transform
		{
			get { return transformComponent; }
		}

		public string tag { get; set; }

		public bool activeSelf
		{
			get { return activeSelfValue; }
		}

		/// Active itself and all its parents.
		public bool activeInHierarchy
		{
			get
			{
				for (Transform t = transformComponent; t is not null; t = t.parentTransform)
				{
					if (!t.gameObject.activeSelfValue)
					{
						return false;
					}
				}
				return true;
			}
		}

		/// A change of activeInHierarchy sends OnEnable/OnDisable (and a first Awake) down the hierarchy.
		public void SetActive(bool value)
		{
			if (value == activeSelfValue)
			{
				return;
			}
			bool wasActive = activeInHierarchy;
			activeSelfValue = value;
			bool isActive = activeInHierarchy;
			if (wasActive != isActive && !isAsset && !isDestroyed)
			{
				EngineLoop.ActiveChanged(this, isActive);
			}
		}

		public T AddComponent<T>() where T : Component
		{
			T component = (T)Activator.CreateInstance(typeof(T), true);
			AttachComponent(component);
			return component;
		}

		public Component AddComponent(Type componentType)
		{
			Component component = (Component)Activator.CreateInstance(componentType, true);
			AttachComponent(component);
			return component;
		}

		internal void AttachComponent(Component component)
		{
			component.attachedObject = this;
			components.Add(component);
			EngineLoop.RegisterComponent(component);
		}

		public T GetComponent<T>()
		{
			foreach (Component component in components)
			{
				if (component is T)
				{
					return (T)(object)component;
				}
			}
			return default(T);
		}

		public T[] GetComponents<T>()
		{
			List<T> found = new List<T>();
			foreach (Component component in components)
			{
				if (component is T)
				{
					found.Add((T)(object)component);
				}
			}
			return found.ToArray();
		}

		/// The first component of the type on this object or below, depth first; inactive objects are skipped.
		public T GetComponentInChildren<T>()
		{
			return GetComponentInChildren<T>(false);
		}

		public T GetComponentInChildren<T>(bool includeInactive)
		{
			if (!includeInactive && !activeInHierarchy)
			{
				return default(T);
			}
			List<T> found = new List<T>();
			Collect(this, includeInactive, found, true);
			return found.Count > 0 ? found[0] : default(T);
		}

		/// The components of the type on this object and below, depth first; inactive objects are skipped.
		public T[] GetComponentsInChildren<T>()
		{
			return GetComponentsInChildren<T>(false);
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			List<T> found = new List<T>();
			if (includeInactive || activeInHierarchy)
			{
				Collect(this, includeInactive, found, false);
			}
			return found.ToArray();
		}

		private static bool Collect<T>(GameObject gameObject, bool includeInactive, List<T> found, bool firstOnly)
		{
			foreach (Component component in gameObject.components)
			{
				if (component is T)
				{
					found.Add((T)(object)component);
					if (firstOnly)
					{
						return true;
					}
				}
			}
			foreach (Transform child in gameObject.transformComponent.children)
			{
				if (!includeInactive && !child.gameObject.activeSelfValue)
				{
					continue;
				}
				if (Collect(child.gameObject, includeInactive, found, firstOnly))
				{
					return true;
				}
			}
			return false;
		}
	}
}

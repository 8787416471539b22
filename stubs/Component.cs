// A plain stand-in for the Unity engine, for running the scripts on .NET: components, behaviours,
// scripts and the transform.
using System.Collections.Generic;

namespace UnityEngine
{
	/// A part of a GameObject.
	public class Component : Object
	{
		internal GameObject attachedObject;
		/// Awake has run (it runs once, when the object is first active).
		internal bool awoken;
		/// Start has run.
		internal bool started;
		/// OnEnable was sent and OnDisable not yet.
		internal bool enableSent;
		/// Creation order, for a stable order of updates and hits.
		internal int order;

		public GameObject gameObject
		{
			get { return attachedObject; }
		}

		public Transform transform
		{
			get { return attachedObject.transform; }
		}

		internal override string GetName()
		{
			return attachedObject is not null ? attachedObject.name : base.GetName();
		}

		internal override void SetName(string value)
		{
			if (attachedObject is not null)
			{
				attachedObject.name = value;
			}
			else
			{
				base.SetName(value);
			}
		}

		public T GetComponent<T>()
		{
			return attachedObject.GetComponent<T>();
		}

		public T[] GetComponents<T>()
		{
			return attachedObject.GetComponents<T>();
		}

		public T GetComponentInChildren<T>()
		{
			return attachedObject.GetComponentInChildren<T>();
		}

		public T GetComponentInChildren<T>(bool includeInactive)
		{
			return attachedObject.GetComponentInChildren<T>(includeInactive);
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			return attachedObject.GetComponentsInChildren<T>(includeInactive);
		}
	}

	/// A component that can be enabled and disabled.
	public class Behaviour : Component
	{
		internal bool enabledSelf = true;

		/// Changing it sends OnEnable/OnDisable while the object is active.
		public bool enabled
		{
			get
			{
				return enabledSelf;
			}
			set
			{
				if (enabledSelf == value)
				{
					return;
				}
				enabledSelf = value;
				EngineLoop.EnabledChanged(this);
			}
		}

		public bool isActiveAndEnabled
		{
			get { return enabledSelf && attachedObject is not null && attachedObject.activeInHierarchy; }
		}
	}

	/// The base of the scripts; the loop sends them its messages (Awake, Start, Update, ...).
	public class MonoBehaviour : Behaviour
	{
	}

	/// Position, rotation and scale, local to the parent, and the parent/child links.
	public class Transform : Component
	{
		internal Transform parentTransform;
		internal readonly List<Transform> children = new List<Transform>();
		private Vector3 localPositionValue = Vector3.zero;
		private Quaternion localRotationValue = Quaternion.identity;
		private Vector3 localScaleValue = Vector3.one;

		public Vector3 localPosition
		{
			get { return localPositionValue; }
			set { localPositionValue = value; }
		}

		public Quaternion localRotation
		{
			get { return localRotationValue; }
			set { localRotationValue = value; }
		}

		public Vector3 localScale
		{
			get { return localScaleValue; }
			set { localScaleValue = value; }
		}

		/// The world position: the local position through the parents' scale, rotation and position.
		public Vector3 position
		{
			get
			{
				return parentTransform is null ? localPositionValue : parentTransform.LocalToWorld(localPositionValue);
			}
			set
			{
				localPositionValue = parentTransform is null ? value : parentTransform.WorldToLocal(value);
			}
		}

		public Quaternion rotation
		{
			get
			{
				return parentTransform is null ? localRotationValue : parentTransform.rotation * localRotationValue;
			}
			set
			{
				localRotationValue = parentTransform is null ? value : Quaternion.Inverse(parentTransform.rotation) * value;
			}
		}

		/// The world scale (the parents' scales multiplied, rotation ignored).
		public Vector3 lossyScale
		{
			get
			{
				return parentTransform is null ? localScaleValue : Vector3.Scale(parentTransform.lossyScale, localScaleValue);
			}
		}

		/// Turns by Euler angles in degrees, in local space.
		public void Rotate(Vector3 eulers)
		{
			localRotationValue = localRotationValue * Quaternion.Euler(eulers);
		}

		public Transform parent
		{
			get { return parentTransform; }
		}

		public Transform root
		{
			get
			{
				Transform top = this;
				while (top.parentTransform is not null)
				{
					top = top.parentTransform;
				}
				return top;
			}
		}

		/// With worldPositionStays the world position, rotation and scale are kept; otherwise the local ones.
		public void SetParent(Transform parent, bool worldPositionStays)
		{
			bool wasActive = gameObject.activeInHierarchy;
			Vector3 worldPosition = position;
			Quaternion worldRotation = rotation;
			Vector3 worldScale = lossyScale;
			Attach(parent);
			if (worldPositionStays)
			{
				position = worldPosition;
				rotation = worldRotation;
				Vector3 parentScale = parentTransform is null ? Vector3.one : parentTransform.lossyScale;
				localScaleValue = new Vector3(Divide(worldScale.x, parentScale.x), Divide(worldScale.y, parentScale.y), Divide(worldScale.z, parentScale.z));
			}
			bool isActive = gameObject.activeInHierarchy;
			if (wasActive != isActive && !gameObject.isAsset && !gameObject.isDestroyed)
			{
				EngineLoop.ActiveChanged(gameObject, isActive);
			}
		}

		/// Links to the parent without touching local values or sending messages.
		internal void Attach(Transform parent)
		{
			if (parentTransform is not null)
			{
				parentTransform.children.Remove(this);
			}
			parentTransform = parent;
			if (parent is not null)
			{
				parent.children.Add(this);
			}
		}

		internal Vector3 LocalToWorld(Vector3 point)
		{
			Vector3 inParent = localPositionValue + localRotationValue * Vector3.Scale(localScaleValue, point);
			return parentTransform is null ? inParent : parentTransform.LocalToWorld(inParent);
		}

		internal Vector3 WorldToLocal(Vector3 point)
		{
			Vector3 inParent = parentTransform is null ? point : parentTransform.WorldToLocal(point);
			Vector3 unrotated = Quaternion.Inverse(localRotationValue) * (inParent - localPositionValue);
			return new Vector3(Divide(unrotated.x, localScaleValue.x), Divide(unrotated.y, localScaleValue.y), Divide(unrotated.z, localScaleValue.z));
		}

		private static float Divide(float value, float scale)
		{
			return scale == 0f ? 0f : value / scale;
		}
	}
}

// A plain stand-in for the Unity engine, for running the scripts on .NET: the base of every engine
// object, with destruction, finding and instantiation.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	/// The base of everything the engine keeps. A destroyed object compares equal to null and tests false.
	public class Object
	{
		/// Set when the object is destroyed (at the end of the frame of Destroy).
		internal bool isDestroyed;

		private string objectName = "";

		public string name
		{
			get { return GetName(); }
			set { SetName(value); }
		}

		internal virtual string GetName()
		{
			return objectName;
		}

		internal virtual void SetName(string value)
		{
			objectName = value;
		}

		/// False for null and for a destroyed object.
		public static implicit operator bool(Object exists)
		{
			return !ReferenceEquals(exists, null) && !exists.isDestroyed;
		}

		public static bool operator ==(Object x, Object y)
		{
			return CompareObjects(x, y);
		}

		public static bool operator !=(Object x, Object y)
		{
			return !CompareObjects(x, y);
		}

		/// A null reference equals a destroyed object; two objects are equal only when they are the same one.
		private static bool CompareObjects(Object x, Object y)
		{
			bool xNull = ReferenceEquals(x, null);
			bool yNull = ReferenceEquals(y, null);
			if (xNull && yNull)
			{
				return true;
			}
			if (yNull)
			{
				return x.isDestroyed;
			}
			if (xNull)
			{
				return y.isDestroyed;
			}
			return ReferenceEquals(x, y);
		}

		public override bool Equals(object other)
		{
			Object otherObject = other as Object;
			if (otherObject == null && other != null && !(other is Object))
			{
				return false;
			}
			return CompareObjects(this, otherObject);
		}

		public override int GetHashCode()
		{
			return RuntimeHelpers.GetHashCode(this);
		}

		/// Destroys a GameObject (with its children) or a component at the end of the frame.
		public static void Destroy(Object obj)
		{
			if (ReferenceEquals(obj, null))
			{
				return;
			}
			EngineLoop.QueueDestroy(obj);
		}

		/// Keeps the object's root GameObject when a scene is loaded.
		public static void DontDestroyOnLoad(Object target)
		{
			GameObject gameObject = target as GameObject;
			if (target is Component)
			{
				gameObject = ((Component)target).gameObject;
			}
			if (gameObject == null)
			{
				return;
			}
			gameObject.transform.root.gameObject.dontDestroyOnLoad = true;
		}

		/// The first object of the type on an active GameObject of the scene, or null.
		public static T FindObjectOfType<T>() where T : Object
		{
			foreach (Object found in EngineLoop.FindActive(typeof(T)))
			{
				return (T)found;
			}
			return null;
		}

		public static Object FindObjectOfType(Type type)
		{
			foreach (Object found in EngineLoop.FindActive(type))
			{
				return found;
			}
			return null;
		}

		/// Every object of the type on active GameObjects of the scene.
		public static T[] FindObjectsOfType<T>() where T : Object
		{
			List<T> found = new List<T>();
			foreach (Object item in EngineLoop.FindActive(typeof(T)))
			{
				found.Add((T)item);
			}
			return found.ToArray();
		}

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			return Clone(original, position, rotation, null);
		}

		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
		{
			return (T)Clone(original, position, rotation, null);
		}

		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
		{
			return (T)Clone(original, position, rotation, parent);
		}

		// -------------------------------------------------------------------------------------
		// instantiation
		// -------------------------------------------------------------------------------------

		private static readonly Assembly engineAssembly = typeof(Object).Assembly;

		/// Copies the original's whole GameObject hierarchy (a component's: then returns the copy's
		/// component), places the root at the world position and rotation under the parent, and runs
		/// Awake/OnEnable on the active copies.
		private static Object Clone(Object original, Vector3 position, Quaternion rotation, Transform parent)
		{
			if (!original)
			{
				throw new ArgumentException("Instantiate: the original is null or destroyed.");
			}
			GameObject sourceRoot = original as GameObject;
			if (original is Component)
			{
				sourceRoot = ((Component)original).gameObject;
			}
			if (sourceRoot == null)
			{
				return (Object)original.MemberwiseClone();
			}

			Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
			List<Component> sourceComponents = new List<Component>();
			List<Component> copiedComponents = new List<Component>();
			GameObject root;
			// No Awake while the copies are blank.
			EngineLoop.buildDepth++;
			try
			{
				root = CopyGameObject(sourceRoot, null, map, sourceComponents, copiedComponents);
				for (int i = 0; i < sourceComponents.Count; i++)
				{
					CopyFields(sourceComponents[i], copiedComponents[i], map);
				}
				if (parent is not null)
				{
					root.transform.Attach(parent);
				}
				root.transform.position = position;
				root.transform.rotation = rotation;
			}
			finally
			{
				EngineLoop.buildDepth--;
			}

			EngineLoop.FlushAwake(copiedComponents);
			return map[original];
		}

		/// Creates the copy of one GameObject and its children (objects, transforms and blank components).
		private static GameObject CopyGameObject(GameObject source, Transform parent, Dictionary<Object, Object> map,
			List<Component> sourceComponents, List<Component> copiedComponents)
		{
			GameObject copy = new GameObject(source.name);
			copy.activeSelfValue = source.activeSelfValue;
			copy.tag = source.tag;
			map[source] = copy;
			if (parent is not null)
			{
				copy.transform.Attach(parent);
			}
			copy.transform.localPosition = source.transform.localPosition;
			copy.transform.localRotation = source.transform.localRotation;
			copy.transform.localScale = source.transform.localScale;
			map[source.transform] = copy.transform;

			foreach (Component component in source.components)
			{
				if (component is Transform)
				{
					continue;
				}
				Component copiedComponent = (Component)Activator.CreateInstance(component.GetType(), true);
				copy.AttachComponent(copiedComponent);
				map[component] = copiedComponent;
				sourceComponents.Add(component);
				copiedComponents.Add(copiedComponent);
			}

			foreach (Transform child in source.transform.children)
			{
				CopyGameObject(child.gameObject, copy.transform, map, sourceComponents, copiedComponents);
			}
			return copy;
		}

		/// Engine component types copy all their fields; script types copy their serialized fields.
		private static void CopyFields(Component source, Component copy, Dictionary<Object, Object> map)
		{
			for (Type type = source.GetType(); type != typeof(Object); type = type.BaseType)
			{
				if (type == typeof(Component) || type == typeof(MonoBehaviour) || type == typeof(Transform))
				{
					continue;
				}
				if (type == typeof(Behaviour))
				{
					((Behaviour)copy).enabledSelf = ((Behaviour)source).enabledSelf;
					continue;
				}
				bool engineType = type.Assembly == engineAssembly;
				foreach (FieldInfo field in type.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
				{
					if (engineType || IsSerialized(field))
					{
						field.SetValue(copy, CopyValue(field.GetValue(source), engineType, map));
					}
				}
			}
		}

		/// Unity's rule: public, not [NonSerialized], not readonly, of a serializable type.
		private static bool IsSerialized(FieldInfo field)
		{
			if (field.IsInitOnly || field.IsLiteral || field.IsDefined(typeof(NonSerializedAttribute), false))
			{
				return false;
			}
			if (!field.IsPublic)
			{
				return false;
			}
			return IsSerializableType(field.FieldType, true);
		}

		private static bool IsSerializableType(Type type, bool collectionAllowed)
		{
			if (type.IsPrimitive || type.IsEnum || type == typeof(string) || typeof(Object).IsAssignableFrom(type))
			{
				return true;
			}
			if (typeof(Delegate).IsAssignableFrom(type) || type.IsInterface || type.IsAbstract)
			{
				return false;
			}
			if (type.IsArray)
			{
				return collectionAllowed && type.GetArrayRank() == 1 && IsSerializableType(type.GetElementType(), false);
			}
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
			{
				return collectionAllowed && IsSerializableType(type.GetGenericArguments()[0], false);
			}
			if (type.Assembly == engineAssembly)
			{
				return true;
			}
			if (type.Namespace != null && (type.Namespace == "System" || type.Namespace.StartsWith("System.")))
			{
				return false;
			}
			return type.IsDefined(typeof(SerializableAttribute), false);
		}

		/// A field value for the copy: references into the copied hierarchy are remapped, lists and
		/// arrays are new collections, serializable plain objects are deep copies.
		private static object CopyValue(object value, bool engineType, Dictionary<Object, Object> map)
		{
			if (value == null || value is string)
			{
				return value;
			}
			Object unityObject = value as Object;
			if (!ReferenceEquals(unityObject, null))
			{
				Object mapped;
				return map.TryGetValue(unityObject, out mapped) ? mapped : unityObject;
			}
			Type type = value.GetType();
			if (type.IsPrimitive || type.IsEnum)
			{
				return value;
			}
			if (value is Delegate)
			{
				return engineType ? RemapDelegate((Delegate)value, map) : value;
			}
			if (value is Array)
			{
				Array source = (Array)value;
				if (source.Rank != 1)
				{
					return source.Clone();
				}
				Array array = Array.CreateInstance(type.GetElementType(), source.Length);
				for (int i = 0; i < source.Length; i++)
				{
					array.SetValue(CopyValue(source.GetValue(i), engineType, map), i);
				}
				return array;
			}
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
			{
				IList list = (IList)Activator.CreateInstance(type);
				foreach (object item in (IList)value)
				{
					list.Add(CopyValue(item, engineType, map));
				}
				return list;
			}
			if (type.Assembly == engineAssembly)
			{
				return type.IsValueType ? value : CopyAllFields(value, map);
			}
			if (engineType)
			{
				if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Dictionary<,>))
				{
					Type dictionaryInterface = typeof(IDictionary<,>).MakeGenericType(type.GetGenericArguments());
					return type.GetConstructor(new Type[] { dictionaryInterface }).Invoke(new object[] { value });
				}
				if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(HashSet<>))
				{
					Type enumerable = typeof(IEnumerable<>).MakeGenericType(type.GetGenericArguments());
					return type.GetConstructor(new Type[] { enumerable }).Invoke(new object[] { value });
				}
				return value;
			}
			if (!IsSerializableType(type, false))
			{
				return value;
			}
			object copy = type.IsValueType || type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null
				? RuntimeHelpers.GetUninitializedObject(type)
				: Activator.CreateInstance(type, true);
			for (Type declaring = type; declaring != null && declaring != typeof(object) && declaring != typeof(ValueType); declaring = declaring.BaseType)
			{
				foreach (FieldInfo field in declaring.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
				{
					if (IsSerialized(field))
					{
						field.SetValue(copy, CopyValue(field.GetValue(value), false, map));
					}
				}
			}
			return copy;
		}

		/// A copy of a plain engine object (an event, a style) with all its fields copied.
		private static object CopyAllFields(object value, Dictionary<Object, Object> map)
		{
			Type type = value.GetType();
			object copy = RuntimeHelpers.GetUninitializedObject(type);
			for (Type declaring = type; declaring != null && declaring != typeof(object); declaring = declaring.BaseType)
			{
				foreach (FieldInfo field in declaring.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
				{
					field.SetValue(copy, CopyValue(field.GetValue(value), true, map));
				}
			}
			return copy;
		}

		/// A listener on an object of the copied hierarchy calls the same method on its copy.
		private static Delegate RemapDelegate(Delegate value, Dictionary<Object, Object> map)
		{
			Delegate result = null;
			foreach (Delegate part in value.GetInvocationList())
			{
				Delegate mappedPart = part;
				Object target = part.Target as Object;
				Object mapped;
				if (!ReferenceEquals(target, null) && map.TryGetValue(target, out mapped))
				{
					mappedPart = Delegate.CreateDelegate(part.GetType(), mapped, part.Method);
				}
				result = Delegate.Combine(result, mappedPart);
			}
			return result;
		}
	}
}

// A plain stand-in for the Unity engine, for running the scripts on .NET: the player loop that the
// host calls once a frame, the scene's objects and the messages sent to scripts.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	/// Runs frames: pending Awake/OnEnable, Start, mouse messages, Update, LateUpdate, OnGUI, then the
	/// Destroys of the frame and a pending scene load.
	public static class EngineLoop
	{
		/// What Time.deltaTime returns.
		public static float deltaTime = 1f / 60f;

		/// Frames run since the start (or the last Reset).
		public static int frameCount { get; private set; }

		/// Exceptions thrown by messages to scripts (logged, and the frame goes on, as in Unity).
		public static readonly List<Exception> exceptions = new List<Exception>();

		internal static bool inFrame;
		/// Above zero while a scene builder or Instantiate builds objects: no Awake yet.
		internal static int buildDepth;
		/// Above zero while a flush runs: Awake at once for objects added meanwhile.
		private static int flushDepth;

		/// Live GameObjects and components of the scene (prefab assets excluded), in creation order.
		internal static readonly List<GameObject> sceneObjects = new List<GameObject>();
		internal static readonly List<Component> sceneComponents = new List<Component>();
		/// The scripts among them.
		private static readonly List<Component> sceneScripts = new List<Component>();
		private static readonly List<Component> pendingAwake = new List<Component>();
		private static readonly List<Object> destroyQueue = new List<Object>();
		private static int? pendingScene;
		private static int sequence;

		private static GameObject mouseDownObject;
		private static GameObject lastMouseObject;

		private enum Message
		{
			Awake,
			OnEnable,
			OnDisable,
			Start,
			Update,
			LateUpdate,
			OnGUI,
			OnDestroy,
			OnMouseDown,
			OnMouseDrag,
			OnMouseUp,
			OnMouseEnter,
			OnMouseExit
		}

		private static readonly string[] messageNames = Enum.GetNames(typeof(Message));
		private static readonly Dictionary<Type, MethodInfo[]> messageMethods = new Dictionary<Type, MethodInfo[]>();

		/// Runs one frame.
		public static void RunFrame()
		{
			inFrame = true;
			try
			{
				frameCount++;
				FlushPending();

				Component[] components = sceneScripts.ToArray();
				foreach (Component component in components)
				{
					if (!component.started && component.awoken && !component.isDestroyed &&
						((Behaviour)component).isActiveAndEnabled)
					{
						component.started = true;
						Send(component, Message.Start);
					}
				}
				SendMouseEvents();
				SendToStarted(components, Message.Update);
				SendToStarted(sceneScripts.ToArray(), Message.LateUpdate);
				GUILayout.frameLabels.Clear();
				SendToStarted(sceneScripts.ToArray(), Message.OnGUI);

				ProcessDestroyQueue();
				if (pendingScene.HasValue)
				{
					int scene = pendingScene.Value;
					pendingScene = null;
					LoadSceneNow(scene);
				}
			}
			finally
			{
				Input.EndFrame();
				inFrame = false;
			}
		}

		/// Drops every scene object, prefab, registered scene, input state and PlayerPrefs cache, and
		/// sets the clock, screen and frame count back to their defaults.
		public static void Reset()
		{
			foreach (GameObject gameObject in sceneObjects)
			{
				MarkDestroyed(gameObject);
			}
			foreach (GameObject prefab in Resources.prefabs.Values)
			{
				foreach (GameObject gameObject in Hierarchy(prefab))
				{
					MarkDestroyed(gameObject);
				}
			}
			sceneObjects.Clear();
			sceneComponents.Clear();
			sceneScripts.Clear();
			pendingAwake.Clear();
			destroyQueue.Clear();
			exceptions.Clear();
			pendingScene = null;
			inFrame = false;
			buildDepth = 0;
			flushDepth = 0;
			frameCount = 0;
			deltaTime = 1f / 60f;
			mouseDownObject = null;
			lastMouseObject = null;
			GUILayout.frameLabels.Clear();
			Input.ResetState();
			PlayerPrefs.ResetCache();
			Resources.ResetState();
			SceneManager.ResetState();
			Screen.ResetState();
			Application.ResetState();
		}

		// -------------------------------------------------------------------------------------
		// objects and activation
		// -------------------------------------------------------------------------------------

		private static bool AwakeNow
		{
			get { return (inFrame || flushDepth > 0) && buildDepth == 0; }
		}

		internal static void AddGameObject(GameObject gameObject)
		{
			sceneObjects.Add(gameObject);
		}

		internal static void RegisterComponent(Component component)
		{
			component.order = ++sequence;
			if (component.gameObject.isAsset)
			{
				return;
			}
			sceneComponents.Add(component);
			if (!(component is MonoBehaviour))
			{
				// Engine components get no messages: nothing to wait for.
				component.awoken = true;
				return;
			}
			sceneScripts.Add(component);
			pendingAwake.Add(component);
			if (AwakeNow)
			{
				Activate(component);
			}
		}

		/// Awake (once) and OnEnable for a component of an active object.
		private static void Activate(Component component)
		{
			if (component.isDestroyed || component.gameObject.isAsset || !component.gameObject.activeInHierarchy)
			{
				return;
			}
			if (!component.awoken)
			{
				component.awoken = true;
				Send(component, Message.Awake);
			}
			Behaviour behaviour = component as Behaviour;
			if (behaviour != null && behaviour.enabledSelf && !component.enableSent && !component.isDestroyed &&
				component.gameObject.activeInHierarchy)
			{
				component.enableSent = true;
				Send(component, Message.OnEnable);
			}
		}

		private static void Deactivate(Component component)
		{
			if (component.enableSent)
			{
				component.enableSent = false;
				Send(component, Message.OnDisable);
			}
		}

		/// Awake/OnEnable for every pending component whose object is active.
		internal static void FlushPending()
		{
			FlushAwake(pendingAwake.ToArray());
		}

		internal static void FlushAwake(IEnumerable<Component> components)
		{
			flushDepth++;
			try
			{
				foreach (Component component in components)
				{
					if (!component.awoken)
					{
						Activate(component);
					}
				}
			}
			finally
			{
				flushDepth--;
			}
			pendingAwake.RemoveAll(c => c.awoken || c.isDestroyed);
		}

		/// The object's activeInHierarchy changed: its components and its active children follow.
		internal static void ActiveChanged(GameObject gameObject, bool active)
		{
			foreach (Component component in gameObject.components.ToArray())
			{
				if (!active)
				{
					Deactivate(component);
				}
				else if (component.awoken || AwakeNow)
				{
					Activate(component);
				}
			}
			foreach (Transform child in gameObject.transform.children.ToArray())
			{
				if (child.gameObject.activeSelfValue)
				{
					ActiveChanged(child.gameObject, active);
				}
			}
		}

		internal static void EnabledChanged(Behaviour behaviour)
		{
			if (behaviour.gameObject.isAsset || behaviour.isDestroyed)
			{
				return;
			}
			if (!behaviour.enabledSelf)
			{
				Deactivate(behaviour);
			}
			else if (behaviour.awoken || AwakeNow)
			{
				Activate(behaviour);
			}
		}

		/// Takes a hierarchy out of the scene as an asset.
		internal static void MakeAsset(GameObject root)
		{
			root.transform.Attach(null);
			foreach (GameObject gameObject in Hierarchy(root))
			{
				gameObject.isAsset = true;
				sceneObjects.Remove(gameObject);
				foreach (Component component in gameObject.components)
				{
					sceneComponents.Remove(component);
					sceneScripts.Remove(component);
					pendingAwake.Remove(component);
				}
			}
		}

		/// Active objects (or components on active objects) of the type, in creation order.
		internal static IEnumerable<Object> FindActive(Type type)
		{
			if (type.IsAssignableFrom(typeof(GameObject)))
			{
				foreach (GameObject gameObject in sceneObjects.ToArray())
				{
					if (!gameObject.isDestroyed && gameObject.activeInHierarchy)
					{
						yield return gameObject;
					}
				}
			}
			foreach (Component component in sceneComponents.ToArray())
			{
				if (type.IsInstanceOfType(component) && !component.isDestroyed && component.gameObject.activeInHierarchy)
				{
					yield return component;
				}
			}
		}

		/// The object and all below it, parents first.
		private static List<GameObject> Hierarchy(GameObject root)
		{
			List<GameObject> all = new List<GameObject>();
			all.Add(root);
			for (int i = 0; i < all.Count; i++)
			{
				foreach (Transform child in all[i].transform.children)
				{
					all.Add(child.gameObject);
				}
			}
			return all;
		}

		// -------------------------------------------------------------------------------------
		// destruction and scenes
		// -------------------------------------------------------------------------------------

		internal static void QueueDestroy(Object obj)
		{
			destroyQueue.Add(obj);
		}

		private static void ProcessDestroyQueue()
		{
			while (destroyQueue.Count > 0)
			{
				Object[] batch = destroyQueue.ToArray();
				destroyQueue.Clear();
				foreach (Object obj in batch)
				{
					DestroyNow(obj);
				}
			}
			RemoveDestroyed();
		}

		/// OnDisable, then OnDestroy (for awoken components), then the object is gone.
		private static void DestroyNow(Object obj)
		{
			if (obj.isDestroyed)
			{
				return;
			}
			GameObject gameObject = obj as GameObject;
			Component component = obj as Component;
			if (gameObject != null)
			{
				if (gameObject.isAsset)
				{
					return;
				}
				List<GameObject> all = Hierarchy(gameObject);
				foreach (GameObject item in all)
				{
					foreach (Component part in item.components.ToArray())
					{
						Deactivate(part);
					}
				}
				foreach (GameObject item in all)
				{
					foreach (Component part in item.components.ToArray())
					{
						if (part.awoken)
						{
							Send(part, Message.OnDestroy);
						}
					}
				}
				gameObject.transform.Attach(null);
				foreach (GameObject item in all)
				{
					MarkDestroyed(item);
				}
			}
			else if (component != null)
			{
				if (component is Transform || component.gameObject.isAsset)
				{
					return;
				}
				Deactivate(component);
				if (component.awoken)
				{
					Send(component, Message.OnDestroy);
				}
				component.isDestroyed = true;
				component.gameObject.components.Remove(component);
			}
			else
			{
				obj.isDestroyed = true;
			}
		}

		private static void MarkDestroyed(GameObject gameObject)
		{
			gameObject.isDestroyed = true;
			foreach (Component component in gameObject.components)
			{
				component.isDestroyed = true;
			}
		}

		private static void RemoveDestroyed()
		{
			sceneObjects.RemoveAll(g => g.isDestroyed);
			sceneComponents.RemoveAll(c => c.isDestroyed);
			sceneScripts.RemoveAll(c => c.isDestroyed);
			pendingAwake.RemoveAll(c => c.isDestroyed);
		}

		/// Inside a frame the load happens at the end of it.
		internal static void LoadScene(int buildIndex)
		{
			if (inFrame)
			{
				pendingScene = buildIndex;
			}
			else
			{
				LoadSceneNow(buildIndex);
			}
		}

		/// Destroys the scene's objects (not those kept by DontDestroyOnLoad), runs the scene's builder,
		/// then Awake/OnEnable for what it made.
		private static void LoadSceneNow(int buildIndex)
		{
			Action builder;
			if (!SceneManager.builders.TryGetValue(buildIndex, out builder))
			{
				Debug.LogError("LoadScene: no scene registered under build index " + buildIndex);
				return;
			}
			foreach (GameObject gameObject in sceneObjects.ToArray())
			{
				if (!gameObject.isDestroyed && gameObject.transform.parentTransform is null && !gameObject.dontDestroyOnLoad)
				{
					DestroyNow(gameObject);
				}
			}
			RemoveDestroyed();
			mouseDownObject = null;
			lastMouseObject = null;
			buildDepth++;
			try
			{
				builder();
			}
			finally
			{
				buildDepth--;
			}
			FlushPending();
		}

		// -------------------------------------------------------------------------------------
		// messages
		// -------------------------------------------------------------------------------------

		private static void SendToStarted(Component[] components, Message message)
		{
			foreach (Component component in components)
			{
				if (component.started && !component.isDestroyed && ((Behaviour)component).isActiveAndEnabled)
				{
					Send(component, message);
				}
			}
		}

		/// Calls the script's method of the message's name (public or not, no parameters), if it has one.
		private static void Send(Component component, Message message)
		{
			if (!(component is MonoBehaviour))
			{
				return;
			}
			MethodInfo method = MethodsOf(component.GetType())[(int)message];
			if (method == null)
			{
				return;
			}
			try
			{
				method.Invoke(component, null);
			}
			catch (TargetInvocationException e)
			{
				exceptions.Add(e.InnerException);
				Debug.LogException(e.InnerException);
			}
		}

		private static MethodInfo[] MethodsOf(Type type)
		{
			MethodInfo[] methods;
			if (messageMethods.TryGetValue(type, out methods))
			{
				return methods;
			}
			methods = new MethodInfo[messageNames.Length];
			for (int i = 0; i < messageNames.Length; i++)
			{
				for (Type declaring = type; declaring != null && declaring != typeof(MonoBehaviour); declaring = declaring.BaseType)
				{
					MethodInfo method = declaring.GetMethod(messageNames[i],
						BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,
						null, Type.EmptyTypes, null);
					if (method != null)
					{
						methods[i] = method;
						break;
					}
				}
			}
			messageMethods[type] = methods;
			return methods;
		}

		/// As Unity: Down to the object under the mouse, Drag to it each frame while held, Up to it on
		/// release; Enter/Exit when the object under the mouse changes.
		private static void SendMouseEvents()
		{
			GameObject hit = ObjectUnderMouse();
			if (Input.GetMouseButtonDown(0))
			{
				if (hit)
				{
					mouseDownObject = hit;
					SendToObject(hit, Message.OnMouseDown);
				}
			}
			else if (Input.GetMouseButtonUp(0))
			{
				if (mouseDownObject)
				{
					SendToObject(mouseDownObject, Message.OnMouseUp);
				}
				mouseDownObject = null;
			}
			else if (Input.GetMouseButton(0) && mouseDownObject)
			{
				SendToObject(mouseDownObject, Message.OnMouseDrag);
			}

			if (hit != lastMouseObject)
			{
				if (lastMouseObject)
				{
					SendToObject(lastMouseObject, Message.OnMouseExit);
				}
				if (hit)
				{
					SendToObject(hit, Message.OnMouseEnter);
				}
			}
			lastMouseObject = hit;
		}

		/// The object of the front-most collider under the mouse as Camera.main sees it.
		private static GameObject ObjectUnderMouse()
		{
			Camera camera = Camera.main;
			if (!camera)
			{
				return null;
			}
			Vector3 mouse = Input.mousePosition;
			if (mouse.x < 0 || mouse.y < 0 || mouse.x >= camera.pixelWidth || mouse.y >= camera.pixelHeight)
			{
				return null;
			}
			Vector3 origin = camera.ScreenToWorldPoint(new Vector3(mouse.x, mouse.y, 0f));
			Ray ray = new Ray(origin, camera.transform.rotation * Vector3.forward);
			RaycastHit[] hits = Physics.RaycastAll(ray, float.PositiveInfinity);
			RaycastHit best = default(RaycastHit);
			bool found = false;
			foreach (RaycastHit candidate in hits)
			{
				// On equal distance the later-made collider is taken as the one on top.
				if (!found || candidate.distance < best.distance ||
					(candidate.distance == best.distance && candidate.collider.order > best.collider.order))
				{
					best = candidate;
					found = true;
				}
			}
			return found ? best.collider.gameObject : null;
		}

		/// As SendMessage: every script on the object (enabled or not) while the object is active.
		private static void SendToObject(GameObject gameObject, Message message)
		{
			if (!gameObject.activeInHierarchy)
			{
				return;
			}
			foreach (Component component in gameObject.components.ToArray())
			{
				if (!component.isDestroyed)
				{
					Send(component, message);
				}
			}
		}
	}
}

// A plain stand-in for the Unity engine, for running the scripts on .NET: input that the host sets
// for each frame.
using System.Collections.Generic;

namespace UnityEngine
{
	/// Keys and mouse buttons held this frame, compared with the previous frame for Down/Up.
	public class Input
	{
		private static readonly HashSet<KeyCode> keys = new HashSet<KeyCode>();
		private static readonly HashSet<KeyCode> previousKeys = new HashSet<KeyCode>();
		private static Vector3 mouse = Vector3.zero;

		/// The mouse position in screen pixels (0,0 at the bottom left).
		public static Vector3 mousePosition
		{
			get { return mouse; }
		}

		/// A desktop reports no device orientation.
		public static DeviceOrientation deviceOrientation
		{
			get { return DeviceOrientation.Unknown; }
		}

		public static bool GetKey(KeyCode key)
		{
			return keys.Contains(key);
		}

		/// Held this frame and not the previous one.
		public static bool GetKeyDown(KeyCode key)
		{
			return keys.Contains(key) && !previousKeys.Contains(key);
		}

		/// Held the previous frame and not this one.
		public static bool GetKeyUp(KeyCode key)
		{
			return !keys.Contains(key) && previousKeys.Contains(key);
		}

		public static bool GetMouseButton(int button)
		{
			return GetKey(KeyCode.Mouse0 + button);
		}

		public static bool GetMouseButtonDown(int button)
		{
			return GetKeyDown(KeyCode.Mouse0 + button);
		}

		public static bool GetMouseButtonUp(int button)
		{
			return GetKeyUp(KeyCode.Mouse0 + button);
		}

		/// Host: the mouse position for the next frames.
		public static void SetMousePosition(Vector3 screenPos)
		{
			mouse = screenPos;
		}

		/// Host: presses or releases a mouse button (0 left, 1 right).
		public static void SetMouseButton(int button, bool pressed)
		{
			SetKey(KeyCode.Mouse0 + button, pressed);
		}

		/// Host: presses or releases a key.
		public static void SetKey(KeyCode key, bool pressed)
		{
			if (pressed)
			{
				keys.Add(key);
			}
			else
			{
				keys.Remove(key);
			}
		}

		/// This frame's state becomes the previous frame's.
		internal static void EndFrame()
		{
			previousKeys.Clear();
			previousKeys.UnionWith(keys);
		}

		internal static void ResetState()
		{
			keys.Clear();
			previousKeys.Clear();
			mouse = Vector3.zero;
		}
	}

	/// Keys and mouse buttons; Mouse1 follows Mouse0, as Mouse0 + button is a button's code.
	public enum KeyCode
	{
		Escape,
		A,
		D,
		E,
		F,
		Q,
		R,
		S,
		W,
		X,
		Mouse0,
		Mouse1
	}

	/// How the device is held.
	public enum DeviceOrientation
	{
		Unknown,
		LandscapeRight
	}
}

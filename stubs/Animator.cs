// A plain stand-in for the Unity engine: the animator. No animation runs; the parameters are kept.
using System.Collections.Generic;

namespace UnityEngine
{
	/// Keeps an animator's bool and trigger parameters.
	public class Animator : Behaviour
	{
		private readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();
		private readonly HashSet<string> triggers = new HashSet<string>();

		public void SetBool(string name, bool value)
		{
			bools[name] = value;
		}

		/// False for a bool never set.
		public bool GetBool(string name)
		{
			bool value;
			return bools.TryGetValue(name, out value) && value;
		}

		/// Sets a trigger; it stays set until GetTrigger reads it.
		public void SetTrigger(string name)
		{
			triggers.Add(name);
		}

		/// Whether the trigger was set; reading it consumes it, as a transition would.
		public bool GetTrigger(string name)
		{
			return triggers.Remove(name);
		}
	}
}

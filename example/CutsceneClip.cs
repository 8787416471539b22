using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

/// <summary>
/// Stands in for a cutscene's animation clip: from the moment the cutscene is created, fires the
/// clip's animation events at their times, each calling the public method of that name on the
/// object's scripts with the event's parameter, as Unity's Animator does.
/// </summary>
public class CutsceneClip : MonoBehaviour
{
	[Serializable]
	public class ClipEvent
	{
		public float time;
		public string functionName;
		public string parameter;
	}

	public List<ClipEvent> events = new List<ClipEvent>();
	private float time;
	private int nextEvent;

	public void Add(float eventTime, string functionName, string parameter = null)
	{
		events.Add(new ClipEvent { time = eventTime, functionName = functionName, parameter = parameter });
	}

	void Update()
	{
		time += Time.deltaTime;
		while (nextEvent < events.Count && events[nextEvent].time <= time)
		{
			Fire(events[nextEvent++]);
		}
	}

	private void Fire(ClipEvent clipEvent)
	{
		foreach (MonoBehaviour script in GetComponents<MonoBehaviour>())
		{
			MethodInfo method = script.GetType().GetMethod(clipEvent.functionName, BindingFlags.Instance | BindingFlags.Public);
			if (method == null)
			{
				continue;
			}
			ParameterInfo[] parameters = method.GetParameters();
			object[] arguments = new object[parameters.Length];
			if (parameters.Length == 1)
			{
				arguments[0] = parameters[0].ParameterType == typeof(int) ? (object)int.Parse(clipEvent.parameter) : clipEvent.parameter;
			}
			method.Invoke(script, arguments);
		}
	}
}

// A plain stand-in for the Unity engine: its UI components and events. Nothing is drawn; the values
// that are set are kept, and buttons and sliders call their listeners.
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.Events
{
	/// A listener without arguments.
	public delegate void UnityAction();

	/// A listener with one argument.
	public delegate void UnityAction<T0>(T0 arg0);

	/// An event without arguments whose listeners are called in the order they were added.
	public class UnityEvent
	{
		private readonly List<UnityAction> listeners = new List<UnityAction>();

		public void AddListener(UnityAction call)
		{
			listeners.Add(call);
		}

		public void Invoke()
		{
			foreach (UnityAction call in listeners.ToArray())
			{
				call();
			}
		}
	}

	/// An event with one argument whose listeners are called in the order they were added.
	public class UnityEvent<T0>
	{
		private readonly List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();

		public void AddListener(UnityAction<T0> call)
		{
			listeners.Add(call);
		}

		public void Invoke(T0 arg0)
		{
			foreach (UnityAction<T0> call in listeners.ToArray())
			{
				call(arg0);
			}
		}
	}
}

namespace UnityEngine.UI
{
	/// A drawn UI element: its colour and material.
	public abstract class Graphic : Behaviour
	{
		private Material currentMaterial;

		public virtual Color color { get; set; }

		/// The material set, or a blank one.
		public virtual Material material
		{
			get
			{
				if (currentMaterial == null)
				{
					currentMaterial = new Material((Shader)null);
				}
				return currentMaterial;
			}
			set
			{
				currentMaterial = value;
			}
		}
	}

	/// A UI text.
	public class Text : Graphic
	{
		public virtual string text { get; set; } = "";
	}

	/// A UI image.
	public class Image : Graphic
	{
		public Sprite sprite { get; set; }
		public float fillAmount { get; set; }
	}

	/// A UI element that the player can use when interactable.
	public class Selectable : Behaviour
	{
		public bool interactable { get; set; } = true;
	}

	/// A button: the host clicks it through onClick.
	public class Button : Selectable
	{
		/// The event of a click.
		public class ButtonClickedEvent : UnityEvent
		{
		}

		public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
	}

	/// A slider whose value changes call onValueChanged.
	public class Slider : Selectable
	{
		/// The event of a value change.
		public class SliderEvent : UnityEvent<float>
		{
		}

		private float currentValue;

		public SliderEvent onValueChanged { get; set; } = new SliderEvent();

		/// Setting a different value calls onValueChanged with it.
		public virtual float value
		{
			get
			{
				return currentValue;
			}
			set
			{
				if (currentValue != value)
				{
					currentValue = value;
					onValueChanged.Invoke(value);
				}
			}
		}
	}
}

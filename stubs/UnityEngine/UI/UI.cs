// Stand-in for Unity's UI (UnityEngine.UI, UnityEngine.Events, UnityEngine.EventSystems): Text, Image, Button,
// InputField, their events and the pointer handlers. Nothing is drawn; the host clicks and types through them.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
	public class UnityEvent
	{
		List<Action> listeners = new List<Action>();

		public void AddListener(Action call) { listeners.Add(call); }

		public void Invoke() { foreach (Action a in listeners.ToArray()) a(); }
	}

	public class UnityEvent<T0>
	{
		List<Action<T0>> listeners = new List<Action<T0>>();

		public void AddListener(Action<T0> call) { listeners.Add(call); }

		public void Invoke(T0 arg) { foreach (Action<T0> a in listeners.ToArray()) a(arg); }
	}
}

namespace UnityEngine.UI
{
	using UnityEngine.Events;

	public class Text : MonoBehaviour
	{
		public string text { get; set; } = string.Empty;
	}

	public class Image : MonoBehaviour
	{
		public Sprite sprite;
		public Color color = Color.white;
	}

	public class Button : MonoBehaviour
	{
		public bool interactable = true;
		public UnityEvent onClick = new UnityEvent();
	}

	public class InputField : MonoBehaviour
	{
		string value = string.Empty;

		public UnityEvent<string> onValueChanged = new UnityEvent<string>();

		// As in Unity, setting the text sends onValueChanged.
		public string text
		{
			get { return value; }
			set
			{
				if (this.value == value)
					return;
				this.value = value;
				onValueChanged.Invoke(value);
			}
		}

		public void Select() { }
	}
}

namespace UnityEngine.EventSystems
{
	public class PointerEventData
	{
		public int pointerId { get; set; }
		public Vector2 position { get; set; }
	}

	public interface IPointerDownHandler
	{
		void OnPointerDown(PointerEventData eventData);
	}

	public interface IPointerUpHandler
	{
		void OnPointerUp(PointerEventData eventData);
	}
}

namespace UnityEngine.SceneManagement
{
	/// <summary>Named by the game's using directives only; no scene is loaded here.</summary>
	public class SceneManager { }
}

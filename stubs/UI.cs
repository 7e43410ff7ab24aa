// Stand-in for the Unity engine's UI and events: the widgets hold what they show, and a button's
// onClick runs its listeners when invoked. Nothing is drawn.
namespace UnityEngine.Events {
	public delegate void UnityAction();

	public class UnityEvent {
		UnityAction listeners;

		public void AddListener(UnityAction call) { listeners += call; }
		public void Invoke() { listeners?.Invoke(); }
	}
}

namespace UnityEngine.UI {
	using UnityEngine.Events;

	public class RawImage : Component { public Texture texture; }

	public class Text : Component { public string text; }

	public class Slider : Component { public float value; }

	public class Button : Component { public UnityEvent onClick = new UnityEvent(); }
}

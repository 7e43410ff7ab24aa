// Stand-in for the Unity engine's objects: named objects, GameObjects with their components and a
// Transform hierarchy. Plain: there is no scene, renderer or physics; the host sends the messages.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine {
	public class Object {
		public virtual string name { get; set; } = "";

		public static T Instantiate<T>(T original) where T : Object {
			var copy = (T)original.Copy();
			copy.name = original.name + "(Clone)";
			return copy;
		}

		// Takes a GameObject out of the hierarchy at once.
		public static void Destroy(Object obj) {
			// Unity destroys the object or component at the end of the frame, but here a
			// GameObject is only detached and anything else is left as it is.
			var go = obj as GameObject;
			if (go != null) {
				go.transform.parent = null;
			}
		}

		internal virtual Object Copy() {
			return (Object)MemberwiseClone();
		}
	}

	public class Component : Object {
		public GameObject gameObject { get; internal set; }
		public Transform transform { get { return gameObject.transform; } }
		public override string name { get { return gameObject.name; } set { gameObject.name = value; } }

		public T GetComponent<T>() where T : Component {
			return gameObject.GetComponent<T>();
		}
	}

	public class MonoBehaviour : Component { }

	public class GameObject : Object {
		List<Component> components = new List<Component>();
		public Transform transform { get; private set; }
		public bool activeSelf { get; private set; } = true;

		public GameObject() : this("") { }
		public GameObject(string name) {
			this.name = name;
			transform = AddComponent<Transform>();
		}

		public void SetActive(bool value) {
			activeSelf = value;
		}

		public T AddComponent<T>() where T : Component, new() {
			// Unity calls Awake when a MonoBehaviour is added to an active object, but here
			// nothing runs until the host sends the message.
			var component = new T();
			component.gameObject = this;
			components.Add(component);
			return component;
		}

		public T GetComponent<T>() where T : Component {
			foreach (var component in components) {
				if (component is T found) {
					return found;
				}
			}
			return null;
		}

		// Calls the named method, public or not, on each MonoBehaviour that has it: Awake, Start, Update.
		public void SendMessage(string methodName) {
			foreach (var component in components.ToArray()) {
				var method = component.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
				// By default Unity logs an error when there is no receiver, but here nothing
				// happens.
				if (component is MonoBehaviour && method != null) {
					method.Invoke(component, null);
				}
			}
		}

		internal override Object Copy() {
			var copy = (GameObject)base.Copy();
			copy.components = new List<Component>();
			foreach (var component in components) {
				var c = (Component)component.Copy();
				c.gameObject = copy;
				copy.components.Add(c);
			}
			copy.transform = copy.GetComponent<Transform>();
			for (int i = 0; i < transform.childCount; i++) {
				((GameObject)transform.GetChild(i).gameObject.Copy()).transform.parent = copy.transform;
			}
			return copy;
		}
	}

	public class Transform : Component {
		Transform parentTransform;
		List<Transform> children = new List<Transform>();
		public Vector3 localPosition;
		public Quaternion localRotation = Quaternion.identity;
		public Vector3 localScale = Vector3.one;

		public Transform parent {
			get { return parentTransform; }
			// Setting parent in Unity keeps the world position, but here localPosition stays, so
			// the world position shifts to the new parent.
			set {
				if (parentTransform != null) {
					parentTransform.children.Remove(this);
				}
				parentTransform = value;
				if (value != null) {
					value.children.Add(this);
				}
			}
		}

		public int childCount { get { return children.Count; } }

		public Transform GetChild(int index) {
			return children[index];
		}

		// The world position is the parents' positions plus the local one: parents don't rotate or scale it.
		public Vector3 position {
			get { return parent == null ? localPosition : parent.position + localPosition; }
			set { localPosition = parent == null ? value : value - parent.position; }
		}

		public Vector3 localEulerAngles {
			get { return localRotation.eulerAngles; }
			set { localRotation = Quaternion.Euler(value.x, value.y, value.z); }
		}

		public void LookAt(Vector3 worldPosition) {
			localRotation = Quaternion.LookRotation(worldPosition - position);
		}

		internal override Object Copy() {
			var copy = (Transform)base.Copy();
			copy.parentTransform = null;
			copy.children = new List<Transform>();
			return copy;
		}
	}
}

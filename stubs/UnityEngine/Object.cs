// Stand-in for UnityEngine's object model (Object, GameObject, Component, Behaviour, MonoBehaviour,
// ScriptableObject, Transform, RectTransform, Canvas): a plain host that lets the project's
// components run outside the engine. Not Unity: one scene, world positions only, no rendering.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	/// <summary>
	/// A destroyed object compares equal to null and converts to false, as in the engine.
	/// </summary>
	public class Object
	{
		private string ObjectName;
		internal bool Destroyed;

		public virtual string name
		{
			get => ObjectName;
			set => ObjectName = value;
		}

		public static implicit operator bool(Object obj) => !(obj is null) && !obj.Destroyed;

		public static bool operator ==(Object x, Object y)
		{
			bool xNull = !x;
			bool yNull = !y;
			return xNull || yNull ? xNull && yNull : ReferenceEquals(x, y);
		}

		public static bool operator !=(Object x, Object y) => !(x == y);

		public override bool Equals(object other) => other is Object obj ? this == obj : other == null && !this;

		public override int GetHashCode() => base.GetHashCode();

		public override string ToString() => $"{name} ({GetType().FullName})";

		/// <summary>
		/// Copies the original's whole hierarchy under parent, with the serialized fields of every
		/// component; references into the original hierarchy point into the copy.
		/// </summary>
		public static T Instantiate<T>(T original, Transform parent) where T : Object
		{
			var map = new Dictionary<object, object>();
			GameObject source = original as GameObject ?? ((Component)(Object)original).gameObject;
			GameObject copy = Cloning.CloneInactive(source, parent, map);
			copy.SetActive(source.activeSelf);
			return (T)map[original];
		}

		public static void Destroy(Object obj)
		{
			if (obj is GameObject gameObject)
			{
				gameObject.DestroyHierarchy();
			}
			else if (obj is Component component && component)
			{
				StandInHost.Disable(component as Behaviour);
				component.Destroyed = true;
				component.gameObject.Components.Remove(component);
			}
			else if (obj != null)
			{
				obj.Destroyed = true;
			}
		}

		public static T FindObjectOfType<T>() where T : Object
		{
			return FindObjectsOfType<T>().FirstOrDefault();
		}

		public static T[] FindObjectsOfType<T>(bool includeInactive = false) where T : Object
		{
			var found = new List<T>();
			foreach (GameObject gameObject in GameObject.Scene.ToArray())
			{
				if (!includeInactive && !gameObject.activeInHierarchy)
				{
					continue;
				}
				if (gameObject is T t)
				{
					found.Add(t);
				}
				found.AddRange(gameObject.Components.OfType<T>());
			}
			return found.ToArray();
		}
	}

	public class GameObject : Object
	{
		/// <summary>
		/// Every live game object, in creation order: the one scene the host holds.
		/// </summary>
		internal static readonly List<GameObject> Scene = new List<GameObject>();

		internal readonly List<Component> Components = new List<Component>();

		public GameObject(string name, params Type[] components) : this(name, true, components.Contains(typeof(RectTransform)) ? typeof(RectTransform) : typeof(Transform))
		{
			foreach (Type type in components.Where(type => !typeof(Transform).IsAssignableFrom(type)))
			{
				AddComponent(type);
			}
		}

		internal GameObject(string name, bool active, Type transformType)
		{
			this.name = name;
			activeSelf = active;
			transform = (Transform)AddComponentUnchecked(transformType);
			Scene.Add(this);
		}

		public Transform transform { get; }

		public bool activeSelf { get; private set; }

		public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

		public void SetActive(bool value)
		{
			if (activeSelf == value)
			{
				return;
			}
			activeSelf = value;
			StandInHost.Refresh(this);
		}

		public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

		/// <summary>
		/// Adds the components the type requires first; a behaviour on an active object wakes at once.
		/// </summary>
		public Component AddComponent(Type type)
		{
			foreach (RequireComponent require in type.GetCustomAttributes(typeof(RequireComponent), true))
			{
				foreach (Type required in require.Types.Where(required => GetComponent(required) == null))
				{
					AddComponent(required);
				}
			}
			Component component = AddComponentUnchecked(type);
			StandInHost.Refresh(this);
			return component;
		}

		internal Component AddComponentUnchecked(Type type)
		{
			var component = (Component)Activator.CreateInstance(type, true);
			component.gameObject = this;
			Components.Add(component);
			return component;
		}

		public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));

		public Component GetComponent(Type type) => Components.FirstOrDefault(type.IsInstanceOfType);

		public T[] GetComponents<T>() => Components.OfType<T>().ToArray();

		/// <summary>
		/// This object first, then its children depth first; inactive ones only when asked.
		/// </summary>
		public T[] GetComponentsInChildren<T>(bool includeInactive = false)
		{
			var found = new List<T>();
			CollectInChildren(found, includeInactive);
			return found.ToArray();
		}

		private void CollectInChildren<T>(List<T> found, bool includeInactive)
		{
			if (!includeInactive && !activeInHierarchy)
			{
				return;
			}
			found.AddRange(Components.OfType<T>());
			foreach (Transform child in transform.Children.ToArray())
			{
				child.gameObject.CollectInChildren(found, includeInactive);
			}
		}

		internal void DestroyHierarchy()
		{
			if (!this)
			{
				return;
			}
			foreach (Behaviour behaviour in GetComponentsInChildren<Behaviour>(true))
			{
				StandInHost.Disable(behaviour);
			}
			transform.parent?.Children.Remove(transform);
			MarkDestroyed();
		}

		private void MarkDestroyed()
		{
			Destroyed = true;
			Scene.Remove(this);
			foreach (Component component in Components)
			{
				component.Destroyed = true;
			}
			foreach (Transform child in transform.Children)
			{
				child.gameObject.MarkDestroyed();
			}
		}
	}

	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }

		public Transform transform => gameObject.transform;

		public override string name
		{
			get => gameObject.name;
			set => gameObject.name = value;
		}

		public T GetComponent<T>() => gameObject.GetComponent<T>();

		public Component GetComponent(Type type) => gameObject.GetComponent(type);

		public T[] GetComponents<T>() => gameObject.GetComponents<T>();

		public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
	}

	/// <summary>
	/// Carries the lifecycle state the host keeps: woken once, enabled while active in the hierarchy.
	/// </summary>
	public class Behaviour : Component
	{
		internal bool Awoken;
		internal bool Enabled;
	}

	public class MonoBehaviour : Behaviour
	{
	}

	public class ScriptableObject : Object
	{
		public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

		public static ScriptableObject CreateInstance(Type type)
		{
			var instance = (ScriptableObject)Activator.CreateInstance(type, true);
			instance.name = type.Name;
			return instance;
		}
	}

	public class Transform : Component
	{
		private Transform ParentTransform;
		internal readonly List<Transform> Children = new List<Transform>();

		/// <summary>
		/// World position; a child does not move with its parent.
		/// </summary>
		[field: SerializeField]
		public Vector3 position { get; set; }

		public Transform parent => ParentTransform;

		public int childCount => Children.Count;

		/// <summary>
		/// Appends this transform to a new parent's children; the hierarchy's behaviours are
		/// enabled or disabled to match. The same parent keeps the sibling order.
		/// </summary>
		public void SetParent(Transform newParent)
		{
			if (newParent == ParentTransform)
			{
				return;
			}
			ParentTransform?.Children.Remove(this);
			ParentTransform = newParent;
			newParent?.Children.Add(this);
			StandInHost.Refresh(gameObject);
		}

		public int GetSiblingIndex() => ParentTransform == null ? 0 : ParentTransform.Children.IndexOf(this);

		public void SetSiblingIndex(int index)
		{
			if (ParentTransform == null)
			{
				return;
			}
			ParentTransform.Children.Remove(this);
			ParentTransform.Children.Insert(Math.Min(Math.Max(index, 0), ParentTransform.Children.Count), this);
		}
	}

	/// <summary>
	/// Centre pivot: position is the centre, sizeDelta the size.
	/// </summary>
	public class RectTransform : Transform
	{
		[field: SerializeField]
		public Vector2 sizeDelta { get; set; }

		public Rect rect => new Rect(-sizeDelta.x / 2, -sizeDelta.y / 2, sizeDelta.x, sizeDelta.y);
	}

	public class Canvas : Behaviour
	{
		/// <summary>
		/// True when no ancestor holds a canvas.
		/// </summary>
		public bool isRootCanvas
		{
			get
			{
				for (Transform ancestor = transform.parent; ancestor != null; ancestor = ancestor.parent)
				{
					if (ancestor.GetComponent<Canvas>() != null)
					{
						return false;
					}
				}
				return true;
			}
		}
	}
}

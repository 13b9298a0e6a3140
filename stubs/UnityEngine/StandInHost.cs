// Stand-in for the engine's player loop and its copying of objects: the host that wakes, enables and
// disables behaviours, runs frames, and copies hierarchies for Instantiate. Not Unity.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	/// <summary>
	/// The stand-in host's own entry points: Play starts a run, Frame runs one frame.
	/// </summary>
	public static class StandInHost
	{
		private static readonly Dictionary<(Type, string), MethodInfo> MagicMethods = new Dictionary<(Type, string), MethodInfo>();

		/// <summary>
		/// Starts a run as the engine does when play begins: the previous scene is destroyed and
		/// every [RuntimeInitializeOnLoadMethod] of the loaded assemblies runs.
		/// </summary>
		public static void Play()
		{
			foreach (GameObject gameObject in GameObject.Scene.Where(gameObject => gameObject.transform.parent == null).ToArray())
			{
				Object.Destroy(gameObject);
			}
			string engine = typeof(Object).Assembly.GetName().Name;
			foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies().Where(assembly => assembly.GetReferencedAssemblies().Any(reference => reference.Name == engine)))
			{
				foreach (MethodInfo method in assembly.GetTypes().SelectMany(type => type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)))
				{
					if (method.IsDefined(typeof(RuntimeInitializeOnLoadMethodAttribute)))
					{
						method.Invoke(null, null);
					}
				}
			}
		}

		/// <summary>
		/// One frame: Update on every enabled behaviour, then LateUpdate on every one still enabled.
		/// </summary>
		public static void Frame()
		{
			Behaviour[] behaviours = GameObject.Scene.ToArray().SelectMany(gameObject => gameObject.GetComponents<Behaviour>()).ToArray();
			foreach (string method in new[] { "Update", "LateUpdate" })
			{
				foreach (Behaviour behaviour in behaviours.Where(behaviour => behaviour && behaviour.Enabled))
				{
					Call(behaviour, method);
				}
			}
		}

		/// <summary>
		/// Brings every behaviour under root in line with its object's activity: OnDisable where it
		/// stopped being active; else Awake the first time, then OnEnable, lowest execution order first.
		/// </summary>
		internal static void Refresh(GameObject root)
		{
			Behaviour[] behaviours = root.GetComponentsInChildren<Behaviour>(true);
			foreach (Behaviour behaviour in behaviours.Where(behaviour => !behaviour.gameObject.activeInHierarchy))
			{
				Disable(behaviour);
			}
			foreach (Behaviour behaviour in behaviours.OrderBy(ExecutionOrder))
			{
				if (!behaviour || behaviour.Enabled || !behaviour.gameObject.activeInHierarchy)
				{
					continue;
				}
				if (!behaviour.Awoken)
				{
					behaviour.Awoken = true;
					Call(behaviour, "Awake");
					if (!behaviour || behaviour.Enabled || !behaviour.gameObject.activeInHierarchy)
					{
						continue;
					}
				}
				behaviour.Enabled = true;
				Call(behaviour, "OnEnable");
			}
		}

		internal static void Disable(Behaviour behaviour)
		{
			if (behaviour != null && behaviour.Enabled)
			{
				behaviour.Enabled = false;
				Call(behaviour, "OnDisable");
			}
		}

		private static int ExecutionOrder(Behaviour behaviour)
		{
			return behaviour.GetType().GetCustomAttribute<DefaultExecutionOrder>()?.order ?? 0;
		}

		/// <summary>
		/// The most derived declaration wins, private ones included. An exception is logged and
		/// the host goes on, as the engine does.
		/// </summary>
		private static void Call(Behaviour behaviour, string name)
		{
			Type type = behaviour.GetType();
			if (!MagicMethods.TryGetValue((type, name), out MethodInfo method))
			{
				for (Type declaring = type; method == null && declaring != typeof(Behaviour); declaring = declaring.BaseType)
				{
					method = declaring.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
				}
				MagicMethods[(type, name)] = method;
			}
			try
			{
				method?.Invoke(behaviour, null);
			}
			catch (TargetInvocationException e)
			{
				Debug.LogError(e.InnerException);
			}
		}
	}

	/// <summary>
	/// Copies hierarchies the way the engine's serializer does: the public and [SerializeField]
	/// fields, lists, dictionaries and [Serializable] objects deeply, engine objects by reference,
	/// re-pointed into the copy where they lie inside the original.
	/// </summary>
	internal static class Cloning
	{
		/// <summary>
		/// The copy's root stays inactive until the caller activates it.
		/// </summary>
		internal static GameObject CloneInactive(GameObject original, Transform parent, Dictionary<object, object> map)
		{
			GameObject copy = CreateCopies(original, map, false);
			copy.name = original.name + "(Clone)";
			foreach (KeyValuePair<object, object> pair in map.ToArray().Where(pair => pair.Key is Component))
			{
				CopyFields(pair.Key, pair.Value, map);
			}
			copy.transform.SetParent(parent);
			return copy;
		}

		private static GameObject CreateCopies(GameObject original, Dictionary<object, object> map, bool active)
		{
			var copy = new GameObject(original.name, active, original.transform.GetType());
			map[original] = copy;
			map[original.transform] = copy.transform;
			foreach (Component component in original.Components.Where(component => !(component is Transform)))
			{
				map[component] = copy.AddComponentUnchecked(component.GetType());
			}
			foreach (Transform child in original.transform.Children)
			{
				GameObject childCopy = CreateCopies(child.gameObject, map, child.gameObject.activeSelf);
				childCopy.transform.SetParent(copy.transform);
			}
			return copy;
		}

		private static void CopyFields(object source, object target, Dictionary<object, object> map)
		{
			for (Type type = source.GetType(); type != null && type != typeof(Object); type = type.BaseType)
			{
				foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (IsSerialized(field))
					{
						field.SetValue(target, Copy(field.GetValue(source), map));
					}
				}
			}
		}

		private static bool IsSerialized(FieldInfo field)
		{
			return (field.IsPublic || field.IsDefined(typeof(SerializeField))) && !field.IsNotSerialized && !field.IsInitOnly
				&& !typeof(Delegate).IsAssignableFrom(field.FieldType);
		}

		private static object Copy(object value, Dictionary<object, object> map)
		{
			if (value == null || value is Object || value is string || value is Type || value is MemberInfo || value.GetType().IsValueType)
			{
				return value is Object && map.TryGetValue(value, out object mapped) ? mapped : value;
			}
			if (map.TryGetValue(value, out object copied))
			{
				return copied;
			}
			Type type = value.GetType();
			if (value is Array array)
			{
				Array arrayCopy = Array.CreateInstance(type.GetElementType(), array.Length);
				map[value] = arrayCopy;
				for (int i = 0; i < array.Length; i++)
				{
					arrayCopy.SetValue(Copy(array.GetValue(i), map), i);
				}
				return arrayCopy;
			}
			if (!(value is IList) && !(value is IDictionary) && !type.IsSerializable)
			{
				return value;
			}
			object copy = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
				? Activator.CreateInstance(type, true)
				: RuntimeHelpers.GetUninitializedObject(type);
			map[value] = copy;
			if (value is IList list)
			{
				foreach (object item in list)
				{
					((IList)copy).Add(Copy(item, map));
				}
			}
			else if (value is IDictionary dictionary)
			{
				foreach (DictionaryEntry entry in dictionary)
				{
					((IDictionary)copy)[Copy(entry.Key, map)] = Copy(entry.Value, map);
				}
			}
			else
			{
				CopyFields(value, copy, map);
			}
			return copy;
		}
	}
}

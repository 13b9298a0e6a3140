// Stand-in for Zenject (dependency injection for Unity): a small working container written from this
// project's calls, with field injection, single and transient bindings (open generic ones too),
// prefab instantiation, MonoInstaller and SceneContext. Not Zenject.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Zenject
{
	[AttributeUsage(AttributeTargets.Field)]
	public class InjectAttribute : Attribute
	{
	}

	/// <summary>
	/// How a bound type is resolved: a given instance, one shared instance, or a new one each time.
	/// </summary>
	public class ScopeBinder
	{
		internal bool Single;
		internal bool HasInstance;
		internal object Instance;
		internal readonly Dictionary<Type, object> Singles = new Dictionary<Type, object>();

		public void AsSingle()
		{
			Single = true;
		}

		public void AsTransient()
		{
			Single = false;
		}
	}

	public class DiContainer
	{
		private readonly Dictionary<Type, ScopeBinder> Bindings = new Dictionary<Type, ScopeBinder>();

		public DiContainer()
		{
			BindInstance(this);
		}

		public ScopeBinder Bind<T>() => Bind(typeof(T));

		/// <summary>
		/// An open generic type binds every closed form of it.
		/// </summary>
		public ScopeBinder Bind(Type type)
		{
			var binder = new ScopeBinder();
			Bindings[type] = binder;
			return binder;
		}

		public void BindInstance<T>(T instance)
		{
			ScopeBinder binder = Bind<T>();
			binder.HasInstance = true;
			binder.Instance = instance;
		}

		public object Resolve(Type type)
		{
			if (!Bindings.TryGetValue(type, out ScopeBinder binder) && !(type.IsGenericType && Bindings.TryGetValue(type.GetGenericTypeDefinition(), out binder)))
			{
				throw new InvalidOperationException($"Unable to resolve type '{type}': nothing is bound to it");
			}
			if (binder.HasInstance)
			{
				return binder.Instance;
			}
			if (binder.Single && binder.Singles.TryGetValue(type, out object single))
			{
				return single;
			}
			object instance = Activator.CreateInstance(type, true);
			if (binder.Single)
			{
				binder.Singles[type] = instance;
			}
			Inject(instance);
			return instance;
		}

		/// <summary>
		/// Fills every [Inject] field, private ones of base classes too.
		/// </summary>
		public void Inject(object target)
		{
			for (Type type = target.GetType(); type != null; type = type.BaseType)
			{
				foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (field.IsDefined(typeof(InjectAttribute)))
					{
						field.SetValue(target, Resolve(field.FieldType));
					}
				}
			}
		}

		/// <summary>
		/// Copies the prefab while inactive, injects every behaviour of the copy, then activates it
		/// as the prefab was, so Awake already sees the injected fields.
		/// </summary>
		public T InstantiatePrefabForComponent<T>(Object prefab, Transform parentTransform)
		{
			GameObject prefabObject = prefab as GameObject ?? ((Component)prefab).gameObject;
			GameObject copy = Cloning.CloneInactive(prefabObject, parentTransform, new Dictionary<object, object>());
			foreach (MonoBehaviour behaviour in copy.GetComponentsInChildren<MonoBehaviour>(true))
			{
				Inject(behaviour);
			}
			copy.SetActive(prefabObject.activeSelf);
			return copy.GetComponent<T>();
		}
	}

	public abstract class MonoInstaller : MonoBehaviour
	{
		[Inject]
		protected DiContainer Container;

		public abstract void InstallBindings();
	}

	/// <summary>
	/// Wakes before every other behaviour: runs its installers, then injects every behaviour of the
	/// scene, inactive ones too.
	/// </summary>
	[DefaultExecutionOrder(-9999)]
	public class SceneContext : MonoBehaviour
	{
		public IEnumerable<MonoInstaller> Installers { get; set; } = Enumerable.Empty<MonoInstaller>();

		private void Awake()
		{
			var container = new DiContainer();
			foreach (MonoInstaller installer in Installers)
			{
				container.Inject(installer);
				installer.InstallBindings();
			}
			foreach (MonoBehaviour behaviour in Object.FindObjectsOfType<MonoBehaviour>(true).Where(behaviour => !(behaviour is MonoInstaller)))
			{
				container.Inject(behaviour);
			}
		}
	}
}

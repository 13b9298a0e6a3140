using System.Collections.Generic;
using UnityEngine;
using Zenject;

namespace VM
{
	/// <summary>
	/// Reuses instances of one prefab. Get hands out a pooled instance or a new one; ClearActive
	/// returns every handed-out instance to the pool. Bound transient, so each binding has its own.
	/// </summary>
	public class VMMonoBehaviourPool<T> where T : MonoBehaviour
	{
		[Inject]
		private GenericMonoFactory Factory;

		private T Prefab;
		private readonly List<T> ActiveInstances = new List<T>();
		private readonly List<T> PooledInstances = new List<T>();

		public void SetPrefab(T prefab)
		{
			Prefab = prefab;
		}

		/// <summary>
		/// The first pooled instance is moved under parent; only when none is left is one created
		/// from the prefab. A sibling index of 0 or more is applied.
		/// </summary>
		public T Get(Transform parent, int siblingIndex = -1)
		{
			PooledInstances.RemoveAll(instance => instance == null);
			T result;
			if (PooledInstances.Count > 0)
			{
				result = PooledInstances[0];
				PooledInstances.RemoveAt(0);
				result.transform.SetParent(parent);
			}
			else
			{
				result = Factory.Create(Prefab, parent);
			}

			if (siblingIndex >= 0)
			{
				result.transform.SetSiblingIndex(siblingIndex);
			}
			ActiveInstances.Add(result);
			return result;
		}

		/// <summary>
		/// Instances stay where they are; they are deactivated only when asked. The pool is kept in
		/// sibling order, so Get hands instances out in the order they stand.
		/// </summary>
		public void ClearActive(bool deactivate)
		{
			foreach (T instance in ActiveInstances)
			{
				if (instance == null)
				{
					continue;
				}
				if (deactivate)
				{
					instance.gameObject.TrySetActive(false);
				}
				PooledInstances.Add(instance);
			}
			ActiveInstances.Clear();
			PooledInstances.RemoveAll(instance => instance == null);
			PooledInstances.Sort((a, b) => a.transform.GetSiblingIndex().CompareTo(b.transform.GetSiblingIndex()));
		}

		public void DeactivateAllInPool()
		{
			foreach (T instance in PooledInstances)
			{
				if (instance != null)
				{
					instance.gameObject.TrySetActive(false);
				}
			}
		}
	}
}

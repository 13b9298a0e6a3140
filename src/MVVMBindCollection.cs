/*
 * Mirrors an enumerable view-model property as pooled child view models under
 * InstantiateTransform. On each change it takes one pooled element per item, orders the elements
 * by sibling index, passes each item to the element's Set method, and activates it. The pool comes
 * from Zenject injection and gets its prefab in Awake.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Sirenix.Utilities;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Zenject;

namespace VM.MVVM
{
	public class MVVMBindCollection : MVVMBindAbstract
	{
		[Inject]
		private VMMonoBehaviourPool<MVVMViewModel> ElementPool;
		
		[SerializeField]
		private MVVMViewModel ElementPrefab;
		[SerializeField]
		private RectTransform InstantiateTransform;

		[SerializeField]
		private bool ForceLayoutRebuid;

		[SerializeField]
		private bool InvokeEventBindingCollectionFinished;
		[SerializeField]
		private UnityEvent EventBindingCollectionFinished;

		/// <summary>
		/// Guards against a change event raised while the elements are being rebuilt.
		/// </summary>
		private bool CollectionRecalculationInProgress = false;

		public IEnumerable<RectTransform> InstantiatedRectTransforms
		{
			get
			{
				return transform.GetComponentsInChildren<MVVMViewModel>().Select(element => element.GetComponent<RectTransform>());
			}
		}

		protected override bool CheckPropertyCondition(PropertyInfo propertyInfo)
		{
			// Only generic enumerables qualify, so a plain IEnumerable property is not offered.
			return propertyInfo.PropertyType.ImplementsOrInherits(typeof(IEnumerable)) && propertyInfo.PropertyType.IsGenericType;
		}
		
		protected override void OnViewModelChanged()
		{
			if (CollectionRecalculationInProgress)
			{
				Debug.LogWarning($"MVVMBindCollection[{gameObject.name}].OnViewModelChanged: collection recalculation is already in progress. Ignoring current OnViewModelChanged call.");
				return;
			}
			
			CollectionRecalculationInProgress = true;
			if (ViewModelPropertyInfo.GetValue(ViewModel) is IEnumerable collection)
			{
				ElementPool.ClearActive(false);
				try
				{
					var newElements = new List<MVVMViewModel>();
					// The first pass only counts items; because the collection is enumerated
					// twice, it must yield the same items both times.
					foreach (object _ in collection)
					{
						var instance = ElementPool.Get(InstantiateTransform);
						newElements.Add(instance);
					}

					// Sorting ties the nth item to the nth element in hierarchy order, whatever
					// order the pool returned them in.
					newElements.Sort((a, b)=> a.transform.GetSiblingIndex().CompareTo(b.transform.GetSiblingIndex()));
					
					int index = 0;
					foreach (object value in collection)
					{
						var instance = newElements[index];
						if (ForceLayoutRebuid)
						{
							LayoutRebuilder.ForceRebuildLayoutImmediate(InstantiateTransform);
						}
						// The element type must expose a public Set method; if it has none, the
						// element is activated without a value.
						instance.GetType().GetMethod("Set")?.Invoke(instance, new[] {value});
						instance.gameObject.TrySetActive(true);
						index++;
					}
				}
				catch (Exception e)
				{
					Debug.LogError($"MVVMBindCollection[{gameObject.name}].OnViewModelChanged: {e}");
				}
			}
			else
			{
				// A null or non-enumerable value clears the elements and skips the finished event.
				CollectionRecalculationInProgress = false;
				ElementPool.ClearActive(true);
				return;
			}
			// Reached after a caught exception too, so the guard flag is always reset.
			CollectionRecalculationInProgress = false;
			ElementPool.DeactivateAllInPool();
			if (InvokeEventBindingCollectionFinished)
			{
				EventBindingCollectionFinished?.Invoke();
			}
		}

		private void Awake()
		{
			ElementPool.SetPrefab(ElementPrefab);
		}

		protected override void OnDisabled()
		{
			ElementPool.ClearActive(true);
		}
	}
}

/*
 * Typed binder base: the serialized view model of type ViewModelType is picked from a dropdown of
 * matching components on this object and its ancestors. While the binder is enabled, the
 * subclass's OnViewModelChanged runs on each change event the view model raises.
 */
using Sirenix.OdinInspector;
using System.Collections;
using UnityEngine;

using VM.MVVM;

namespace VM.MVVM
{
	public abstract class MVVMBindGeneric<ViewModelType> : MonoBehaviour where ViewModelType : MVVMViewModel
	{
		[SerializeField]
		protected ViewModelType _ViewModel;

		public ViewModelType ViewModel {
			get 
			{
				return _ViewModel;
			}
			// Subscription follows the value held at OnEnable and OnDisable, so assigning while
			// enabled doesn't move it.
			set {
				_ViewModel = value;
			} 
		}

		public IEnumerable GetViewModels()
		{
			var viewModels = new System.Collections.Generic.List<ValueDropdownItem>();
			GetViewModels(transform, viewModels);
			return viewModels;
		}

		private void GetViewModels(Transform transformToSearch, System.Collections.Generic.List<ValueDropdownItem> viewModels)
		{
			foreach (ViewModelType component in transformToSearch.GetComponents<ViewModelType>())
			{
				if (component == null || component == this)
				{
					continue;
				}

				// A null name becomes an empty label.
				viewModels.Add(new ValueDropdownItem(component.name ?? "", component));
			}

			if (transformToSearch.parent == null)
			{
				return;
			}

			GetViewModels(transformToSearch.parent, viewModels);
		}

		protected abstract void OnViewModelChanged();

		/// <summary>
		/// Unlike MVVMBindAbstract, there is no initial refresh here; the first update waits for a
		/// change event.
		/// </summary>
		private void OnEnable()
		{
			if (ViewModel != null)
			{
				ViewModel.EventViewModelChanged += OnViewModelChanged;
			}

			OnEnabled();
		}

		protected virtual void OnEnabled()
		{
		}

		private void OnDisable()
		{
			if (ViewModel != null)
			{
				ViewModel.EventViewModelChanged -= OnViewModelChanged;
			}

			OnDisabled();
		}

		protected virtual void OnDisabled()
		{
		}
	}
}

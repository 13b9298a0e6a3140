/*
 * Binds a component to one named property of a view model, reached either directly or through a
 * wrapper, and calls the subclass's OnViewModelChanged whenever that view model reports a change.
 * In the editor, GetViewModelProperties builds a dropdown of bindable properties found on this
 * object and its ancestors, and the chosen entry is stored through Source. OnEnable subscribes to
 * the view model's change event and to the wrapper's set event, and OnDisable removes those
 * subscriptions. The PropertyInfo is looked up lazily by name, falling back to a
 * MVVMBidingAttribute OldName match, and subclasses read the value through the GetBindingValue
 * helpers.
 */
using System;
using System.Collections;
using System.Reflection;
using ModestTree;
using Sirenix.OdinInspector;
using UnityEngine;
using VM.MVVM;

namespace VM.MVVM
{
	public abstract class MVVMBindAbstract : MonoBehaviour, ISerializationCallbackReceiver
	{
		/// <summary>
		/// Name of the bound property; TryToFindFormerlySerializedAs may rewrite it to the
		/// property's current name.
		/// </summary>
		[SerializeField]
		private string ViewModelPropertyName;

		[SerializeField]
		protected MVVMViewModel ViewModel;

		/// <summary>
		/// When set, ViewModel is overwritten at runtime with whatever view model the wrapper
		/// currently holds.
		/// </summary>
		[SerializeField]
		protected MVVMViewModelWrapper ViewModelWrapper;

		[SerializeField]
		protected PropertyInfo ViewModelPropertyInfo;
		
		protected abstract void OnViewModelChanged();

		/// <summary>
		/// Tuple shape matches the dropdown item values, so a picked entry can be assigned here
		/// directly.
		/// </summary>
		public Tuple<Component, string> Source
		{
			get
			{
				if (ViewModel != null)
				{
					return new Tuple<Component, string>(ViewModel, ViewModelPropertyName);
				}
				else if (ViewModelWrapper != null)
				{
					return new Tuple<Component, string>(ViewModelWrapper, ViewModelPropertyName);
				}

				return new Tuple<Component, string>(null, ViewModelPropertyName);
			}

			set
			{
				ViewModelPropertyName = value.Item2;
				// Both casts run, so at most one of ViewModel and ViewModelWrapper ends up
				// non-null; a wrapper tuple clears ViewModel.
				ViewModel = value.Item1 as MVVMViewModel;
				ViewModelWrapper = value.Item1 as MVVMViewModelWrapper;
				if (ViewModel != null)
				{
					ViewModelPropertyInfo = ViewModel.GetType().GetProperty(value.Item2);
				}
				else if (ViewModelWrapper != null)
				{
					// Wrapper properties are resolved against WrappingType, not the wrapper
					// component's own type.
					ViewModelPropertyInfo = ViewModelWrapper.WrappingType.GetProperty(value.Item2);
				}
				else
				{
					Debug.LogError("MVVMBindAbstract.Source_set: ViewModel and ViewModelWrapper are null");
				}
			}
		}

		/// <summary>
		/// Default accepts every selection; overrides can reject one and fill in the message and
		/// its type.
		/// </summary>
		protected virtual bool ValidateViewModelProperty(Tuple<Component, string> tuple, ref string errorMessage, ref InfoMessageType? messageType)
		{
			return true;
		}

		public IEnumerable GetViewModelProperties()
		{
			var properties = new System.Collections.Generic.List<ValueDropdownItem>();
			// Entries from nearer objects come first, because the search starts here and walks up.
			GetViewModelProperties(transform, properties);
			return properties;
		}

		private void GetViewModelProperties(Transform transformToSearch, System.Collections.Generic.List<ValueDropdownItem> properties)
		{
			foreach (var component in transformToSearch.GetComponents<MVVMViewModel>())
			{
				if (component == null || component == this)
				{
					continue;
				}

				AddComponentProperties(component, properties);
			}
			foreach (var component in transformToSearch.GetComponents<MVVMViewModelWrapper>())
			{
				if (component == null || component == this)
				{
					continue;
				}

				AddComponentProperties(component, properties);
			}

			if (transformToSearch.parent == null)
			{
				return;
			}

			// Recursion stops at the root transform.
			GetViewModelProperties(transformToSearch.parent, properties);
		}

		private void AddComponentProperties(MVVMViewModel component, System.Collections.Generic.List<ValueDropdownItem> properties)
		{
			foreach (PropertyInfo propertyInfo in component.GetType().GetProperties())
			{
				// Only properties marked with MVVMBidingAttribute that also pass the subclass
				// filter are offered.
				if (propertyInfo.HasAttribute(typeof(MVVMBidingAttribute)) && CheckPropertyCondition(propertyInfo))
				{
					properties.Add(new ValueDropdownItem($"{component.name}/{propertyInfo.Name}", new Tuple<Component, string>(component, propertyInfo.Name)));
				}
			}
		}

		private void AddComponentProperties(MVVMViewModelWrapper component, System.Collections.Generic.List<ValueDropdownItem> properties)
		{
			foreach (PropertyInfo propertyInfo in component.WrappingType.GetProperties())
			{
				if (propertyInfo.HasAttribute(typeof(MVVMBidingAttribute)) && CheckPropertyCondition(propertyInfo))
				{
					properties.Add(new ValueDropdownItem($"{component.name}/{propertyInfo.Name}", new Tuple<Component, string>(component, propertyInfo.Name)));
				}
			}
		}

		protected virtual bool CheckPropertyCondition(PropertyInfo propertyInfo)
		{
			return true;
		}
		
		/// <summary>
		/// Order matters: resolve and subscribe first, then run the OnEnabled hook, then refresh
		/// once if the view model already holds data, so the view doesn't wait for the next change
		/// event.
		/// </summary>
		private void OnEnable()
		{
			if (ViewModel != null)
			{
				SetupViewModel();
			}
			if (ViewModelWrapper != null)
			{
				OnWrappedViewModelSet();
				ViewModelWrapper.EventWrappedViewModelSet += OnWrappedViewModelChanged;
			}

			OnEnabled();
			if (ViewModel != null && ViewModel.IsSet)
			{
				OnViewModelChanged();
			}
		}
		
		private void OnWrappedViewModelSet()
		{
			if (ViewModel != null)
			{
				// Detaches the previous view model so a swapped-out one stops driving this binder.
				ViewModel.EventViewModelChanged -= OnViewModelChanged;
			}

			// Writes straight into the ViewModel field; subscription happens only when the wrapper
			// reports success.
			if (ViewModelWrapper.TryGetWrappedViewModel(out ViewModel))
			{
				SetupViewModel();
			}
		}

		/// <summary>
		/// A view model set into the wrapper later is shown at once when it already holds data.
		/// </summary>
		private void OnWrappedViewModelChanged()
		{
			OnWrappedViewModelSet();
			if (ViewModel != null && ViewModel.IsSet)
			{
				OnViewModelChanged();
			}
		}

		/// <summary>
		/// Needs a non-null ViewModel; a PropertyInfo that is already set is kept.
		/// </summary>
		protected void SetupViewModelPropertyInfo()
		{
			if (ViewModelPropertyInfo == null)
			{
				ViewModelPropertyInfo = ViewModel.GetType().GetProperty(ViewModelPropertyName);
				if (ViewModelPropertyInfo == null)
				{
					TryToFindFormerlySerializedAs();
				}
			}
		}

		private void TryToFindFormerlySerializedAs()
		{
			// Every property is checked, so if several OldName values match, the last match wins.
			foreach (var propertyInfo in ViewModel.GetType().GetProperties())
			{
				MVVMBidingAttribute attribute = propertyInfo.TryGetAttribute<MVVMBidingAttribute>();
				if (attribute == null || attribute.OldName.IsNullOrEmpty()) continue;
				if (attribute.OldName == ViewModelPropertyName)
				{
					ViewModelPropertyName = propertyInfo.Name;
					ViewModelPropertyInfo = propertyInfo;
				}
			}
		}

		private void SetupViewModel()
		{
			// Property info is resolved before subscribing, so the handler can read the value.
			SetupViewModelPropertyInfo();
			ViewModel.EventViewModelChanged += OnViewModelChanged;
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
			if (ViewModelWrapper != null)
			{
				ViewModelWrapper.EventWrappedViewModelSet -= OnWrappedViewModelChanged;
			}

			OnDisabled();
		}

		protected virtual void OnDisabled()
		{
		}

		protected T GetBindingValue<T>() where T : class
		{
			if (ViewModelPropertyInfo == null || ViewModel == null)
				return default;

			return ViewModelPropertyInfo.GetValue(ViewModel) as T;
		}
		
		/// <summary>
		/// True means only that the binding is resolved; t is still null when the value is null or
		/// isn't a T.
		/// </summary>
		protected bool TryGetBindingValue<T>(out T t) where T : class
		{
			t = default;
			if (ViewModelPropertyInfo == null || ViewModel == null)
				return false;

			t = ViewModelPropertyInfo.GetValue(ViewModel) as T;
			return true;
		}
		
		protected bool TryGetBindingValue(out object obj)
		{
			obj = null;
			if (ViewModelPropertyInfo == null || ViewModel == null)
				return false;

			obj = ViewModelPropertyInfo.GetValue(ViewModel);
			return true;
		}

		public void OnBeforeSerialize()
		{
		}

		public void OnAfterDeserialize()
		{
			// Gives subclasses a hook for Unity's after-deserialization callback.
			OnAfterDeserialized();
		}

		protected virtual void OnAfterDeserialized()
		{
		}
	}
}

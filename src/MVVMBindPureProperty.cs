/*
 * Holds one serialized binding to a named property on a view model, reached either directly or
 * through a wrapper that supplies the view model. The owner calls OnEnable and OnDisable to attach
 * and detach handlers. In between, a view-model change or a newly wrapped view model raises
 * EventViewModelPropertyChanged, and the owner then reads the value with TryGetBindingValue. The
 * property is found by reflection once and cached, with a fallback that matches the stored name
 * against OldName of MVVMBidingAttribute.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using ModestTree;
using Sirenix.OdinInspector;
using UnityEngine;

namespace VM.MVVM
{
    [Serializable]
    public class MVVMBindPureProperty
    {
        /// <summary>
        /// Raised with no arguments; handlers read the new value through TryGetBindingValue.
        /// </summary>
        public event Action EventViewModelPropertyChanged;

        /// <summary>
        /// The getter prefers the direct view model over the wrapper; with neither set, the name is
        /// still returned with a null component.
        /// </summary>
        public Tuple<Component, string> Source
        {
            get
            {
                if (ViewModel != null)
                {
                    return new Tuple<Component, string>(ViewModel, ViewModelPropertyName);
                }

                if (ViewModelWrapper != null)
                {
                    return new Tuple<Component, string>(ViewModelWrapper, ViewModelPropertyName);
                }

                return new Tuple<Component, string>(null, ViewModelPropertyName);
            }

            // The `as` casts leave a field null unless the component is of that type, so a
            // component of another type clears both.
            set
            {
                ViewModelPropertyName = value.Item2;
                ViewModel = value.Item1 as MVVMViewModel;
                ViewModelWrapper = value.Item1 as MVVMViewModelWrapper;
            }
        }
        
        /// <summary>
        /// Starting transform for the dropdown search, which continues through its ancestors.
        /// </summary>
        [SerializeField, HideInInspector] 
        private Transform Parent;
        
        [SerializeField, HideInInspector] 
        private string ViewModelPropertyName;

        [SerializeField, HideInInspector]
        protected MVVMViewModel ViewModel;

        [SerializeField, HideInInspector]
        protected MVVMViewModelWrapper ViewModelWrapper;

        [SerializeField, HideInInspector]
        protected PropertyInfo ViewModelPropertyInfo;

        public MVVMBindPureProperty(Transform parent)
        {
            SetParent(parent);
        }
        
        public void SetParent(Transform parent)
        {
            Parent = parent;
        }


        public IEnumerable GetViewModelProperties()
        {
            return MVVMTools.GetViewModelProperties(Parent, CheckProperty);
        }

        private bool CheckProperty(PropertyInfo propertyInfo)
        {
            return true;
        }
        
        /// <summary>
        /// Subscriptions come first; then a view model that is already set raises the event once,
        /// so the owner shows the current value right away.
        /// </summary>
        internal void OnEnable()
        {
            if (ViewModel != null && ViewModelWrapper == null)
            {
                SetupViewModel();
            }

            if (ViewModelWrapper != null)
            {
                // The out argument overwrites ViewModel with whatever the wrapper holds, so the
                // wrapped view model replaces any directly assigned one.
                if (ViewModelWrapper.TryGetWrappedViewModel(out ViewModel))
                {
                    SetupViewModel();
                }

                ViewModelWrapper.EventWrappedViewModelSet += OnWrappedViewModelSet;
            }

            if (ViewModel != null && ViewModel.IsSet)
            {
                OnViewModelChanged();
            }
        }


        internal void OnDisable()
        {
            if (ViewModel != null)
            {
                ViewModel.EventViewModelChanged -= OnViewModelChanged;
            }

            if (ViewModelWrapper != null)
            {
                ViewModelWrapper.EventWrappedViewModelSet -= OnWrappedViewModelSet;
            }
        }

        private void OnWrappedViewModelSet()
        {
            if (ViewModel != null)
            {
                // Detach from the previous view model before the out argument below replaces it,
                // so that it no longer triggers this binding.
                ViewModel.EventViewModelChanged -= OnViewModelChanged;
            }

            if (ViewModelWrapper.TryGetWrappedViewModel(out ViewModel))
            {
                SetupViewModel();
            }
            if (ViewModel != null && ViewModel.IsSet)
            {
                OnViewModelChanged();
            }
        }

        /// <summary>
        /// Requires ViewModel to be non-null; the lookup runs only while nothing is cached.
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

        /// <summary>
        /// Scans all public properties; if several carry the same OldName, the last match wins.
        /// </summary>
        private void TryToFindFormerlySerializedAs()
        {
            foreach (var propertyInfo in ViewModel.GetType().GetProperties())
            {
                var attribute = propertyInfo.TryGetAttribute<MVVMBidingAttribute>();

                if (attribute != null && !attribute.OldName.IsNullOrEmpty())
                {
                    if (attribute.OldName == ViewModelPropertyName)
                    {
                        // The stored name is switched to the current one, so later lookups by name
                        // succeed without this scan.
                        ViewModelPropertyName = propertyInfo.Name;
                        ViewModelPropertyInfo = propertyInfo;
                    }
                }
            }
        }

        private void SetupViewModel()
        {
            SetupViewModelPropertyInfo();

            ViewModel.EventViewModelChanged += OnViewModelChanged;
        }

        private void OnViewModelChanged()
        {
            EventViewModelPropertyChanged?.Invoke();
        }
        
        /// <summary>
        /// A null property value gives a null string.
        /// </summary>
        public bool TryGetBindingValue(out string t)
        {
            t = null;
            if (ViewModelPropertyInfo == null || ViewModel == null)
            {
                return false;
            }
            
            t = ViewModelPropertyInfo.GetValue(ViewModel)?.ToString();
            return true;
        }

        /// <summary>
        /// Returns true once the binding is resolved, even when the value is null or not a T,
        /// because the `as` cast then gives null. Example: an int property holding 5 gives null for
        /// T = string, while the string overload gives "5".
        /// </summary>
        public bool TryGetBindingValue<T>(out T t) where T : class
        {
            t = null;
            if (ViewModelPropertyInfo == null || ViewModel == null)
            {
                return false;
            }

            t = ViewModelPropertyInfo.GetValue(ViewModel) as T;
            return true;
        }
    }
}

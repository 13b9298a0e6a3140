/*
 * Passes a view model to a view: whenever Source reports a change, it is handed as the only
 * argument to a public method named Set on Destination, found by reflection. The subscription is
 * added on enable and removed on disable, and a view model that is already set is pushed at once.
 */
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.Serialization;

namespace VM.MVVM
{
    public class MVVMBindView : SerializedMonoBehaviour
    {
        [SerializeField]
        public IViewBase Destination;
        
        [SerializeField]
        protected MVVMViewModel _ViewModel;

        private MethodInfo MethodInfo;

        public MVVMViewModel Source
        {
            get => _ViewModel;
            set => _ViewModel = value;
        }

        public IEnumerable GetViewModels()
        {
            List<ValueDropdownItem> viewModels = new List<ValueDropdownItem>();
            GetViewModels(transform, viewModels);
            return viewModels;
        }

        /// <summary>
        /// Walks from the given transform up to the root, so nearer view models appear first in the
        /// dropdown.
        /// </summary>
        private void GetViewModels(Transform transformToSearch, List<ValueDropdownItem> viewModels)
        {
            foreach (var viewModel in transformToSearch.GetComponents<MVVMViewModel>())
            {
                if (viewModel == null || viewModel == this)
                {
                    continue;
                }

                viewModels.Add(new ValueDropdownItem(viewModel.name ?? "", viewModel));
            }

            if (transformToSearch.parent == null)
            {
                return;
            }

            GetViewModels(transformToSearch.parent, viewModels);
        }

        private void OnEnable()
        {
            if (Source != null)
            {
                Source.EventViewModelChanged += OnViewModelChanged;
            }

            if (Destination != null)
            {
                // Set is looked up by name only; if it is not found, OnViewModelChanged does
                // nothing.
                MethodInfo = Destination.GetType().GetMethod("Set");
            }

            if (Source != null && Source.IsSet)
            {
                OnViewModelChanged();
            }
        }

        private void OnDisable()
        {
            if (Source != null)
            {
                Source.EventViewModelChanged -= OnViewModelChanged;
            }
        }

        private void OnViewModelChanged()
        {
            if (MethodInfo != null && Destination != null)
            {
                MethodInfo.Invoke(Destination, new object[] {Source}); 
            }
        }
    }
}

/*
 * Holds a choice of a view model method, made up of a name, a view model or a wrapper, and its
 * MethodInfo, and keeps the binding subscribed to the view model's change events. What the binding
 * does is left to subclasses, through OnEnabled, OnDisabled, OnViewModelChanged and
 * OnAfterDeserialized; this class resolves ViewModelMethodInfo but never invokes it. In the
 * editor, the Source dropdown lists methods marked with MVVMBidingAttribute on view models and
 * wrappers found from this object up to the root. On enable the view model is taken directly or
 * from the wrapper, and the wrapper's EventWrappedViewModelSet is followed so that a replacement
 * is picked up later.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ModestTree;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.Events;

namespace VM.MVVM
{
    /// <summary>
    /// Serialization callbacks are implemented only so that OnAfterDeserialize reaches the
    /// OnAfterDeserialized hook.
    /// </summary>
    public class MVVMBindMethodAbstract : MonoBehaviour, ISerializationCallbackReceiver
    {
        /// <summary>
        /// The method name that is kept; ViewModelMethodInfo is looked up from it on enable while
        /// no info is held.
        /// </summary>
        [SerializeField, ValueDropdown(nameof(GetViewModelMethods))] 
        private string ViewModelMethodName;
        [SerializeField]
        protected MVVMViewModel ViewModel;
        [SerializeField]
        protected MVVMViewModelWrapper ViewModelWrapper;
        [SerializeField]
        protected System.Reflection.MethodInfo ViewModelMethodInfo;

        [OnValueChanged(nameof(ViewModelMethodName))]
        [ValueDropdown(nameof(GetViewModelMethods))]
        [ValidateInput(nameof(ValidateViewModelMethod))]
        [HorizontalGroup("Source")]
        [HideLabel]
        public Tuple<Component, string> Source
        {
            get
            {
                // Reports the view model if present, otherwise the wrapper, otherwise a null
                // component that still carries the stored name.
                if (ViewModel != null)
                {
                    return new Tuple<Component, string>(ViewModel, ViewModelMethodName);
                    
                }
                if (ViewModelWrapper != null)
                {
                    return new Tuple<Component, string>(ViewModelWrapper, ViewModelMethodName);
                }

                return new Tuple<Component, string>(null, ViewModelMethodName);
            }

            set
            {
                // The two `as` casts make ViewModel and ViewModelWrapper exclusive: setting one
                // nulls the other. A component of neither type leaves both null and only logs.
                ViewModelMethodName = value.Item2;
                ViewModel = value.Item1 as MVVMViewModel;
                ViewModelWrapper = value.Item1 as MVVMViewModelWrapper;
                if (ViewModel != null)
                {
                    ViewModelMethodInfo = ViewModel.GetType().GetMethod(value.Item2);
                }
                else if (ViewModelWrapper != null)
                {
                    // For a wrapper, the method is taken from WrappingType, since no wrapped
                    // instance may be available in the editor.
                    ViewModelMethodInfo = ViewModelWrapper.WrappingType.GetMethod(value.Item2);
                }
                else
                {
                    Debug.LogError($"{nameof(MVVMBindMethod)}.{nameof(Source)}_set: ViewModel and ViewModelWrapper are null");
                }
            }
        }
        
        /// <summary>
        /// Default accepts everything; override it to report an error or warning on the Source
        /// field.
        /// </summary>
        protected virtual bool ValidateViewModelMethod(Tuple<Component, string> tuple, ref string errorMessage, ref InfoMessageType? messageType)
        {
            return true;
        }
        
        public IEnumerable GetViewModelMethods()
        {
            var viewModelMethods = new System.Collections.Generic.List<ValueDropdownItem>();
            GetViewModelMethodsInternal(transform, viewModelMethods);
            
            return viewModelMethods;
        }
        
        /// <summary>
        /// Collects from the given transform, view models first and then wrappers, and then
        /// recurses into its parent until the root is reached, so closer components come first in
        /// the list.
        /// </summary>
        private void GetViewModelMethodsInternal(Transform transformToSearch, IList<ValueDropdownItem> methods)
        {
            var componentsMVVMViewModel = transformToSearch.GetComponents<MVVMViewModel>();
            foreach (var component in componentsMVVMViewModel)
            {
                if (component == null || component == this)
                {
                    continue;
                }
                AddComponentMethods(component, methods);
            }
            
            var componentsMVVMViewModelWrapper = transformToSearch.GetComponents<MVVMViewModelWrapper>();
            foreach (var component in componentsMVVMViewModelWrapper)
            {
                if (component == null || component == this)
                {
                    continue;
                }
                AddComponentMethods(component, methods);
            }
    
            if (transformToSearch.parent == null)
            {
                return;
            }
            GetViewModelMethodsInternal(transformToSearch.parent, methods);
        }
        
        /// <summary>
        /// Lists public methods, inherited ones included, that carry MVVMBidingAttribute and pass
        /// CheckMethodCondition, labelled "GameObjectName/MethodName". Only the name is stored in
        /// the item.
        /// </summary>
        private void AddComponentMethods(MVVMViewModel component, IList<ValueDropdownItem> methods)
        {
            var methodsInfo = component.GetType().GetMethods();
            foreach (var method in methodsInfo)
            {
                if (method.HasAttribute(typeof(MVVMBidingAttribute)) && CheckMethodCondition(method))
                {
                    methods.Add(new ValueDropdownItem($"{component.name}/{method.Name}", new Tuple<Component, string>(component, method.Name)));
                }
            }
        }
        
        /// <summary>
        /// Lists the methods of the wrapped type reported by WrappingType, not those of the wrapper
        /// component itself.
        /// </summary>
        private void AddComponentMethods(MVVMViewModelWrapper component, IList<ValueDropdownItem> methods)
        {
            var methodsInfo = component.WrappingType.GetMethods();
            foreach (var method in methodsInfo)
            {
                if (method.HasAttribute(typeof(MVVMBidingAttribute)) && CheckMethodCondition(method))
                {
                    methods.Add(new ValueDropdownItem($"{component.name}/{method.Name}", new Tuple<Component, string>(component, method.Name)));
                }
            }
        }

        /// <summary>
        /// Extra filter for the dropdown; the default keeps every marked method.
        /// </summary>
        protected virtual bool CheckMethodCondition(System.Reflection.MethodInfo methodInfo)
        {
            return true;
        }

        /// <summary>
        /// The view model is wired first, then OnEnabled runs, and finally OnViewModelChanged runs
        /// once if the view model IsSet, so a subclass starts from the current state.
        /// </summary>
        private void OnEnable()
        {
            if (ViewModel != null && ViewModelWrapper == null)
            {
                SetupViewModel();
            }

            if (ViewModelWrapper != null)
            {
                // With a wrapper present, the ViewModel field is replaced by whatever
                // TryGetWrappedViewModel puts into its out parameter.
                if (ViewModelWrapper.TryGetWrappedViewModel(out ViewModel))
                {
                    SetupViewModel();
                }
                // Keeps following the wrapper, so that a view model it sets later is bound through
                // OnWrappedViewModelSet.
                ViewModelWrapper.EventWrappedViewModelSet += OnWrappedViewModelSet;
            }

            OnEnabled();

            if (ViewModel != null && ViewModel.IsSet)
            {
                OnViewModelChanged();
            }
        }

        /// <summary>
        /// Unsubscribes the old view model before the out parameter replaces it, so that a view
        /// model no longer held stops calling OnViewModelChanged. Then it wires up the new one and
        /// pushes its state once.
        /// </summary>
        private void OnWrappedViewModelSet()
        {
            if (ViewModel != null)
            {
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
        /// Does nothing when info is already held. Otherwise it searches ViewModel's runtime type
        /// by name and then by OldName; ViewModel must be set.
        /// </summary>
        protected void SetupViewModelMethodInfo()
        {
            if (ViewModelMethodInfo == null)
            {
                ViewModelMethodInfo = ViewModel.GetType().GetMethod(ViewModelMethodName);
                if (ViewModelMethodInfo == null)
                {
                    TryToFindFormerlySerializedAs();
                }
            }
        }

        /// <summary>
        /// Maps a stored old name onto a renamed method through the attribute's OldName, rewriting
        /// both the name and the info. Empty OldNames are ignored, and the last match found wins.
        /// </summary>
        private void TryToFindFormerlySerializedAs()
        {
            var methods = ViewModel.GetType().GetMethods();
            foreach (var method in methods)
            {
                var bindingAttribute = method.TryGetAttribute<MVVMBidingAttribute>();
                if (bindingAttribute != null && bindingAttribute.OldName.IsNullOrEmpty() == false && bindingAttribute.OldName == ViewModelMethodName)
                {
                    ViewModelMethodName = method.Name;
                    ViewModelMethodInfo = method;
                }
            }
        }

        /// <summary>
        /// Method info is resolved first and only then is OnViewModelChanged subscribed to
        /// EventViewModelChanged.
        /// </summary>
        private void SetupViewModel()
        {
            SetupViewModelMethodInfo();
            ViewModel.EventViewModelChanged += OnViewModelChanged;
        }
        
        protected virtual void OnEnabled() { }

        /// <summary>
        /// Removes the handlers added in OnEnable and OnWrappedViewModelSet, then calls OnDisabled.
        /// </summary>
        private void OnDisable()
        {
            if (ViewModel != null)
            {
                ViewModel.EventViewModelChanged -= OnViewModelChanged;
            }
            if (ViewModelWrapper != null)
            {
                ViewModelWrapper.EventWrappedViewModelSet -= OnWrappedViewModelSet;
            }
            
            OnDisabled();
        }

        protected virtual void OnDisabled() { }

        protected virtual void OnViewModelChanged() { }
        
        public void OnBeforeSerialize()
        {
        }

        public void OnAfterDeserialize()
        {
            OnAfterDeserialized();
        }
        
        protected virtual void OnAfterDeserialized() { }
    }
}

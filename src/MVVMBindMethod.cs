/*
 * Binds a UnityEvent on another component of this GameObject to a parameterless method of a view
 * model, so that raising the event calls the method. In the editor, Odin dropdowns offer two
 * lists: events, which are public instance properties and fields of UnityEventBase-derived types
 * that are not marked obsolete, and methods marked with MVVMBidingAttribute on MVVMViewModel or
 * MVVMViewModelWrapper components found on this object and each of its ancestors. The Source and
 * Event setters store the choices as names, components and reflection members. On enable the view
 * model is taken directly or from the wrapper, the MethodInfo is recovered by name or through the
 * attribute's OldName, the event is read again by name, and a binder from
 * MVVMUnityEventBinderFactory routes it to OnEvent. OnDisable removes the subscriptions and
 * disposes the binder, and subclasses hook in through the virtual On* methods.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ModestTree;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.Events;

namespace VM.MVVM
{
    /// <summary>
    /// ISerializationCallbackReceiver is implemented only to pass OnAfterDeserialize on to the
    /// OnAfterDeserialized hook; OnBeforeSerialize does nothing.
    /// </summary>
    public class MVVMBindMethod : MonoBehaviour, ISerializationCallbackReceiver
    {
        /// <summary>
        /// The stored method name is the lasting key of the binding; SetupViewModelMethodInfo
        /// rebuilds ViewModelMethodInfo from it when none is held.
        /// </summary>
        [SerializeField, ValueDropdown(nameof(GetViewModelMethods))] 
        private string ViewModelMethodName;
        [SerializeField]
        protected MVVMViewModel ViewModel;
        [SerializeField]
        protected MVVMViewModelWrapper ViewModelWrapper;
        /// <summary>
        /// Filled by the Source setter, or by SetupViewModelMethodInfo on enable when still null;
        /// OnEvent invokes it on ViewModel.
        /// </summary>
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
                // A direct view model takes precedence over a wrapper. With neither, Item1 is null
                // but the name is still returned, so the dropdown can keep showing the stored
                // choice.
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
                // Both fields are set from one component through `as` casts, so picking a view
                // model clears any wrapper and picking a wrapper clears the view model. A
                // component of neither type clears both and only logs an error.
                ViewModelMethodName = value.Item2;
                ViewModel = value.Item1 as MVVMViewModel;
                ViewModelWrapper = value.Item1 as MVVMViewModelWrapper;
                if (ViewModel != null)
                {
                    ViewModelMethodInfo = ViewModel.GetType().GetMethod(value.Item2);
                }
                else if (ViewModelWrapper != null)
                {
                    // A wrapper is searched through its WrappingType, because the wrapped instance
                    // is only reachable through TryGetWrappedViewModel, which can fail.
                    ViewModelMethodInfo = ViewModelWrapper.WrappingType.GetMethod(value.Item2);
                }
                else
                {
                    Debug.LogError($"{nameof(MVVMBindMethod)}.{nameof(Source)}_set: ViewModel and ViewModelWrapper are null");
                }
            }
        }
        
        /// <summary>
        /// Created in OnEnable only when an event was resolved, and disposed in OnDisable; each
        /// enable replaces it with a new binder.
        /// </summary>
        private MVVMUnityEventBinderBase ViewEventBinder;

        [SerializeField, ValueDropdown(nameof(GetViewEventProperties))]
        private string ViewEventName;
        [SerializeField]
        private Component ViewEventComponent;
        /// <summary>
        /// Typed as MemberInfo because the chosen event can be either a PropertyInfo or a
        /// FieldInfo, depending on which list in GetViewEventProperties it came from.
        /// </summary>
        [HideInInspector, SerializeField]
        private System.Reflection.MemberInfo ViewEventPropertyInfo;
        [SerializeField]
        private UnityEventBase ViewEvent;
        public Tuple<Component, System.Reflection.MemberInfo> Event 
        { 
            get => new Tuple<Component, System.Reflection.MemberInfo>(ViewEventComponent, ViewEventPropertyInfo);
            set
            {
                // value.Item2 must not be null, because its Name is read before anything else is
                // stored.
                ViewEventName = value.Item2.Name;
                ViewEventComponent = value.Item1;
                ViewEventPropertyInfo = value.Item2;
    
                // Resolves ViewEvent at once when both parts are known, so the reference matches
                // the choice even before the component is enabled.
                if (ViewEventComponent != null && ViewEventPropertyInfo != null)
                {
                    SetupViewEvent();
                }
            }
        }

        public IEnumerable GetViewEventProperties()
        {
            var results = new System.Collections.Generic.List<ValueDropdownItem>();

            // Only components on this same GameObject are searched. Missing-script entries, which
            // come back as null, and this binder itself are skipped.
            var components = transform.GetComponents<Component>();
            foreach (var component in components)
            {
                if (component == null || component == this)
                {
                    continue;
                }
                var type = component.GetType();
                // Matches properties whose type derives from UnityEventBase; for example, a
                // Button's onClick appears as "Button/onClick". Obsolete members are dropped from
                // the list.
                var properties = type.GetProperties(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance)
                    .Where(propertyInfo => propertyInfo.PropertyType.IsSubclassOf(typeof(UnityEventBase)))
                    .Where(propertyInfo => propertyInfo.GetCustomAttributes(typeof(ObsoleteAttribute), true).Any() == false);
            
                foreach (var property in properties)
                {
                    results.Add(new ValueDropdownItem($"{type.Name}/{property.Name}", new Tuple<Component, System.Reflection.MemberInfo>(component, type.GetProperty(property.Name))));
                }
                // Public instance fields go through the same two filters. Their entries carry the
                // FieldInfo itself, and SetupViewEvent later finds them by name once no property
                // of that name exists.
                var publicFields = type.GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance)
                    .Where(fieldInfo => fieldInfo.FieldType.IsSubclassOf(typeof(UnityEventBase)))
                    .Where(fieldInfo => fieldInfo.GetCustomAttributes(typeof(ObsoleteAttribute), true).Any() == false);
            
                foreach (var field in publicFields)
                {
                    results.Add(new ValueDropdownItem($"{type.Name}/{field.Name}", new Tuple<Component, System.Reflection.MemberInfo>(component, field)));
                }
            }
            
            return results;
        }
        
        /// <summary>
        /// Accepts every choice. Subclasses can override it to reject a method and fill in
        /// errorMessage and messageType for the inspector.
        /// </summary>
        protected virtual bool ValidateViewModelMethod(Tuple<Component, string> tuple, ref string errorMessage, ref InfoMessageType? messageType)
        {
            return true;
        }
        
        public IEnumerable GetViewModelMethods()
        {
            var viewModelMethods = new System.Collections.Generic.List<ValueDropdownItem>();
            // The search begins at this object's own transform and then climbs the hierarchy.
            GetViewModelMethodsInternal(transform, viewModelMethods);
            
            return viewModelMethods;
        }
        
        /// <summary>
        /// Each level adds view models before wrappers and then recurses into the parent, so nearer
        /// components are listed first. The recursion stops at the root, where parent is null.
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
        /// GetMethods() with no flags returns public methods, including inherited ones. Only
        /// methods with MVVMBidingAttribute that pass CheckMethodCondition are added. The label
        /// uses the GameObject name: a view model on "Shop" with a marked method Buy appears as
        /// "Shop/Buy". The entry stores only the name, and the Source setter resolves the
        /// MethodInfo from it.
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
        /// The wrapper's own type is not searched; its WrappingType is, so the list shows the
        /// methods of the view model type that it wraps.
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
        /// Extra filter for the dropdown after the attribute check; by default it accepts every
        /// marked method.
        /// </summary>
        protected virtual bool CheckMethodCondition(System.Reflection.MethodInfo methodInfo)
        {
            return true;
        }

        /// <summary>
        /// Order matters: the view model is wired first, then the event is read again and the
        /// binder created, then OnEnabled runs, and last the current state is pushed once through
        /// OnViewModelChanged if the view model IsSet.
        /// </summary>
        private void OnEnable()
        {
            // A direct view model is used only when no wrapper is set. With a wrapper, the
            // ViewModel field is overwritten by the out parameter of TryGetWrappedViewModel.
            if (ViewModel != null && ViewModelWrapper == null)
            {
                SetupViewModel();
            }

            if (ViewModelWrapper != null)
            {
                if (ViewModelWrapper.TryGetWrappedViewModel(out ViewModel))
                {
                    SetupViewModel();
                }
                // This subscription lets a view model that the wrapper sets later still be picked
                // up, through OnWrappedViewModelSet.
                ViewModelWrapper.EventWrappedViewModelSet += OnWrappedViewModelSet;
            }

            SetupViewEvent();

            if (ViewEvent != null)
            {
                // Created after SetupViewEvent, so it binds the event instance read from the live
                // component rather than the inspector-time reference.
                ViewEventBinder = MVVMUnityEventBinderFactory.Create(ViewEvent, OnEvent);
            }

            OnEnabled();

            if (ViewModel != null && ViewModel.IsSet)
            {
                OnViewModelChanged();
            }
        }

        /// <summary>
        /// Called with no arguments, so the chosen method must be parameterless. Does nothing
        /// until a view model is bound.
        /// </summary>
        private void OnEvent()
        {
            if (ViewModel != null)
            {
                ViewModelMethodInfo.Invoke(ViewModel, null);
            }
        }

        /// <summary>
        /// The old view model is unsubscribed before the out parameter overwrites ViewModel, so it
        /// stops calling OnViewModelChanged. The new one is then wired up and its current state is
        /// pushed at once.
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
        /// Runs only while ViewModelMethodInfo is null, so a MethodInfo set earlier by the Source
        /// setter is kept. The lookup uses ViewModel's runtime type, which on the wrapper path is
        /// the wrapped instance, so ViewModel must already be set.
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
        /// Handles renamed methods. If a marked method's OldName equals the stored name, that
        /// method's name and info are adopted: a stored "Buy" with a method Purchase whose OldName
        /// is "Buy" becomes "Purchase". An empty OldName never matches. The loop does not stop, so
        /// with several matches the last one in GetMethods order wins.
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
        /// Resolves the method before subscribing, so the method info is already set up before the
        /// view model is subscribed to for changes.
        /// </summary>
        private void SetupViewModel()
        {
            SetupViewModelMethodInfo();
            ViewModel.EventViewModelChanged += OnViewModelChanged;
        }
        
        /// <summary>
        /// Looks the event up again by name on each enable, as a property or else a field. This
        /// takes over from the inspector-time ViewEvent reference; a name found as neither leaves
        /// no event.
        /// </summary>
        private void SetupViewEvent()
        {
            if (ViewEventComponent != null && ViewEventName != null)
            {
                var type = ViewEventComponent.GetType();
                var propertyInfo = type.GetProperty(ViewEventName);
                ViewEvent = (UnityEventBase)(propertyInfo != null ? propertyInfo.GetValue(ViewEventComponent) : type.GetField(ViewEventName)?.GetValue(ViewEventComponent));
            }
        }
        
        /// <summary>
        /// Hook called from OnEnable after the event binder exists and before the first
        /// OnViewModelChanged.
        /// </summary>
        protected virtual void OnEnabled() { }

        /// <summary>
        /// Reverses each subscription made in OnEnable and OnWrappedViewModelSet, then gives
        /// subclasses OnDisabled.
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

            if (ViewEventBinder != null)
            {
                ViewEventBinder.Dispose();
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

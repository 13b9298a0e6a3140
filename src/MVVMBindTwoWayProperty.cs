/*
 * Adds a return path to a property binding. A UnityEvent on a component of the same GameObject is
 * chosen in the editor, and each time it fires, the view-component property is read, converted to
 * the view-model property's type and written into the view model. The event is stored as a
 * component plus member name and resolved again on enable. A binder from
 * MVVMUnityEventBinderFactory attaches OnEvent to it and is disposed on disable.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.Events;

namespace VM.MVVM
{
    public class MVVMBindTwoWayProperty : MVVMBindProperty
    {
        /// <summary>
        /// The getter pairs the stored component and member; the setter also resolves the event
        /// object right away once both are present.
        /// </summary>
        public Tuple<Component, MemberInfo> Event
        {
            get => new Tuple<Component, MemberInfo>(ViewEventComponent, ViewEventPropertyInfo);
            set
            {
                ViewEventName = value.Item2.Name;
                ViewEventComponent = value.Item1;
                ViewEventPropertyInfo = value.Item2;

                if (ViewEventComponent != null && ViewEventPropertyInfo != null)
                {
                    SetupViewEvent();
                }
            }
        }

        [SerializeField] 
        private string ViewEventName;
        [SerializeField]
        private Component ViewEventComponent;

        [SerializeField, HideInInspector]
        private MemberInfo ViewEventPropertyInfo;

        [SerializeField]
        private UnityEventBase ViewEvent;

        private MVVMUnityEventBinderBase ViewEventBinder;

        /// <summary>
        /// Lists public instance properties and fields, not marked Obsolete, of every other
        /// component on this GameObject whose type derives from UnityEventBase. Each item is
        /// labelled "TypeName/MemberName" and carries the tuple that the Event setter takes.
        /// </summary>
        public IEnumerable GetViewEventProperties()
        {
            List<ValueDropdownItem> properties = new List<ValueDropdownItem>();
            
            foreach (Component component in transform.GetComponents<Component>())
            {
                if (component == null || component == this)
                {
                    continue;
                }
                
                Type type = component.GetType();
                foreach (PropertyInfo propertyInfo in type.GetProperties(BindingFlags.Instance | BindingFlags.Public).Where(propertyInfo =>propertyInfo.PropertyType.IsSubclassOf(typeof(UnityEventBase))).Where(propertyInfo => !propertyInfo.GetCustomAttributes(typeof(ObsoleteAttribute), true).Any()))
                {
                    properties.Add(new ValueDropdownItem(type.Name + "/" + propertyInfo.Name, new Tuple<Component, MemberInfo>(component, type.GetProperty(propertyInfo.Name))));
                }

                foreach (FieldInfo fieldInfo in type.GetFields(BindingFlags.Instance | BindingFlags.Public).Where(fieldInfo =>fieldInfo.FieldType.IsSubclassOf(typeof(UnityEventBase))).Where(fieldInfo => !fieldInfo.GetCustomAttributes(typeof(ObsoleteAttribute), true).Any()))
                {
                    properties.Add(new ValueDropdownItem(type.Name + "/" + fieldInfo.Name, new Tuple<Component, MemberInfo>(component, fieldInfo)));
                }
            }
            
            return properties;
        }

        protected override void OnEnabled()
        {
            base.OnEnabled();
            SetupViewEvent();

            if (ViewEvent != null)
            {
                // Create returns null when it cannot build a binder, and OnDisabled checks for
                // that.
                ViewEventBinder = MVVMUnityEventBinderFactory.Create(ViewEvent, OnEvent);
            }
        }

        protected override void OnDisabled()
        {
            base.OnDisabled();
            if (ViewEventBinder != null)
            {
                ViewEventBinder.Dispose();
            }
        }

        private void OnEvent()
        {
            // Convert.ChangeType bridges differing types; for example, a float 0.7 written to an
            // int property becomes 1. A value that cannot be converted throws.
            ViewModelPropertyInfo.SetValue(ViewModel, Convert.ChangeType(ViewComponentPropertyInfo.GetValue(ViewComponent), ViewModelPropertyInfo.PropertyType));
        }
        
        /// <summary>
        /// Re-resolves the event object from its stored name at enable time, as a property or else
        /// a field, because MemberInfo does not survive Unity serialization. A name found as
        /// neither leaves no event.
        /// </summary>
        private void SetupViewEvent()
        {
            if (ViewEventComponent != null && ViewEventName != null)
            {
                Type type = ViewEventComponent.GetType();
                PropertyInfo propertyInfo = type.GetProperty(ViewEventName);
                ViewEvent = (UnityEventBase)(propertyInfo != null ? propertyInfo.GetValue(ViewEventComponent) : type.GetField(ViewEventName)?.GetValue(ViewEventComponent));
            }
        }
        
        /// <summary>
        /// Plain holder for an event together with its name, declaring type and component type.
        /// </summary>
        public class BindableEvent
        {
            public UnityEventBase UnityEvent { get; set; }
            public string Name { get; set; }
            public Type DeclaringType { get; set; }
            public Type ComponentType { get; set; }
        }
    }
}

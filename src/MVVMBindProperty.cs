/*
 * Copies a view model property, chosen through the base MVVMBindAbstract, onto a property of
 * another component on this GameObject each time OnViewModelChanged runs. The destination is
 * picked from a dropdown of the public properties of sibling components. Validators on both the
 * source and the destination fields check that the source type can be cast to the destination
 * type. The PropertyInfo is looked up again by name on enable and after deserialization when not
 * held.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using Sirenix.OdinInspector;
using Sirenix.Utilities;
using UnityEngine;

namespace VM.MVVM
{
    public class MVVMBindProperty : MVVMBindAbstract
    {
        /// <summary>
        /// The destination property name is what the binding keeps; ViewComponentPropertyInfo is
        /// rebuilt from it.
        /// </summary>
        [SerializeField, ValueDropdown(nameof(GetViewComponentProperties))] 
        private string ViewComponentPropertyName;

        [SerializeField]
        protected Component ViewComponent;
        [HideInInspector, SerializeField]
        protected PropertyInfo ViewComponentPropertyInfo;

        [OnValueChanged(nameof(ViewComponentPropertyName))]
        [ValueDropdown(nameof(GetViewComponentProperties))]
        [ValidateInput(nameof(ValidateComponentProperty))]
        [HorizontalGroup("Destination")]
        [HideLabel]
        public Tuple<Component, PropertyInfo> Destination
        {
            get => new Tuple<Component, PropertyInfo>(ViewComponent, ViewComponentPropertyInfo);
            set
            {
                // Item2 must not be null, because its Name is read first.
                ViewComponentPropertyName = value.Item2.Name;
                ViewComponent = value.Item1;
                ViewComponentPropertyInfo = value.Item2;
            }
        }

        /// <summary>
        /// Returns true with no message while the destination or the source is still unpicked, so a
        /// half-made binding is not flagged.
        /// </summary>
        private bool ValidateComponentProperty(Tuple<Component, PropertyInfo> tuple, ref string errorMessage, ref InfoMessageType? messageType)
        {
            if (tuple == null || tuple.Item2 == null || ViewModelPropertyInfo == null)
            {
                return true;
            }

            return ValidateProperties(ViewModelPropertyInfo, tuple.Item2, ref errorMessage, ref messageType);
        }

        /// <summary>
        /// Validates from the source side: the chosen name is looked up as a property on the
        /// ViewModel's runtime type.
        /// </summary>
        protected override bool ValidateViewModelProperty(Tuple<Component, string> tuple, ref string errorMessage, ref InfoMessageType? messageType)
        {
            if (tuple == null || tuple.Item2 == null || ViewComponentPropertyInfo == null)
            {
                return true;
            }

            return ValidateProperties(ViewModel.GetType().GetProperty(tuple.Item2), ViewComponentPropertyInfo, ref errorMessage, ref messageType);
        }

        /// <summary>
        /// Uses Sirenix's IsCastableTo on the two property types. On failure the message reads
        /// "Cannot cast Source[...] to Destination[...]" with both type names, as an error.
        /// </summary>
        private bool ValidateProperties(PropertyInfo source, PropertyInfo destination, ref string errorMessage, ref InfoMessageType? messageType)
        {
            if (source.PropertyType.IsCastableTo(destination.PropertyType) == false)
            {
                errorMessage = $"Cannot cast Source[{source.PropertyType}] to Destination[{destination.PropertyType}]";
                messageType = InfoMessageType.Error;

                return false;
            }

            return true;
        }

        public IEnumerable GetViewComponentProperties()
        {
            var results = new System.Collections.Generic.List<ValueDropdownItem>();
            
            // Searches only components on this GameObject, skipping null entries and this binder.
            // GetProperties() with no flags returns public properties.
            var components = transform.GetComponents<Component>();
            foreach (var component in components)
            {
                if (component == null || component == this)
                {
                    continue;
                }
                var type = component.GetType();
                var properties = type.GetProperties();
                foreach (var property in properties)
                {
                    if (CheckComponentPropertyCondition(property))
                    {
                        results.Add(new ValueDropdownItem($"{type.Name}/{property.Name}", new Tuple<Component, PropertyInfo>(component, property)));
                    }
                }
            }
            
            return results;
        }
        
        /// <summary>
        /// Filter for the destination dropdown; the default offers every public property.
        /// </summary>
        protected virtual bool CheckComponentPropertyCondition(PropertyInfo propertyInfo)
        {
            return true;
        }

        protected override void OnEnabled()
        {
            SetupViewComponentPropertyInfo();
        }

        /// <summary>
        /// Looks up by name only when no info is held and a component is set.
        /// </summary>
        private void SetupViewComponentPropertyInfo()
        {
            if (ViewComponentPropertyInfo == null && ViewComponent != null)
            {
                ViewComponentPropertyInfo = ViewComponent.GetType().GetProperty(ViewComponentPropertyName);
            }
        }

        protected override void OnViewModelChanged()
        {
            // A value the destination type already holds, or null (the default of a value type),
            // is set as it is. Others go through Convert.ChangeType, for example an int 3 to a
            // float 3.0 or to the string "3"; it throws for types that do not implement
            // IConvertible.
            var value = ViewModelPropertyInfo.GetValue(ViewModel);
            ViewComponentPropertyInfo.SetValue(ViewComponent, value == null || ViewComponentPropertyInfo.PropertyType.IsInstanceOfType(value) ? value : Convert.ChangeType(value, ViewComponentPropertyInfo.PropertyType));
        }

        protected override void OnAfterDeserialized()
        {
            base.OnAfterDeserialized();
            // SafeIsUnityNull also treats destroyed Unity objects as null, so the lookup is
            // skipped when there is no live component.
            if (ViewComponent.SafeIsUnityNull() == false)
            {
                SetupViewComponentPropertyInfo();
            }
        }
    }
}

/*
 * Reflection helpers that build Odin ValueDropdownItem lists for the editor.
 * GetViewModelProperties walks from a transform up through every ancestor. At each level it adds
 * the properties marked with MVVMBidingAttribute, first from view models and then from wrappers,
 * filtered by the caller's predicate. Each item carries the component and property name in the
 * tuple form that MVVMBindPureProperty.Source accepts. GetAllInheritingTypes lists classes from
 * every loaded assembly that inherit from a given type.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ModestTree;
using Sirenix.OdinInspector;
using Sirenix.Utilities;

namespace VM.MVVM
{
    public static class MVVMTools
    {
        public static IEnumerable GetViewModelProperties(UnityEngine.Transform transform, Func<PropertyInfo, bool> checkProperty)
        {
            List<ValueDropdownItem> properties = new List<ValueDropdownItem>();
            GetViewModelProperties(transform, properties, checkProperty);
            return properties;
        }

        /// <summary>
        /// Nearer levels come first, because recursion moves to the parent only after the current
        /// level is done.
        /// </summary>
        private static void GetViewModelProperties(UnityEngine.Transform transformToSearch, List<ValueDropdownItem> properties, Func<PropertyInfo, bool> checkProperty)
        {
            foreach (var component in transformToSearch.GetComponents<MVVMViewModel>())
            {
                if (component == null)
                {
                    continue;
                }

                AddComponentProperties(component, properties, checkProperty);
            }

            foreach (var component in transformToSearch.GetComponents<MVVMViewModelWrapper>())
            {
                if (component == null)
                {
                    continue;
                }

                AddComponentProperties(component, properties, checkProperty);
            }

            if (transformToSearch.parent == null)
            {
                return;
            }

            GetViewModelProperties(transformToSearch.parent, properties, checkProperty);
        }

        private static void AddComponentProperties(MVVMViewModel component, List<ValueDropdownItem> properties, Func<PropertyInfo, bool> checkProperty)
        {
            foreach (PropertyInfo propertyInfo in component.GetType().GetProperties())
            {
                if (!propertyInfo.HasAttribute(typeof(MVVMBidingAttribute)) || !checkProperty(propertyInfo)) continue;
                // Labels read "objectName/PropertyName".
                properties.Add(new ValueDropdownItem(component.name + "/" + propertyInfo.Name,
                    new Tuple<UnityEngine.Component, string>(component, propertyInfo.Name)));
            }
        }

        /// <summary>
        /// A wrapper offers the properties of its WrappingType rather than of its own class, and
        /// the item still names the wrapper as the component.
        /// </summary>
        private static void AddComponentProperties(MVVMViewModelWrapper component, List<ValueDropdownItem> properties, Func<PropertyInfo, bool> checkProperty)
        {
            foreach (PropertyInfo propertyInfo in component.WrappingType.GetProperties())
            {
                if (!propertyInfo.HasAttribute(typeof(MVVMBidingAttribute)) || !checkProperty(propertyInfo)) continue;
                properties.Add(new ValueDropdownItem(component.name + "/" + propertyInfo.Name,
                    new Tuple<UnityEngine.Component, string>(component, propertyInfo.Name)));
            }
        }

        public static IEnumerable GetAllBindingTypes()
        {
            return GetAllInheritingTypes<MVVMViewModel>();
        }
        
        public static IEnumerable GetAllInheritingTypes<T>()
        {
            List<Type> types = new List<Type>();

            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] assemblyTypes;

                try
                {
                    assemblyTypes = assembly.GetTypes();
                }
                catch (ReflectionTypeLoadException e)
                {
                    // If some types fail to load, e.Types still holds the ones that loaded, with
                    // null entries for the rest; hence the null check below.
                    assemblyTypes = e.Types;
                }

                if (assemblyTypes == null)
                {
                    continue;
                }

                foreach (var type in assemblyTypes)
                {
                    if (type != null && type.IsClass && type.InheritsFrom(typeof(T)))
                    {
                        types.Add(type);
                    }
                }
            }

            // The types are collected at once, but the Select creates the dropdown items lazily
            // each time the result is enumerated.
            return types.Select((Type type) => new ValueDropdownItem(type.Name, type));
        }
    }
}

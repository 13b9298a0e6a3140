/*
 * Component that lets the inspector pick a view model type and holds a view model instance
 * assigned at runtime, raising an event on each assignment. The chosen type is stored as an
 * assembly-qualified name and resolved with Type.GetType on first read.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Sirenix.OdinInspector;
using Sirenix.Utilities;
using UnityEngine;

namespace VM.MVVM {
    
    /// <summary>
    /// Для универсального встраивания MVVMViewModel позволяю задать тип MVVMViewModel инспекторе, но этот тип может быть не сериализуемым
    /// </summary>
    public class MVVMViewModelWrapper : MonoBehaviour {

        [SerializeField, HideInInspector] string WrappingTypeName;
        /// <summary>
        /// Not serialized; rebuilt from WrappingTypeName after load.
        /// </summary>
        Type _WrappingType;
        [SerializeField, ShowInInspector, ValueDropdown("GetAllBindingTypes")]
        public Type WrappingType {
            get {
                if (_WrappingType == null && !string.IsNullOrEmpty(WrappingTypeName)) {
                    _WrappingType = Type.GetType(WrappingTypeName);
                }
                return _WrappingType;
            }
            set {
                _WrappingType = value;
                WrappingTypeName = _WrappingType.AssemblyQualifiedName;
            }
        }
        
        /// <summary>
        /// Scans every loaded assembly for classes derived from MVVMViewModel; when an assembly
        /// fails to load some types, it uses those that did load and skips the null entries.
        /// </summary>
        public static IEnumerable GetAllBindingTypes() {
            List<Type> types = new List<Type>();
            foreach (System.Reflection.Assembly assembly in AppDomain.CurrentDomain.GetAssemblies()) {
                Type[] assemblyTypes;
                try {
                    assemblyTypes = assembly.GetTypes();
                } catch(System.Reflection.ReflectionTypeLoadException e) {
                    assemblyTypes = e.Types;
                }
                if (assemblyTypes != null) {
                    foreach (Type type in assemblyTypes) {
                        if (type != null && type.IsClass && type.InheritsFrom(typeof(MVVMViewModel)))
                            types.Add(type);
                    }
                }
            }
            // Each dropdown item shows the short type name and stores the Type itself.
            return types.Select(type => new ValueDropdownItem(type.Name, type));
        }

        [SerializeField] MVVMViewModel WrappedViewModel = default;
        
        public event Action EventWrappedViewModelSet = default;

        /// <summary>
        /// The event fires on every call, even when the same or a null view model is passed.
        /// </summary>
        public void Set(MVVMViewModel viewModel) {
            WrappedViewModel = viewModel;
            EventWrappedViewModelSet?.Invoke();
        }
        
        public bool TryGetWrappedViewModel( out MVVMViewModel wrappedViewModel) {
            wrappedViewModel = WrappedViewModel;
            // Unity's overloaded comparison treats a destroyed view model as null, so this returns
            // false even though the out value still holds the object.
            return WrappedViewModel != null;
        }

    }
}

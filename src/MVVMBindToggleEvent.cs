/*
 * Turns a Toggle's value changes into event calls: switching on invokes OnEvent and switching off
 * invokes OffEvent. Each EventDescription holds an event object and a list of bindings whose
 * current values become the arguments of that event's Invoke method, which is found by reflection
 * in Awake. The MonoBehaviour forwards enable and disable to both descriptions, so their bindings
 * attach and detach together with it.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using VM.MVVM;

namespace VM.MVVM
{
    [RequireComponent(typeof(Toggle))]
    public class MVVMBindToggleEvent : MonoBehaviour
    {
        public EventDescription OffEvent;
        public EventDescription OnEvent;
        
        private Toggle Toggle;

        private void Awake()
        {
            if (OffEvent != null)
            {
                OffEvent.Awake();
            }

            if (OnEvent != null)
            {
                OnEvent.Awake();
            }
        }
        
        /// <summary>
        /// Unity calls Reset when the component is added or reset in the editor. Both descriptions
        /// get this transform as Parent, so their parameter dropdowns search from here upward.
        /// </summary>
        private void Reset()
        {
            Transform parent = transform;
            OffEvent = new EventDescription();
            OffEvent.Parent = parent;
            OnEvent = new EventDescription();
            OnEvent.Parent = parent;
        }

        private void OnEnable()
        {
            // Without a Toggle nothing is subscribed, and OnDisable also returns early because it
            // checks the same field.
            Toggle = GetComponent<Toggle>();

            if (Toggle == null)
            {
                return;
            }
            
            Toggle.onValueChanged.AddListener(OnToggleValueChanged);
     
            OnEvent.OnEnable();
            OffEvent.OnEnable();
        }

        private void OnDisable()
        {
            if (Toggle == null)
            {
                return;
            }
            
            Toggle.onValueChanged.RemoveListener(OnToggleValueChanged);
            
            OnEvent.OnDisable();
            OffEvent.OnDisable();
        }

        private void OnToggleValueChanged(bool isOn)
        {
            if (isOn)
            {
                if (OnEvent == null)
                {
                    return;
                }
                OnEvent.Invoke();
            }
            else
            {
                if (OffEvent == null)
                {
                    return;
                }

                OffEvent.Invoke();
            }
        }

        [Serializable]
        public class EventDescription
        {
            [SerializeField, HideInInspector]
            internal Transform Parent;

            [SerializeField]
            private List<MVVMBindPureProperty> Parameters = new List<MVVMBindPureProperty>();
            [SerializeField]
            private VMEventAbstractBase Event;

            /// <summary>
            /// Resolved by name in Awake, so Invoke relies on Awake having run while Event was set.
            /// </summary>
            private MethodInfo EventInvoke;

            internal void Awake()
            {
                if (Event != null)
                {
                    EventInvoke = Event.GetType().GetMethod("Invoke");
                }
            }

            internal void OnEnable()
            {
                foreach (var parameter in Parameters)
                {
                    parameter.OnEnable();
                }
            }
            
            internal void OnDisable()
            {
                foreach (var parameter in Parameters)
                {
                    parameter.OnDisable();
                }
            }
            
            /// <summary>
            /// Builds one argument per binding in list order and uses null for unresolved bindings.
            /// MethodInfo.Invoke throws TargetParameterCountException if the count differs from the
            /// parameter count of Invoke.
            /// </summary>
            internal void Invoke()
            {
                if (Event != null)
                {
                    object[] parameters = new object[Parameters.Count];
                    for (int i = 0; i < Parameters.Count; i++)
                    {
                        if (Parameters[i].TryGetBindingValue(out object value))
                        {
                            parameters[i] = value;
                        }
                        else
                        {
                            parameters[i] = null;
                        }
                    }

                    EventInvoke.Invoke(Event, parameters);
                }
            }
            
            /// <summary>
            /// New bindings search from Parent, so Parent must already be set, as Reset does.
            /// </summary>
            private void AddParameter()
            {
                Parameters.Add(new MVVMBindPureProperty(Parent));
            }
        }
    }
}

/*
 * Passes a view model property's value to an IPropertyViewBase component on a chosen GameObject by
 * calling its Set method through reflection. The interface is found lazily from
 * DestinationGameObject, and Set is looked up each time the component is enabled.
 */
using System.Reflection;
using Zenject;
using UnityEngine;

namespace VM.MVVM
{
    public class MVVMBindPropertyView : MVVMBindAbstract
    {
        /// <summary>
        /// Not serialized; it is rebuilt from DestinationGameObject when first needed.
        /// </summary>
        private IPropertyViewBase DestinationInterface;
        [SerializeField]
        private GameObject DestinationGameObject;
        private MethodInfo MethodInfo;

        public IPropertyViewBase Destination
        {
            get
            {
                SetupDestinationInterface();
                return DestinationInterface;
            }
            set
            {
                // A value that is not a Component clears the GameObject, but the interface is
                // still held until the next load.
                DestinationGameObject = (value as Component)?.gameObject;
                DestinationInterface = value;
            }
        }


        private void SetupDestination()
        {
            SetupDestinationInterface();
            if (DestinationInterface != null)
            {
                MethodInfo = Destination.GetType().GetMethod("Set");
            }
        }

        private void SetupDestinationInterface()
        {
            // The GameObject test treats destroyed objects as false; an interface that is already
            // cached is kept.
            if (DestinationGameObject && DestinationInterface == null)
            {
                DestinationInterface = DestinationGameObject.GetComponent(typeof(IPropertyViewBase)) as IPropertyViewBase;
            }
        }

        protected override void OnEnabled()
        {
            base.OnEnabled();
            
            SetupDestination();
        }

        protected override void OnViewModelChanged()
        {
            // Nothing is called until OnEnabled has found a Set method on the destination.
            if (MethodInfo != null && Destination != null)
            {
                MethodInfo?.Invoke(Destination, new object[] { ViewModelPropertyInfo.GetValue(ViewModel) });    
            }
        }
    }
}

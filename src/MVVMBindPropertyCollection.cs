/*
 * Shows an enumerable view model property as pooled element instances under InstantiateTransform.
 * On each change, the active elements are cleared, one instance is taken from the pool for each
 * item and handed that item through its Set method, and then DeactivateAllInPool is called.
 * Zenject injects the pool, and Awake gives it the prefab.
 */
using System.Collections;
using System.Collections.Generic;
using Sirenix.Utilities;
using UnityEngine;
using Zenject;

namespace VM.MVVM
{
    public class MVVMBindPropertyCollection : MVVMBindAbstract
    {
        [Inject]
        private VMMonoBehaviourPool<MonoBehaviour> ElementPool;
        
        [SerializeField] 
        private MonoBehaviour ElementPrefab;
        [SerializeField]
        private RectTransform InstantiateTransform;

        /// <summary>
        /// Only properties whose type implements or inherits IEnumerable are offered as a source.
        /// </summary>
        protected override bool CheckPropertyCondition(System.Reflection.PropertyInfo propertyInfo)
        {
            return propertyInfo.PropertyType.ImplementsOrInherits(typeof(IEnumerable));
        }

        protected override void OnViewModelChanged()
        {
            var list = ViewModelPropertyInfo.GetValue(ViewModel) as IEnumerable;
            // A null value, or one that is not IEnumerable, clears the active elements with
            // ClearActive(true) and shows nothing.
            if (list == null)
            {
                ElementPool.ClearActive(true);
                return;
            }
            
            ElementPool.ClearActive(false);
            foreach (var element in list)
            {
                var instance = ElementPool.Get(InstantiateTransform, -1);
                var propertyView = instance.GetComponent(typeof(IPropertyViewBase)) as IPropertyViewBase;
                // Set is found by name on the element's IPropertyViewBase and called with the
                // item. Elements without a property view or a Set method are still activated.
                var method = propertyView?.GetType().GetMethod("Set");
                method?.Invoke(propertyView, new object[] { element });
                instance.gameObject.TrySetActive(true);
            }
            ElementPool.DeactivateAllInPool();
        }


        /// <summary>
        /// Awake runs before OnEnable, so the pool has its prefab before any Get in
        /// OnViewModelChanged.
        /// </summary>
        private void Awake()
        {
            ElementPool.SetPrefab(ElementPrefab);
        }
    }
}

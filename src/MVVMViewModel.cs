/*
 * Base view model that tells its views to update by raising an event, either at once or batched.
 * When batching is enabled, a change adds the model to a static set that RefreshAllNeededViews
 * flushes, raising each queued model's event once. The static state is reset at subsystem
 * registration, so each play session starts with an empty set and batching off.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Zenject;


namespace VM.MVVM {
    /// <summary>
    /// ViewModel базовый класс, который занимается кэшированием и формированием данных для View
    ///
    /// Если данное ViewModel нужно обновлять, то вызываем InvokeEventModelViewChanged(). Будут обновлены все представления, которые зарегистрированы
    /// </summary>
    public abstract class MVVMViewModel : MonoBehaviour {

        [SerializeField] public bool ForceImmediatelyRefreshing = default;
        public event Action EventViewModelChanged = default;

        /// <summary>
        /// A set, so a model changed several times before a flush is notified once.
        /// </summary>
        static HashSet<MVVMViewModel> ModelsToRefresh = new HashSet<MVVMViewModel>();
        static bool IsDuringRefreshAllNeededViews = false;
        public static bool RefreshAllNeededViewsEnabled = false;

        

        public static void RefreshAllNeededViews() {
            IsDuringRefreshAllNeededViews = true;
            // During the flush the flag makes changes raised inside handlers fire at once instead
            // of adding to the set being enumerated; destroyed or unset models are skipped, and
            // one handler's exception is logged without stopping the rest.
            foreach (var viewModel in ModelsToRefresh) {
                if (viewModel && viewModel.IsSet) {
                    try {
                        viewModel.EventViewModelChanged?.Invoke();
                    } catch (Exception e) {
                        Debug.LogError(e);
                    }
                }
            }
            ModelsToRefresh.Clear();
            IsDuringRefreshAllNeededViews = false;
        }
        
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        static void ResetStaticFieldsOnGameStart() {
            Debug.Log($"MVVMViewModel.ResetStaticFieldsOnGameStart()");
            ModelsToRefresh = new HashSet<MVVMViewModel>();
            IsDuringRefreshAllNeededViews = false;
            RefreshAllNeededViewsEnabled = false;
        }

        



        bool _IsSet = false;




        protected void InvokeEventModelViewChanged() {
            _IsSet = true;
            if(IsSet)
            {
                // Fires at once when batching is off, the model opts out, or a flush is under way;
                // otherwise it waits in the set.
                if (!RefreshAllNeededViewsEnabled || ForceImmediatelyRefreshing || IsDuringRefreshAllNeededViews)
                    EventViewModelChanged?.Invoke();
                else
                    ModelsToRefresh.Add(this);
            }
        }


        // используется для байдинга. Удаётся получить аналогичное чего ViewModelId
        [MVVMBidingAttribute]
        public MVVMViewModel Self => this;


        /// <summary>
        /// True only after the first change notification and while the subclass reports a model.
        /// </summary>
        public bool IsSet {
            get {
                return _IsSet && IsModelNotNull();
            }
        }
        protected abstract bool IsModelNotNull();







    }
}

/*
 * Attaches a parameterless Action to a UnityEvent with zero, one or two arguments. Each binder
 * casts the event to its exact type, adds a handler that ignores the event's arguments and calls
 * the action, and removes that handler in Dispose. The factory picks the binder class from the
 * event type's generic arguments and builds the generic binders through reflection.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

namespace VM.MVVM
{
    internal abstract class MVVMUnityEventBinderBase : IDisposable
    {
        public abstract void Dispose();
    }
    
    internal class MVVMUnityEventBinder : MVVMUnityEventBinderBase
    {
        private UnityEvent unityEvent;
        private readonly Action action;

        public MVVMUnityEventBinder(UnityEventBase unityEvent, Action action)
        {
            // The cast throws InvalidCastException if the event is not a UnityEvent, so the
            // factory must pick the matching binder.
            this.unityEvent = (UnityEvent)unityEvent;
            this.action = action;
            this.unityEvent.AddListener(EventHandler);
        }
        
        public override void Dispose()
        {
            if (unityEvent == null)
            {
                return;
            }

            unityEvent.RemoveListener(EventHandler);
            // Clearing the field makes a second Dispose return early.
            unityEvent = null;
        }

        private void EventHandler()
        {
            action();
        }
    }
    
    internal class MVVMUnityEventBinder<T0> : MVVMUnityEventBinderBase
    {
        private UnityEvent<T0> unityEvent;
        private readonly Action action;

        public MVVMUnityEventBinder(UnityEventBase unityEvent, Action action)
        {
            this.unityEvent = (UnityEvent<T0>)unityEvent;
            this.action = action;
            this.unityEvent.AddListener(EventHandler);
        }
        
        public override void Dispose()
        {
            if (unityEvent == null)
            {
                return;
            }

            unityEvent.RemoveListener(EventHandler);
            unityEvent = null;
        }

        /// <summary>
        /// The argument is dropped; the action only learns that the event fired.
        /// </summary>
        private void EventHandler(T0 arg0)
        {
            action();
        }
    }
    
    internal class MVVMUnityEventBinder<T0, T1> : MVVMUnityEventBinderBase
    {
        private UnityEvent<T0, T1> unityEvent;
        private readonly Action action;

        public MVVMUnityEventBinder(UnityEventBase unityEvent, Action action)
        {
            this.unityEvent = (UnityEvent<T0, T1>)unityEvent;
            this.action = action;
            this.unityEvent.AddListener(EventHandler);
        }
        
        public override void Dispose()
        {
            if (unityEvent == null)
            {
                return;
            }

            unityEvent.RemoveListener(EventHandler);
            unityEvent = null;
        }

        private void EventHandler(T0 arg0, T1 arg1)
        {
            action();
        }
    }
    
    internal static class MVVMUnityEventBinderFactory
    {
        public static MVVMUnityEventBinderBase Create(UnityEventBase unityEvent, Action action)
        {
            // Reads the generic arguments of the direct base class of the event's type. A class
            // deriving from UnityEvent<float> gives [float] and the one-argument binder, while no
            // arguments give the parameterless binder.
            var genericArgumentsTypes = unityEvent.GetType().BaseType.GetGenericArguments();

            if (!genericArgumentsTypes.Any())
            {
                return new MVVMUnityEventBinder(unityEvent, action);
            }
            // Binders are defined for one and two arguments; more fail MakeGenericType and land in
            // the catch, which returns null.
            var binderType = genericArgumentsTypes.Length == 1 ? typeof(MVVMUnityEventBinder<>) : typeof(MVVMUnityEventBinder<,>);
            try
            {
                // The constructor arguments are the event and the action, which matches the
                // constructor of each of the three binder classes.
                return (MVVMUnityEventBinderBase)Activator.CreateInstance(binderType.MakeGenericType(genericArgumentsTypes), unityEvent, action);
            }
            catch (ArgumentException argumentException)
            {
                Debug.LogError($"Cannot bind event with more than 5 arguments {argumentException}");
                return null;
            }
        } 
    }
}

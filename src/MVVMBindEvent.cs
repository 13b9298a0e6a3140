/*
 * Passes the bound property's current value to Event whenever InvokeEvent is called, for example
 * from a UI callback; view-model changes alone trigger nothing.
 */
using System.Reflection;
using UnityEngine;

namespace VM.MVVM
{
	public class MVVMBindEvent : MVVMBindAbstract
	{
		[SerializeField]
		private VMEventAbstractBase Event;

		private MethodInfo EventInvoke;

		protected override void OnEnabled()
		{
			// Looked up by name on Event's runtime type; if it is not found, InvokeEvent does
			// nothing.
			EventInvoke = Event.GetType().GetMethod("Invoke");
		}

		protected override void OnViewModelChanged()
		{
		}

		public void InvokeEvent()
		{
			if (EventInvoke != null && TryGetBindingValue(out object value))
			{
				EventInvoke.Invoke(Event, new object[] { value });
			}
		}
		public void InvokeEvent(bool isOn)
		{
			// The isOn argument is only logged; the forwarded value is still the bound property's
			// value.
			Debug.Log(isOn);
			if (EventInvoke != null && TryGetBindingValue(out object value))
			{
				EventInvoke.Invoke(Event, new object[] { value });
			}
		}
	}
}

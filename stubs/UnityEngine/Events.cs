// Stand-in for UnityEngine.Events: UnityAction and UnityEvent with runtime listeners only, written
// from this project's calls. Not Unity.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);
	public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

	/// <summary>
	/// Listeners are called in the order they were added; a listener added twice is called twice.
	/// </summary>
	[Serializable]
	public abstract class UnityEventBase
	{
		private readonly List<Delegate> Listeners = new List<Delegate>();

		protected void Add(Delegate listener) => Listeners.Add(listener);

		protected void Remove(Delegate listener) => Listeners.Remove(listener);

		protected void Raise(params object[] args)
		{
			foreach (Delegate listener in Listeners.ToArray())
			{
				listener.DynamicInvoke(args);
			}
		}
	}

	[Serializable]
	public class UnityEvent : UnityEventBase
	{
		public void AddListener(UnityAction call) => Add(call);
		public void RemoveListener(UnityAction call) => Remove(call);
		public void Invoke() => Raise();
	}

	[Serializable]
	public class UnityEvent<T0> : UnityEventBase
	{
		public void AddListener(UnityAction<T0> call) => Add(call);
		public void RemoveListener(UnityAction<T0> call) => Remove(call);
		public void Invoke(T0 arg0) => Raise(arg0);
	}

	[Serializable]
	public class UnityEvent<T0, T1> : UnityEventBase
	{
		public void AddListener(UnityAction<T0, T1> call) => Add(call);
		public void RemoveListener(UnityAction<T0, T1> call) => Remove(call);
		public void Invoke(T0 arg0, T1 arg1) => Raise(arg0, arg1);
	}
}

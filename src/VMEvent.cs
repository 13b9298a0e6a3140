using System;

namespace VM
{
	/// <summary>
	/// An event asset carrying one value to its listeners.
	/// </summary>
	public class VMEvent<T> : VMEventAbstractBase
	{
		public event Action<T> EventInvoked;

		public void Invoke(T value)
		{
			EventInvoked?.Invoke(value);
		}
	}
}

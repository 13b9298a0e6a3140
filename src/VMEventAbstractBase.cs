using UnityEngine;

namespace VM
{
	/// <summary>
	/// An event asset. Senders find its single public Invoke by reflection, since its parameter
	/// types depend on the subclass.
	/// </summary>
	public abstract class VMEventAbstractBase : ScriptableObject
	{
	}
}

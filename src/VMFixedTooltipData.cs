using UnityEngine;

namespace VM
{
	/// <summary>
	/// Tooltip settings shared through the installer.
	/// </summary>
	public class VMFixedTooltipData : ScriptableObject
	{
		/// <summary>
		/// Lets nestable tooltips make a view of their own instead of sharing the basic one.
		/// </summary>
		public bool EnableTooltipNesting;
	}
}

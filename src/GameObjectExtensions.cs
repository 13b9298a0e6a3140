using UnityEngine;

namespace VM
{
	public static class GameObjectExtensions
	{
		/// <summary>
		/// Calls SetActive only when the state differs, so no redundant OnEnable or OnDisable runs.
		/// </summary>
		public static void TrySetActive(this GameObject gameObject, bool active)
		{
			if (gameObject.activeSelf != active)
			{
				gameObject.SetActive(active);
			}
		}
	}
}

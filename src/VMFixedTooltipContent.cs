using TMPro;
using UnityEngine;

namespace VM
{
	/// <summary>
	/// The component of a tooltip content prefab. Content that is not Handled shows the tooltip's
	/// plain text.
	/// </summary>
	public class VMFixedTooltipContent : MonoBehaviour
	{
		/// <summary>
		/// Set when the content fills itself, for example through its own bindings.
		/// </summary>
		[SerializeField]
		private bool ContentHandled;

		[SerializeField]
		private TextMeshProUGUI Text;

		public bool Handled
		{
			get { return ContentHandled; }
		}

		public void SetText(string text)
		{
			if (Text != null)
			{
				Text.text = text;
			}
		}

		public T ContentOfType<T>() where T : VMFixedTooltipContent
		{
			return GetComponent<T>();
		}
	}
}

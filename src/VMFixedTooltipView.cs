using UnityEngine;
using UnityEngine.UI;

namespace VM
{
	/// <summary>
	/// The visible tooltip box. It holds one content at a time, parented into it; shown and hidden
	/// by VMFixedTooltipController.
	/// </summary>
	[RequireComponent(typeof(LayoutElement))]
	public class VMFixedTooltipView : MonoBehaviour
	{
		private VMFixedTooltipContent Content;
		private Transform ContentHome;
		private bool RemoveContentOnHide;

		/// <summary>
		/// What the view is shown at; null while it follows the cursor.
		/// </summary>
		internal RectTransform Target;

		public RectTransform RectTransform
		{
			get { return transform as RectTransform; }
		}

		public LayoutElement LayoutElement
		{
			get { return GetComponent<LayoutElement>(); }
		}

		/// <summary>
		/// Takes the content from wherever it lies and shows it inside the box.
		/// </summary>
		public void InsertContent(VMFixedTooltipContent content)
		{
			RemoveContentOnHide = false;
			if (Content != content)
			{
				RemoveContent();
				Content = content;
				ContentHome = content.transform.parent;
				content.transform.SetParent(transform);
			}
			content.gameObject.TrySetActive(true);
		}

		/// <summary>
		/// Gives the held content back to where it came from, hidden.
		/// </summary>
		public void RemoveContent()
		{
			if (Content == null)
			{
				return;
			}
			Content.gameObject.TrySetActive(false);
			Content.transform.SetParent(ContentHome);
			Content = null;
		}

		public void MarkToRemoveContent()
		{
			RemoveContentOnHide = true;
		}

		private void OnDisable()
		{
			if (RemoveContentOnHide)
			{
				RemoveContentOnHide = false;
				RemoveContent();
			}
		}
	}
}

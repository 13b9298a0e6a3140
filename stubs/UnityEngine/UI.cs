// Stand-in for UnityEngine.UI and UnityEngine.EventSystems: the UI components and pointer interfaces
// this project uses, holding their values with no drawing or layout. Not Unity.
using System;
using UnityEngine.Events;

namespace UnityEngine.UI
{
	public class Toggle : MonoBehaviour
	{
		[Serializable]
		public class ToggleEvent : UnityEvent<bool>
		{
		}

		[SerializeField]
		private bool m_IsOn;

		[field: SerializeField]
		public ToggleEvent onValueChanged { get; set; } = new ToggleEvent();

		/// <summary>
		/// Raises onValueChanged when the state changes.
		/// </summary>
		public bool isOn
		{
			get => m_IsOn;
			set
			{
				if (m_IsOn == value)
				{
					return;
				}
				m_IsOn = value;
				onValueChanged.Invoke(value);
			}
		}
	}

	public class Image : MonoBehaviour
	{
		[field: SerializeField]
		public Sprite sprite { get; set; }

		[field: SerializeField]
		public Color color { get; set; }
	}

	public class LayoutElement : MonoBehaviour
	{
	}

	/// <summary>
	/// There is no layout engine here: a rebuild has nothing to do.
	/// </summary>
	public static class LayoutRebuilder
	{
		public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
		{
		}
	}
}

namespace UnityEngine.EventSystems
{
	/// <summary>
	/// The host hands one to the handlers it calls.
	/// </summary>
	public class PointerEventData
	{
	}

	public interface IPointerEnterHandler
	{
		void OnPointerEnter(PointerEventData eventData);
	}

	public interface IPointerExitHandler
	{
		void OnPointerExit(PointerEventData eventData);
	}
}

using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace VM
{
	/// <summary>
	/// A plain tooltip: its content, made lazily from its prefab, is shown in the controller's basic
	/// view at this element while the pointer is over it.
	/// </summary>
	public class VMFixedTooltip : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
	{
		[SerializeField]
		private VMFixedTooltipContent ContentPrefab;

		private VMFixedTooltipContent RuntimeContent;

		/// <summary>
		/// Raised at the start of each show, before the content is put in the view.
		/// </summary>
		public event Action EventBeforeShow;

		public bool IsShown { get; private set; }

		private VMFixedTooltipController Controller
		{
			get { return VMFixedTooltipController.Get(); }
		}

		public VMFixedTooltipContent Content()
		{
			if (RuntimeContent == null)
			{
				RuntimeContent = Controller.Factory.Create(ContentPrefab, Controller.TooltipContentRoot);
			}

			return RuntimeContent;
		}

		public T Content<T>() where T : VMFixedTooltipContent
		{
			return Content().ContentOfType<T>();
		}

		public void ShowTooltip(PointerEventData eventData)
		{
			EventBeforeShow?.Invoke();
			VMFixedTooltipView view = Controller.BasicTooltipView;
			view.InsertContent(Content());
			Controller.ShowTooltip(view, transform as RectTransform);
			IsShown = true;
		}

		public void OnPointerEnter(PointerEventData eventData)
		{
			ShowTooltip(eventData);
		}

		public void OnPointerExit(PointerEventData eventData)
		{
			Controller.HideTooltip(Controller.BasicTooltipView);
			IsShown = false;
		}
	}
}

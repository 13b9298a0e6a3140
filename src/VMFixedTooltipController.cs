using System;
using UnityEngine;
using Zenject;

namespace VM
{
	/// <summary>
	/// The scene's tooltip controller: it holds the views and content roots, shows and hides views
	/// at their targets, and places them beside the target inside the canvas. Positions are centres;
	/// y grows upwards.
	/// </summary>
	public class VMFixedTooltipController : MonoBehaviour
	{
		private static VMFixedTooltipController Instance;

		[Inject]
		private GenericMonoFactory _Factory;

		/// <summary>
		/// Where contents wait while no view holds them.
		/// </summary>
		public Transform TooltipContentRoot;
		public VMNestableTooltipView NestableTooltipView;
		public Transform NestableTooltipRoot;
		public VMFixedTooltipView BasicTooltipView;
		public bool FavorToolitpDisplayOnTop;

		private ETooltipType? SpecialTooltip;
		private VMFixedTooltipView CursorTooltipView;

		public GenericMonoFactory Factory
		{
			get { return _Factory; }
		}

		public static VMFixedTooltipController Get()
		{
			if (!Instance)
			{
				Instance = FindObjectOfType<VMFixedTooltipController>();
			}

			return Instance;
		}

		/// <summary>
		/// Shows the view centred on its target, or on the pointer when there is no target.
		/// </summary>
		public void ShowTooltip(VMFixedTooltipView view, RectTransform target)
		{
			view.Target = target;
			view.transform.position = Anchor(view);
			view.gameObject.TrySetActive(true);
		}

		public void HideTooltip(VMFixedTooltipView view)
		{
			view.gameObject.TrySetActive(false);
		}

		/// <summary>
		/// Starts the custom special tooltip: the next view placed follows the pointer until
		/// HideSpecialTooltip.
		/// </summary>
		public void ShowCursorTooltip()
		{
			SpecialTooltip = ETooltipType.CUSTOM;
		}

		public void HideSpecialTooltip(ETooltipType type)
		{
			if (SpecialTooltip == type)
			{
				SpecialTooltip = null;
				if (CursorTooltipView)
				{
					HideTooltip(CursorTooltipView);
				}
				CursorTooltipView = null;
			}
		}

		/// <summary>
		/// While a special tooltip shows, other tooltips neither show nor hide.
		/// </summary>
		public bool ShowingSpecialTooltip()
		{
			return SpecialTooltip != null;
		}

		/// <summary>
		/// Whether the whole view fits inside the canvas above (TOP) or below (BOTTOM) its target.
		/// </summary>
		public bool ValidateTooltipTopOrBottomOrientation(VMFixedTooltipView view, IFixedTooltip tooltip, ETooltipOrientation orientation)
		{
			RectTransform canvas = tooltip.CanvasRectTransform;
			float reach = TargetSize(view).y / 2 + view.RectTransform.rect.height;
			if (orientation == ETooltipOrientation.TOP)
			{
				return Anchor(view).y + reach <= canvas.position.y + canvas.rect.height / 2;
			}

			return Anchor(view).y - reach >= canvas.position.y - canvas.rect.height / 2;
		}

		/// <summary>
		/// Stores how far the view, centred at position, must move sideways from its target to lie
		/// inside the canvas. Moving the view by that much and measuring again gives the same offset.
		/// </summary>
		public void CalculateAndSetHorizontalOffset(Vector3 position, RectTransform rectTransform, IFixedTooltip tooltip)
		{
			RectTransform canvas = tooltip.CanvasRectTransform;
			float inside = KeepInside(position.x, rectTransform.rect.width, canvas.position.x, canvas.rect.width);
			tooltip.SetHorizontalOffset(inside - Anchor(rectTransform.GetComponent<VMFixedTooltipView>()).x);
		}

		/// <summary>
		/// The vertical counterpart of CalculateAndSetHorizontalOffset, for views beside the target.
		/// </summary>
		public void CalculateAndSetVerticalOffset(Vector3 position, RectTransform rectTransform, IFixedTooltip tooltip)
		{
			RectTransform canvas = tooltip.CanvasRectTransform;
			float inside = KeepInside(position.y, rectTransform.rect.height, canvas.position.y, canvas.rect.height);
			tooltip.SetVerticalOffset(inside - Anchor(rectTransform.GetComponent<VMFixedTooltipView>()).y);
		}

		/// <summary>
		/// Puts the view against the chosen side of its target, shifted along that side by the
		/// tooltip's stored offset. The first view placed after ShowCursorTooltip is shown as the
		/// cursor tooltip.
		/// </summary>
		public void SetTooltipOrientation(VMFixedTooltipView view, ETooltipOrientation orientation, IFixedTooltip tooltip)
		{
			if (SpecialTooltip == ETooltipType.CUSTOM && !CursorTooltipView)
			{
				CursorTooltipView = view;
				ShowTooltip(view, null);
			}
			Vector2 anchor = Anchor(view);
			Vector2 targetSize = TargetSize(view);
			Rect rect = view.RectTransform.rect;
			float above = (targetSize.y + rect.height) / 2;
			float beside = (targetSize.x + rect.width) / 2;
			switch (orientation)
			{
				case ETooltipOrientation.TOP:
					view.transform.position = new Vector3(anchor.x + tooltip.GetHorizontalOffset(), anchor.y + above, 0);
					break;
				case ETooltipOrientation.BOTTOM:
					view.transform.position = new Vector3(anchor.x + tooltip.GetHorizontalOffset(), anchor.y - above, 0);
					break;
				case ETooltipOrientation.LEFT:
					view.transform.position = new Vector3(anchor.x - beside, anchor.y + tooltip.GetVerticalOffset(), 0);
					break;
				case ETooltipOrientation.RIGHT:
					view.transform.position = new Vector3(anchor.x + beside, anchor.y + tooltip.GetVerticalOffset(), 0);
					break;
			}
		}

		private static Vector2 Anchor(VMFixedTooltipView view)
		{
			return view.Target ? view.Target.position : Input.mousePosition;
		}

		private static Vector2 TargetSize(VMFixedTooltipView view)
		{
			return view.Target ? view.Target.sizeDelta : Vector2.zero;
		}

		/// <summary>
		/// The nearest centre to the given one at which a span of the given size lies inside the
		/// canvas span; a span wider than the canvas is aligned with the canvas's right or top edge.
		/// </summary>
		private static float KeepInside(float centre, float size, float canvasCentre, float canvasSize)
		{
			return Math.Min(Math.Max(centre, canvasCentre - canvasSize / 2 + size / 2), canvasCentre + canvasSize / 2 - size / 2);
		}
	}
}

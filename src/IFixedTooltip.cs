using UnityEngine;

namespace VM
{
	/// <summary>
	/// What VMFixedTooltipController needs of a tooltip to place its view: the canvas to stay
	/// inside, and the offsets it stores for the tooltip.
	/// </summary>
	public interface IFixedTooltip
	{
		RectTransform RectTransform { get; }
		Canvas Canvas { get; }
		RectTransform CanvasRectTransform { get; }

		void SetHorizontalOffset(float horizontalOffset);
		float GetHorizontalOffset();
		void SetVerticalOffset(float verticalOffset);
		float GetVerticalOffset();
	}
}

namespace VM
{
	/// <summary>
	/// A tooltip view that a nestable tooltip makes for itself, so it can show beside another
	/// tooltip's view.
	/// </summary>
	public class VMNestableTooltipView : VMFixedTooltipView
	{
	}
}

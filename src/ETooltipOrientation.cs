namespace VM
{
	/// <summary>
	/// The side of its target a tooltip is placed on.
	/// </summary>
	public enum ETooltipOrientation
	{
		TOP,
		BOTTOM,
		LEFT,
		RIGHT
	}
}

namespace VM
{
	/// <summary>
	/// Kinds of special tooltip; CUSTOM is the one that follows the cursor.
	/// </summary>
	public enum ETooltipType
	{
		CUSTOM
	}
}

namespace VM.MVVM
{
	/// <summary>
	/// Marks every IPropertyView&lt;T&gt;, so a view is found without knowing T; its Set is called by
	/// reflection.
	/// </summary>
	public interface IPropertyViewBase
	{
	}
}

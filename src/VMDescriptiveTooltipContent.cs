using TMPro;
using UnityEngine;

namespace VM
{
	/// <summary>
	/// Content with a title, additional info, header and description, filled from an
	/// MVVMTooltipDescription. Subclasses add public methods that direct sets call by name.
	/// </summary>
	public class VMDescriptiveTooltipContent : VMFixedTooltipContent
	{
		[SerializeField]
		private TextMeshProUGUI TitleText;
		[SerializeField]
		private TextMeshProUGUI AdditionalInfoText;
		[SerializeField]
		private TextMeshProUGUI HeaderText;
		[SerializeField]
		private TextMeshProUGUI DescriptionText;

		public void Setup(string title, string additionalInfo, string header, string description)
		{
			SetText(TitleText, title);
			SetText(AdditionalInfoText, additionalInfo);
			SetText(HeaderText, header);
			SetText(DescriptionText, description);
		}

		private static void SetText(TextMeshProUGUI textField, string text)
		{
			if (textField != null)
			{
				textField.text = text;
			}
		}
	}
}

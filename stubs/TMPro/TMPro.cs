// Stand-in for TextMeshPro: a text component and a dropdown that hold their values, with no
// rendering. Written from this project's calls. Not TextMeshPro.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

namespace TMPro
{
	public class TextMeshProUGUI : MonoBehaviour
	{
		[field: SerializeField]
		public string text { get; set; }
	}

	public class TMP_Dropdown : MonoBehaviour
	{
		[Serializable]
		public class OptionData
		{
			public string text;

			public OptionData(string text)
			{
				this.text = text;
			}
		}

		[Serializable]
		public class DropdownEvent : UnityEvent<int>
		{
		}

		[SerializeField]
		private int m_Value;

		public List<OptionData> options = new List<OptionData>();

		[field: SerializeField]
		public DropdownEvent onValueChanged { get; set; } = new DropdownEvent();

		/// <summary>
		/// Setting a new value raises onValueChanged.
		/// </summary>
		public int value
		{
			get => m_Value;
			set
			{
				if (m_Value == value)
				{
					return;
				}
				m_Value = value;
				onValueChanged.Invoke(value);
			}
		}

		public void SetValueWithoutNotify(int input)
		{
			m_Value = input;
		}

		public void ClearOptions()
		{
			options.Clear();
			m_Value = 0;
		}

		public void AddOptions(List<string> optionTexts)
		{
			options.AddRange(optionTexts.Select(text => new OptionData(text)));
		}
	}
}

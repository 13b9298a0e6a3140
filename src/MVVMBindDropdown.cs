/*
 * Fills a TMP_Dropdown's options from a List<string> view-model property, rebuilding the option
 * list on each change.
 */
using UnityEngine;
using VM.MVVM;
using TMPro;

using System.Collections.Generic;

namespace VM.MVVM
{
	[RequireComponent(typeof(TMP_Dropdown))]
	public class MVVMBindDropdown : MVVMBindAbstract
	{
		private TMP_Dropdown Dropdown = null;
		void Awake()
		{
			Dropdown = GetComponent<TMP_Dropdown>();

		}
		protected override void OnViewModelChanged()
		{
			if (TryGetBindingValue(out List<string> options) && options != null)
			{
				// The selected index is saved before clearing and restored without notification,
				// so an options refresh doesn't look like a user pick.
				int selectedValue = Dropdown.value;
				Dropdown.ClearOptions();
				Dropdown.AddOptions(options);
				Dropdown.SetValueWithoutNotify(selectedValue);
			}
			else
			{
				// Fires on an unresolved binding and on a value that is not a List<string>.
				Debug.LogWarning($"VMMVBindTextMeshPro.OnViewModelChanged[{gameObject.name}]: TryGetBindingValue failed");
			}
		}
	}
}

/*
 * Limits MVVMBindProperty's component property choices to Color and Color32 properties.
 */
using System.Reflection;
using UnityEngine;

namespace VM.MVVM
{
	public class MVVMBindColor : MVVMBindProperty
	{
		protected override bool CheckComponentPropertyCondition(PropertyInfo propertyInfo)
		{
			var type = propertyInfo.PropertyType;
			if (type == typeof(Color) || type==typeof(Color32))
			{
				return true;
			}
			return false;
		}
	}
}

/*
 * Limits the component properties offered for binding to those of type Sprite, through the base
 * class's property filter.
 */
using System.Reflection;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.UI;
using VM.MVVM;

namespace VM.MVVM
{
	public class MVVMBindSprite : MVVMBindProperty
	{
		protected override bool CheckComponentPropertyCondition(PropertyInfo propertyInfo)
		{
			if (propertyInfo.PropertyType == typeof(Sprite))
			{
				return true;
			}
			
			return false;
		}
	}
}

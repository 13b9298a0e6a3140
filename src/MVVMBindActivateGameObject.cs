/*
 * Shows or hides Target from a bool view-model property; the property filter offers only bools,
 * which is what keeps the unboxing cast valid.
 */
using UnityEngine;

namespace VM.MVVM
{
	public class MVVMBindActivateGameObject : MVVMBindAbstract
	{
		[SerializeField]
		private GameObject Target;

		protected override bool CheckPropertyCondition(System.Reflection.PropertyInfo propertyInfo)
		{
			return propertyInfo.PropertyType == typeof(bool);
		}

		protected override void OnViewModelChanged()
		{
			if (Target != null)
			{
				Target.TrySetActive((bool)ViewModelPropertyInfo.GetValue(ViewModel));
			}
		}
	}
}

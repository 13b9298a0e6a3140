// Stand-in for Odin Inspector (Sirenix): the inspector attributes, dropdown items, serialized base
// classes and type helpers this project calls. No inspector is drawn. Not Odin.
using System;
using UnityEngine;

namespace Sirenix.OdinInspector
{
	public class ValueDropdownAttribute : Attribute
	{
		public ValueDropdownAttribute(string valuesGetter)
		{
		}
	}

	public class ShowInInspectorAttribute : Attribute
	{
	}

	public class ValidateInputAttribute : Attribute
	{
		public ValidateInputAttribute(string condition)
		{
		}
	}

	public class OnValueChangedAttribute : Attribute
	{
		public OnValueChangedAttribute(string action)
		{
		}
	}

	public class HorizontalGroupAttribute : Attribute
	{
		public HorizontalGroupAttribute(string group)
		{
		}
	}

	public class HideLabelAttribute : Attribute
	{
	}

	public class RequiredAttribute : Attribute
	{
	}

	public enum InfoMessageType
	{
		None,
		Info,
		Warning,
		Error
	}

	/// <summary>
	/// One entry of an inspector dropdown: the shown text and the value it assigns.
	/// </summary>
	public struct ValueDropdownItem
	{
		public string Text;
		public object Value;

		public ValueDropdownItem(string text, object value)
		{
			Text = text;
			Value = value;
		}
	}

	public class SerializedMonoBehaviour : MonoBehaviour
	{
	}

	public class SerializedScriptableObject : ScriptableObject
	{
	}
}

namespace Sirenix.Serialization
{
	public class OdinSerializeAttribute : Attribute
	{
	}
}

namespace Sirenix.Utilities
{
	public static class TypeExtensions
	{
		public static bool InheritsFrom(this Type type, Type baseType) => baseType.IsAssignableFrom(type);

		public static bool ImplementsOrInherits(this Type type, Type to) => to.IsAssignableFrom(type);

		/// <summary>
		/// True when a value of from can become a to: by assignment, between numeric primitives, or
		/// through a conversion operator of either type.
		/// </summary>
		public static bool IsCastableTo(this Type from, Type to)
		{
			if (to.IsAssignableFrom(from) || (from.IsPrimitive && to.IsPrimitive && from != typeof(bool) && to != typeof(bool)))
			{
				return true;
			}
			foreach (Type owner in new[] { from, to })
			{
				foreach (var method in owner.GetMethods(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static))
				{
					if ((method.Name == "op_Implicit" || method.Name == "op_Explicit") && method.ReturnType == to && method.GetParameters()[0].ParameterType == from)
					{
						return true;
					}
				}
			}
			return false;
		}
	}

	public static class UnityExtensions
	{
		public static bool SafeIsUnityNull(this object obj) => obj == null || (obj is UnityEngine.Object unityObject && !unityObject);
	}
}

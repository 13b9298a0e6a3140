// Stand-in for ModestTree, the helper library shipped with Zenject: the reflection and string
// extensions this project calls. Not ModestTree.
using System;
using System.Linq;
using System.Reflection;

namespace ModestTree
{
	public static class MiscExtensions
	{
		public static bool IsNullOrEmpty(this string value) => string.IsNullOrEmpty(value);
	}

	public static class TypeExtensions
	{
		public static bool HasAttribute(this MemberInfo member, params Type[] attributeTypes)
		{
			return attributeTypes.Any(attributeType => member.GetCustomAttributes(attributeType, true).Any());
		}

		public static T TryGetAttribute<T>(this MemberInfo member) where T : Attribute
		{
			return member.GetCustomAttributes(typeof(T), true).OfType<T>().FirstOrDefault();
		}
	}
}

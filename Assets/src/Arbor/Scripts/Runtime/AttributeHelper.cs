/*
 * Returns the field's attribute of type T, or null when the field has none.
 */
using System;
using System.Reflection;

namespace Arbor
{
	public static class AttributeHelper
	{
		public static T GetAttribute<T>(FieldInfo fieldInfo) where T : Attribute
		{
			return fieldInfo.GetCustomAttribute<T>();
		}
	}
}

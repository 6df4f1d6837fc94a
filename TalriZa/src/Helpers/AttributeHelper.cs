/*
 * Reflection helpers: one reads a value from a type's attribute, the other finds each loaded type
 * that carries a given attribute.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace TalriZa.Helpers
{
	public static class AttributeHelper
	{
		public static TValue GetAttributeValue<TAttribute, TValue>(
	  this Type type,
	  Func<TAttribute, TValue> valueSelector)
	  where TAttribute : Attribute
		{
			// Only the first match is used, and inherited attributes are included; with no match
			// the default of TValue is returned.
			var att = type.GetCustomAttributes(
				typeof(TAttribute), true
			).FirstOrDefault() as TAttribute;
			if (att != null)
			{
				return valueSelector(att);
			}
			return default(TValue);
		}

		public static IEnumerable<Type> GetTypesWith<TAttribute>(bool inherit)
				   where TAttribute : Attribute
		{
			// Covers the assemblies loaded in the current domain when this runs.
			return from a in AppDomain.CurrentDomain.GetAssemblies()
				   from t in a.GetTypes()
				   where t.IsDefined(typeof(TAttribute), inherit)
				   select t;
		}
	}
}

using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Dorlarel.Shared
{
	/// <summary>
	/// Order defaults to 0, so members without this attribute sort alongside members explicitly set
	/// to 0.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
	public class EnumOrderAttribute : Attribute
	{
		public int Order { get; set; }
	}
	public static class EnumExtenstions
	{
		/// <summary>
		/// Gets the ordered enumeration of object (ordered as defined in the enumeration with EnumOrder attribute to set the order of the enumeration)
		/// </summary>
		/// <param name="enumVal"></param>
		/// <returns>Enumeration of object</returns>
		public static IEnumerable<object> GetWithOrder(this Enum enumVal)
		{
			return GetWithOrder(enumVal.GetType());
		}

		/// <summary>
		/// Gets the ordered enumeration of object (ordered as defined in the enumeration with EnumOrder attribute to set the order of the enumeration)
		/// </summary>
		/// <param name="type"></param>
		/// <returns>Enumeration of object</returns>
		public static IEnumerable<object> GetWithOrder(this Type type)
		{
			// Throws for non-enum types before the query is built, not when it is enumerated.
			if (!type.IsEnum)
				throw new ArgumentException("Type must be an enum");
			return from field in type.GetFields()
				   where field.IsStatic
				   select new { field, attribute = field.GetCustomAttribute<EnumOrderAttribute>() } into fieldInfo
				   select new { name = fieldInfo.field.GetValue(null), order = fieldInfo.attribute?.Order ?? 0 } into field
				   orderby field.order
				   select field.name;
		}
	}
}
